namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

/// <summary>
/// Router request for an underlay rather than a page. It carries an underlay route key type, so
/// page keys cannot be passed by mistake.
/// </summary>
[Event("A request to navigate to the specified underlay", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Navigate To Underlay")]
public class NavigateToUnderlay : Message
{
    #region Properties (1)

    /// <summary>
    /// Get-only and set once by the public constructor. It is logged raw as system metadata.
    /// </summary>
    [Log(Description = "The route key of the underlay the router is navigating to.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public IUnderlayRouteKey RouteKey { get; }

    #endregion Properties

    #region Constructors (2)

    /// <summary>
    /// Initializes a new instance of the <see cref="NavigateToUnderlay"/> class.
    ///
    /// Used by the router to navigate to the specified underlay.
    /// </summary>
    /// <param name="routeKey">The underlay route key of the underlay to navigate to</param>
    public NavigateToUnderlay(IUnderlayRouteKey routeKey) : base()
    {
        // Stored as given. A null key is not rejected here.
        this.RouteKey = routeKey;
    }

    /// <summary>
    /// Used only by System.Text.Json. RouteKey stays null on that path since the property has no
    /// setter.
    /// </summary>
    [JsonConstructor]
    private NavigateToUnderlay() : base()
    {
    }
    #endregion Constructors
}
