namespace Dornenor.ViewModels.Attributes;

/// <summary>
/// Names the route key a view model is shown for, and how the container makes it.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class RouteAttribute : Attribute
{
    public Type RouteKeyType { get; }

    public InstanceType InstanceType { get; }

    public RouteAttribute(Type routeKeyType, InstanceType instanceType)
    {
        RouteKeyType = routeKeyType;
        InstanceType = instanceType;
    }
}
