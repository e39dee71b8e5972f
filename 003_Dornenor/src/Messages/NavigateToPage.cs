namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

/// <summary>
/// Internal router request to show a page. It is a plain Message, not a MessageToWebApp, so it is
/// not marked for dispatch to the web app.
/// </summary>
[Event("A request to navigate to the specified page", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Navigate To Page")]
public class NavigateToPage : Message
{
    #region Properties (1)

    /// <summary>
    /// Get-only and has no JsonConstructor, so it is set only through the constructor.
    /// </summary>
    [Log(Description = "The route key of the page the router is navigating to.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public IPageRouteKey RouteKey { get; }

    #endregion Properties

    #region Constructors (1)

    /// <summary>
    /// Initializes a new instance of the <see cref="NavigateToPage"/> class.
    ///
    /// Used by the router to navigate to the specified page.
    /// </summary>
    /// <param name="routeKey">The page route key of the page to navigate to</param>
    public NavigateToPage(IPageRouteKey routeKey) : base()
    {
        // No null check is made. A null route key is stored and logged as is.
        this.RouteKey = routeKey;
    }
    #endregion Constructors
}
