using Dornenor.Contracts.Loggers;
using Microsoft.Unified.Telemetry;

namespace Dornenor.Loggers;

/// <summary>
/// A telemetry data field that also carries the privacy tag of its value. It sits in an enclosing
/// namespace of the loggers, so their DataField means this one.
/// </summary>
public class DataField(string key, object value, bool isPartC = false, TelemetryPiiKind piiKind = TelemetryPiiKind.None, DataTag dataTag = DataTag.SystemMetadata)
    : Microsoft.Unified.Telemetry.DataField(key, value, isPartC, piiKind)
{
    public DataTag DataTag { get; } = dataTag;
}
