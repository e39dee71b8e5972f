using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.Serializers;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Providers
{
	/// <summary>
	/// Provides the user settings service for the application.
	/// </summary>
	public class UserSettingsServiceProvider : IServiceProvider
	{
		/// <summary>
		/// Boots the service provider.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public async Task Boot(ServiceProvider container)
		{
			var serializer = container.GetRequiredService<Serializer>();
			var logger = container.GetRequiredService<Loggers.Logger>();
			// Settings are loaded during boot, so anything that reads UserSettings.Values while
			// the container is built, such as the ECS factory, depends on this boot having
			// finished first.
			await UserSettings.Init(serializer, logger)
				.ConfigureAwait(false);
		}

		/// <summary>
		/// Registers the user settings service in the dependency injection container.
		/// </summary>
		/// <param name="container">The service collection to register the user settings service with.</param>
		public void Register(IServiceCollection container)
		{
		}

		/// <summary>
		/// Shuts down the service provider and saves the user settings.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public async Task Shutdown(ServiceProvider container)
		{
			// Persists whatever settings changed during the session; nothing is saved if shutdown
			// is skipped.
			await UserSettings.Save()
				.ConfigureAwait(false);
		}
	}
}
