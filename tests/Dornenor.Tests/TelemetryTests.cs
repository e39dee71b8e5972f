/*
 * Tests telemetry with the Logger's own providers booted, reading the serialized events collected
 * by OpenTelemetrySink. It also tests feature flags fetched by an ECSService from local endpoints.
 * Events flushes the Logger and filters the sink's output by event name under the AriaNamespace.
 * The collector an event reaches follows the signed-in user's type, and events are sent only once
 * metered-connection usage is allowed in UserSettings. ConfigServer answers every request with one
 * JSON document, and a TcpListener that never replies drives the timeout path.
 */
using System.Net;
using System.Net.Sockets;
using Dornenor.Config;
using Dornenor.Contracts.Entities;
using Dornenor.Dispatchers;
using Dornenor.Entities;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.Tests.Helpers;
using Dornenor.ViewModels;
using Dornenor.ViewModels.RouteKeys;
using Dornenor.ViewModels.States;
using EcsClient;
using Microsoft.Identity.Client;
using Microsoft.Unified.Telemetry.OpenTelemetry;
using Xunit;

namespace Dornenor.Tests;

/// <summary>
/// Telemetry through the Logger and its UTel strategies, and feature flags through ECSService.
/// </summary>
public class TelemetryTests
{
    /// <summary>
    /// Consumer users get the MSA tenant id, which shows up as the MSACID identity space. Others
    /// get the tenant "tid", and the SharePoint hostname is null.
    /// </summary>
    private static User SignedIn(UserType type) =>
        new(new AccountId("oid.tid", "oid", type.HasFlag(UserType.Consumer) ? AppConfiguration.AzureActiveDirectoryMSATenantId : "tid"), null!, type);

    private static async Task<string[]> Events(TestApp app, string name)
    {
        await app.Get<Logger>().Flush();
        // Matches on the name field inside the serialized event, for example AriaNamespace
        // followed by ".UriLaunched".
        return [.. app.Get<OpenTelemetrySink>().Events.Where(e => e.Contains($"\"name\":\"{AppConfiguration.AriaNamespace}.{name}\""))];
    }

    [Fact]
    public async Task EventGoesToTheStrategyOfTheUsersRegionOnceConsentAllowsIt()
    {
        await using var app = await TestApp.Start(telemetry: true);
        UserSettings.Values.IsMeteredConnectionUsageAllowed = false;
        UserSettings.Values.CurrentUser = SignedIn(UserType.Commercial | UserType.EUDB);

        app.Get<Logger>().Log(new UriLaunched());
        // Consent is off, so nothing has reached the sink yet.
        Assert.Empty(await Events(app, nameof(UriLaunched)));

        UserSettings.Values.IsMeteredConnectionUsageAllowed = true;
        UserSettings.Values.CurrentUser = SignedIn(UserType.Consumer);
        app.Get<Logger>().Log(new UriLaunched());

        // Two events: the first, logged for the EU user, is released once consent is on and goes
        // to the EU collector, and the second goes to Public.
        var events = await Events(app, nameof(UriLaunched));
        Assert.Equal(2, events.Length);
        Assert.Contains(events, e => e.Contains("\"collector\":\"EU\""));
        Assert.Contains(events, e => e.Contains("\"collector\":\"Public\"") && e.Contains("\"User.PrimaryIdentitySpace\":\"MSACID\""));
        Assert.All(events, e => Assert.Contains("\"Message.Data.ClassName\":\"UriLaunched\"", e));
        Assert.All(events, e => Assert.Contains("\"Session.Id\":", e));
    }

    [Fact]
    public async Task EventWhileNobodyIsSignedInGoesToTheCommercialStrategy()
    {
        await using var app = await TestApp.Start(telemetry: true);
        UserSettings.Values.IsMeteredConnectionUsageAllowed = true;
        // A default User has type None, and it is routed like a commercial user.
        UserSettings.Values.CurrentUser = new User();

        app.Get<Logger>().Log(new UriLaunched());

        Assert.Contains("\"collector\":\"Public\"", Assert.Single(await Events(app, nameof(UriLaunched))));
        // The flags enum serializes as an array of names, so a user with no type is written as
        // ["None"].
        Assert.Equal("""["None"]""", app.Serializer.Serialize((object)UserSettings.Values.CurrentUser.Type));
    }

    [Fact]
    public async Task DispatchLeavesItsLogHistoryAndAnExceptionItsAstrayHistory()
    {
        await using var app = await TestApp.Start(telemetry: true);
        UserSettings.Values.IsMeteredConnectionUsageAllowed = true;
        UserSettings.Values.CurrentUser = SignedIn(UserType.Consumer);

        // Dispatching writes its history states to the Logger, Dispatched among them.
        await app.Dispatcher.Dispatch(new UriLaunched());
        app.Get<Logger>().Log(new InvalidOperationException("boom"));
        // A plain string is logged as a Checkpoint, with the string as its description.
        app.Get<Logger>().Log("Launching application");

        var histories = await Events(app, nameof(LogHistory));
        Assert.Contains(histories, e => e.Contains("\"Message.Data.State\":\"Dispatched\"") && e.Contains(typeof(UriLaunched).FullName!));
        Assert.Contains(await Events(app, nameof(AstrayHistory)), e => e.Contains("\"Message.Data.Exception.ClassName\":\"InvalidOperationException\""));
        Assert.Contains(await Events(app, nameof(Checkpoint)), e => e.Contains("\"Message.Data.Description\":\"Launching application\""));
        // Each record has an id of its own.
        Assert.DoesNotContain(histories, e => e.Contains($"\"Message.Data.Id\":\"{Guid.Empty}\""));
    }

    [Fact]
    public async Task RefreshReadsTheFlagsServedHereAndTheAppGatesOnThem()
    {
        await using var app = await TestApp.Start();
        // With three dollar signs only triple braces interpolate, so the JSON's own braces stay
        // literal. The document is keyed by the ECS tenant, and 999.0 is above the running
        // version.
        using var server = new ConfigServer($$$"""{"{{{AppConfiguration.ECSTenant}}}": {"gwy__windows_app_min_version": "999.0", "ks_multi__disable_commercial": true}}""");
        // This ECSService has its own temporary cache but shares the container's ECSConfiguration.
        // That is why the refreshed message carries the same instance.
        using var ecs = Ecs(app, server.Url);
        var refreshed = app.Capture<FeatureFlagsRefreshed>();

        // With a 5000 ms timeout, true means the flags were fetched and applied.
        Assert.True(await ecs.Refresh(5000));
        await TestApp.Eventually(() => refreshed.Count > 0);

        var flags = app.Get<ECSConfiguration>();
        Assert.Equal(new Version(999, 0), flags.MinVersion);
        Assert.True(flags.DisableCommercial);
        Assert.Same(flags, Assert.Single(refreshed).FeatureFlags);

        var pages = app.Capture<NavigateToPage>();
        var checker = app.Get<AppUpdateCheckerViewModel>();
        checker.SetScope(new NavigateToPage(new AppUpdateRouteKey()));
        // The minimum of 999.0 is above the app version, so the checker hands on to a pending
        // update.
        Assert.False(checker.Prepare(new AppUpdateCheckerRouteKey(), new AppUpdateRetryState()));
        await TestApp.Eventually(() => pages.Count > 0);
        Assert.IsType<AppUpdatePendingRouteKey>(Assert.IsType<AppUpdateRouteKey>(Assert.Single(pages).RouteKey).Child);
    }

    /// <summary>
    /// The retry signs the client out first, while no configuration was ever cached.
    /// </summary>
    [Fact]
    public async Task RefreshWithoutAnAnswerTimesOutAndCanBeRetried()
    {
        await using var app = await TestApp.Start();
        // Port 0 lets the OS pick a free port. The listener accepts connections but never answers,
        // so each request waits out its timeout.
        using var silent = new TcpListener(IPAddress.Loopback, 0);
        silent.Start();
        using var ecs = Ecs(app, $"http://127.0.0.1:{((IPEndPoint)silent.LocalEndpoint).Port}/config");
        var timedOut = app.Capture<RefreshFeatureFlagsTimedOut>();

        Assert.False(await ecs.Refresh(300));
        // Each refresh times out on its own and sends its own RefreshFeatureFlagsTimedOut, giving
        // two.
        Assert.False(await ecs.Refresh(300));

        await TestApp.Eventually(() => timedOut.Count == 2);
        Assert.Equal(2, timedOut.Count);
    }

    private static ECSService Ecs(TestApp app, string url) => TestApp.Ecs(app.Container, new Uri(url));

    /// <summary>
    /// Serves one configuration on 127.0.0.1.
    /// </summary>
    private sealed class ConfigServer : IDisposable
    {
        private readonly HttpListener listener = new();

        public string Url { get; }

        public ConfigServer(string json)
        {
            var port = FreePort();
            // HttpListener prefixes must end in a slash.
            Url = $"http://127.0.0.1:{port}/config/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background loop answers every request with the same body while the listener runs.
            _ = Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    var body = System.Text.Encoding.UTF8.GetBytes(json);
                    context.Response.ContentType = "application/json";
                    await context.Response.OutputStream.WriteAsync(body);
                    context.Response.Close();
                }
            });
        }

        private static int FreePort()
        {
            // Binding port 0 lets the OS choose a port, and disposing the probe frees it for the
            // HttpListener.
            using var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            return ((IPEndPoint)probe.LocalEndpoint).Port;
        }

        /// <summary>
        /// Closing stops the listener that the serving loop checks.
        /// </summary>
        public void Dispose() => listener.Close();
    }
}
