/*
 * Holds how the application was launched, with an optional referrer and correlation id. All three
 * values are tagged as system metadata for logging.
 */
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Entities;

public class LaunchInfo : ILaunchInfo
{
    #region Properties

    [JsonPropertyName("method")]
    [Log("How Dornenor was launched.", DataTag.SystemMetadata)]
    public string Method { get; private set; }

    [JsonPropertyName("referrer")]
    [Log("Which app launched Dornenor.", DataTag.SystemMetadata)]
    public string? Referrer { get; private set; }

    [JsonPropertyName("correlationId")]
    [Log("Correlation id for identifying user journeies from other apps.", DataTag.SystemMetadata)]
    public string? CorrelationId { get; private set; }

    #endregion

    /// <summary>
    /// Only method is required; the referrer and correlation id default to null.
    /// </summary>
    public LaunchInfo(string method, string? referrer = null, string? correlationId = null)
    {
        Method = method;
        Referrer = referrer;
        CorrelationId = correlationId;
    }

    #region Constructors
        
    /// <summary>
    /// A private parameterless constructor marked for JSON deserialization.
    /// </summary>
    [JsonConstructor]
    private LaunchInfo() {}
        
    #endregion
}
