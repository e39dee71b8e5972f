/*
 * The abstract base for messages received from the web app. It marks them as internally
 * dispatchable and serializable and adds no members of its own.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Serializers;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.Json.Serialization.Metadata;

namespace Dornenor.Messages;

public abstract class MessageFromWebApp : Message, IInternalDispatchable, ISerializable
{
    protected MessageFromWebApp()
    {
    }
}
