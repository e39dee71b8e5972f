using System.Threading.Tasks;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.Facades;
using Dornenor.Services;
using Dornenor.Services.CDP;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Providers
{
	/// <summary>
	/// Provides WebView2 services for the application.
	/// </summary>
	public class WebView2ServiceProvider : IServiceProvider
	{
		/// <summary>
		/// Boots the service provider. This method is a placeholder for any initialization logic.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Boot(ServiceProvider container) => Task.CompletedTask;

		/// <summary>
		/// Registers WebView2 services in the dependency injection container.
		/// </summary>
		/// <param name="container">The service collection to register the WebView2 services with.</param>
		public void Register(IServiceCollection container)
		{
			// Only the WebView2 service is shared; the facades and CDP helpers are transient,
			// giving each consumer its own instance.
			container.AddSingleton<WebView2Service>();
			container.AddTransient<DOM>();
			container.AddTransient<Runtime>();
			container.AddTransient<WebView2CDPFacade>();
			container.AddTransient<WebView2Facade>();
			container.AddTransient<WebView2RuntimeService>();
		}

		/// <summary>
		/// Shuts down the service provider. This method is a placeholder for any cleanup logic.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Shutdown(ServiceProvider container) => Task.CompletedTask;
	}
}
