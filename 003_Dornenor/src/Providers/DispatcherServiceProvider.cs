/*
 * Sets up dispatching in two phases: Register adds three dispatcher singletons, the aggregate
 * dispatcher, a transient scoped dispatcher and every handler type from the reflection registry,
 * and Boot then resolves them and passes the three to the aggregate through Initialize, so
 * Register must have run first.
 */
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Providers;
using Dornenor.Dispatchers;
using Dornenor.Dispatchers.Strategies;
using Dornenor.Foundation;
using Microsoft.Extensions.DependencyInjection;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;

namespace Dornenor.Providers;

public class DispatcherServiceProvider : IServiceProvider
{
    public Task Boot(Microsoft.Extensions.DependencyInjection.ServiceProvider container)
    {
        // GetRequiredService throws when a type was never registered, so a missing registration
        // fails here at boot.
        var inlineDispatcher = container.GetRequiredService<InlineDispatcher>();
        var internalDispatcher = container.GetRequiredService<InternalDispatcher>();
        var webAppDispatcher = container.GetRequiredService<WebAppDispatcher>();

        var dispatcher = container.GetRequiredService<Dispatcher>();

        dispatcher.Initialize(
            [
                inlineDispatcher,
                internalDispatcher,
                webAppDispatcher,
            ]
        );

        return Task.CompletedTask;
    }

    public void Register(Microsoft.Extensions.DependencyInjection.IServiceCollection container)
    {
        container.AddSingleton<InlineDispatcher>();
        container.AddSingleton<InternalDispatcher>();
        container.AddSingleton<WebAppDispatcher>();

        container.AddSingleton<Dispatcher>();

        container.AddTransient<IScopedDispatcher, ScopedDispatcher>();

        // Flattens each group of handler types into one sequence, and a type listed under several
        // keys is added once per listing.
        var allHandlerTypes = ReflectionRegistry.AllHandlerTypes.Values.SelectMany(types => types);

        foreach (var handlerType in allHandlerTypes)
        {
            container.AddTransient(handlerType);
        }
    }

    public Task Shutdown(Microsoft.Extensions.DependencyInjection.ServiceProvider container)
    {
        return Task.CompletedTask;
    }
}
