/*
 * Registers the app lifecycle logger in the dependency container as one shared instance, while
 * boot and shutdown finish at once without doing any work.
 */
using System.Threading.Tasks;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.Loggers;
using Dornenor.Utils;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Providers;

public class AppLifecycleLoggerServiceProvider : IServiceProvider
{
    public Task Boot(Microsoft.Extensions.DependencyInjection.ServiceProvider container)
    {
        return Task.CompletedTask;
    }

    public void Register(Microsoft.Extensions.DependencyInjection.IServiceCollection container)
    {
        // One instance is created on first resolve and reused for the container's lifetime.
        container.AddSingleton<AppLifecycleLogger>();
    }

    public Task Shutdown(Microsoft.Extensions.DependencyInjection.ServiceProvider container)
    {
        return Task.CompletedTask;
    }
}
