/*
 * An activation record for activation by a message. It carries the message text and an optional
 * referrer. Because it derives from Activated rather than MessageToWebApp, it implements
 * DispatchAfter itself, returning Initialized.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Entities;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("When the app was activated by messages", diagnosticLevel: DiagnosticLevel.Optional, dataClassification: DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Message Activated")]
public class MessageActivated : Activated, IWebAppDispatchable
{
    [JsonIgnore]
    public DispatchAfterStatus DispatchAfter => DispatchAfterStatus.Initialized;

    [JsonPropertyName("message")]
    public string Message { get; private set; }

    [Log("The info of the referrer activating the app through messages.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonPropertyName("referrer")]
    public Referrer Referrer { get; private set; }

    public MessageActivated(string message, Referrer referrer = null)
    {
        this.Message = message;
        Referrer = referrer;
    }

    [JsonConstructor]
    private MessageActivated()
    {
    }

    /// <summary>
    /// The hash input joins a fixed prefix and the text: the message "open" gives
    /// "message_activated|open", and a null message gives "message_activated|".
    /// </summary>
    public override string ToHash() => ComputeHash("message_activated|" + Message);
}
