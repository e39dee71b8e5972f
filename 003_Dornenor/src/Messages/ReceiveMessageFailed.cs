/*
 * Failure message for a message from the web app that could not be received, holding a text reason
 * and an exception; both constructors leave both set.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

[Event("When the app failed to receive a message from the web app", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Receive Message Failed")]
public class ReceiveMessageFailed : Message, IAstray
{
    #region Properties (2)

    public string Reason { get; }

    [Log(Description = "The exception causing receiving message from the web app to fail.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public Exception Exception { get; }
    #endregion Properties

    #region Constructors (2)

    public ReceiveMessageFailed(string reason) : base()
    {
        this.Reason = reason;
        // Throwing and catching the InvalidOperationException gives it a stack trace pointing
        // here, which a newly created but never thrown instance would lack.
        try
        {
            throw new InvalidOperationException(reason);
        }
        catch (Exception ex)
        {
            this.Exception = ex;
        }
    }

    public ReceiveMessageFailed(Exception exception) : base()
    {
        // Reason is copied from the exception's message; a null exception throws
        // NullReferenceException here.
        this.Reason = exception.Message;
        this.Exception = exception;
    }
    #endregion Constructors
}
