/*
 * Empty message recording that a sign-out request was ignored because the user was already signed
 * out. It carries only event metadata and its discriminator.
 */
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Contracts.Loggers;

namespace Dornenor.Messages
{
    
    [Event("When sign out is ignored because the user is already signed out from Dornenor", DiagnosticLevel.Optional, DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType.ApplicationLogic)]
    [JsonDiscriminator("[Auth] Sign Out Rejected")]
    public class SignOutRejected : Message { }
}
