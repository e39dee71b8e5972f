#nullable enable
using Dornenor.Entities;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Names the main underlay with the commercial web app.
/// </summary>
public class CommercialMainRouteKey : MainRouteKey
{
    public CommercialMainRouteKey(User user) : base(user)
    {
    }
}
