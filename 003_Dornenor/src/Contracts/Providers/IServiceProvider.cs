using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Contracts.Providers;

/// <summary>
/// Registers a part of the app in the container, boots it once the container is built and shuts
/// it down at exit.
/// </summary>
public interface IServiceProvider
{
    void Register(IServiceCollection container);

    Task Boot(ServiceProvider container);

    Task Shutdown(ServiceProvider container);
}
