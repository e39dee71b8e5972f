namespace Dornenor.Config.Attributes;

/// <summary>
/// Names the ECS setting a configuration property is read from.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class ECSConfigNameAttribute : Attribute
{
    public string Name { get; }

    public ECSConfigNameAttribute(string name)
    {
        Name = name;
    }
}
