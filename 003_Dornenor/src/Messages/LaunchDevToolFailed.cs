using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages
{
    /// <summary>
    /// Represents a failure event that occurs when attempting to launch a DevTool. This message is used to capture and dispatch information about the failure, including the exception that caused the failure.
    /// </summary>
    /// <remarks>
    /// This class is typically used in scenarios where issues arise during the initialization or execution of a DevTool. It allows for detailed error reporting and diagnostics.
    /// </remarks>
    [Event("When launching Dornenor DevTool failed",
        DiagnosticLevel.Optional,
        DataClassification.ProductServicePerformance,
        EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Launch Dornenor DevTool Failed")]
    public class LaunchDevToolFailed(Exception? ex) : Message, IAstray
    {
        /// <summary>
        /// The exception is excluded from JSON and only logged, so a deserialized instance always
        /// has a null Exception.
        /// </summary>
        [Log("The exception causing launching DevTool to fail.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
        [JsonIgnore]
        public Exception? Exception { get; } = ex;

        #region Used for JSON Deserialization

        /// <summary>
        /// The serializer uses this parameterless constructor when reading JSON, passing null
        /// because no exception data is ever serialized.
        /// </summary>
        [JsonConstructor]
        private LaunchDevToolFailed() : this(null)
        {
        }

        #endregion
    }
}
