/*
 * A sign-in cancellation that also reports which system account type has automatic login disabled.
 */
using Dornenor.Config;
using Dornenor.Contracts.Loggers;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using Dornenor.Services;
using System.Text.Json.Serialization;

namespace Dornenor.Messages;

[Event("When a sign in request could not be fullfilled because auto login is disabled for the system account type", DiagnosticLevel.Optional,
    DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance,
    EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Auto Sign-in Disabled")]
public class AutoSignInDisabled : SignInCanceled
{
    [Log("The type of the system account that has auto login disabled")]
    public AccountType SystemAccountType
    {
        get;
        private set;
    }

    /// <summary>
    /// The account type comes from the exception; the exception itself is still passed on to
    /// SignInCanceled.
    /// </summary>
    public AutoSignInDisabled(MicrosoftAutoLoginInteractionRequiredException exception) : base(exception)
    {
        SystemAccountType = exception.SystemAccountType;
    }

    /// <summary>
    /// Passes null to the base, so a deserialized instance has no exception and SystemAccountType
    /// keeps its default.
    /// </summary>
    [JsonConstructor]
    private AutoSignInDisabled() : base(null)
    {

    }
}
