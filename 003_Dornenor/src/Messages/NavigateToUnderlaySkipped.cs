namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

/// <summary>
/// Counterpart of NavigateToUnderlay, raised when the underlay is found not to be mounted.
/// Telemetry can then separate skipped navigations from performed ones.
/// </summary>
[Event("The specified underlay determined to not be mounted", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Navigate To Underlay Skipped")]
public class NavigateToUnderlaySkipped : Message
{
    #region Properties (1)

    /// <summary>
    /// Holds the key that was skipped, so the log shows which underlay the router declined to
    /// navigate to.
    /// </summary>
    [Log(Description = "The route key of the underlay the router skipped navigating to.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public IUnderlayRouteKey RouteKey { get; }

    #endregion Properties

    #region Constructors (2)

    /// <summary>
    /// Initializes a new instance of the <see cref="NavigateToUnderlaySkipped"/> class.
    ///
    /// Used by the router to notify the underlay navigation is skipped.
    /// </summary>
    /// <param name="routeKey">The underlay route key of the underlay the router skipped navigating to</param>
    public NavigateToUnderlaySkipped(IUnderlayRouteKey routeKey) : base()
    {
        // No validation is done, so a null key passes through.
        this.RouteKey = routeKey;
    }

    /// <summary>
    /// JSON deserialization constructor. RouteKey cannot be set through it because the property is
    /// get-only.
    /// </summary>
    [JsonConstructor]
    private NavigateToUnderlaySkipped() : base()
    {
    }

    #endregion Constructors
}
