namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

/// <summary>
/// Confirms a page navigation that completed. It follows a NavigateToPage request that was not
/// skipped.
/// </summary>
[Event("The specified page was navigated to", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Page Navigated")]
public class PageNavigated : Message
{
    #region Properties (1)

    /// <summary>
    /// Key of the page actually reached. It is set once by the constructor.
    /// </summary>
    [Log(Description = "The route key of the page the router navigated to.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public IPageRouteKey RouteKey { get; }

    #endregion Properties

    #region Constructors (2)

    /// <summary>
    /// Initializes a new instance of the <see cref="PageNavigated"/> class.
    ///
    /// Used by the router to notify the page has been navigated to.
    /// </summary>
    /// <param name="routeKey">The page route key of the page the router has navigated to</param>
    public PageNavigated(IPageRouteKey routeKey) : base()
    {
        // Stored unchecked, so null is accepted.
        this.RouteKey = routeKey;
    }

    /// <summary>
    /// Used for JSON deserialization. It leaves the get-only RouteKey unset.
    /// </summary>
    [JsonConstructor]
    private PageNavigated() : base()
    {
    }

    #endregion Constructors
}
