/*
 * Wraps messages, exceptions and plain strings as dispatchable objects with a source context and
 * fans them out to the logger strategies passed to Initialize. Event metadata comes from the
 * message type's EventAttribute, or a fallback when the type has none. User and timestamp are
 * captured on the calling thread. Each call then starts its own background thread that passes the
 * record to every enabled strategy. Those threads are tracked so Flush and DisposeAsync can wait
 * for them before the strategies are disposed.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Dornenor.Loggers;

public class Logger : IAsyncDisposable, IDisposable
{
    /// <summary>
    /// Empty until Initialize runs. Background threads read this property when they execute, not
    /// when Log was called.
    /// </summary>
    private IEnumerable<ILoggerStrategy> LoggerStrategies { get; set; } = [];
    private readonly List<Thread> BackgroundThreads = [];
    private bool Disposed;

    public void Initialize(IEnumerable<ILoggerStrategy> strategies)
    {
        LoggerStrategies = strategies;
    }

    public void Log(
        IDispatchable obj,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string fileName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        Log(obj, new Entities.DispatchableContext(obj, ToSource(memberName, fileName, lineNumber)));
    }

    public void Log(
        Exception exception,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string fileName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        // Exceptions are wrapped in an Astray message so they take the same path as any other
        // dispatchable.
        var astray = new Messages.Astray(exception);
        Log(astray, new Entities.DispatchableContext(astray, ToSource(memberName, fileName, lineNumber)));
    }

    public void Log(string message,
        [CallerMemberName] string memberName = "",
        [CallerFilePath] string fileName = "",
        [CallerLineNumber] int lineNumber = 0)
    {
        var checkpoint = new Messages.Checkpoint(message);
        Log(checkpoint, new Entities.DispatchableContext(checkpoint, ToSource(memberName, fileName, lineNumber)));
    }

    public void Log(IDispatchable obj, IDispatchableContext context)
    {
        // Null messages are dropped without logging anything.
        if (obj is null)
        {
            return;
        }

        // The fallback metadata lets untagged message types still be logged. Their description
        // names the runtime type, for example "Unknown event Foo".
        var metadata = obj.GetType().GetCustomAttribute<EventAttribute>()
            ?? new EventAttribute(
                description: $"Unknown event {obj.GetType().Name}",
                diagnosticLevel: DiagnosticLevel.Unknown,
                dataClassification: DataClassification.NotSet,
                eventType: EventType.ApplicationLogic);
        Log(metadata, obj, context);
    }

    public void Log(ITelemetryEventMetadata metadata, IDispatchable obj, IDispatchableContext context)
    {
        // Captured before the thread starts, so the record reflects the call time and user rather
        // than when the thread happens to run.
        var user = UserSettings.Values.CurrentUser;
        var timestamp = DateTime.UtcNow;

        RunInBackground(() =>
        {
            foreach (var strategy in LoggerStrategies)
            {
                if (strategy.Enabled)
                {
                    strategy.Log(metadata, obj, context, user, timestamp);
                }
            }
        });
    }

    public void Log(IDispatchableContext context)
    {
        var user = UserSettings.Values.CurrentUser;
        var timestamp = DateTime.UtcNow;

        RunInBackground(() =>
        {
            foreach (var strategy in LoggerStrategies)
            {
                if (strategy.Enabled)
                {
                    strategy.Log(context, user, timestamp);
                }
            }
        });
    }

    private void RunInBackground(Action run)
    {
        // The culture is fixed to en-US so values that strategies format on this thread do not
        // depend on the user's locale.
        var thread = new Thread(() => run())
        {
            IsBackground = true,
            CurrentUICulture = new CultureInfo("en-US"),
            CurrentCulture = new CultureInfo("en-US")
        };

        lock (BackgroundThreads)
        {
            // Threads are kept so that a flush can join them; finished ones are dropped.
            BackgroundThreads.RemoveAll(running => running.ThreadState.HasFlag(ThreadState.Stopped));
            BackgroundThreads.Add(thread);
        }

        thread.Start();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (Disposed)
        {
            return;
        }

        // Dispose does not wait for background threads. Only DisposeAsync joins them before the
        // strategies are disposed.
        if (disposing)
        {
            foreach (var strategy in LoggerStrategies)
            {
                strategy.Dispose();
            }
        }

        Disposed = true;
    }

    protected virtual async ValueTask DisposeAsyncCore()
    {
        Task[] joinTasks;

        lock (BackgroundThreads)
        {
            // The thread list is snapshotted under the lock. Threads added after this point are
            // not awaited.
            joinTasks =
            [
                .. BackgroundThreads.Select(thread =>
                {
                    // Each blocking Join runs inside a started Task, so the caller's await does
                    // not block its own thread.
                    var joinTask = new Task(() => thread.Join());
                    joinTask.Start();
                    return joinTask;
                })
            ];
        }

        await Task.WhenAll(joinTasks).ConfigureAwait(false);
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public async ValueTask DisposeAsync()
    {
        await DisposeAsyncCore().ConfigureAwait(false);

        // Runs after the join so pending strategy writes finish before the strategies are
        // disposed.
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    public async Task Flush()
    {
        // Waits for outstanding log threads without disposing anything, so the logger stays
        // usable.
        await DisposeAsyncCore().ConfigureAwait(false);
    }

    private static string ToSource(string memberName, string fileName, int lineNumber) => $"{Path.GetFileNameWithoutExtension(fileName)}({lineNumber}):{memberName}";
}
