/*
 * Captures, for logging, where a dispatchable stands in its dispatch: a trace of the dispatchable
 * itself, its scope, its state, and the dispatcher, source and destination involved. Public
 * constructors fill these from an IDispatchable in one of three cases: a handler dispatch, a
 * Dispatcher step with no destination, or code that logs outside any dispatch. A protected
 * constructor copies another context, and a private one serves JSON deserialization.
 */
using System;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;

namespace Dornenor.Loggers.Entities;

public class DispatchableContext : IDispatchableContext
{
    [Log("The followed dispatchable.")]
    public IDispatchableTrace Scope { get; }

    [Log("The dispatchable this log is referring to.")]
    public IDispatchableTrace Reference { get; }

    [Log("(Deprecated) The ID of the message this log is referring to.")]
    public Guid ReferencedMessageId { get; }

    [Log("(Deprecated) The name of the message this log is referring to.")]
    public string ReferencedMessageName { get; }

    [Log("The state of the dispatch.")]
    public State State { get; }

    /// <summary>
    /// The values read as dispatcher/destination pairs: InternalDispatcher goes to
    /// {IDispatchableClassName}Handler, InlineDispatcher to a file(line):method source, and
    /// WebAppDispatcher to WebApp. Dispatcher and NotApplicable pair with null, which matches the
    /// constructors that pass no destination.
    /// </summary>
    [Log(
        "Where the dispatchable will be dispatched to.",
        DataTag.SystemMetadata,
        new[]
        {
            "Dispatcher",
            null,
            "InternalDispatcher",
            "{IDispatchableClassName}Handler",
            "InlineDispatcher",
            "{SourceCodeFileNameWithoutExtension}({LineNumber}):{MethodName}",
            "WebAppDispatcher",
            "WebApp",
            "NotApplicable",
            null
        },
        LogFieldTypeFormat.KeyValuePair)]
    public string Destination { get; }

    [Log("From where the dispatchable is dispatched.", DataTag.SystemMetadata, "{SourceCodeFileNameWithoutExtension}({LineNumber}):{MethodName}")]
    public string DispatchedFrom { get; }

    [Log(
        "The name of the dispatcher where the dispatchable is dispatched in.",
        DataTag.SystemMetadata,
        new[] { "Dispatcher", "InternalDispatcher", "InlineDispatcher", "WebAppDispatcher", "NotApplicable" })]
    public string DispatchedIn { get; }

    public DispatchableContext(
        IDispatchable dispatchable,
        State state,
        string destination,
        string dispatchedFrom,
        string dispatchedIn)
    {
        Reference = new DispatchableTrace(dispatchable);
        // ReferencedMessageId and ReferencedMessageName repeat Reference's Id and Name to fill the
        // deprecated fields.
        ReferencedMessageId = dispatchable.Id;
        ReferencedMessageName = dispatchable.GetType().FullName;
        State = state;
        Destination = destination;
        DispatchedFrom = dispatchedFrom;
        DispatchedIn = dispatchedIn;
        // Scope is taken as is from the dispatchable, not wrapped in a new trace the way Reference
        // is.
        Scope = dispatchable.Scope;
    }

    /// <summary>
    /// For the Dispatcher's own steps, which have no destination.
    /// </summary>
    public DispatchableContext(
        IDispatchable dispatchable,
        State state,
        string source)
        : this(dispatchable, state, null, source, "Dispatcher")
    {
    }

    /// <summary>
    /// For logs raised outside a dispatch: the state and DispatchedIn become NotApplicable and
    /// there is no destination.
    /// </summary>
    public DispatchableContext(
        IDispatchable dispatchable,
        string dispatchedFrom)
    {
        Reference = new DispatchableTrace(dispatchable);
        ReferencedMessageId = dispatchable.Id;
        ReferencedMessageName = dispatchable.GetType().FullName;
        State = State.NotApplicable;
        Destination = null;
        DispatchedFrom = dispatchedFrom;
        DispatchedIn = "NotApplicable";
        Scope = dispatchable.Scope;
    }

    protected DispatchableContext(IDispatchableContext context)
    {
        // Reference gets a fresh DispatchableTrace copied from the source's, while Scope keeps the
        // same instance.
        Reference = new DispatchableTrace(context.Reference);
        ReferencedMessageId = context.ReferencedMessageId;
        ReferencedMessageName = context.ReferencedMessageName;
        State = context.State;
        Destination = context.Destination;
        DispatchedFrom = context.DispatchedFrom;
        DispatchedIn = context.DispatchedIn;
        Scope = context.Scope;
    }

    [JsonConstructor]
    private DispatchableContext()
    {
    }
}
