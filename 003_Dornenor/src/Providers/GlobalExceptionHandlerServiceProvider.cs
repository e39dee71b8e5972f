using System.Threading.Tasks;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.ExceptionHandlers;
using Microsoft.Extensions.DependencyInjection;
using System.Runtime.Caching;

namespace Dornenor.Providers
{
	/// <summary>
	/// Provides the global exception handler service for the application.
	/// </summary>
	public class GlobalExceptionHandlerServiceProvider : IServiceProvider
	{
		/// <summary>
		/// Boots the service provider.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Boot(ServiceProvider container)
		{
			// Resolving here builds the handler with the shared memory cache registered below.
			var globalExceptionHandler = container.GetRequiredService<GlobalExceptionHandler>();
			globalExceptionHandler.Initialize();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Registers the global exception handler service and related cache in the dependency injection container.
		/// </summary>
		/// <param name="container">The service collection to register the global exception handler service with.</param>
		public void Register(IServiceCollection container)
		{
			// MemoryCache.Default is process-wide, so anything else using the default cache shares
			// these entries.
			container.AddSingleton<ObjectCache>(MemoryCache.Default);
			container.AddSingleton<GlobalExceptionHandler>();
		}

		/// <summary>
		/// Shuts down the service provider.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Shutdown(ServiceProvider container) => Task.CompletedTask;
	}
}
