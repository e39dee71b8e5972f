/*
 * Message reporting a failed sign-in, holding the exception for logging and a payload with its
 * message text for serialization.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

[Event("When signing into Dornenor failed", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Sign In Failed")]
public class SignInFailed : Message, IAstray
{
    #region Properties (2)

    /// <summary>
    /// Ignored by JSON, so the payload's Error string is the only trace of the failure that
    /// serialization keeps.
    /// </summary>
    [Log(Description = "The exception causing the login to fail.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public Exception Exception { get; }

    /// <summary>
    /// Get-only and set solely by the public constructor, so an instance made through the private
    /// parameterless constructor has a null payload.
    /// </summary>
    [Log(Description = "The payload of the message.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public MessagePayload Payload { get; }

    #endregion Properties

    #region Constructors (2)

    [JsonConstructor]
    private SignInFailed() : base()
    {
    }

    public SignInFailed(Exception exception) : base()
    {
        this.Exception = exception;
        // Error copies exception.Message; a null exception throws NullReferenceException here.
        this.Payload = new MessagePayload()
        {
            Error = exception.Message
        };
    }
    #endregion Constructors

    #region Nested Types (1)

    public class MessagePayload
    {
        /// <summary>
        /// Carries no Log attribute, unlike the payload property that holds it.
        /// </summary>
        public string Error { get; set; }
    }
    #endregion Nested Types
}
