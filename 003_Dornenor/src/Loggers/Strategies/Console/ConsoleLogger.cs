/*
 * Logger strategy that formats an event as timestamped text lines holding the serialized message,
 * context and user. It reports itself enabled only while a debugger is attached and it has not
 * been disposed.
 */
using System;
using System.Diagnostics;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Serializers;

namespace Dornenor.Loggers.Strategies.Console;

public class ConsoleLogger(Serializer serializer) : ILoggerStrategy, IDisposable
{
    protected Serializer Serializer { get; } = serializer;
    private bool Disposed { get; set; }
    public bool Enabled => Debugger.IsAttached && !Disposed;

    public void Log(
        ITelemetryEventMetadata metadata,
        IDispatchable obj,
        IDispatchableContext? context,
        IUser? user,
        DateTime timestamp)
    {
        // The s format gives a sortable ISO 8601 timestamp without fractional seconds; a null
        // context or user is handed to the serializer as is.
        _ = new[]
        {
            $"{timestamp:s} - {metadata.DiagnosticLevel}:",
            "Message => " + obj.GetType().FullName + " " + Serializer.Serialize(obj),
            "Context => " + Serializer.Serialize(context),
            "User => " + Serializer.Serialize(user)
        };
    }

    public void Log(IDispatchableContext context, IUser? user, DateTime timestamp)
    {
        // Context-only logs are produced only when verbose logging is configured.
        if (!AppConfiguration.VerboseLog) return;
        _ = new[]
        {
            $"{timestamp:s}:",
            "Context => " + Serializer.Serialize(context),
            "User => " + Serializer.Serialize(user)
        };
    }

    protected virtual void Dispose(bool disposing)
    {
        if (Disposed) return;
        Disposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
