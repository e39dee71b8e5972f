using Dornenor.Loggers.Attributes;
using System;
using System.Text.Json.Serialization;

namespace Dornenor.Entities;

public class UpdateInfo
{
    [JsonPropertyName("version")]
    private string version { get; set; }
    
    [JsonIgnore]
    public Version Version
    {
        get {
            if (!Version.TryParse(version, out var parsedVersion))
            {
                return new Version(0, 0, 0, 0);
            }
            return parsedVersion;
        }
    }
    [JsonPropertyName("updateAvailable")]
    public bool UpdateAvailable { get; private set; }
    
    [JsonPropertyName("expiry")]
    public DateTime Expiry { get; private set; }
    
    #region Constructors
    
    [JsonConstructor]
    public UpdateInfo() { }
        
    /// <summary>
    /// Stored as text. Version.ToString keeps only the parts that were set, so 1.2 stays "1.2".
    /// </summary>
    public UpdateInfo(Version version,bool updateAvailable, DateTime expiry)
    {
        this.version = version.ToString();
        this.UpdateAvailable = updateAvailable;
        this.Expiry = expiry;
    }
    #endregion
}
