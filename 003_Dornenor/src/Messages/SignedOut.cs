/*
 * Marker message with no data announcing that the user signed out; like SignIn and SignedIn it
 * implements IInternalDispatchable from Contracts.Dispatchers.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;

[Event("When a user is signed out from Dornenor", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Signed Out")]
public class SignedOut : Message, Contracts.Dispatchers.IInternalDispatchable
{
}
