namespace Dornenor.ViewModels.Attributes;

/// <summary>
/// How many instances of a routed view model the container makes.
/// </summary>
public enum InstanceType
{
    Transient,
    Singleton,
}
