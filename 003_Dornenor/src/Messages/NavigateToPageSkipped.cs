namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

/// <summary>
/// Raised instead of a page navigation when the router decides the page is not mounted. The pair of
/// messages lets telemetry tell skipped navigations from completed ones.
/// </summary>
[Event("The specified page determined to not be mounted", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Navigate To Page Skipped")]
public class NavigateToPageSkipped : Message
{
    #region Properties (1)

    /// <summary>
    /// Get-only. It is set by the public constructor, while JSON deserialization goes through the
    /// private parameterless constructor.
    /// </summary>
    [Log(Description = "The route key of the page the router skipped navigating to.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public IPageRouteKey RouteKey { get; }

    #endregion Properties

    #region Constructors (2)

    /// <summary>
    /// Initializes a new instance of the <see cref="NavigateToPageSkipped"/> class.
    ///
    /// Used by the router to notify the page navigation is skipped.
    /// </summary>
    /// <param name="routeKey">The page route key of the page the router skipped navigating to</param>
    public NavigateToPageSkipped(IPageRouteKey routeKey) : base()
    {
        // Stored without validation, so null is accepted.
        this.RouteKey = routeKey;
    }

    /// <summary>
    /// Deserialization entry point. It leaves RouteKey at its default because the property has no
    /// setter.
    /// </summary>
    [JsonConstructor]
    private NavigateToPageSkipped() : base()
    {
    }

    #endregion Constructors
}
