using System;
using System.Linq;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Loggers.Attributes;

/// <summary>
/// Marks a field or property with a description and data-category tag used by logging.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class LogAttribute(
    string description,
    DataTag dataTag,
    object type = null,
    LogFieldTypeFormat typeFormat = LogFieldTypeFormat.Raw)
    : Attribute
{
    /// <summary>
    /// Combines all tags into one flags value; the seed is the first element, so an empty array
    /// throws.
    /// </summary>
    public LogAttribute(
        string description,
        DataTag[] dataTag,
        object type = null,
        LogFieldTypeFormat typeFormat = LogFieldTypeFormat.Raw)
        : this(description, dataTag.Aggregate(dataTag[0], (acc, curr) => acc | curr), type, typeFormat)
    {
    }

    public string Description { get; } = description;
    public DataTag DataTag { get; } = dataTag;
    public object Type { get; } = type;
    public LogFieldTypeFormat TypeFormat { get; } = typeFormat;
}
