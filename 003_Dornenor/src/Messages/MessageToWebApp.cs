/*
 * The abstract base for messages sent to the web app. By default they are dispatched after
 * SessionEstablished. DispatchAfter is virtual, so a subclass can override it, as the failure
 * messages do with Initialized.
 */
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;

namespace Dornenor.Messages;

public abstract class MessageToWebApp : Message, IWebAppDispatchable
{
    [Log("After which app status will the message be dispatched to the web app.", DataTag.SystemMetadata,
        DispatchAfterStatus.SessionEstablished, LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public virtual DispatchAfterStatus DispatchAfter => DispatchAfterStatus.SessionEstablished;

    protected MessageToWebApp()
    {
    }
}
