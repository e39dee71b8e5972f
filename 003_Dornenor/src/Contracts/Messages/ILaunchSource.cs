using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Contracts.Messages;

/// <summary>
/// A message that tells how the app was launched.
/// </summary>
public interface ILaunchSource : IInternalDispatchable
{
    ILaunchInfo ToLaunchInfo();
}
