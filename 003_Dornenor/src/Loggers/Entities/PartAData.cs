/*
 * Gathers shared telemetry fields (app, session, device and release details), mostly read from
 * AppConfiguration each time a property is accessed. ToPersistentDataFieldCollection turns these
 * into Office.System typed fields plus a few plain key/value fields. BuildUTelUser maps an IUser
 * onto an Office.System.User identity. The Log attributes on the nested classes describe each
 * field's meaning, data tag and possible values.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using Dornenor.Config;
using Dornenor.Contracts.Entities;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Microsoft.Unified.Telemetry;
using Windows.Storage;
using Dornenor.Services;

namespace Dornenor.Loggers.Entities;

public sealed class PartAData
{
    [Log("The user info.")]
    UserInfo User { get; }

    [Log("The log info.")]
    LogInfo Log { get; }

    /// <summary>
    /// App, Session, Device and Release are created once per PartAData. DeviceInfo captures the
    /// account type and WebView2 version at that moment, while the other properties read
    /// configuration on each access.
    /// </summary>
    [Log("The app info.")]
    AppInfo App { get; } = new();

    [Log("The session info.")]
    public SessionInfo Session { get; } = new();

    [Log("The device info.")]
    public DeviceInfo Device { get; } = new();

    [Log("The release info.")]
    ReleaseInfo Release { get; } = new();

    public DataFieldCollection ToPersistentDataFieldCollection()
    {
        // Session, app and device go in as Office.System typed fields. The account type,
        // environment and main-process flag go in as separate DataFields keyed by dotted names.
        DataFieldCollection dataFieldCollection = new DataFieldCollection();

        dataFieldCollection.Add(new Office.System.Session(
            id: Session.Id
        ));
        dataFieldCollection.Add(new Office.System.App(
            name: App.Name,
            platform: App.Platform,
            version: App.Version,
            architecture: App.Architecture,
            isOEMInstalled: App.IsOEMInstalled
        ));

        var deviceId = Device.Id;
        dataFieldCollection.Add(new Office.System.Device(
                osVersion: Device.OsVersion,
                id: deviceId,
                osBuild: Device.OsBuild,
                processorCount: Device.ProcessorCount
            ));
        dataFieldCollection.Add(new DataField(
            key: "Device.SystemAccountType",
            value: Device.SystemAccountType
        ));
        
        dataFieldCollection.Add(new DataField(
            key: "Release.Environment",
            value: Release.Environment
        ));
        dataFieldCollection.Add(new DataField(
            key: "Session.IsMainProcess",
            value: Session.IsMainProcess
        ));

        return dataFieldCollection;
    }

    /// <summary>
    /// Picks the identity space from the user type. Unknown gives no ID and Other. Any type
    /// carrying the Consumer flag sends ObjectId as an MSACID. Every other type sends ObjectId as a
    /// UserObjectId, and the tenant ID is passed through for these last two cases. The checks run
    /// in this order, so a type with the Consumer flag plus other flags still counts as consumer.
    /// </summary>
    public Office.System.User BuildUTelUser(IUser user)
    {
        if (user.Type == Contracts.Entities.UserType.Unknown)
            return new Office.System.User(
                id: null,
                idType: UserPrimaryIdentitySpace.Other.ToString(),
                isAuthenticated: false,
                isSignedIn: false);

        if (user.Type.HasFlag(UserType.Consumer))
            return new(
                id: user.ObjectId,
                idType: UserPrimaryIdentitySpace.MSACID.ToString(),
                tenantId: user.TenantId,
                isAuthenticated: true,
                isSignedIn: false);

        return new(
            id: user.ObjectId,
            idType: UserPrimaryIdentitySpace.UserObjectId.ToString(),
            tenantId: user.TenantId,
            isAuthenticated: true,
            isSignedIn: false);
    }

    sealed class AppInfo
    {
        [Log("The app name.", DataTag.SystemMetadata, "Dornenor")]
        public string Name => AppConfiguration.AppName;

        [Log("The platform the app is targeting.", DataTag.SystemMetadata, "Desktop")]
        public string Platform => "Desktop";

        [Log("The version of the app.", DataTag.SystemMetadata, typeof(Version))]
        public string Version => AppConfiguration.AppVersion.ToString();

        [Log("The architecture of the app.",DataTag.SystemMetadata, typeof(Architecture))]
        public string Architecture => RuntimeInformation.ProcessArchitecture.ToString();

        [Log("Whether the app is in-boxed.")]
        public bool IsOEMInstalled => true;
    }

    public sealed class SessionInfo
    {
        [Log("The app session ID.", DataTag.SystemMetadata, typeof(Guid))]
        public string Id => AppConfiguration.AppSessionId;

        /// <summary>
        /// An unset main-process value counts as true.
        /// </summary>
        [Log("Whether the session is the main process.")]
        public bool IsMainProcess => AppConfiguration.IsMainProcess ?? true;

        [Log("Whether the session is the first launch.")]
        public bool IsFirstLaunch => UserSettings.Values.IsFirstLaunch;
    }

    public sealed class DeviceInfo
    {
        /// <summary>
        /// The attribute lists one prefixed form per source, in the order the description falls
        /// back through them.
        /// </summary>
        [Log(
            "The device SQM ID, or the device WUID when fetching SQM ID fails, or an empty GUID when fetching WUID fails.",
            DataTag.SystemMetadata,
            new object[] { "s:{SQM ID}", "d:{WUID}", "r:00000000-0000-0000-0000-000000000000" })]
        public string Id => AppConfiguration.DeviceId;

        [Log("The OS version.", DataTag.SystemMetadata, typeof(Version))]
        public string OsVersion => AppConfiguration.OSVersion;

        [Log("The name of the OS.", DataTag.SystemMetadata, "Windows")]
        public string OsBuild => "Windows";

        /// <summary>
        /// Logical processor count from the runtime, converted to uint for the telemetry field.
        /// </summary>
        [Log("The number of logical cores of the processor.")]
        public uint ProcessorCount => Convert.ToUInt32(System.Environment.ProcessorCount);

        [Log("The WebView2 runtime version", DataTag.SystemMetadata, typeof(Version))]
        public string WebView2RuntimeVersion { get; private set; }

        [Log("The OS Account type.", DataTag.SystemMetadata, typeof(AccountType))]
        public string SystemAccountType { get; }

        /// <summary>
        /// The account type and WebView2 version are read once here. SetWebView2RuntimeVersion lets
        /// callers replace the version afterwards, and passing null stores null.
        /// </summary>
        public DeviceInfo()
        {
            var accountType = AppConfiguration.SystemAccountType;
            SystemAccountType = accountType.ToString();
            
            // Only the currentVersion element of the returned tuple is kept; a null version leaves
            // the property null.
            var version = WebView2RuntimeService.GetCurrentVersion().currentVersion;
            WebView2RuntimeVersion = version?.ToString();
        }

        public void SetWebView2RuntimeVersion(Version version)
        {
            WebView2RuntimeVersion = version?.ToString();
        }
    }

    sealed class ReleaseInfo
    {
        [Log("The app environment.", DataTag.SystemMetadata, typeof(Contracts.Config.Environment))]
        public string Environment => AppConfiguration.AppEnvironment.ToString();
    }

    sealed class UserInfo
    {
        /// <summary>
        /// Entries pair a user category with the ID value logged for it; unauthenticated users have
        /// no ID.
        /// </summary>
        [Log(
            "The Microsoft user ID.",
            DataTag.EndUserPseudonymousInformation,
            new object[]
            {
                "Authenticated (Commercial)",
                "{UserObjectID}",
                "Authenticated (Consumer)",
                "{MSACID}",
                "Unauthenticated",
                null
            },
            LogFieldTypeFormat.KeyValuePair)]
        public string PrimaryIdentityHash { get; }

        /// <summary>
        /// The pairs match BuildUTelUser: commercial users map to UserObjectId, consumers to MSACID
        /// and unauthenticated users to Other.
        /// </summary>
        [Log(
            "The type of the user ID.",
            DataTag.SystemMetadata,
            new object[]
            {
                "Authenticated (Commercial)",
                UserPrimaryIdentitySpace.UserObjectId,
                "Authenticated (Consumer)",
                UserPrimaryIdentitySpace.MSACID,
                "Unauthenticated",
                UserPrimaryIdentitySpace.Other
            },
            LogFieldTypeFormat.KeyValuePair)]
        public UserPrimaryIdentitySpace PrimaryIdentitySpace { get; }

        [Log("The tenant ID.", DataTag.OrganizationIdentifiableInformation)]
        public string TenantId { get; }

        [Log("Whether the user is authenticated or not.")]
        public bool IsSignedIn { get; }

        private UserInfo() { }
    }

    sealed class LogInfo
    {
        [Log("The ID of the log.", DataTag.SystemMetadata, typeof(Guid))]
        public string Id { get; }

        [Log("The diagnostic Level of the log.", DataTag.SystemMetadata, typeof(DiagnosticLevel))]
        public string DiagnosticLevel { get; }

        [Log("The timestamp when the log is logged in the code.")]
        public DateTime Timestamp { get; }

        [Log("The type of the event which indicates whether the log is from user action or app logic.", DataTag.SystemMetadata, typeof(EventType))]
        public string EventType { get; }

        private LogInfo() { }
    }

    /// <summary>
    /// BuildUTelUser sends the member name, via ToString, as the idType string, so renaming a
    /// member changes the logged values.
    /// </summary>
    public enum UserPrimaryIdentitySpace
    {
        UserObjectId,
        OrgIdPUID,
        OrgIdCID,
        MSAPUID,
        MSACID,
        Other
    }
}
