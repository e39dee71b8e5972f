/*
 * Registers window placement, capability, Graph gateway, session refresh and app info services,
 * choosing per type whether each resolve gets a new or a shared instance, while boot and shutdown
 * do nothing.
 */
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.Entities;
using Dornenor.Services;
using Dornenor.Utils;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Providers;

public class BindingServiceProvider : IServiceProvider
{
    public Task Boot(Microsoft.Extensions.DependencyInjection.ServiceProvider container)
    {
        return Task.CompletedTask;
    }

    public void Register(Microsoft.Extensions.DependencyInjection.IServiceCollection container)
    {
        // Transient registration builds a fresh instance on each resolve, so no state carries over
        // between callers.
        container.AddTransient<WindowPlacementManager>();

        container.AddTransient<AppCapabilities>();

        // Singleton registration gives one instance to every resolve from this container.
        container.AddSingleton<WebAppCapabilitiesService>();

        container.AddTransient<MicrosoftGraphApiGateway>();

        container.AddSingleton<UserSessionRefreshScheduler>();

        container.AddSingleton<DornenorWindowsAppInfo>();
    }

    public Task Shutdown(Microsoft.Extensions.DependencyInjection.ServiceProvider container)
    {
        return Task.CompletedTask;
    }
}
