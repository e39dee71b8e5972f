/*
 * Sends telemetry events through a UTel service, filtered per user by subclasses, and mirrors each
 * accepted event to a daily local log file when file logging is configured. Log calls enqueue
 * serialized events on a concurrent queue. A background loop, started in the file logger's
 * constructor, drains that queue into the file every 100 ms until disposal cancels it. Disposing a
 * strategy disposes its file logger and shuts down the telemetry service.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Microsoft.Office.Telemetry;
using Microsoft.Unified.Telemetry;

namespace Dornenor.Loggers.Strategies.UTel.Strategies;

public class UTelLoggerStrategyFileLogger : IDisposable
{
    private Serializers.Serializer Serializer { get; }
    private ConcurrentQueue<string> Cache { get; } = new();
    private CancellationTokenSource Source { get; } = new();
    private readonly CancellationToken Token;
    private bool Disposed { get; set; }
    /// <summary>
    /// Read once from configuration; when false, Log drops events and the background loop exits on
    /// its first pass.
    /// </summary>
    private readonly bool Enabled;

    public UTelLoggerStrategyFileLogger(Serializers.Serializer serializer)
    {
        Serializer = serializer;
        Token = Source.Token;
        Enabled = Config.AppConfiguration.FileLogger;

        // Starts the writer loop at construction; while file logging is enabled, cancelling
        // through Dispose is what stops it.
        Task.Run(() => CommitContinuously(), Token);
    }

    public void Log(IDataFieldCollection dataFields, string source)
    {
        if (!Enabled) return;
        if (Disposed) return;

        // Field names become dictionary keys, so duplicate names throw ArgumentException, and so
        // does a field already named LoggedFrom at the next step.
        var dict = dataFields.DataFields
            .Select(df => new KeyValuePair<string, object>(df.Name, df.Value))
            .ToDictionary(kv => kv.Key, kv => kv.Value);

        // LoggedFrom records which strategy sent the event, for example EUDBUTelLoggerStrategy.
        dict.Add("LoggedFrom", source);

        var serialized = Serializer.Serialize(dict);
        Cache.Enqueue(serialized);
    }

    private async void CommitContinuously()
    {
        while (true)
        {
            if (!Enabled)
                return;

            if (Token.IsCancellationRequested)
                return;

            var outputFolder = Path.Combine(Config.AppConfiguration.CacheFolder.Path, "logs");
            
            if (!Directory.Exists(outputFolder))
                Directory.CreateDirectory(outputFolder);

            // The name comes from the local date, giving one yyyy-MM-dd.log per day in the cache
            // folder's logs directory, so entries written after midnight land in the next day's
            // file.
            var path = Path.Combine(outputFolder, DateTime.Now.ToString("yyyy-MM-dd") + ".log");

            try
            {
                using (var stream = File.AppendText(path))
                {
                    // Drains everything queued in one opening of the file, including events
                    // enqueued while the write is in progress.
                    while (Cache.TryDequeue(out var next))
                        await stream.WriteLineAsync(next).ConfigureAwait(false);

                    await stream.FlushAsync().ConfigureAwait(false);
                }
            }
            catch (IOException)
            {
                // The file is held by another writer or the disk is full; the loop goes on, and
                // the events still queued are written on a later pass.
            }

            await Task.Delay(100).ConfigureAwait(false);
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (Disposed) return;

        if (disposing)
        {
            // The loop notices the cancellation at its next check, which can be up to one 100 ms
            // delay later.
            Source.Cancel();
            Source.Dispose();
        }

        Disposed = true;
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}

public abstract class UTelLoggerStrategy : IDisposable
{
    private bool Disposed;

    protected ITelemetryService TelemetryService { get; }
    protected ITelemetryNamespace TelemetryNamespace { get; }
    private UTelLoggerStrategyFileLogger FileLogger { get; }

    protected UTelLoggerStrategy(
        ITelemetryService telemetryService,
        ITelemetryNamespace telemetryNamespace,
        UTelLoggerStrategyFileLogger fileLogger)
    {
        TelemetryService = telemetryService;
        TelemetryNamespace = telemetryNamespace;
        FileLogger = fileLogger;
    }

    public void Log(
        string eventName,
        IDataFieldCollection dataFieldCollection,
        EventFlags eventFlags,
        string eventId,
        IUser user)
    {
        if (Disposed) return;
        // The filter runs first, then the file log and the telemetry send, so the local file holds
        // only events the subclass accepted.
        if (!ShouldLog(user)) return;

        FileLogger.Log(dataFieldCollection, GetType().Name);
        TelemetryService.SendTelemetryEvent(
            TelemetryNamespace.EventName(eventName),
            dataFieldCollection,
            eventFlags,
            eventId);
    }

    protected abstract bool ShouldLog(IUser user);

    protected virtual void Dispose(bool disposing)
    {
        if (Disposed) return;

        // Disposed is set before the dependencies are released, so a repeated Dispose or a Log
        // arriving during disposal returns early.
        Disposed = true;

        if (disposing)
        {
            FileLogger.Dispose();
            TelemetryService.Shutdown();
        }
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
