/*
 * Reads two on/off policy switches from the registry, trying the current-user hive before the
 * local-machine hive under the same subkey. A value that is found is rounded to a whole number and
 * counts as enabled only when it equals 1. With no readable value, a switch reads as enabled. Read
 * and conversion failures are logged as ReadGroupPolicyFailed and treated as absent.
 */
using Dornenor.Contracts.Loggers;
using Microsoft.Win32;
using System;
using System.Globalization;
using Dornenor.Loggers;
using Dornenor.Messages;

namespace Dornenor.Config;

public class GroupPolicy
{
    private const string RegistryKey = "Software\\Dornenor";
    private bool? dornenorEnabled = null;
    private bool? consumerEnabled = null;
    /// <summary>
    /// A found value is cached, but null is not, so an unset policy is looked up again on every
    /// read.
    /// </summary>
    public bool DornenorEnabled => (dornenorEnabled ??= ReadPolicyValueAsBoolean("DornenorEnabled")) ?? true;
    public bool ConsumerEnabled => (consumerEnabled ??= ReadPolicyValueAsBoolean("ConsumerEnabled")) ?? true;
    private Logger Logger { get; }

    public GroupPolicy(Logger logger)
    {
        Logger = logger;
    }

    private bool? ReadPolicyValueAsBoolean(string valueName) => ReadPolicyValueAsBoolean(valueName, out _);
    private bool? ReadPolicyValueAsBoolean(string valueName, out string? keyName)
    {
        var value = ReadPolicyValueAsDecimal(valueName, out keyName);
        if (!value.HasValue)
        {
            keyName = default;
            return default;
        }

        try
        {
            // Math.Round uses banker's rounding here: 0.6 and 1.4 give 1 (enabled), while 0.5
            // gives 0 and 1.5 gives 2 (both disabled). A value too large for int throws on the
            // cast and is logged.
            return (int) Math.Round(value.Value, 0) == 1;
        }
        catch (Exception exception)
        {
            Logger.Log(new ReadGroupPolicyFailed(keyName, valueName, exception));
            keyName = default;
            return default;
        }
    }

    private decimal? ReadPolicyValueAsDecimal(string valueName, out string? keyName)
    {
        // A user value takes precedence. keyName ends up naming the hive the value came from, or
        // null when neither hive has it.
        return ReadUserPolicyValueAsDecimal(valueName, out keyName) ??
               ReadMachinePolicyValueAsDecimal(valueName, out keyName);
    }

    private decimal? ReadUserPolicyValueAsDecimal(string valueName, out string? keyName)
    {
        keyName = $"HKEY_CURRENT_USER\\{RegistryKey}";
        var value = ReadFromRegistryAsDecimal(keyName, valueName);
        if (!value.HasValue) { keyName = null; }
        return value;
    }

    private decimal? ReadMachinePolicyValueAsDecimal(string valueName, out string? keyName)
    {
        keyName = $"HKEY_LOCAL_MACHINE\\{RegistryKey}";
        var value = ReadFromRegistryAsDecimal(keyName, valueName);
        if (!value.HasValue) { keyName = null; }
        return value;
    }

    private decimal? ReadFromRegistryAsDecimal(string keyName, string valueName)
    {
        var value = ReadFromRegistry(keyName, valueName);
        if (value is null)
        {
            return default;
        }

        try
        {
            return Convert.ToDecimal(value, CultureInfo.InvariantCulture);
        }
        catch (Exception exception)
        {
            Logger.Log(new ReadGroupPolicyFailed(keyName, valueName, exception));
            return default;
        }
    }

    private object? ReadFromRegistry(string keyName, string valueName, int retry = 3)
    {
        try
        {
            return Registry.GetValue(keyName, valueName, null);
        }
        catch (Exception exception)
        {
            // Retries recursively; with the default of 3, that makes four attempts before the
            // failure is logged and null is returned.
            if (retry <= 0)
            {
                Logger.Log(new ReadGroupPolicyFailed(keyName, valueName, exception));
                return null;
            }
            return ReadFromRegistry(keyName, valueName, retry - 1);
        }
    }
}
