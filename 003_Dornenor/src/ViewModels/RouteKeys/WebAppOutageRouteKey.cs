#nullable enable
using Dornenor.Contracts.ViewModels.RouteKeys;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Names the page shown when the web app of the variant cannot be reached.
/// </summary>
public class WebAppOutageRouteKey : IPageRouteKey
{
    public Variant Variant { get; }

    public WebAppOutageRouteKey(Variant variant)
    {
        Variant = variant;
    }
}
