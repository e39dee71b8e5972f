using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Loggers.Entities;
using Dornenor.Providers;
using Dornenor.Serializers;
using Dornenor.Services;
using EcsClient;
using Dornenor.Views;
using Microsoft.Extensions.DependencyInjection;
using System.Configuration;
using System.Reflection;
using System.Runtime.CompilerServices;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Dornenor.Tests.Helpers;

/// <summary>
/// The app's container as Program builds it for the main process. The providers whose Boot needs
/// Windows (the telemetry strategies read the registry, the settings live in the package folder,
/// the crash handler shows a message box) are left unbooted, the WinUI application is a bare
/// instance that is never started: the settings are read from a file of
/// the test's, and the Logger writes to a strategy that records what reaches it.
/// </summary>
internal sealed class TestApp : IAsyncDisposable
{
    public ServiceProvider Container { get; }

    public RecordingLoggerStrategy Log { get; } = new();

    public string SettingsFile { get; } = Path.Combine(Path.GetTempPath(), $"dornenor-settings-{Guid.NewGuid()}.json");

    public Dispatcher Dispatcher => Get<Dispatcher>();

    public Serializer Serializer => Get<Serializer>();

    private TestApp(ServiceProvider container) => Container = container;

    /// <summary>
    /// With telemetry, the Logger's own providers boot too, on a PartAData whose device part is
    /// left unread (it reads the WebView2 version from the registry).
    /// </summary>
    public static async Task<TestApp> Start(bool telemetry = false)
    {
        AppConfiguration.IsMainProcess = true;
        var providers = ServiceProviderConfiguration.Essential.Concat(ServiceProviderConfiguration.Full).ToArray();
        var services = new ServiceCollection();
        foreach (var provider in providers)
        {
            provider.Register(services);
        }
        services.AddSingleton(PartADataWithoutRegistry());
        // The WinUI application only exists inside Application.Start; handlers only hand it on.
        services.AddSingleton((App)RuntimeHelpers.GetUninitializedObject(typeof(App)));
        // The ECS client keeps its cache in the package's cache folder; here in a temporary one.
        services.AddSingleton(c => Ecs(c, AppConfiguration.ECSUrl));

        var app = new TestApp(services.BuildServiceProvider());
        await UserSettings.Init(app.Serializer, app.Get<Logger>(), app.SettingsFile);
        foreach (var provider in providers.Where(p => p is not (UserSettingsServiceProvider or GlobalExceptionHandlerServiceProvider)
            && (telemetry || p is not LoggerServiceProvider)))
        {
            await provider.Boot(app.Container);
        }

        if (!telemetry)
        {
            app.Get<Logger>().Initialize([app.Log]);
        }
        return app;
    }

    public static ECSService Ecs(IServiceProvider container, Uri url) => new(
        container.GetRequiredService<Dispatcher>(),
        new Client(new ClientConfig(new UIVersion(AppConfiguration.AppVersion), [url], Path.Combine(Path.GetTempPath(), $"dornenor-ecs-{Guid.NewGuid()}"), [], container.GetRequiredService<IEcsTelemetryHost>())),
        container.GetRequiredService<ECSConfiguration>());

    private static PartAData PartADataWithoutRegistry()
    {
        var partA = (PartAData)RuntimeHelpers.GetUninitializedObject(typeof(PartAData));
        foreach (var property in new[] { "App", "Session", "Release" })
        {
            var field = typeof(PartAData).GetField($"<{property}>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!;
            field.SetValue(partA, Activator.CreateInstance(field.FieldType, nonPublic: true));
        }
        typeof(PartAData).GetField("<Device>k__BackingField", BindingFlags.Instance | BindingFlags.NonPublic)!
            .SetValue(partA, RuntimeHelpers.GetUninitializedObject(typeof(PartAData.DeviceInfo)));
        return partA;
    }

    public T Get<T>() where T : notnull => Container.GetRequiredService<T>();

    /// <summary>
    /// Sets an app setting in the test host's copy of App.config, as a real install would have it,
    /// until the result is disposed.
    /// </summary>
    public static IDisposable Setting(string key, string value)
    {
        var old = ConfigurationManager.AppSettings[key]!;
        Write(key, value);
        return new Restore(() => Write(key, old));

        static void Write(string key, string value)
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings[key].Value = value;
            configuration.Save();
            ConfigurationManager.RefreshSection("appSettings");
        }
    }

    private sealed class Restore(Action restore) : IDisposable
    {
        public void Dispose() => restore();
    }

    /// <summary>
    /// Waits a little for what an async void handler finishes after the awaited call returns.
    /// </summary>
    public static async Task Eventually(Func<bool> condition)
    {
        for (var i = 0; i < 50 && !condition(); i++)
        {
            await Task.Delay(20);
        }
    }

    /// <summary>
    /// A message from the web app, read as MainViewModel reads it.
    /// </summary>
    public Task Receive(string json) => Dispatcher.Dispatch(Serializer.Deserialize<IDispatchable>(json)!);

    /// <summary>
    /// Collects every message of type T that is dispatched from now on.
    /// </summary>
    public List<T> Capture<T>() where T : IDispatchable
    {
        var captured = new List<T>();
        Dispatcher.Register<T>((message, _) =>
        {
            lock (captured)
            {
                captured.Add(message);
            }
        });
        return captured;
    }

    public async ValueTask DisposeAsync()
    {
        await Get<Logger>().Flush();
        await Container.DisposeAsync();
        File.Delete(SettingsFile);
    }
}

/// <summary>
/// Records what the Logger hands to its strategies.
/// </summary>
internal sealed class RecordingLoggerStrategy : ILoggerStrategy
{
    private readonly List<(IDispatchable? Obj, IDispatchableContext Context, DateTime Timestamp)> entries = [];

    public bool Enabled => true;

    public IReadOnlyList<(IDispatchable? Obj, IDispatchableContext Context, DateTime Timestamp)> Entries
    {
        get
        {
            lock (entries)
            {
                return [.. entries];
            }
        }
    }

    public void Log(ITelemetryEventMetadata metadata, IDispatchable obj, IDispatchableContext context, IUser user, DateTime timestamp)
    {
        lock (entries)
        {
            entries.Add((obj, context, timestamp));
        }
    }

    public void Log(IDispatchableContext context, IUser user, DateTime timestamp)
    {
        lock (entries)
        {
            entries.Add((null, context, timestamp));
        }
    }

    public void Dispose()
    {
    }
}
