using System.Text.Json;

namespace Dornenor.Services.CDP
{
    /// <summary>
    /// Base class for all Cdp domains.
    /// </summary>
    public abstract class Domain
    {
        /// <summary>
        /// Gets the service of the web view 2.
        /// </summary>
        protected WebView2Service WebView2 { get; }

        /// <summary>
        /// Gets the serializer.
        /// </summary>
        protected Serializers.Serializer Serializer { get; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        protected Loggers.Logger Logger { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="Domain"/> class.
        /// </summary>
        /// <param name="webView2">The web view2 service.</param>
        /// <param name="serializer">The serializer.</param>
        /// <param name="logger">The logger.</param>
        protected Domain(WebView2Service webView2, Dornenor.Serializers.Serializer serializer, Dornenor.Loggers.Logger logger)
        {
            this.WebView2 = webView2;
            this.Serializer = serializer;
            this.Logger = logger;
        }

        /// <summary>
        /// Parse a string as cdp json response.
        /// </summary>
        /// <typeparam name="TResult">The type of the result.</typeparam>
        /// <param name="result">The cdp json response.</param>
        /// <returns>A new instance of <typeparamref name="TResult"/>.</returns>
        protected TResult Parse<TResult>(string result)
        {
            try
            {
                // The serializer's handling of null or empty input is left to it; only
                // JsonException is caught here.
                return this.Serializer.Deserialize<TResult>(result);
            }
            catch (JsonException ex)
            {
                this.Logger.Log(ex);
                // Logs and rethrows, so callers still see the parse failure along with its stack
                // trace.
                throw;
            }
        }
    }
}
