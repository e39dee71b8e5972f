// Stand-in for the telemetry SDK's service and sink, which no registry serves: events are recorded
// as JSON lines, in memory and in a file, and no collector is reached.
using System.Text.Json;
using Microsoft.Office.Telemetry;
using Microsoft.Unified.Telemetry.OpenTelemetry;

namespace Microsoft.Unified.Telemetry
{
    /// <summary>
    /// The collectors an event would go to.
    /// </summary>
    public enum CollectorEndpoint
    {
        Public,
        EU,
        USGov,
    }

    public class TelemetryServiceConfiguration
    {
        /// <summary>
        /// When set, event names must sit under an "Office" namespace.
        /// </summary>
        public static bool EnforceOfficeNamespacePrefix { get; set; } = true;

        public CollectorEndpoint CollectorUrl { get; set; } = CollectorEndpoint.Public;
    }

    public interface ITelemetryNamespace
    {
        string EventName(string eventName);
    }

    /// <summary>
    /// The namespace and tenant token events are sent under.
    /// </summary>
    public class TelemetryNamespace(string @namespace, string token) : ITelemetryNamespace
    {
        public string Token { get; } = token;

        public string EventName(string eventName)
        {
            if (TelemetryServiceConfiguration.EnforceOfficeNamespacePrefix && !@namespace.StartsWith("Office.", StringComparison.Ordinal))
            {
                throw new ArgumentException($"The namespace {@namespace} is not under Office.", nameof(eventName));
            }

            return $"{@namespace}.{eventName}";
        }
    }

    public interface ITelemetryService
    {
        void SendTelemetryEvent(string eventName, IDataFieldCollection dataFields, EventFlags eventFlags, string eventId);

        void Shutdown();
    }

    /// <summary>
    /// Hands every event to its sinks until it is shut down.
    /// </summary>
    public class TelemetryService(TelemetryServiceConfiguration configuration) : ITelemetryService
    {
        private readonly List<OpenTelemetrySink> sinks = [];
        private bool shutdown;

        public void AddSink(OpenTelemetrySink sink) => sinks.Add(sink);

        public void SendTelemetryEvent(string eventName, IDataFieldCollection dataFields, EventFlags eventFlags, string eventId)
        {
            if (shutdown)
            {
                return;
            }

            foreach (var sink in sinks)
            {
                sink.Record(configuration.CollectorUrl, eventName, dataFields, eventFlags, eventId);
            }
        }

        public void Shutdown() => shutdown = true;
    }
}

namespace Microsoft.Unified.Telemetry.OpenTelemetry
{
    public class OpenTelemetrySinkConfiguration
    {
        /// <summary>
        /// The file the events are appended to; null keeps them in memory only.
        /// </summary>
        public string? FilePath { get; set; } = Path.Combine(Path.GetTempPath(), "Dornenor", "telemetry.jsonl");
    }

    /// <summary>
    /// Writes each event, with the persistent fields first, as one JSON line.
    /// </summary>
    public class OpenTelemetrySink(OpenTelemetrySinkConfiguration configuration)
    {
        private readonly DataFieldCollection persistentDataFields = new();
        private readonly List<string> events = [];

        public IReadOnlyList<string> Events
        {
            get
            {
                lock (events)
                {
                    return [.. events];
                }
            }
        }

        public void AddPersistentDataFields(DataFieldCollection dataFields) => persistentDataFields.Add(dataFields);

        internal void Record(CollectorEndpoint collector, string eventName, IDataFieldCollection dataFields, EventFlags eventFlags, string eventId)
        {
            var fields = new Dictionary<string, object>();
            foreach (var field in persistentDataFields.DataFields.Concat(dataFields.DataFields))
            {
                fields[field.Name] = field.Value;
            }

            var line = JsonSerializer.Serialize(new { collector = collector.ToString(), name = eventName, id = eventId, flags = eventFlags.ToString(), fields });
            lock (events)
            {
                events.Add(line);
                if (configuration.FilePath is { } path)
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(path)!);
                    File.AppendAllLines(path, [line]);
                }
            }
        }
    }
}
