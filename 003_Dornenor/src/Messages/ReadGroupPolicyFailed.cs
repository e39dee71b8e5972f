/*
 * Failure message raised when a Group Policy value could not be read from the registry, naming the
 * key and value and carrying the exception.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

[Event("When reading Group Policy from registry failed", DiagnosticLevel = DiagnosticLevel.Required, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Read Group Policy Failed")]
public class ReadGroupPolicyFailed : Message, IAstray
{
    #region Properties (3)

    /// <summary>
    /// Serialized and logged; together with the value name it identifies which read failed.
    /// </summary>
    [Log(Description = "The name of the registry key that failed.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public string RegistryKeyName { get; }

    [Log(Description = "The name of the registry value that failed.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public string RegistryValueName { get; }

    /// <summary>
    /// Logged but kept out of JSON, so only the key and value names survive serialization.
    /// </summary>
    [Log(Description = "The exception causing app to fail reading group policy.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public Exception Exception { get; }
    #endregion Properties

    #region Constructors (1)

    /// <summary>
    /// Stores the three arguments as given, with no null checks, so any of them may be null.
    /// </summary>
    public ReadGroupPolicyFailed(string keyName, string valueName, Exception exception) : base()
    {
        this.RegistryKeyName = keyName;
        this.RegistryValueName = valueName;
        this.Exception = exception;
    }
    #endregion Constructors
}
