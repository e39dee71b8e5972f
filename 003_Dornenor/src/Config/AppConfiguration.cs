/*
 * Exposes app-wide settings as static properties drawn from three sources: the app settings file,
 * string overrides kept in the package's local settings, and the Windows registry plus package
 * identity. Settings-file values go through GetAsString, which prefers an override but throws
 * unless the key also exists in the file; the overloads with a default turn that throw into a
 * fallback. Those values are reread on every access, so a new override applies on the next read.
 * Registry, version, device and account values are computed on first access and cached in nullable
 * static fields, so their sources are not read again.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Windows.ApplicationModel;
using Windows.Globalization;
using Windows.Security.Authentication.Web.Core;
using Windows.Security.Credentials;
using Windows.Storage;
using Windows.System.Profile;
using Microsoft.Win32;
using Environment = Dornenor.Contracts.Config.Environment;

namespace Dornenor.Config;

public static class AppConfiguration
{
    // App

    public static string AppName => GetAsString("APP_NAME", "Dornenor");
    public static string AppId => Package.Current.Id.FullName;
    public static string AppStoreId => GetAsString("APP_STORE_ID");
    /// <summary>
    /// Throws when APP_ENV is missing or its text cannot be parsed as an Environment value.
    /// </summary>
    public static Environment AppEnvironment => GetAsAppEnv("APP_ENV");

    public static IStorageFolder AppFolder => ApplicationData.Current.LocalFolder;
    public static IStorageFolder CacheFolder => ApplicationData.Current.LocalCacheFolder;
    public static IStorageFolder InstalledFolder => Package.Current.InstalledLocation;

    /// <summary>
    /// Filled on the first read of AppVersion and reused afterwards.
    /// </summary>
    private static Version? appVersion;
    public static Version AppVersion
    {
        get
        {
            if (appVersion is null)
            {
                if (PackageVersion is not { } packageVersion)
                {
                    // Without package identity the version is the app assembly's.
                    return appVersion = typeof(AppConfiguration).Assembly.GetName().Version!;
                }

                var build = packageVersion.Build;
                // Package build numbers of 10000 and above are folded back by integer division by
                // 100 and then subtracting 100. A build of 12345 becomes 123 - 100 = 23, and 10000
                // becomes 0. Builds below 10000 pass through unchanged.
                if (build >= 10000)
                {
                    build = (ushort)(build / 100 - 100);
                }
                // The four parts are rebuilt as text so the adjusted build replaces the package's
                // own, e.g. package 1.2.12345.0 becomes 1.2.23.0.
                Version.TryParse($"{packageVersion.Major}.{packageVersion.Minor}.{build}.{packageVersion.Revision}", out appVersion);
            }

            return appVersion!;
        }
    }
    /// <summary>
    /// Null when the app runs without package identity, or where there are no packages.
    /// </summary>
    private static PackageVersion? PackageVersion
    {
        get
        {
            // The package APIs are Windows-only, so other platforms report no version without
            // calling them.
            if (!OperatingSystem.IsWindows())
            {
                return null;
            }

            // Any exception while reading the package identity is treated as having no package
            // version.
            try
            {
                return Package.Current.Id.Version;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    public static IEnumerable<Uri> AppProtocols => new Uri[] { new("ms-dornenor:"), new("com.dornenor.app:") };

    /// <summary>
    /// Takes the first entry of the app's language list and builds a new CultureInfo on every read.
    /// </summary>
    public static CultureInfo AppCultureInfo => new(ApplicationLanguages.Languages[0]);
    public static string AppLanguageCode => AppCultureInfo.IetfLanguageTag;

    public static string OSVersion => System.Environment.OSVersion.Version is var osVersion ? $"{osVersion.Major}.{osVersion.Minor}.{osVersion.Build}.{osVersion.Revision}" : string.Empty;

    private static string? osBranch;
    public static string OSBranch
    {
        get
        {
            if (osBranch is null)
            {
                // Read once. "Retail" is used when the value is absent, empty or unreadable,
                // because GetFromRegistryAsString maps every failure to its default.
                var subKey = @"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\WindowsSelfHost\Applicability";
                var valueName = "BranchName";
                osBranch = GetFromRegistryAsString(subKey, valueName, "Retail");
            }

            return osBranch;
        }
    }

    private static string? deviceId;
    public static string DeviceId
    {
        get
        {
            // Tries two registry identifiers in turn. Each is stripped of its braces and tagged
            // with a prefix for its source: s: for the first, d: for the second, r: for the
            // fallback. For example, a stored {ABC-123} from the first source becomes s:ABC-123.
            if (deviceId is null)
            {
                try
                {
                    try
                    {
                        var newDeviceId = GetFromRegistryAsStringOrFail(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\SQMClient", "MachineId").TrimStart('{').TrimEnd('}');
                        deviceId = "s:" + newDeviceId;
                    }
                    catch
                    {
                        // Reached when the first value is missing, empty or unreadable; a failure
                        // here falls through to the outer catch.
                        var machineId = GetFromRegistryAsStringOrFail(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows\CurrentVersion\WindowsUpdate", "SusClientId").TrimStart('{').TrimEnd('}');
                        deviceId = "d:" + machineId;
                    }
                }
                catch
                {
                    // Fallback value: empty guid
                    var emptyDeviceGuid = Guid.Empty.ToString();
                    deviceId = "r:" + emptyDeviceGuid;
                }
            }

            return deviceId;
        }
    }
    private static string? amplitudeDeviceId;
    /// <summary>
    /// A random GUID created on first read and kept for the life of the process, so each launch
    /// gets a different one.
    /// </summary>
    public static string AmplitudeDeviceId => amplitudeDeviceId ??= Guid.NewGuid().ToString();

    private static string? appSessionId;
    /// <summary>
    /// Likewise created once per process, giving one session id per run.
    /// </summary>
    public static string AppSessionId => appSessionId ??= Guid.NewGuid().ToString();

    private static bool? isMainProcess;
    /// <summary>
    /// A plain nullable flag: null until assigned, and each assignment replaces the previous one.
    /// </summary>
    public static bool? IsMainProcess
    {
        get => isMainProcess;
        set => isMainProcess = value;
    }

    private static bool? launchSourceDetected;
    public static bool LaunchSourceDetected
    {
        get => launchSourceDetected ?? false;
        // Only the first assignment is kept, because ??= ignores later sets once a value is
        // stored. Reads return false until then.
        set => launchSourceDetected ??= value;
    }

    // Configurations

    public static string UserSettingsFileName => GetAsString("USER_SETTINGS_FILE_NAME");

    /// <summary>
    /// True only when the value is "true" in any letter case. A missing key falls back to "false",
    /// and any other text also counts as false.
    /// </summary>
    public static bool VerboseLog => string.Equals(GetAsString("VERBOSE_LOG", "false"), "true", StringComparison.OrdinalIgnoreCase);

    // URLs

    public static Uri ConsumerAppUrl => GetAsUri("CONSUMER_APP_URL");
    public static string CommercialAppUrl => GetAsString("COMMERCIAL_APP_URL");

    // Azure Active Directory

    public static string AzureActiveDirectoryCommonAuthority => "https://login.microsoftonline.com/common";
    public static string AzureActiveDirectoryOrganizationsAuthority => "https://login.microsoftonline.com/organizations";
    public static string AzureActiveDirectoryConsumersAuthority => "https://login.microsoftonline.com/consumers";

    public static string AzureActiveDirectoryClientId => GetAsString("AAD_CLIENT_ID");
    public static string AzureActiveDirectoryMSATenantId => "9188040d-6c67-4c5b-b112-36a304b66dad";

    // Aria

    public static string AriaNamespace => GetAsString("ARIA_NAMESPACE", "Dornenor.Windows");
    public static string ConsumerAriaToken => GetAsString("CONSUMER_ARIA_TOKEN");
    public static string CommercialAriaToken => GetAsString("COMMERCIAL_ARIA_TOKEN");
    public static string USGAriaToken => GetAsString("USG_ARIA_TOKEN");

    public static bool FileLogger => string.Equals(GetAsString("FILE_LOGGER", "false"), "true", StringComparison.OrdinalIgnoreCase);

    // ECS

    public static string ECSTenant => GetAsString("ECS_TENANT");
    public static Uri ECSUrl => GetAsUri("ECS_URL");

    // Control Transfer

    private static bool? osCTASupport;
    /// <summary>
    /// Cached. The flag is on only when the registry value converts to exactly 1. An absent or
    /// non-numeric value defaults to 0 and so gives false.
    /// </summary>
    public static bool OSCTASupport => osCTASupport ??= (GetFromRegistryAsInt("HKEY_LOCAL_MACHINE\\SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\DeviceAccess", "FullTrustNetworkConsentSupported", 0) == 1);

    private static bool? isInCTARegion;
    /// <summary>
    /// Cached. True only when the policy code equals "zh", ignoring case. A missing value yields
    /// null, which never matches.
    /// </summary>
    public static bool IsInCTARegion =>
        isInCTARegion ??=
        string.Equals(
            GetFromRegistryAsString("HKEY_LOCAL_MACHINE\\Software\\Microsoft\\Windows\\CurrentVersion\\DeviceAccess",
                "ActivePolicyCode",
                null), "zh", StringComparison.OrdinalIgnoreCase);

    // Account

    private static AccountType? systemAccountType;
    /// <summary>
    /// Runs the async account-provider probe synchronously through AsyncUtility.RunSync once and
    /// caches the resulting account type.
    /// </summary>
    public static AccountType SystemAccountType => systemAccountType ??= Utils.AsyncUtility.RunSync(GetSystemAccountType);

    public static string DiagnosticLevel => PlatformDiagnosticsAndUsageDataSettings.CollectionLevel.ToString();

    public static bool OpenDevToolOnLaunch => GetAsBool("OPEN_DEVTOOL_ON_LAUNCH");

    /// <summary>
    /// Same rule as VerboseLog: only a case-insensitive "true" counts, and a missing key is false.
    /// </summary>
    private static bool GetAsBool(string key) => GetAsString(key, "false").Equals("true", StringComparison.OrdinalIgnoreCase);

    // Utilities

    /// <summary>
    /// Every key of the app settings can be overridden from the DevTool window.
    /// </summary>
    public static IEnumerable<string> OverrideableConfigs => ConfigurationManager.AppSettings.AllKeys.OfType<string>();

    /// <summary>
    /// The value in the app settings file, ignoring an override; null when the key is missing.
    /// </summary>
    public static string? GetAsStringWithoutOverride(string key) => ConfigurationManager.AppSettings.Get(key);

    /// <summary>
    /// The override the DevTool window stored in the local settings, if any. Without package
    /// identity there are no local settings, and so no overrides.
    /// </summary>
    private static string? GetOverride(string key)
    {
        if (!OperatingSystem.IsWindows())
        {
            return null;
        }

        try
        {
            // Only string values count as overrides; a value stored with another type is ignored
            // as if absent.
            return ApplicationData.Current.LocalSettings.Values.TryGetValue(key, out var value) ? value as string : null;
        }
        catch (Exception)
        {
            return null;
        }
    }

    private static string GetAsString(string key)
    {
        // When both exist, the override wins over the file value.
        var value = GetOverride(key) ?? ConfigurationManager.AppSettings.Get(key);

        // The settings file must still define the key. An override for a key the file lacks is
        // rejected, so overrides can only change existing keys.
        if (!ConfigurationManager.AppSettings.AllKeys.Contains(key) || value is null)
        {
            throw new ArgumentException($"Variable {key} does not exist", nameof(key));
        }

        return value;
    }

    private static string GetAsString(string key, string? defaultValue)
    {
        try
        {
            // Only the missing-key ArgumentException is caught; other exceptions propagate to the
            // caller.
            return GetAsString(key);
        }
        catch (ArgumentException)
        {
            return defaultValue!;
        }
    }

    /// <summary>
    /// A missing key throws ArgumentException and a malformed value throws UriFormatException;
    /// neither case has a default.
    /// </summary>
    private static Uri GetAsUri(string key) => new(GetAsString(key));

    private static Environment GetAsAppEnv(string key)
    {
        // A missing key has already thrown ArgumentException inside GetAsString. Text that is
        // present but unparsable throws InvalidOperationException here. Enum.TryParse also accepts
        // numeric text.
        if (!Enum.TryParse<Environment>(GetAsString(key), out var result))
        {
            throw new InvalidOperationException();
        }

        return result;
    }

    private static string GetFromRegistryAsStringOrFail(string keyName, string valueName)
    {
        // Registry.GetValue returns null when the key or value is absent, and that null throws
        // here. Non-string data such as a DWORD is turned into its invariant-culture text.
        string? output = Convert.ToString(Registry.GetValue(keyName, valueName, null) ?? throw new InvalidOperationException(), CultureInfo.InvariantCulture);
        // An empty string also counts as missing, so callers' fallbacks cover blank values.
        if (string.IsNullOrEmpty(output))
        {
            throw new InvalidOperationException();
        }

        return output;
    }

    private static string GetFromRegistryAsString(string keyName, string valueName, string? defaultValue)
    {
        try
        {
            return GetFromRegistryAsStringOrFail(keyName, valueName);
        }
        catch
        {
            // Catches every exception, not only missing values, so access errors also yield the
            // default.
            return defaultValue!;
        }
    }

    private static int GetFromRegistryAsIntOrFail(string keyName, string valueName)
    {
        // The raw value is converted through its string form. A DWORD 1 and the string "1" both
        // give 1, while non-numeric text throws FormatException, which GetFromRegistryAsInt
        // catches.
        return Convert.ToInt32((Registry.GetValue(keyName, valueName, null) ?? throw new InvalidOperationException()).ToString(), CultureInfo.InvariantCulture);
    }

    private static int GetFromRegistryAsInt(string keyName, string valueName, int defaultValue)
    {
        try
        {
            return GetFromRegistryAsIntOrFail(keyName, valueName);
        }
        catch
        {
            return defaultValue;
        }
    }

    /// <summary>
    /// Returns Unknown whenever the provider lookup throws or finds nothing.
    /// </summary>
    private static async Task<AccountType> GetSystemAccountType()
    {
        WebAccountProvider? webAccountProvider = null;
        try
        {
            // Probe Microsoft Account (MSA) info.
            webAccountProvider = await WebAuthenticationCoreManager.FindAccountProviderAsync("https://login.windows.local");
        }
        catch (Exception)
        {
        }

        if (webAccountProvider == null)
        {
            return AccountType.Unknown;
        }

        // Checks whether the configured authority URL ends with the provider's Authority, ignoring
        // case. A provider authority of "organizations" maps to AAD and "consumers" maps to MSA.
        // Organizations is tested first, and any other authority yields Unknown.
        if (AzureActiveDirectoryOrganizationsAuthority.TrimEnd('/').EndsWith(webAccountProvider.Authority, StringComparison.OrdinalIgnoreCase))
        {
            return AccountType.AAD;
        }

        if (AzureActiveDirectoryConsumersAuthority.TrimEnd('/').EndsWith(webAccountProvider.Authority, StringComparison.OrdinalIgnoreCase))
        {
            return AccountType.MSA;
        }

        return AccountType.Unknown;
    }
}
