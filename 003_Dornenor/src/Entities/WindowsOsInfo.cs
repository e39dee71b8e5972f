/*
 * Holds the OS version string, which is serialized as "version" inside the app info's "os" object.
 */
using System.Text.Json.Serialization;

namespace Dornenor.Entities
{
    public class WindowsOsInfo
    {
        [JsonPropertyName("version")]
        public string Version { get; }

        public WindowsOsInfo(string version)
        {
            Version = version;
        }
    }
}
