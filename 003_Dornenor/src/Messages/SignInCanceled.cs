/*
 * Message reporting a canceled sign-in, optionally carrying the exception behind the cancel.
 */
namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System;
using System.Text.Json.Serialization;

[Event("When a sign in request is canceled", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServiceUsage | DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Auth] Sign In Canceled")]
public class SignInCanceled : Message, IAstray
{
    #region Properties (1)

    /// <summary>
    /// Kept out of JSON, so a deserialized instance built through the parameterless constructor
    /// always has a null Exception.
    /// </summary>
    [Log(Description = "The exception causing the token request to cancel.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    [JsonIgnore]
    public Exception Exception { get; }
    #endregion Properties

    #region Constructors (2)

    [JsonConstructor]
    public SignInCanceled() : base()
    {
    }

    /// <summary>
    /// Stores the exception as given; passing null gives the same state as the parameterless
    /// constructor.
    /// </summary>
    public SignInCanceled(Exception exception) : base()
    {
        this.Exception = exception;
    }
    #endregion Constructors
}
