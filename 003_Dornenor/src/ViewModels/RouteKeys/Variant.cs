namespace Dornenor.ViewModels.RouteKeys;

/// <summary>
/// Which of the two web apps a page is about.
/// </summary>
public enum Variant
{
    Consumer,
    Commercial,
}
