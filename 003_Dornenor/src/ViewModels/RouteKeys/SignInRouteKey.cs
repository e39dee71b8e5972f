#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Names the sign-in page; the flag tells whether the page may sign in with the system account.
/// </summary>
public class SignInRouteKey : IPageRouteKey
{
    public bool DefaultToSystemAccount { get; }

    public SignInRouteKey(bool defaultToSystemAccount = true)
    {
        DefaultToSystemAccount = defaultToSystemAccount;
    }
}
