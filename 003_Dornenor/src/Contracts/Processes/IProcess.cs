using Microsoft.Windows.AppLifecycle;

namespace Dornenor.Contracts.Processes;

/// <summary>
/// What the process does once it knows whether it is the main instance.
/// </summary>
public interface IProcess
{
    void Run(AppInstance appInstance, AppActivationArguments activatedEventArgs, IEnumerable<string> args);
}
