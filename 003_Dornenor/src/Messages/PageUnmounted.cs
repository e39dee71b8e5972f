namespace Dornenor.Messages;

using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Loggers;
using Dornenor.Contracts.Messages;
using Dornenor.Contracts.ViewModels.RouteKeys;
using Dornenor.Loggers.Attributes;
using Dornenor.Serializers.Attributes;
using System.Text.Json.Serialization;

/// <summary>
/// Raised by the main application view model when the current page is torn down.
/// </summary>
[Event("The current page was unmounted", DiagnosticLevel = DiagnosticLevel.Optional, DataClassification = DataClassification.ProductServicePerformance, EventType = EventType.ApplicationLogic)]
[JsonDiscriminator("[Infrastructure] Page Unmounted")]
public class PageUnmounted : Message
{
    #region Properties (1)

    /// <summary>
    /// Key of the page being removed. It is get-only and set by the constructor.
    /// </summary>
    [Log(Description = "The route key of the page to be unmounted.", DataTag = DataTag.SystemMetadata, TypeFormat = LogFieldTypeFormat.Raw)]
    public IPageRouteKey RouteKey { get; }

    #endregion Properties

    #region Constructors (2)

    /// <summary>
    /// Initializes a new instance of the <see cref="PageUnmounted"/> class.
    ///
    /// Used by the main application view model to notify the current page has been unmounted.
    /// </summary>
    /// <param name="routeKey">The page route key of current page that has been unmounted</param>
    public PageUnmounted(IPageRouteKey routeKey) : base()
    {
        // No null check is made, so a null key is recorded as is.
        this.RouteKey = routeKey;
    }

    /// <summary>
    /// Deserialization constructor. RouteKey keeps its default because the property has no setter.
    /// </summary>
    [JsonConstructor]
    private PageUnmounted() : base()
    {
    }

    #endregion Constructors
}
