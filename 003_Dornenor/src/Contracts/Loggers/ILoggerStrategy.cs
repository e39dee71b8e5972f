using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Entities;

namespace Dornenor.Contracts.Loggers;

/// <summary>
/// One place the Logger writes events to.
/// </summary>
public interface ILoggerStrategy : IDisposable
{
    bool Enabled { get; }

    void Log(ITelemetryEventMetadata metadata, IDispatchable obj, IDispatchableContext context, IUser user, DateTime timestamp);

    void Log(IDispatchableContext context, IUser user, DateTime timestamp);
}
