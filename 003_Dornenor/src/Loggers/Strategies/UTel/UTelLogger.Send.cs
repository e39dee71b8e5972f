/*
 * Turns one UTelLog into a telemetry event. It collects the user, log, session and device fields,
 * then the message's own fields, and maps the event's metadata to event flags. It hands the same
 * field collection and flags to each strategy in turn.
 */
using Dornenor.Contracts.Loggers;
using Microsoft.Office.Telemetry;
using Microsoft.Unified.Telemetry;

namespace Dornenor.Loggers.Strategies.UTel;

public partial class UTelLogger
{
    /// <summary>
    /// Builds the event's fields, the user, the log and the part A values that change per event,
    /// then the message's own fields under MessageFieldsPrefix, and hands them to every strategy;
    /// each strategy decides by the user whether it sends.
    /// </summary>
    private void Log(UTelLog log)
    {
        var metadata = log.TelemetryMetadata;
        var dataFields = new DataFieldCollection();

        dataFields.Add(PartAData.BuildUTelUser(log.User));
        dataFields.Add(new DataField("Log.Id", log.Id.ToString()));
        dataFields.Add(new DataField("Log.DiagnosticLevel", metadata.DiagnosticLevel.ToString()));
        dataFields.Add(new DataField("Log.Timestamp", log.Timestamp));
        dataFields.Add(new DataField("Log.EventType", metadata.EventType.ToString()));
        dataFields.Add(new DataField("Session.IsFirstLaunch", PartAData.Session.IsFirstLaunch));
        dataFields.Add(new DataField("Device.WebView2RuntimeVersion", PartAData.Device.WebView2RuntimeVersion));

        // The message's fields are added after the fixed fields in the same collection, marked as
        // part C.
        RegisterDataFields(dataFields, MessageFieldsPrefix, log.Obj, DataTag.SystemMetadata, 0, isPartC: true);

        var eventFlags = ToEventFlags(metadata);
        // Every strategy gets the same collection and the log id as a string, so all of them
        // report one event under one id.
        foreach (var strategy in Strategies)
        {
            strategy.Log(log.EventName, dataFields, eventFlags, log.Id.ToString(), log.User);
        }
    }

    private static EventFlags ToEventFlags(ITelemetryEventMetadata metadata)
    {
        // Unknown maps to None, so an event of unknown level carries no level flag.
        var flags = metadata.DiagnosticLevel switch
        {
            DiagnosticLevel.Required => EventFlags.DiagnosticLevelRequired,
            DiagnosticLevel.Optional => EventFlags.DiagnosticLevelOptional,
            _ => EventFlags.None,
        };

        // The flags are combined with OR: for example, Required, UserAction and both
        // classifications give DiagnosticLevelRequired | UserAction | ProductServiceUsage |
        // ProductServicePerformance.
        if (metadata.EventType == EventType.UserAction)
        {
            flags |= EventFlags.UserAction;
        }
        // With DataClassification NotSet (0), neither HasFlag test succeeds, so no classification
        // flag is added.
        if (metadata.DataClassification.HasFlag(DataClassification.ProductServiceUsage))
        {
            flags |= EventFlags.ProductServiceUsage;
        }
        if (metadata.DataClassification.HasFlag(DataClassification.ProductServicePerformance))
        {
            flags |= EventFlags.ProductServicePerformance;
        }

        return flags;
    }
}
