/*
 * Identifies a dispatchable in logs by its full type name and ID, built from the dispatchable
 * itself, copied from another trace, or filled by JSON deserialization through the private
 * constructor.
 */
using System;
using System.Text.Json.Serialization;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;

namespace Dornenor.Loggers.Entities;

public class DispatchableTrace : IDispatchableTrace
{
    [Log("The name of the dispatchable")]
    public string Name { get; }

    [Log("The ID of the dispatchable")]
    public Guid Id { get; }

    public DispatchableTrace(IDispatchable dispatchable)
    {
        Name = dispatchable.GetType().FullName;
        Id = dispatchable.Id;
    }

    public DispatchableTrace(IDispatchableTrace dispatchableTrace)
    {
        Name = dispatchableTrace.Name;
        Id = dispatchableTrace.Id;
    }

    [JsonConstructor]
    private DispatchableTrace()
    {
    }
}
