/*
 * Adds the group policy and app state to the container as shared singletons, with boot and
 * shutdown left as completed no-ops.
 */
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Providers;

public class AppStateServiceProvider : IServiceProvider
{
    public Task Boot(Microsoft.Extensions.DependencyInjection.ServiceProvider container)
    {
        return Task.CompletedTask;
    }

    public void Register(Microsoft.Extensions.DependencyInjection.IServiceCollection container)
    {
        // As singletons, every consumer resolving either type from the same container gets the one
        // shared instance.
        container.AddSingleton<GroupPolicy>();
        container.AddSingleton<AppState>();
    }

    public Task Shutdown(Microsoft.Extensions.DependencyInjection.ServiceProvider container)
    {
        return Task.CompletedTask;
    }
}
