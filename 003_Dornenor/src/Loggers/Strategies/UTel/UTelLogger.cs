/*
 * Buffers telemetry records in a shared queue and drains it only while metered connection usage is
 * allowed. Logging one event queues up to three records: the event itself, a LogHistory built from
 * its context, and an AstrayHistory when the event is an IAstray. Draining hands each record to
 * Log(UTelLog). The static Register methods flatten objects into data fields named by dotted
 * paths. They expose only members marked with LogAttribute and recurse through exceptions,
 * collections and nested objects. The queue is guarded by locking the list itself.
 */
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Loggers.Entities;
using Dornenor.Loggers.Strategies.UTel.Strategies;
using Microsoft.Identity.Client;
using Microsoft.Unified.Telemetry;
using System.Collections;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using Windows.ApplicationModel;
using static Dornenor.Config.AppConfiguration;

namespace Dornenor.Loggers.Strategies.UTel;

public partial class UTelLogger(PartAData partAData) : ILoggerStrategy
{
    public const string MessageFieldsPrefix = "Message.Data";

    /// <summary>
    /// Limits exception nesting depth. Each Exception met while flattening adds one to the level.
    /// Once the level exceeds 5, that exception and everything beneath it are skipped.
    /// </summary>
    const int MaxLevel = 5;
    private bool Disposed;

    private PartAData PartAData { get; } = partAData;
    /// <summary>
    /// Becomes false after disposal, so Logger stops calling this strategy.
    /// </summary>
    public bool Enabled => !Disposed;

    private IEnumerable<UTelLoggerStrategy> Strategies { get; set; } = [];
    /// <summary>
    /// Shared by the caller thread and the drain, and always accessed under a lock on the list
    /// itself.
    /// </summary>
    private readonly List<UTelLog> QueuedLogs = [];

    public void Initialize(IEnumerable<UTelLoggerStrategy> strategies)
    {
        Strategies = strategies;
    }

    public void Log(
        ITelemetryEventMetadata metadata,
        IDispatchable obj,
        IDispatchableContext context,
        IUser user,
        DateTime timestamp)
    {
        if (obj == null)
        {
            return;
        }

        lock(QueuedLogs)
        {
            QueuedLogs.Add(new UTelLog(
                metadata: metadata,
                eventName: obj.GetType().Name,
                obj: obj,
                user: user,
                timestamp: timestamp));
        }

        // The context call drains the queue, so the main event is sent together with its
        // LogHistory record.
        Log(context, user, timestamp);
        // IAstray events also get an AstrayHistory record, which is queued and drained in a second
        // pass.
        if (obj is IAstray astray)
        {
            Log(astray, user, timestamp);
        }
    }

    public void Log(IDispatchableContext context, IUser user, DateTime timestamp)
    {
        if (context == null)
        {
            return;
        }
        // The context is wrapped as a LogHistory message so it is logged as an ordinary event.
        IDispatchable obj = new Messages.LogHistory(context);

        var metadata = obj.GetType().GetCustomAttribute<EventAttribute>()
            ?? new EventAttribute(
                description: $"Unknown event {obj.GetType().Name}",
                diagnosticLevel: Contracts.Loggers.DiagnosticLevel.Unknown,
                dataClassification: DataClassification.NotSet,
                eventType: EventType.ApplicationLogic);

        lock (QueuedLogs)
        {
            QueuedLogs.Add(new UTelLog(
                metadata: metadata,
                eventName: obj.GetType().Name,
                obj: obj,
                user: user,
                timestamp: timestamp));
        }

        LogQueuedLogs();
    }

    private void Log(IAstray astray, IUser user, DateTime timestamp)
    {
        if (astray == null)
        {
            return;
        }
        IDispatchable obj = new Messages.AstrayHistory(astray);

        var metadata = obj.GetType().GetCustomAttribute<EventAttribute>()
            ?? new EventAttribute(
                description: $"Unknown event {obj.GetType().Name}",
                diagnosticLevel: Contracts.Loggers.DiagnosticLevel.Unknown,
                dataClassification: DataClassification.NotSet,
                eventType: EventType.ApplicationLogic);

        lock (QueuedLogs)
        {
            QueuedLogs.Add(new UTelLog(
                metadata: metadata,
                eventName: obj.GetType().Name,
                obj: obj,
                user: user,
                timestamp: timestamp));
        }
        LogQueuedLogs();
    }

    private void LogQueuedLogs()
    {
        // When metered usage is not allowed, records remain queued and go out on the next call
        // made while it is allowed. Until then the queue keeps growing.
        if (!Config.UserSettings.Values.IsMeteredConnectionUsageAllowed)
        {
            return;
        }

        lock (QueuedLogs)
        {
            // Iterating a copy lets records be removed from the live list inside the loop. Sending
            // happens under the lock, so concurrent adds wait until the drain finishes.
            List<UTelLog> packagedLogs = QueuedLogs.ToList();

            foreach (var packagedLog in packagedLogs)
            {
                QueuedLogs.Remove(packagedLog);
                Log(packagedLog);
            }
        }
    }

    /// <summary>
    /// An immutable record of one queued event. Each record gets a fresh Guid.
    /// </summary>
    public class UTelLog
    {
        public Guid Id { get; }
        public ITelemetryEventMetadata TelemetryMetadata { get; }
        public string EventName { get; }
        public IDispatchable Obj { get; }
        public DateTime Timestamp { get; }
        public IUser User { get; }

        public UTelLog(ITelemetryEventMetadata metadata, string eventName, IDispatchable obj, IUser user, DateTime timestamp)
        {
            Id = Guid.NewGuid();
            TelemetryMetadata = metadata;
            EventName = eventName;
            Obj = obj;
            Timestamp = timestamp;
            User = user;
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (Disposed)
        {
            return;
        }
        // The flag is set before disposing the strategies, so a second or re-entrant call returns
        // at once.
        Disposed = true;

        if (disposing)
        {
            foreach (var strategy in Strategies)
            {
                strategy.Dispose();
            }
        }
    }

    private static void RegisterDataFields(IDataFieldCollection dataFields, string name, object? value, Contracts.Loggers.DataTag dataTag, int exceptionLevel, bool isPartC)
    {
        // Strings must be handled before the IEnumerable branch, or they would be split into
        // characters. Null values become null fields.
        if (value is null || value is string)
        {
            dataFields.Add(new DataField(name, value, isPartC: isPartC, piiKind: TelemetryPiiKind.None, dataTag: dataTag));
        }
        else if (value is Exception ex)
        {
            // Entering an exception raises the nesting level by one, which is checked against
            // MaxLevel.
            RegisterException(dataFields, name, ex, exceptionLevel + 1, isPartC);
        }
        else if (value is Version version)
        {
            RegisterDataFields(dataFields, name, version.ToString(), dataTag, exceptionLevel, isPartC);
        }
        else if (value is IEnumerable enumerable)
        {
            // Items are numbered from zero. For example, "Tags" holding ["a","b"] becomes
            // "Tags.0"="a" and "Tags.1"="b", each item recursing with the same tag.
            int i = 0;
            foreach (var item in enumerable)
            {
                RegisterDataFields(dataFields, $"{name}.{i++}", item, dataTag, exceptionLevel, isPartC);
            }
        }
        else
        {
            var type = value.GetType();

            // Structs are written as single fields. Reference types are expanded member by member.
            if (type.IsValueType)
            {
                RegisterValueType(dataFields, name, value, type, dataTag, isPartC);
            }
            else
            {
                RegisterObject(dataFields, name, value, exceptionLevel, isPartC);
            }
        }
    }

    private static void RegisterValueType(IDataFieldCollection dataFields, string name, object value, Type valueType, Contracts.Loggers.DataTag dataTag, bool isPartC)
    {
        // Byte, decimal, Guid and enum values are sent as strings. DateTime and other primitives
        // are sent as their own values.
        if (value is byte)
        {
            dataFields.Add(new DataField(name, value.ToString(), isPartC: isPartC, piiKind: TelemetryPiiKind.None, dataTag: dataTag));
        }
        else if (value is decimal)
        {
            dataFields.Add(new DataField(name, value.ToString(), isPartC: isPartC, piiKind: TelemetryPiiKind.None, dataTag: dataTag));
        }
        else if (value is DateTime)
        {
            dataFields.Add(new DataField(name, value: value, isPartC: isPartC, piiKind: TelemetryPiiKind.None, dataTag: dataTag));
        }
        else if (value is Guid)
        {
            dataFields.Add(new DataField(name, value.ToString(), isPartC: isPartC, piiKind: TelemetryPiiKind.None, dataTag: dataTag));
        }
        else if (valueType.IsPrimitive)
        {
            dataFields.Add(new DataField(name, value, isPartC: isPartC, piiKind: TelemetryPiiKind.None, dataTag: dataTag));
        }
        else if (valueType.IsEnum)
        {
            dataFields.Add(new DataField(name, value.ToString(), isPartC: isPartC, piiKind: TelemetryPiiKind.None, dataTag: dataTag));
        }
        else
        {
            // Any other struct reveals only its type's full name, tagged as system metadata.
            dataFields.Add(new DataField(name, valueType.FullName, isPartC: isPartC, piiKind: TelemetryPiiKind.None, dataTag: Contracts.Loggers.DataTag.SystemMetadata));
        }
    }

    private static void RegisterException(IDataFieldCollection dataFields, string name, Exception ex, int exceptionLevel, bool isPartC)
    {
        // Stops deep chains. Fields already written for outer levels are kept.
        if (exceptionLevel > MaxLevel)
        {
            return;
        }

        // Log-marked members of the exception type are written first, followed by
        // exception-specific fields.
        RegisterObject(dataFields, name, ex, exceptionLevel, isPartC);

        if (ex is AggregateException aggregateException)
        {
            // An aggregate exception records only its inner exceptions, as
            // "name.InnerExceptions.0" and onward. It gets no StackTrace or HResult fields of its
            // own.
            RegisterDataFields(dataFields, $"{name}.InnerExceptions", aggregateException.InnerExceptions, Contracts.Loggers.DataTag.SystemMetadata, exceptionLevel, isPartC);
        }
        else
        {
            RegisterDataFields(dataFields, $"{name}.StackTrace", ex.StackTrace, Contracts.Loggers.DataTag.SystemMetadata, exceptionLevel, isPartC);
            RegisterDataFields(dataFields, $"{name}.HResult", ex.HResult, Contracts.Loggers.DataTag.SystemMetadata, exceptionLevel, isPartC);

            if (ex is HttpRequestException httpRequestException)
            {
                // A missing status code is recorded as a null field rather than omitted.
                RegisterDataFields(dataFields, $"{name}.StatusCode", httpRequestException.StatusCode.HasValue ? (int)httpRequestException.StatusCode.Value : null, Contracts.Loggers.DataTag.SystemMetadata, exceptionLevel, isPartC);
            }
            if (ex is WebException webException)
            {
                RegisterDataFields(dataFields, $"{name}.Status", webException.Status, Contracts.Loggers.DataTag.SystemMetadata, exceptionLevel, isPartC);
            }
            if (ex is MsalException msalException)
            {
                RegisterDataFields(dataFields, $"{name}.ErrorCode", msalException.ErrorCode, Contracts.Loggers.DataTag.SystemMetadata, exceptionLevel, isPartC);
            }
            // A null inner exception becomes a null field. A non-null one recurses one level
            // deeper.
            RegisterDataFields(dataFields, $"{name}.InnerException", ex.InnerException, Contracts.Loggers.DataTag.SystemMetadata, exceptionLevel, isPartC);
        }
    }

    private static void RegisterObject(IDataFieldCollection dataFields, string name, object value, int exceptionLevel, bool isPartC)
    {
        var type = value.GetType();

        // Anonymous types get no ClassName field.
        if (!IsAnonymousType(type))
        {
            dataFields.Add(new DataField($"{name}.ClassName", type.Name, isPartC: isPartC, piiKind: TelemetryPiiKind.None, dataTag: Contracts.Loggers.DataTag.Unclassified));
        }

        foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
        {
            var logAttribute = property.GetCustomAttribute<LogAttribute>();
            if (logAttribute is null)
            {
                // An unmarked member declared in an assembly whose full name contains AppName is
                // recorded with the value "<Discarded>", showing the member exists without its
                // value. Unmarked members from other assemblies are omitted entirely.
                if (property.Module.Assembly.FullName.Contains(AppName, StringComparison.OrdinalIgnoreCase))
                {
                    RegisterDataFields(dataFields, $"{name}.{property.Name}", "<Discarded>", Contracts.Loggers.DataTag.SystemMetadata, exceptionLevel, isPartC);
                }
            }
            else
            {
                object? propertyValue;
                try
                {
                    // A throwing getter is replaced by a placeholder so one bad property does not
                    // abort the rest of the record.
                    propertyValue = property.GetValue(value, null);
                }
                catch
                {
                    propertyValue = "<Unknown Property Value>";
                }
                // The field's data tag comes from the member's LogAttribute, not from the caller.
                RegisterDataFields(dataFields, $"{name}.{property.Name}", propertyValue, logAttribute.DataTag, exceptionLevel, isPartC);
            }
        }

        // Fields follow the same marked-or-discarded rule as properties.
        foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic))
        {
            var logAttribute = field.GetCustomAttribute<LogAttribute>();
            if (logAttribute is null)
            {
                if (field.Module.Assembly.FullName.Contains(AppName, StringComparison.OrdinalIgnoreCase))
                {
                    RegisterDataFields(dataFields, $"{name}.{field.Name}", "<Discarded>", Contracts.Loggers.DataTag.SystemMetadata, exceptionLevel, isPartC);
                }
            }
            else
            {
                object? fieldValue;
                try
                {
                    fieldValue = field.GetValue(value);
                }
                catch
                {
                    fieldValue = "<Unknown Field Value>";
                }
                RegisterDataFields(dataFields, $"{name}.{field.Name}", fieldValue, logAttribute.DataTag, exceptionLevel, isPartC);
            }
        }
    }

    private static bool IsAnonymousType(Type type)
    {
        // A type counts as anonymous only when all four tests hold: no namespace, a direct base of
        // object, sealed, and not public. Any other type that meets all four also matches.
        if (type.Namespace != null)
        {
            return false;
        }

        if (type.BaseType != typeof(object))
        {
            return false;
        }

        if (!type.IsSealed)
        {
            return false;
        }

        if (type.IsPublic)
        {
            return false;
        }

        return true;
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
