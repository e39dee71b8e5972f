/*
 * Drives the app's messaging through a started TestApp: JSON from the web app is deserialized and
 * dispatched, handlers reply, and the states the Logger records for each message show its path.
 * Replies to the web app are held while its status is unknown and are posted only once a session
 * is established, which SessionEstablishedWebApp reports. Capture registers an inline handler, so
 * messages are collected as they are dispatched.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Dispatchers.Strategies;
using Dornenor.Facades;
using Dornenor.Handlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Dornenor.Tests.Helpers;
using Windows.Services.Store;
using Xunit;

namespace Dornenor.Tests;

/// <summary>
/// The bridge to the web app: JSON in, handlers, replies queued by the web app's status.
/// </summary>
public class MessagingTests
{
    /// <summary>
    /// A launch of the app's own protocol, which the handler refuses with UriNotAllowed.
    /// </summary>
    private const string LaunchOwnProtocol = """{"type":"[Infrastructure] Launch Uri","payload":{"uri":"ms-dornenor:open","targetApp":""}}""";

    [Fact]
    public async Task WebAppMessageReachesItsHandlerAndTheReplyWaitsForTheWebApp()
    {
        await using var app = await TestApp.Start();
        var replies = app.Capture<LaunchUriFailed>();

        await app.Receive(LaunchOwnProtocol);
        // Flushing makes the Logger hand its queued entries to the recording strategy before they
        // are read.
        await app.Get<Logger>().Flush();

        var reply = Assert.Single(replies);
        Assert.Equal(nameof(LaunchUriError.UriNotAllowed), reply.Payload.Error);
        // Only entries that point at the reply's id count. Queued without Sent means the
        // WebAppDispatcher held the reply.
        var states = app.Log.Entries.Where(e => e.Context.ReferencedMessageId == reply.Id).Select(e => e.Context.State).ToArray();
        Assert.Contains(State.Queued, states);
        Assert.DoesNotContain(State.Sent, states);
    }

    [Fact]
    public async Task SessionEstablishedRunsItsHandlersInPriorityOrderAndAsksForTheWebAppStatusAgain()
    {
        await using var app = await TestApp.Start();
        // Leaves a held LaunchUriFailed reply, which the flush further down must report.
        await app.Receive(LaunchOwnProtocol);
        // Set beforehand, so the SessionEstablished handler clearing it can be seen.
        app.Get<AppState>().IsSignInScreenShown = true;

        await app.Receive("""{"type":"[Infrastructure] Web App Session Established"}""");
        await app.Get<Logger>().Flush();

        Assert.False(app.Get<AppState>().IsSignInScreenShown);
        var processing = app.Log.Entries.Where(e => e.Context.ReferencedMessageName == typeof(SessionEstablished).FullName).ToArray();
        var normal = processing.Single(e => e.Context.State == State.Processed && e.Context.Destination == typeof(SessionEstablishedHandler).FullName);
        var low = processing.Single(e => e.Context.State == State.Processing && e.Context.Destination == typeof(WebAppStatusUpdatedHandler).FullName);
        // The normal-priority handler has already finished when the low-priority one starts
        // processing.
        Assert.True(normal.Timestamp <= low.Timestamp);

        // Without WebView2 the web app reports no status, so the reply is still held.
        app.Get<WebAppDispatcher>().Flush();
        await app.Get<Logger>().Flush();
        Assert.Contains(app.Log.Entries, e => e.Context.State == State.Flushed && e.Context.ReferencedMessageName == typeof(LaunchUriFailed).FullName);
    }

    [Fact]
    public async Task RepliesDispatchedTogetherArePostedOnceEach()
    {
        await using var app = await TestApp.Start();
        var webApp = new SessionEstablishedWebApp(app);
        var dispatcher = new WebAppDispatcher(app.Serializer, app.Get<Logger>(), webApp);

        // Eight replies with distinct progress values are dispatched at once, so their sends
        // overlap.
        await Task.WhenAll(Enumerable.Range(0, 8).Select(i => dispatcher.Dispatch(new UpdateProgressChanged(StorePackageUpdateState.Downloading, i / 8.0), "test")));
        await TestApp.Eventually(() => webApp.Posted.Count >= 8);
        // A further 200 ms gives a reply that was posted twice time to show up in the count.
        await Task.Delay(200);

        // Distinct and total counts are both 8, so every reply was posted exactly once.
        Assert.Equal(8, webApp.Posted.Distinct().Count());
        Assert.Equal(8, webApp.Posted.Count);
    }

    /// <summary>
    /// The boundary of WebView2: a web app whose session is established, which takes its messages
    /// a little at a time.
    /// </summary>
    private sealed class SessionEstablishedWebApp(TestApp app) : WebView2Facade(app.Get<WebView2Service>(), app.Get<WebView2CDPFacade>())
    {
        public List<string> Posted { get; } = [];

        public override Task<bool> IsReady() => Task.FromResult(true);

        /// <summary>
        /// Answers any status query with the JSON string that the dispatcher reads as an
        /// established session.
        /// </summary>
        public override Task<string> ExecuteScriptAsync(string javaScript) => Task.FromResult("\"SessionEstablished\"");

        public override async Task PostWebMessageAsJson(string message)
        {
            // The delay keeps several posts in flight together, and the lock guards the list they
            // share.
            await Task.Delay(10);
            lock (Posted)
            {
                Posted.Add(message);
            }
        }
    }

    [Fact]
    public async Task InlineRegistrationStopsWhenItsActionIsCalled()
    {
        await using var app = await TestApp.Start();
        var received = 0;
        // Register returns the action that removes this handler again.
        var unsubscribe = app.Dispatcher.Register<UriLaunched>((_, _) => received++);

        await app.Dispatcher.Dispatch(new UriLaunched());
        unsubscribe();
        await app.Dispatcher.Dispatch(new UriLaunched());

        Assert.Equal(1, received);
    }
}
