using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.Loggers;
using Dornenor.Services;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using Microsoft.Identity.Client.Broker;

namespace Dornenor.Providers
{
	/// <summary>
	/// Provides the MSAL authentication service for the application.
	/// </summary>
	public class MSALServiceProvider : IServiceProvider
	{
		/// <summary>
		/// Boots the service provider.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Boot(ServiceProvider container) => Task.CompletedTask;

		/// <summary>
		/// Registers the MSAL authentication service and related configuration in the dependency injection container.
		/// </summary>
		/// <param name="container">The service collection to register the MSAL authentication service with.</param>
		public void Register(IServiceCollection container)
		{
			// Three client applications share one client ID and differ only in authority, letting
			// the auth service pick common, consumer-only or organization-only sign-in.
			container.AddSingleton((c) =>
			{
				var logger = c.GetRequiredService<Logger>();
				var window = c.GetRequiredService<WindowService>();
				var ecsConfiguration = c.GetRequiredService<ECSConfiguration>();
				var groupPolicy = c.GetRequiredService<GroupPolicy>();

				// The second argument to WithAuthority turns on authority validation.
				var publicClientApplicationCommon = PublicClientApplicationBuilder
					.Create(AppConfiguration.AzureActiveDirectoryClientId)
					.WithAuthority(AppConfiguration.AzureActiveDirectoryCommonAuthority, true)
					.WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows)
					{
						ListOperatingSystemAccounts = true
					})
					.Build();

				var publicClientApplicationConsumers = PublicClientApplicationBuilder
					.Create(AppConfiguration.AzureActiveDirectoryClientId)
					.WithAuthority(AppConfiguration.AzureActiveDirectoryConsumersAuthority, true)
					.WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows)
					{
						ListOperatingSystemAccounts = true
					})
					.Build();

				var publicClientApplicationOrganizations = PublicClientApplicationBuilder
					.Create(AppConfiguration.AzureActiveDirectoryClientId)
					.WithAuthority(AppConfiguration.AzureActiveDirectoryOrganizationsAuthority, true)
					.WithBroker(new BrokerOptions(BrokerOptions.OperatingSystems.Windows)
					{
						ListOperatingSystemAccounts = true
					})
					.Build();

				// The window service is passed in because broker prompts need a parent window to
				// attach to.
				return new MicrosoftAuthService(logger, window, ecsConfiguration, groupPolicy, publicClientApplicationCommon, publicClientApplicationConsumers, publicClientApplicationOrganizations);
			});
		}

		/// <summary>
		/// Shuts down the service provider.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Shutdown(ServiceProvider container) => Task.CompletedTask;
	}
}
