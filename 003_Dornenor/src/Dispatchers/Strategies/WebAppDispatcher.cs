/*
 * Queues web-app messages by the status they must wait for, and posts them to the WebView2 page as
 * JSON once the web app reports that status. Dispatch enqueues a message and then tries a drain. A
 * drain asks GetWebAppStatus and empties each queue whose status has been reached, putting any
 * message that failed to post back at the front. The first WebView2 ready event also triggers a
 * drain, and Flush discards every queued message, logging each one as flushed.
 */
using System.Collections.Concurrent;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Facades;
using Dornenor.Loggers;
using Dornenor.Loggers.Entities;
using Dornenor.Messages;
using Dornenor.Serializers;

namespace Dornenor.Dispatchers.Strategies;

public partial class WebAppDispatcher : IDispatcherStrategy
{
    private bool Initialized = false;

    private readonly ConcurrentDictionary<DispatchAfterStatus, List<WebAppMessage>> QueuedMessages;

    private Serializer Serializer { get; }

    private Logger Logger { get; }

    private WebView2Facade WebView2 { get; }

    public WebAppDispatcher(
        Serializer serializer,
        Logger logger,
        WebView2Facade webView2
    )
    {
        Serializer = serializer;
        Logger = logger;
        WebView2 = webView2;

        QueuedMessages = new();
        // Every defined DispatchAfterStatus value gets a list up front, so the indexer lookups and
        // locks below find one.
        foreach (var status in Enum.GetValues<DispatchAfterStatus>())
        {
            QueuedMessages.AddOrUpdate(status, new List<WebAppMessage>(), (key, acc) =>
            {
                return acc;
            });
        }

        WebView2.OnWebView2Ready += OnWebView2Ready;
    }
    public async Task Dispatch(IDispatchable message, string source)
    {
        if (message is not IWebAppDispatchable dispatchable)
        {
            return;
        }

        Logger.Log(new DispatchableContext(message, State.Queuing, "WebApp", source, nameof(WebAppDispatcher)));
        lock (QueuedMessages[dispatchable.DispatchAfter])
        {
            QueuedMessages[dispatchable.DispatchAfter].Add(new WebAppMessage(source, dispatchable));
        }
        Logger.Log(new DispatchableContext(message, State.Queued, "WebApp", source, nameof(WebAppDispatcher)));

        await DispatchQueuedMessages().ConfigureAwait(false);
    }
    public async Task DispatchQueuedMessages()
    {
        var status = await GetWebAppStatus().ConfigureAwait(false);
        // At or below Uninitialized the drain stops early, and the messages stay queued.
        if (status <= WebAppStatus.Uninitialized)
        {
            Logger.Log(@"Web app has not been initialized.");
            return;
        }

        // The checks are independent, so a status that reaches both thresholds drains both queues.
        if (status >= WebAppStatus.Initialized)
        {
            // The per-status drain is async void, so it is not awaited, and this method can return
            // before posting ends.
            DispatchQueuedMessages(DispatchAfterStatus.Initialized);
        }

        if (status >= WebAppStatus.SessionEstablished)
        {
            DispatchQueuedMessages(DispatchAfterStatus.SessionEstablished);
        }
    }

    public void Register<TMessage>(Func<TMessage, IScopedDispatcher, Action, Task> handler, string source) where TMessage : IDispatchable
    {
        // no op
    }

    public Action Register<TMessage>(Func<TMessage, IScopedDispatcher, Task> handler, string source) where TMessage : IDispatchable
    {
        // no op
        return () => { };
    }

    public void Flush()
    {
        // Flushed messages are only logged, never posted.
        var queue = new List<WebAppMessage>();

        foreach (var status in Enum.GetValues<DispatchAfterStatus>())
        {
            lock (QueuedMessages[status])
            {
                queue.AddRange([.. QueuedMessages[status]]);
                QueuedMessages[status].Clear();
            }
        }

        foreach (var message in queue)
        {
            Logger.Log(new DispatchableContext(message.Message, State.Flushed, null, message.Source, nameof(WebAppDispatcher)));
        }
    }

    private async void OnWebView2Ready(object? sender, EventArgs e)
    {
        if (Initialized)
        {
            return;
        }

        // Initialized is set only after the drain returns, so ready events raised during the await
        // also drain.
        await DispatchQueuedMessages().ConfigureAwait(false);
        Initialized = true;
    }
    private async void DispatchQueuedMessages(DispatchAfterStatus status)
    {
        WebAppMessage[] messages;

        lock (QueuedMessages[status])
        {
            // The messages are taken out of the queue inside the lock, so a drain that overlaps
            // this one does not post them again.
            messages = [.. QueuedMessages[status]];
            QueuedMessages[status].Clear();
        }

        // Each result in posted lines up by index with messages, which the requeue filter relies
        // on.
        var posted = await Task.WhenAll(messages.Select(DispatchToWebApp)).ConfigureAwait(false);

        // Example: if A, B and C are taken and only A posts, then B and C are inserted at index 0,
        // ahead of anything queued during the posting.
        lock (QueuedMessages[status])
        {
            // Failed messages go back to the front of the queue for the next drain.
            QueuedMessages[status].InsertRange(0, messages.Where((_, i) => !posted[i]));
        }
    }
    private async Task<bool> DispatchToWebApp(WebAppMessage message)
    {
        // Serialization runs outside the try, so only a failed post is turned into false.
        var text = Serializer.Serialize(message.Message);
        try
        {
            Logger.Log(new DispatchableContext(message.Message, State.Sending, "WebApp", message.Source, nameof(WebAppDispatcher)));

            await WebView2.PostWebMessageAsJson(text).ConfigureAwait(false);

            Logger.Log(new DispatchableContext(message.Message, State.Sent, "WebApp", message.Source, nameof(WebAppDispatcher)));

            return true;
        }
        catch (Exception e)
        {
            // Any exception from posting is logged as a disposed WebView2 and reported as false.
            Logger.Log(new DisposedWebView2Detected(e));
        }

        return false;
    }

    /// <summary>
    /// Pairs a queued message with the source name used in its log entries.
    /// </summary>
    public class WebAppMessage(string source, IWebAppDispatchable message)
    {
        public IWebAppDispatchable Message { get; } = message;
        public string Source { get; } = source;
    }
}
