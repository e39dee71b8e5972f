// Stand-in for the telemetry SDK's data fields, which no registry serves; written from the app's calls.
namespace Microsoft.Unified.Telemetry
{
    public enum TelemetryPiiKind
    {
        None,
    }

    /// <summary>
    /// One named value of an event.
    /// </summary>
    public class DataField
    {
        public string Name { get; }

        public object Value { get; }

        public bool IsPartC { get; }

        public TelemetryPiiKind PiiKind { get; }

        public DataField(string key, object value, bool isPartC = false, TelemetryPiiKind piiKind = TelemetryPiiKind.None)
        {
            Name = key;
            Value = value;
            IsPartC = isPartC;
            PiiKind = piiKind;
        }
    }

    public interface IDataFieldCollection
    {
        IEnumerable<DataField> DataFields { get; }

        void Add(DataField dataField);
    }

    /// <summary>
    /// The fields of an event, in the order they were added.
    /// </summary>
    public class DataFieldCollection : IDataFieldCollection
    {
        private readonly List<DataField> dataFields = [];

        public IEnumerable<DataField> DataFields => dataFields;

        public void Add(DataField dataField) => dataFields.Add(dataField);

        /// <summary>
        /// Adds every field of a group, such as the part A session, app or device.
        /// </summary>
        public void Add(IDataFieldCollection collection) => dataFields.AddRange(collection.DataFields);
    }
}

namespace Office.System
{
    using Microsoft.Unified.Telemetry;

    /// <summary>
    /// A part A group: its fields are named "{group}.{member}".
    /// </summary>
    public abstract class PartAGroup(string group, params (string Name, object Value)[] members) : IDataFieldCollection
    {
        private readonly DataFieldCollection fields = Fill(group, members);

        public IEnumerable<DataField> DataFields => fields.DataFields;

        public void Add(DataField dataField) => fields.Add(dataField);

        private static DataFieldCollection Fill(string group, (string Name, object Value)[] members)
        {
            var collection = new DataFieldCollection();
            foreach (var (name, value) in members)
            {
                collection.Add(new DataField($"{group}.{name}", value));
            }
            return collection;
        }
    }

    public sealed class Session(string id) : PartAGroup("Session", ("Id", id));

    public sealed class App(string name, string platform, string version, string architecture, bool isOEMInstalled)
        : PartAGroup("App", ("Name", name), ("Platform", platform), ("Version", version), ("Architecture", architecture), ("IsOEMInstalled", isOEMInstalled));

    public sealed class Device(string osVersion, string id, string osBuild, uint processorCount)
        : PartAGroup("Device", ("OsVersion", osVersion), ("Id", id), ("OsBuild", osBuild), ("ProcessorCount", processorCount));

    public sealed class User : PartAGroup
    {
        public User(string? id, string idType, bool isAuthenticated, bool isSignedIn)
            : this(id, idType, null, isAuthenticated, isSignedIn)
        {
        }

        public User(string? id, string idType, string? tenantId, bool isAuthenticated, bool isSignedIn)
            : base("User", ("PrimaryIdentityHash", id), ("PrimaryIdentitySpace", idType), ("TenantId", tenantId), ("IsAuthenticated", isAuthenticated), ("IsSignedIn", isSignedIn))
        {
        }
    }
}

namespace Microsoft.Office.Telemetry
{
    /// <summary>
    /// How an event is to be sent.
    /// </summary>
    [Flags]
    public enum EventFlags
    {
        None = 0,
        DiagnosticLevelRequired = 1,
        DiagnosticLevelOptional = 2,
        UserAction = 4,
        ProductServiceUsage = 8,
        ProductServicePerformance = 16,
    }
}
