using Dornenor.Contracts.Dispatchers;

namespace Dornenor.Contracts.Loggers;

/// <summary>
/// Marks the log record that follows an astray message.
/// </summary>
public interface IAstrayContext : IDispatchable
{
}
