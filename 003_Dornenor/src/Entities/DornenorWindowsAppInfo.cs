/*
 * Builds a snapshot of the app version, session, device, language, diagnostic level, OS version,
 * capabilities, environment and user type. The values are read from AppConfiguration and the
 * current user's settings at construction and serialized to JSON under the names set by
 * JsonPropertyName. Most properties are get-only and fixed once built. DiagnosticLevel and
 * UserType can be set later and raise PropertyChanged only when the new value differs, so
 * listeners can react to later changes. Capabilities is the one value supplied by the caller.
 */
using Dornenor.Config;
using Dornenor.Contracts.Entities;
using Dornenor.Utils;
using System;
using System.ComponentModel;
using System.Text.Json.Serialization;

namespace Dornenor.Entities
{
    public class DornenorWindowsAppInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Backing field for DiagnosticLevel; the setter compares against it before raising
        /// PropertyChanged.
        /// </summary>
        [JsonIgnore]
        private string diagnosticLevel;

        [JsonIgnore]
        private UserType userType;
        
        public event PropertyChangedEventHandler PropertyChanged;

        [JsonPropertyName("version")]
        public string Version { get; }

        [JsonPropertyName("sessionId")]
        public string SessionId { get; }

        [JsonPropertyName("deviceId")]
        public string DeviceId { get; }

        [JsonPropertyName("languageCode")]
        public string LanguageCode { get; }

        [JsonPropertyName("diagnosticLevel")]
        public string DiagnosticLevel
        {
            get { return diagnosticLevel; }
            set
            {
                // An equal value returns early, so reassigning the same level raises no
                // PropertyChanged.
                if (value == diagnosticLevel)
                {
                    return;
                }

                diagnosticLevel = value;
                OnPropertyChanged(nameof(DiagnosticLevel));
            }
        }

        [JsonPropertyName("os")]
        public WindowsOsInfo OsInfo { get; }

        [JsonPropertyName("capabilities")]
        public AppCapabilities Capabilities { get; }

        [JsonPropertyName("appEnvironment")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public Contracts.Config.Environment AppEnvironment { get; }

        /// <summary>
        /// UserType can hold combined flags, such as the Commercial | EUDB value that SignInHandler
        /// builds.
        /// </summary>
        [JsonPropertyName("userType")]
        [JsonConverter(typeof(JsonStringArrayEnumConverter<UserType>))]
        public UserType UserType
        {
            get { return userType; }
            set
            {
                if(value == userType)
                {
                    return;
                }

                userType = value;
                OnPropertyChanged(nameof(UserType));
            }
        }

        public DornenorWindowsAppInfo(AppCapabilities appCapabilities)
        {
            // The current user is read once, so UserType copies its Type at construction and does
            // not follow later changes to UserSettings unless it is set again.
            User user = UserSettings.Values.CurrentUser;

            Version = AppConfiguration.AppVersion.ToString();
            SessionId = AppConfiguration.AppSessionId;
            DeviceId = AppConfiguration.DeviceId;
            LanguageCode = AppConfiguration.AppLanguageCode;
            // This goes through the setter, but PropertyChanged has no subscribers inside the
            // constructor, so nothing is raised.
            DiagnosticLevel = AppConfiguration.DiagnosticLevel;
            OsInfo = new WindowsOsInfo(AppConfiguration.OSVersion);
            Capabilities = appCapabilities; // try to inject AppCapabilities
            AppEnvironment = AppConfiguration.AppEnvironment;

            UserType = user.Type;
        }
        /// <summary>
        /// With no subscribers this returns early instead of invoking a null delegate.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged == null)
            {
                return;
            }

            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
