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
            var result = Version.TryParse(version, out Version version1);
            if (!result)
            {
                return new Version(0, 0, 0, 0);
            }
            return version1;
        }
    }
    [JsonPropertyName("updateAvailable")]
    public bool UpdateAvailable { get; private set; }
    
    [JsonPropertyName("expiry")]
    public DateTime Expiry { get; private set; }
    
    #region Constructors
    
    [JsonConstructor]
    public UpdateInfo() { }
        
    public UpdateInfo(Version version,bool updateAvailable, DateTime expiry)
    {
        this.version = version.ToString();
        this.UpdateAvailable = updateAvailable;
        this.Expiry = expiry;
    }
    #endregion
}
