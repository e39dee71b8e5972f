using Dornenor.Contracts.Dispatchers;

namespace Dornenor.Contracts.Loggers;

/// <summary>
/// A message that reports a failure with its exception.
/// </summary>
public interface IAstray : IDispatchable
{
    Exception Exception { get; }
}
