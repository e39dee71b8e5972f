/*
 * Builds a JSON-serializable set of capability flags, each under a fixed property name. Most flags
 * are constant true, and two are computed on every read: one from the HEVC support query and one
 * from the injected group policy.
 */
using System.Text.Json.Serialization;
using Dornenor.Loggers;
using Microsoft.Apps.MediaFeaturesInformation;

namespace Dornenor.Config;

public class AppCapabilities(Logger logger, GroupPolicy groupPolicy)
{
    [JsonPropertyName("ren__disable_hevc")]
    public bool DisableHevc
    {
        // Negates HEVC support, so the flag is true only when the query reports no support. If the
        // query throws, the error is logged and the flag reads false, which leaves HEVC enabled.
        get
        {
            try
            {
                return !MediaFeaturesInformation.IsHEVCSupported;
            }
            catch (Exception e)
            {
                Logger.Log(e);
                return false;
            }
        }
    }

    [JsonPropertyName("gwy__launch_in_app_review")]
    public bool LaunchInAppReview
    {
        get
        {
            return true;
        }
    }

    [JsonPropertyName("gwy__in_app_update")]
    public bool InAppUpdate
    {
        get
        {
            return true;
        }
    }

    [JsonPropertyName("gwy__post_web_message_as_json")]
    public bool PostWebMessageAsJson
    {
        get
        {
            return true;
        }
    }

    [JsonPropertyName("gwy__launch_uri")]
    public bool LaunchUri
    {
        get
        {
            return true;
        }
    }

    [JsonPropertyName("gwy__disable_consumer")]
    public bool DisableConsumer
    {
        get
        {
            // True whenever the group policy reports consumer mode as off.
            return !GroupPolicy.ConsumerEnabled;
        }
    }

    [JsonPropertyName("gwy__windows_app_sign_in")]
    public bool WindowsAppSignIn
    {
        get
        {
            return true;
        }
    }

    [JsonPropertyName("gwy__connect_to_onedrive")]
    public bool ConnectToOneDrive
    {
        get
        {
            return true;
        }
    }

    [JsonPropertyName("gwy__update_prompted")]
    public bool UpdatePrompted
    {
        get
        {
            return true;
        }
    }

    /// <summary>
    /// Both injected services are marked ignored so that only the flags reach the JSON.
    /// </summary>
    [JsonIgnore]
    private Logger Logger { get; } = logger;

    [JsonIgnore]
    private GroupPolicy GroupPolicy { get; } = groupPolicy;
}
