/*
 * Starts a TestApp, captures the messages that chosen message types are dispatched as, and
 * dispatches command-line, protocol and file activations to check what each becomes. Each test
 * disposes its app at the end.
 */
using System.Reflection;
using Dornenor.Config;
using Dornenor.Messages;
using Dornenor.Tests.Helpers;
using Xunit;

namespace Dornenor.Tests;

/// <summary>
/// Activations as App hands them to the dispatcher: command line, protocol and files.
/// </summary>
public class ActivationTests
{
    [Fact]
    public async Task CommandLineVerbsReachTheirMessages()
    {
        await using var app = await TestApp.Start();
        var files = app.Capture<FileActivated>();
        var protocols = app.Capture<ProtocolActivated>();
        var messages = app.Capture<MessageActivated>();

        // Two file arguments and --referrer give one FileActivated listing both paths, with the
        // alias "photos".
        await app.Dispatcher.Dispatch(new CommandLineActivated(["open", "a.mp4", "b.mp4", "--referrer", "photos"]));
        // The --session-id option is appended to the path's existing query, which gives
        // "/create?x=1&session-id=s1" under ConsumerAppUrl.
        await app.Dispatcher.Dispatch(new CommandLineActivated(["launch", "/create?x=1", "--session-id", "s1"]));
        await app.Dispatcher.Dispatch(new CommandLineActivated(["dispatch", """{"type":"x"}"""]));
        // A bare "open" adds no second FileActivated, which is why files stays single. It is
        // expected to log ParseCommandLineFailed.
        await app.Dispatcher.Dispatch(new CommandLineActivated(["open"]));

        var opened = Assert.Single(files);
        Assert.Equal(["a.mp4", "b.mp4"], opened.FileInfos.Select(file => file.Path));
        Assert.Equal("photos", opened.Referrer.Alias);
        var launched = protocols.First().TargetUri;
        Assert.Equal(new Uri(AppConfiguration.ConsumerAppUrl, "/create?x=1&session-id=s1"), launched);
        Assert.Equal("""{"type":"x"}""", Assert.Single(messages).Message);
        Assert.Equal("message", messages[0].Referrer.Alias);
        // The logger is flushed before Log.Entries is searched, so that the failure entry from the
        // bare "open" is there to find.
        await app.Get<Loggers.Logger>().Flush();
        Assert.Contains(app.Log.Entries, entry => entry.Obj is ParseCommandLineFailed);
    }

    [Fact]
    public async Task ProtocolFormsReachTheirMessagesAndAPlainPathNavigates()
    {
        await using var app = await TestApp.Start();
        var files = app.Capture<FileActivated>();
        var navigations = app.Capture<Navigate>();
        var newVideos = app.Capture<NewVideoActivated>();
        var messages = app.Capture<MessageActivated>();

        // Each repeated file parameter becomes one path, utm_source becomes the alias, and a
        // well-formed correlation-id is kept.
        await app.Dispatcher.Dispatch(new ProtocolActivated(new Uri("ms-dornenor:open?file=a.mp4&file=b.mp4&utm_source=photos&correlation-id=tul4NUsfs9Cl7mOf.1")));
        // This scheme's launch form becomes a Navigate to the uri parameter resolved against
        // ConsumerAppUrl.
        await app.Dispatcher.Dispatch(new ProtocolActivated(new Uri("com.dornenor.app:launch?uri=/create")));
        await app.Dispatcher.Dispatch(new ProtocolActivated(new Uri("ms-dornenor:new-video?utm_source=start")));
        await app.Dispatcher.Dispatch(new ProtocolActivated(new Uri("ms-dornenor:dispatch?message=hello")));
        // A path with no verb navigates with its whole query kept. "not-a-vector" fails the
        // correlation vector shape, so CorrelationId is null while utm_source still sets the
        // alias.
        await app.Dispatcher.Dispatch(new ProtocolActivated(new Uri("ms-dornenor:/projects/1?utm_source=mail&correlation-id=not-a-vector")));

        var opened = Assert.Single(files);
        Assert.Equal(["a.mp4", "b.mp4"], opened.FileInfos.Select(file => file.Path));
        Assert.Equal("tul4NUsfs9Cl7mOf.1", opened.Referrer.CorrelationId);
        Assert.Equal("start", Assert.Single(newVideos).Referrer.Alias);
        Assert.Equal("hello", Assert.Single(messages).Message);
        // Assert.Collection checks the order as well as the count: the launch navigation first,
        // then the plain path.
        Assert.Collection(navigations,
            launch => Assert.Equal(new Uri(AppConfiguration.ConsumerAppUrl, "/create").ToString(), launch.Payload.TargetUri),
            plain =>
            {
                Assert.Equal(new Uri(AppConfiguration.ConsumerAppUrl, "/projects/1?utm_source=mail&correlation-id=not-a-vector").ToString(), plain.Payload.TargetUri);
                Assert.Equal("mail", plain.Referrer.Alias);
                Assert.Null(plain.Referrer.CorrelationId);
            });
    }

    /// <summary>
    /// Files in Windows' path forms are the ones that become permitted; here they stay plain files.
    /// </summary>
    [Fact]
    public async Task FileActivationSelectsTheFilesToEditAndTheFirstLaunchSourceIsToldOnce()
    {
        await using var app = await TestApp.Start();
        // This clears AppConfiguration's private static launchSourceDetected field, so the launch
        // source counts as not yet told even if another test in this process already told it.
        typeof(AppConfiguration).GetField("launchSourceDetected", BindingFlags.Static | BindingFlags.NonPublic)!.SetValue(null, null);
        var selected = app.Capture<FilesSelectedToEdit>();
        var sources = app.Capture<LaunchSourceDetected>();

        await app.Dispatcher.Dispatch(new FileActivated("open", [Entities.FileInfo.Create("a.mp4")!], Entities.Referrer.Create(alias: "photos")));
        // The launch after a file activation should report the source once, with the method
        // "open_with" and the referrer taken from the file activation's alias "photos".
        await app.Dispatcher.Dispatch(new LaunchActivated());

        Assert.Equal(["a.mp4"], Assert.Single(selected).Payload!.FileInfos.Select(file => file.Path));
        var source = Assert.Single(sources).Payload.LaunchInfo;
        Assert.Equal("open_with", source.Method);
        Assert.Equal("photos", source.Referrer);
    }
}
