#nullable enable
using Dornenor.Entities;

namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Names the main underlay with the consumer web app.
/// </summary>
public class ConsumerMainRouteKey : MainRouteKey
{
    public ConsumerMainRouteKey(User user) : base(user)
    {
    }
}
