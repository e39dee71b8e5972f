using System.Threading.Tasks;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.Foundation;
using Dornenor.ViewModels;
using Dornenor.Views;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Providers
{
	/// <summary>
	/// Provides the view services for the application, including routes and view models.
	/// </summary>
	public class ViewServiceProvider : IServiceProvider
	{
		/// <summary>
		/// Boots the service provider.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Boot(ServiceProvider container) => Task.CompletedTask;

		/// <summary>
		/// Registers the view services in the dependency injection container.
		/// </summary>
		/// <param name="container">The service collection to register the view services with.</param>
		public void Register(IServiceCollection container)
		{
			container.AddSingleton<App>();
			container.AddSingleton<MainWindow>();
			container.AddSingleton<RouterViewModel>();
			container.AddSingleton<Router>();

			// Every route type found by reflection is registered under its own concrete type, so
			// routes are resolved by type.
			foreach (var (t, attribute) in ReflectionRegistry.AllRouteTypes.Values)
			{
				switch (attribute.InstanceType)
				{
					// Singleton routes keep one instance, and so one state, for the application's
					// life.
					case ViewModels.Attributes.InstanceType.Singleton:
						container.AddSingleton(t);
						break;
					// Any other instance type falls back to transient, creating a new view for
					// each resolution.
					default:
						container.AddTransient(t);
						break;
				}
			}
		}

		/// <summary>
		/// Shuts down the service provider.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Shutdown(ServiceProvider container) => Task.CompletedTask;
	}
}
