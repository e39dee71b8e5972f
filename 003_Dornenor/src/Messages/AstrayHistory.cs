/*
 * Builds a log record from any IAstray message: it copies that message's scope and exception, and
 * it wraps the message itself in a DispatchableTrace as Reference.
 */
using System;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Loggers.Entities;

namespace Dornenor.Messages;

[Event("The tracking of all astrays emitted.", DiagnosticLevel.Optional,
    DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
public class AstrayHistory : IAstrayContext
{
    /// <summary>
    /// Each record gets a fresh Guid, independent of the id of the message it records.
    /// </summary>
    [Log("The ID of the message.")]
    public Guid Id { get; } = Guid.NewGuid();

    [Log("The followed dispatchable.")]
    public IDispatchableTrace Scope { get; }

    [Log("The dispatchable this log is referring to.")]
    public IDispatchableTrace Reference { get; }

    [Log("The captured exception.")]
    public Exception Exception { get; }

    /// <summary>
    /// All three values are taken once, at construction.
    /// </summary>
    public AstrayHistory(IAstray astray)
    {
        this.Reference = new DispatchableTrace(astray);
        this.Scope = astray.Scope;
        this.Exception = astray.Exception;
    }

    public void SetScope(IDispatchable scope)
    {
    }
}
