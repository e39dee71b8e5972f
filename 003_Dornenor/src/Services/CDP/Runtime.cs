using System.Text.Json.Serialization;
using System.Threading.Tasks;

namespace Dornenor.Services.CDP
{
    /// <summary>
    /// Defines the Runtime domain.
    /// </summary>
    public class Runtime : Domain
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="Runtime"/> class.
        /// </summary>
        /// <param name="webView2">The web view2 service.</param>
        /// <param name="serializer">The serializer.</param>
        /// <param name="logger">The logger.</param>
        public Runtime(WebView2Service webView2, Dornenor.Serializers.Serializer serializer, Dornenor.Loggers.Logger logger) : base(webView2, serializer, logger)
        {
        }

        /// <summary>
        /// Evaluates the expression and returns the <see cref="RemoteObject"/>.
        /// </summary>
        /// <param name="expression">The expression.</param>
        /// <returns>A <see cref="RemoteObject"/>.</returns>
        public async Task<RemoteObject> Evaluate(string expression)
        {
            // The anonymous object serialises to {"expression": ...}. No other evaluate options
            // are sent, so the default evaluation settings apply.
            string result = await this.WebView2.CallDevToolsProtocolMethodAsync("Runtime.evaluate", this.Serializer.Serialize(new { expression })).ConfigureAwait(false);
            // A null result from a failed dispatch goes straight to Parse, which logs and rethrows
            // only JsonException.
            EvaluateResponse response = this.Parse<EvaluateResponse>(result);
            // A script error is raised with the protocol's exception text, and this check runs
            // before the missing-result check.
            if (response.ExceptionDetails != null)
            {
                throw new System.InvalidOperationException(response.ExceptionDetails.Text);
            }

            // A missing result is treated as a failure, so callers always receive a non-null
            // RemoteObject.
            if (response.Result == null)
            {
                throw new System.InvalidOperationException("Failed to get remote object from CDP");
            }

            return response.Result;
        }

        /// <summary>
        /// Represents response of Runtime.evaluate.
        /// </summary>
        /// <remarks>https://chromedevtools.github.io/devtools-protocol/tot/Runtime/#method-evaluate</remarks>
        public class EvaluateResponse
        {
            /// <summary>
            /// Gets the result.
            /// </summary>
            [JsonPropertyName("result")]
            public RemoteObject Result
            {
                get; private set;
            }

            /// <summary>
            /// Gets the exception details.
            /// </summary>
            [JsonPropertyName("exceptionDetails")]
            public ExceptionDetails ExceptionDetails { get; private set; }
        }

        /// <summary>
        /// Represents a remote object.
        /// </summary>
        /// <remarks>https://chromedevtools.github.io/devtools-protocol/tot/Runtime/#type-RemoteObject</remarks>
        public class RemoteObject
        {


            /// <summary>
            /// Gets the object id.
            /// </summary>
            [JsonPropertyName("objectId")]
            public string ObjectId
            {
                get; private set;
            }
        }

        /// <summary>
        /// Represents the details of an exception.
        /// </summary>
        /// <remarks>https://chromedevtools.github.io/devtools-protocol/tot/Runtime/#type-ExceptionDetails</remarks>
        public class ExceptionDetails
        {
            /// <summary>
            /// Gets the text.
            /// </summary>
            [JsonPropertyName("text")]
            public string Text
            {
                get; private set;
            }
        }
    }
}
