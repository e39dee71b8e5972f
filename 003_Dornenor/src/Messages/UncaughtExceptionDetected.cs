/*
 * Message wrapping an exception that was detected as unhandled. It is marked as a required
 * diagnostic event, unlike most of the neighbouring messages, and the exception must be supplied
 * at construction.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages
{
    [Event("When an unhandled exception was detected", DiagnosticLevel.Required, DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Infrastructure] Uncaught Exception Detected")]
    public class UncaughtExceptionDetected : Message, IAstray
    {
        /// <summary>
        /// Excluded from JSON, so the exception travels only in memory and in logs, not in the
        /// serialized message.
        /// </summary>
        [Log("The uncaught async exception.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
        [JsonIgnore]
        public Exception Exception { get; }
        public UncaughtExceptionDetected(Exception exception)
        {
            Exception = exception;
        }
    }
}
