using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Providers;
using Dornenor.Dispatchers;
using Dornenor.Services;
using CommunityToolkit.Mvvm.DependencyInjection;
using EcsClient;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Providers
{
	/// <summary>
	/// Provides the ECS service and configuration for the application.
	/// </summary>
	public class ECSServiceProvider : Contracts.Providers.IServiceProvider
	{
		/// <summary>
		/// Boots the service provider. This method is a placeholder for any initialization logic.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Boot(ServiceProvider container) => Task.CompletedTask;

		/// <summary>
		/// Registers the ECS service and related telemetry services in the dependency injection container.
		/// </summary>
		/// <param name="container">The service collection to register the ECS service and configuration with.</param>
		public void Register(IServiceCollection container)
		{
			// Registered as a singleton so the ECS client and any other consumer share one
			// telemetry host instance.
			container.AddSingleton<IEcsTelemetryHost, ECSTelemetryHost>();
			container.AddSingleton(
				(c) =>
				{
					// The factory runs lazily on first resolution, so every dependency here, and
					// the current user's settings, must be ready by then rather than at
					// registration time.
					var telemetryHost = c.GetRequiredService<IEcsTelemetryHost>();
					var ecsConfiguration = c.GetRequiredService<ECSConfiguration>();
					var dispatcher = c.GetRequiredService<Dispatcher>();
					// The user is read once when the service is first built; a later account
					// change does not update these query parameters.
					var user = UserSettings.Values.CurrentUser;

					// Each parameter is sent with the configuration request, so remote settings
					// can be targeted by tenant, channel, version, OS, account type and cloud;
					// missing SharePoint values are sent as empty strings rather than null.
					var queryParameters = new List<QueryParameter>
					{
						new("", "agents", AppConfiguration.ECSTenant),
						new("", "OSChannel", AppConfiguration.AppEnvironment.ToString()),
						new("", "AppVersion", AppConfiguration.AppVersion.ToString()),
						new("", "OSVersion", AppConfiguration.OSVersion),
						new("", "OSBranch", AppConfiguration.OSBranch),
						new("", "AccountType", user.Type.ToAccountType()),
						new("", "RolloutEnvironment", user.SharePointRolloutEnvironment ?? ""),
						new("", "Cloud", user.SharePointCloudEnvironment ?? ""),
					};

					var config = new ClientConfig(new UIVersion(AppConfiguration.AppVersion), new[]
					{
						AppConfiguration.ECSUrl
					}, Path.Combine(AppConfiguration.CacheFolder.Path, "ecs"), queryParameters, telemetryHost)
					{
						// Sets the token type the client uses when a user token is attached to
						// configuration requests.
						UserAuthTokenType = UserAuthTokenType.AuthCode
					};

					var ecsClient = new Client(config);

					return new Services.ECSService(dispatcher, ecsClient, ecsConfiguration);
				});
			// Registration order does not matter to the container; this only has to exist before
			// the ECS service factory first runs.
			container.AddSingleton<ECSConfiguration>();
		}

		/// <summary>
		/// Shuts down the service provider.
		/// </summary>
		/// <param name="container"></param>
		/// <returns></returns>
		public Task Shutdown(ServiceProvider container) => Task.CompletedTask;

		/// <summary>
		/// Telemetry events from the ECS client are accepted and dropped, so they never reach the
		/// application logger.
		/// </summary>
		private sealed class ECSTelemetryHost : IEcsTelemetryHost
		{
			public void LogEvent(string eventName, Action<ITelemetryEvent> addProperties)
			{
			}
		}
	}
}
