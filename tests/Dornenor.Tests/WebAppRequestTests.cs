using Dornenor.Config;
using Dornenor.Contracts.Entities;
using Dornenor.Entities;
using Dornenor.Messages;
using Dornenor.Tests.Helpers;
using Microsoft.Identity.Client;
using Xunit;

namespace Dornenor.Tests;

/// <summary>
/// Requests of the web app, from their JSON to the reply.
/// </summary>
public class WebAppRequestTests
{
    private static string LaunchUri(string uri) => $$$"""{"type":"[Infrastructure] Launch Uri","payload":{"uri":"{{{uri}}}","targetApp":""}}""";

    /// <summary>
    /// A URI that passes the allow-list goes on to Windows' launcher; a scheme with a permitted
    /// prefix stops before it, for want of a target app. The app's own schemes are in
    /// MessagingTests.
    /// </summary>
    [Fact]
    public async Task LaunchUriChecksTheUriAgainstTheAllowList()
    {
        await using var app = await TestApp.Start();
        var failures = app.Capture<LaunchUriFailed>();

        await app.Receive(LaunchUri("relative/path"));
        await app.Receive(LaunchUri("file:///c:/windows"));
        await app.Receive(LaunchUri("ms-settings:privacy"));

        Assert.Equal(
            [nameof(LaunchUriError.InvalidUri), nameof(LaunchUriError.UriNotAllowed), nameof(LaunchUriError.PackageFamilyNameRequired)],
            failures.Select(failure => failure.Payload.Error));
    }

    /// <summary>
    /// The sign-in client is built with the client id a real install fills in.
    /// </summary>
    [Fact]
    public async Task DelegatedTokenWhileNobodyIsSignedInFailsAndTheReplyWaitsForTheWebApp()
    {
        using var clientId = TestApp.Setting("AAD_CLIENT_ID", "00000000-0000-0000-0000-000000000001");
        await using var app = await TestApp.Start();
        var failures = app.Capture<AcquireDelegatedTokenFailed>();

        await app.Receive("""{"type":"[Auth] Acquire Delegated token","payload":{"id":"request-1","scopes":["files.read"]}}""");
        await app.Get<Loggers.Logger>().Flush();

        var failure = Assert.Single(failures);
        Assert.Equal("request-1", failure.Payload.MessageId);
        Assert.Contains(app.Log.Entries, e => e.Context.ReferencedMessageId == failure.Id && e.Context.State == Contracts.Dispatchers.State.Queued);

        // The canceled reply, whose "retryable" has no setter, reads back as it was written.
        var canceled = app.Serializer.Serialize(new AcquireDelegatedTokenCanceled("request-1", null!));
        Assert.Equal("request-1", Assert.IsType<AcquireDelegatedTokenCanceled>(app.Serializer.Deserialize<Contracts.Dispatchers.IDispatchable>(canceled)).Payload.MessageId);
    }

    [Fact]
    public async Task DevToolIsRejectedInProduction()
    {
        using var production = TestApp.Setting("APP_ENV", "Production");
        await using var app = await TestApp.Start();
        var rejected = app.Capture<LaunchDevToolRejected>();

        await app.Receive("""{"type":"[Infrastructure] Launch Dornenor DevTool"}""");

        Assert.Single(rejected);
    }

    /// <summary>
    /// Only local and network paths in Windows' form can be permitted, so here every path ends
    /// before the permission check.
    /// </summary>
    [Fact]
    public async Task LoadFileOfAPathThatIsNoFileSystemPathFails()
    {
        await using var app = await TestApp.Start();
        var failures = app.Capture<LoadFileFailed>();

        await app.Receive("""{"type":"[Asset] Load File","payload":{"id":"input-1","path":"videos/a.mp4"}}""");

        var failure = Assert.Single(failures);
        Assert.Equal("PATH_NOT_SUPPORTED", failure.Payload.Error);
    }

    [Fact]
    public async Task SignOutIsRejectedForNobodyAndClearsTheSignedInUser()
    {
        await using var app = await TestApp.Start();
        var rejected = app.Capture<SignOutRejected>();
        var signedOut = app.Capture<SignedOut>();
        var pages = app.Capture<NavigateToPage>();

        await app.Receive("""{"type":"[Auth] Sign Out"}""");
        UserSettings.Values.CurrentUser = new User(new AccountId("oid.tid", "oid", AppConfiguration.AzureActiveDirectoryMSATenantId), null!, UserType.Consumer);
        await app.Receive("""{"type":"[Auth] Sign Out"}""");

        Assert.Single(rejected);
        Assert.Single(signedOut);
        Assert.Equal(UserType.None, UserSettings.Values.CurrentUser.Type);
        Assert.IsType<ViewModels.RouteKeys.SignOutRouteKey>(Assert.Single(pages).RouteKey);
    }

    /// <summary>
    /// Without a ready WebView2 the web app can't object, so closing goes ahead.
    /// </summary>
    [Fact]
    public async Task CloseApplicationGoesAheadWhenTheWebAppCannotObject()
    {
        await using var app = await TestApp.Start();
        var initiated = app.Capture<CloseApplicationInitiated>();
        var suspended = app.Capture<CloseApplicationSuspended>();

        await app.Receive("""{"type":"[Infrastructure] Close Application"}""");

        Assert.Single(initiated);
        Assert.Empty(suspended);
    }
}
