using System.Threading.Tasks;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.Services;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Providers
{
	/// <summary>
	/// Provides the window service for the application.
	/// </summary>
	public class WindowServiceProvider : IServiceProvider
	{
		/// <summary>
		/// Boots the service provider. This method is a placeholder for any initialization logic.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Boot(ServiceProvider container) => Task.CompletedTask;

		/// <summary>
		/// Registers the window service in the dependency injection container.
		/// </summary>
		/// <param name="container">The service collection to register the window service with.</param>
		public void Register(IServiceCollection container) => container.AddSingleton<WindowService>();

		/// <summary>
		/// Shuts down the service provider. This method is a placeholder for any cleanup logic.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Shutdown(ServiceProvider container) => Task.CompletedTask;
	}
}
