/*
 * Attribute placed on properties or fields to describe how their value is logged: a description, a
 * data tag, an optional type object and a format. All of these can also be set as named
 * properties.
 */
using System;
using System.Linq;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Loggers.Attributes;

[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
public sealed class LogAttribute(
    string description,
    DataTag dataTag = DataTag.SystemMetadata,
    object type = null,
    LogFieldTypeFormat typeFormat = LogFieldTypeFormat.Raw)
    : Attribute
{
    /// <summary>
    /// For the named-property form: Description, DataTag, TypeFormat and Type are set as
    /// properties.
    /// </summary>
    public LogAttribute() : this(null)
    {
    }

    /// <summary>
    /// Combines the array into one tag by OR-ing each element onto the first, so {A, B} gives A |
    /// B. The array must hold at least one element, since dataTag[0] is read first.
    /// </summary>
    public LogAttribute(
        string description,
        DataTag[] dataTag,
        object type = null,
        LogFieldTypeFormat typeFormat = LogFieldTypeFormat.Raw)
        : this(description, dataTag.Aggregate(dataTag[0], (acc, curr) => acc | curr), type, typeFormat)
    {
    }

    public string Description { get; set; } = description;
    public DataTag DataTag { get; set; } = dataTag;
    public object Type { get; set; } = type;
    public LogFieldTypeFormat TypeFormat { get; set; } = typeFormat;
}
