/*
 * Holds remotely delivered feature values and refreshes them from an IEcsConfiguration. On
 * construction, reflection finds every property or field tagged with ECSConfigName and records its
 * key, type and current value, so the initializers become the fallback defaults. Update walks that
 * registry under a lock and asks the configuration for each key under the tenant from
 * AppConfiguration. It converts each answer by the member's type, writes it back through
 * reflection, and sets SubjectId last.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Dornenor.Config.Attributes;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Utils;
using EcsClient;

namespace Dornenor.Config;

public class ECSConfiguration
{
    private sealed class ECSValueField
    {
        public string Key { get; }
        public Type Type { get; }
        public MemberInfo Member { get; }
        public object? DefaultValue { get; }

        public ECSValueField(string key, Type type, MemberInfo member, object? defaultValue)
        {
            Key = key;
            Type = type;
            Member = member;
            DefaultValue = defaultValue;
        }
    }

    /// <summary>
    /// Static, yet rebuilt by each constructor from that instance's current values, so the newest
    /// instance's defaults apply to all.
    /// </summary>
    private static Dictionary<string, ECSValueField> ReflectionRegistry { get; set; }
    public string SubjectId { get; private set; }

    [Log("Whether the commercial pathway should be disabled", DataTag.SystemMetadata)]
    [ECSConfigName("ks_multi__disable_commercial")]
    public bool DisableCommercial { get; protected set; }

    [Log("Whether auto login should be disabled", DataTag.SystemMetadata)]
    [ECSConfigName("ks_gwy__disable_auto_login")]
    public DisableAutoLoginValue DisableAutoLogin { get; protected set; }

    [Log("The minimum supported version of the app.", DataTag.SystemMetadata)]
    [ECSConfigName("gwy__windows_app_min_version")]
    public Version MinVersion { get; protected set; } = Version.Parse("2.5.0");

    [Log("The minimum WebView2 runtime version.", DataTag.SystemMetadata)]
    [ECSConfigName("gwy__webview2_min_version")]
    public Version WebView2RuntimeMinimumVersion { get; protected set; } = Version.Parse("131.0.2895.0");

    public enum DisableAutoLoginValue
    {
        Off = 0,
        Consumer = 1,
        Commercial = 2,
        Both = 3,
    }

    public ECSConfiguration()
    {
        ReflectionRegistry = ConstructRegistry();
    }

    private static readonly object Lock = new();
    public void Update(IEcsConfiguration? config, string subjectId)
    {
        // A null config or subject leaves every value and SubjectId as they were.
        if (config is null || subjectId is null)
        {
            return;
        }
        lock (Lock) // ECS configuration refresh is async, and the service call in ECSClient is not thread-safe.
        {
            foreach (var (_, field) in ReflectionRegistry)
            {
                UpdateValue(config, field);
            }
            SubjectId = subjectId;
        }
    }

    /// <summary>
    /// Picks a conversion by the member's declared type; members of any other type are skipped and
    /// keep their current value.
    /// </summary>
    private void UpdateValue(IEcsConfiguration config, ECSValueField field)
    {
        // Enums travel as strings. The default's name is sent as the fallback only when the
        // default has the member's exact type, and parsing ignores case and accepts numbers, so
        // "both" or "3" gives DisableAutoLogin.Both.
        if (field.Type.IsEnum)
        {
            var enumDefaultValue = (field.DefaultValue?.GetType() == field.Type)
                ? field.DefaultValue.ToString()
                : null;
            var result = config.GetStringOrDefault(AppConfiguration.ECSTenant, field.Key, enumDefaultValue);
            object enumValue;
            try
            {
                // A null or unknown string makes Enum.Parse throw. The catch then uses the typed
                // default, or the member with value 0 when there is none; DisableAutoLogin, for
                // example, falls back to Off.
                enumValue = Enum.Parse(field.Type, result, true);
            }
            catch
            {
                // Enum.Parse may fail. In that case, return default.
                enumValue = (field.DefaultValue?.GetType() == field.Type)
                    ? field.DefaultValue
                    : Enum.ToObject(field.Type, 0);
            }
            field.Member.SetPropOrFieldValue(this, enumValue, field.Type);
        }
        else if (field.Type == typeof(bool))
        {
            // Each scalar branch passes the recorded default only when it already has the matching
            // type. Otherwise it uses the type's zero value: false, 0.0, 0, or null for strings.
            var boolDefaultValue = false;
            if (field.DefaultValue is bool defaultValue)
            {
                boolDefaultValue = defaultValue;
            }
            var result = config.GetBoolOrDefault(AppConfiguration.ECSTenant, field.Key, boolDefaultValue);
            field.Member.SetPropOrFieldValue(this, result);
        }
        else if (field.Type == typeof(double))
        {
            var defaultValue = 0.0;
            if (field.DefaultValue is double doubleValue)
            {
                defaultValue = doubleValue;
            }
            var result = config.GetDoubleOrDefault(AppConfiguration.ECSTenant, field.Key, defaultValue);
            field.Member.SetPropOrFieldValue(this, result);
        }
        else if (field.Type == typeof(int))
        {
            var defaultValue = 0;
            if (field.DefaultValue is int intValue)
            {
                defaultValue = intValue;
            }
            var result = config.GetIntOrDefault(AppConfiguration.ECSTenant, field.Key, defaultValue);
            field.Member.SetPropOrFieldValue(this, result);
        }
        else if (field.Type == typeof(string))
        {
            string? defaultValue = null;
            if (field.DefaultValue is string stringValue)
            {
                defaultValue = stringValue;
            }
            var result = config.GetStringOrDefault(AppConfiguration.ECSTenant, field.Key, defaultValue);
            field.Member.SetPropOrFieldValue(this, result);
        }
        else if (field.Type == typeof(Version))
        {
            string? stringDefaultValue = null;
            if (field.DefaultValue is Version versionValue)
            {
                stringDefaultValue = versionValue.ToString();
            }
            // Versions also travel as strings, with the default sent in text form, e.g. MinVersion
            // as "2.5.0". A reply that does not parse restores the recorded default object.
            if (!Version.TryParse(config.GetStringOrDefault(AppConfiguration.ECSTenant, field.Key, stringDefaultValue),
                out var result))
            {
                field.Member.SetPropOrFieldValue(this, field.DefaultValue as Version);
            }
            else
            {
                field.Member.SetPropOrFieldValue(this, result);
            }
        }
    }

    private Dictionary<string, ECSValueField> ConstructRegistry()
    {
        var currentType = GetType();
        // Collects public and non-public instance properties and fields of the runtime type, so
        // members declared in subclasses are included.
        var membersOfTypeWithEcsAttribute = currentType.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).Cast<MemberInfo>()
            .Concat(currentType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
            .ToList();
        var registry = new Dictionary<string, ECSValueField>();
        foreach (var member in membersOfTypeWithEcsAttribute)
        {
            if (member.GetCustomAttribute<ECSConfigNameAttribute>() is { } ecsConfigNameAttribute)
            {
                var key = ecsConfigNameAttribute.Name;
                var type = member.GetPropOrFieldType();
                // Read now, before any update, so the initializer's value, or the type's default
                // when there is no initializer, becomes the fallback.
                var defaultValue = member.GetPropOrFieldValue(this);
                var field = new ECSValueField(key, type, member, defaultValue);
                // Dictionary.Add throws on a repeated key, so two members sharing one ECS name
                // make construction fail.
                registry.Add(field.Key, field);
            }
        }
        return registry;
    }
}
