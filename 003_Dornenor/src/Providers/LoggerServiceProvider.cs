/*
 * Sets up application logging in the dependency injection container. Register adds singletons for
 * the logger, its console and telemetry strategies, and one factory per telemetry audience. Boot
 * resolves those strategies and hands them to the loggers. Each of the four audience strategies
 * gets its own TelemetryService aimed at a collector endpoint with a namespace token, but all of
 * them feed the same OpenTelemetrySink singleton, which carries the PartAData fields. Shutdown
 * disposes the Logger.
 */
using System.Threading.Tasks;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Providers;
using IServiceProvider = Dornenor.Contracts.Providers.IServiceProvider;
using Dornenor.Loggers;
using Dornenor.Loggers.Entities;
using Dornenor.Loggers.Strategies.Console;
using Dornenor.Loggers.Strategies.UTel.Strategies;
using Dornenor.Loggers.Strategies.UTel;
using Dornenor.Config;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Unified.Telemetry.OpenTelemetry;
using Microsoft.Unified.Telemetry;

namespace Dornenor.Providers
{
	/// <summary>
	/// Provides logging services for the application.
	/// </summary>
	public class LoggerServiceProvider : IServiceProvider
	{
		/// <summary>
		/// Boots the logger service provider by initializing the logger with the configured log strategies.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public Task Boot(ServiceProvider container)
		{
			// Resolving each strategy runs its factory from Register the first time, so this is
			// where the TelemetryService instances and the shared sink are created.
			var consumerLogStrategy = container.GetRequiredService<ConsumerUTelLoggerStrategy>();
			var commercialLogStrategy = container.GetRequiredService<CommercialUTelLoggerStrategy>();
			var eudbLogStrategy = container.GetRequiredService<EUDBUTelLoggerStrategy>();
			var usgLogStrategy = container.GetRequiredService<USGUTelLoggerStrategy>();
			var utelLogger = container.GetRequiredService<UTelLogger>();

			// UTelLogger is initialized with its four audience strategies before Logger receives
			// it as one of its own strategies.
			utelLogger.Initialize(new UTelLoggerStrategy[] { consumerLogStrategy, commercialLogStrategy, eudbLogStrategy, usgLogStrategy });

			var logger = container.GetRequiredService<Logger>();
			// Logger gets two strategies: the console strategy and the UTel logger, which in turn
			// wraps the four audience strategies.
			logger.Initialize(new ILoggerStrategy[]
			{
				container.GetRequiredService<ConsoleLogger>(),
				utelLogger,
			});
			return Task.CompletedTask;
		}

		/// <summary>
		/// Registers the logger service and its strategies in the dependency injection container.
		/// </summary>
		/// <param name="container">The service collection to register the logger service with.</param>
		public void Register(IServiceCollection container)
		{
			// Register ARIA with unprefixed events
			TelemetryServiceConfiguration.EnforceOfficeNamespacePrefix = false;

			// PartAData is a singleton, so the fields stamped onto the sink come from one shared
			// instance.
			container.AddSingleton<PartAData>();
			container.AddSingleton<Logger>();
			container.AddSingleton<ConsoleLogger>();
			container.AddSingleton<UTelLogger>();
			container.AddSingleton<UTelLoggerStrategyFileLogger>();
			container.AddSingleton(
				(c) =>
				{

					// This factory is registered as a singleton, so one sink exists per container,
					// and every strategy factory below resolves and adds this same sink.
					var openTelemetrySink = new OpenTelemetrySink(new OpenTelemetrySinkConfiguration());
					var partA = c.GetRequiredService<PartAData>();
					// PartAData fields are added as persistent data fields on the sink once, when
					// the sink is created.
					openTelemetrySink.AddPersistentDataFields(partA.ToPersistentDataFieldCollection());
					return openTelemetrySink;
				});

			container.AddSingleton((c) =>
			{
				var openTelemetrySink = c.GetRequiredService<OpenTelemetrySink>();
				// The consumer strategy pairs the consumer token with the public collector
				// endpoint.
				var telemetryNamespace = new TelemetryNamespace(AppConfiguration.AriaNamespace, AppConfiguration.ConsumerAriaToken);
				var telemetryService = new TelemetryService(new TelemetryServiceConfiguration()
				{
					CollectorUrl = CollectorEndpoint.Public
				});
				telemetryService.AddSink(openTelemetrySink);
				// Every strategy shares the single UTelLoggerStrategyFileLogger registered above.
				var fileLogger = c.GetRequiredService<UTelLoggerStrategyFileLogger>();
				return new ConsumerUTelLoggerStrategy(telemetryService, telemetryNamespace, fileLogger);
			});

			container.AddSingleton((c) =>
			{
				var openTelemetrySink = c.GetRequiredService<OpenTelemetrySink>();
				var telemetryNamespace = new TelemetryNamespace(AppConfiguration.AriaNamespace, AppConfiguration.CommercialAriaToken);
				var telemetryService = new TelemetryService(new TelemetryServiceConfiguration()
				{
					CollectorUrl = CollectorEndpoint.Public
				});
				telemetryService.AddSink(openTelemetrySink);
				var fileLogger = c.GetRequiredService<UTelLoggerStrategyFileLogger>();
				return new CommercialUTelLoggerStrategy(telemetryService, telemetryNamespace, fileLogger);
			});

			container.AddSingleton((c) =>
			{
				var openTelemetrySink = c.GetRequiredService<OpenTelemetrySink>();
				// This strategy uses the commercial token, like the commercial strategy, but sends
				// to the EU collector endpoint instead of the public one.
				var telemetryNamespace = new TelemetryNamespace(AppConfiguration.AriaNamespace, AppConfiguration.CommercialAriaToken);
				var telemetryService = new TelemetryService(new TelemetryServiceConfiguration()
				{
					CollectorUrl = CollectorEndpoint.EU
				});
				telemetryService.AddSink(openTelemetrySink);
				var fileLogger = c.GetRequiredService<UTelLoggerStrategyFileLogger>();
				return new EUDBUTelLoggerStrategy(telemetryService, telemetryNamespace, fileLogger);
			});

			container.AddSingleton((c) =>
			{
				var openTelemetrySink = c.GetRequiredService<OpenTelemetrySink>();
				// The USG strategy pairs its own token with the US government collector endpoint.
				var telemetryNamespace = new TelemetryNamespace(AppConfiguration.AriaNamespace, AppConfiguration.USGAriaToken);
				var telemetryService = new TelemetryService(new TelemetryServiceConfiguration()
				{
					CollectorUrl = CollectorEndpoint.USGov
				});
				telemetryService.AddSink(openTelemetrySink);
				var fileLogger = c.GetRequiredService<UTelLoggerStrategyFileLogger>();
				return new USGUTelLoggerStrategy(telemetryService, telemetryNamespace, fileLogger);
			});
		}

		/// <summary>
		/// Shuts down the logger service.
		/// </summary>
		/// <param name="container">The service provider instance.</param>
		/// <returns></returns>
		public async Task Shutdown(ServiceProvider container)
		{
			// Only the Logger is disposed here; ConfigureAwait(false) lets the continuation run
			// without returning to the captured synchronization context.
			var logger = container.GetRequiredService<Logger>();
			await logger.DisposeAsync()
				.ConfigureAwait(false);
		}
	}
}
