using System.Text.Json.Serialization;
using Dornenor.Contracts.Entities;
using Dornenor.Entities;
using Dornenor.Loggers;
using Dornenor.Serializers;
using Dornenor.Utils;
using FileInfo = Dornenor.Entities.FileInfo;

namespace Dornenor.Config;

/// <summary>
/// The user's settings, kept as JSON in the app folder under USER_SETTINGS_FILE_NAME: loaded at
/// boot, saved at shutdown. Until they are loaded, the defaults are in force.
/// </summary>
public static class UserSettings
{
    private static Serializer? Serializer { get; set; }

    private static Logger? Logger { get; set; }

    private static string? FilePath { get; set; }

    public static UserSettingsValues Values { get; private set; } = new();

    public static Task Init(Serializer serializer, Logger logger) =>
        Init(serializer, logger, Path.Combine(AppConfiguration.AppFolder.Path, AppConfiguration.UserSettingsFileName));

    /// <summary>
    /// Reads the settings from the file; a missing file is a first launch, and a file that can't
    /// be read is logged and replaced by the defaults.
    /// </summary>
    internal static async Task Init(Serializer serializer, Logger logger, string filePath)
    {
        Serializer = serializer;
        Logger = logger;
        FilePath = filePath;

        UserSettingsValues? values = null;
        try
        {
            if (File.Exists(filePath))
            {
                values = serializer.Deserialize<UserSettingsValues>(await File.ReadAllTextAsync(filePath).ConfigureAwait(false));
            }
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException or System.Text.Json.JsonException or NotSupportedException)
        {
            logger.Log(e);
        }

        Values = values ?? new UserSettingsValues { IsFirstLaunch = true };
    }

    public static async Task Save()
    {
        if (Serializer is null || FilePath is null)
        {
            return;
        }

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath)!);
            await File.WriteAllTextAsync(FilePath, Serializer.Serialize(Values)).ConfigureAwait(false);
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            Logger?.Log(e);
        }
    }
}

public class UserSettingsValues
{
    [JsonPropertyName("currentUser")]
    public User CurrentUser { get; set; } = new();

    /// <summary>
    /// True only in the session that found no settings file.
    /// </summary>
    [JsonIgnore]
    public bool IsFirstLaunch { get; internal set; }

    /// <summary>
    /// Where the OS asks for consent to use the network, nothing is sent until the user agrees.
    /// </summary>
    [JsonPropertyName("isMeteredConnectionUsageAllowed")]
    public bool IsMeteredConnectionUsageAllowed { get; set; } = !(AppConfiguration.OSCTASupport && AppConfiguration.IsInCTARegion);

    [JsonPropertyName("updateInfo")]
    public UpdateInfo? UpdateInfo { get; set; }

    [JsonPropertyName("windowPlacement")]
    public WindowPlacement? WindowPlacement { get; set; }

    [JsonIgnore]
    public IEnumerable<IFileSystemOpenable> PermittedFiles
    {
        get => permittedFiles.Cast<IFileSystemOpenable>();
        set => permittedFiles = [.. value.Cast<FileInfo>()];
    }

    /// <summary>
    /// Stored as the file entities, whose "type" tells local from network files.
    /// </summary>
    [JsonPropertyName("permittedFiles")]
    private FileInfo[] permittedFiles = [];
}
