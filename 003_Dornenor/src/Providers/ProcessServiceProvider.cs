using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Processes;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.Processes;
using Microsoft.Extensions.DependencyInjection;

namespace Dornenor.Providers
{
	/// <summary>
	/// Provides the process service for the application.
	/// </summary>
	public class ProcessServiceProvider : IServiceProvider
	{
		/// <summary>
		/// Boots the service provider.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Boot(ServiceProvider container) => Task.CompletedTask;

		/// <summary>
		/// Registers the process service, either as a MainProcess or SubProcess, based on the application instance configuration.
		/// </summary>
		/// <param name="container">The service collection to register the process service with.</param>
		public void Register(IServiceCollection container)
		{
			// Only one IProcess implementation is registered, so resolving IProcess yields the
			// main process in the primary instance and the sub-process elsewhere.
			if (AppConfiguration.IsMainProcess.Value)
			{
				container.AddSingleton<IProcess, MainProcess>();
			}
			else
			{
				container.AddSingleton<IProcess, SubProcess>();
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
