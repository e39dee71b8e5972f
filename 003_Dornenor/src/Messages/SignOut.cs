/*
 * Sign-out request sent from the web app, carrying a payload that says whether the error message
 * should be muted after sign-out. Payload is null only when the instance is built through the
 * parameterless constructor.
 */
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

namespace Dornenor.Messages
{
    
    [Event("A request to sign out from Dornenor", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Auth] Sign Out")]
    public class SignOut : MessageFromWebApp
    {
        [Log("The payload of the message.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
        public MessagePayload? Payload { get; private set; }

        /// <summary>
        /// Inside this class, new SignOut() binds to this parameterless constructor rather than the
        /// public one with its default argument, so it yields a null Payload.
        /// </summary>
        [JsonConstructor]
        private SignOut() { }
        /// <summary>
        /// Always creates a payload, so callers outside the class who write new SignOut() get
        /// MuteError false through the default argument.
        /// </summary>
        public SignOut(bool muteError = false)
        {
            Payload = new MessagePayload() { MuteError = muteError };
        }

        public class MessagePayload
        {
            [Log("Whether the error message should be muted once app navigates back to sign in screen after having signed out.", DataTag.SystemMetadata, type: null, LogFieldTypeFormat.Raw)]
            public bool MuteError { get; set; }
        }
    }
}
