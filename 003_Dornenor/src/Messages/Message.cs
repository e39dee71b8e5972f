/*
 * The abstract base for messages. Each instance gets a new Guid at construction, and that Id is
 * excluded from JSON. SetScope wraps a given dispatchable in a DispatchableTrace for tracing.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Loggers.Entities;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

public abstract class Message : IDispatchable
{
    [Log("The ID of the message.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public Guid Id { get; }

    [Log("The scope of the message for tracing.", DataTag.SystemMetadata, null, LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public IDispatchableTrace Scope { get; private set; }

    protected Message()
    {
        this.Id = Guid.NewGuid();
    }

    public void SetScope(IDispatchable scope)
    {
        // A null scope returns early, leaving any earlier Scope unchanged.
        if (scope == null)
        {
            return;
        }

        Scope = new DispatchableTrace(scope);
    }
}
