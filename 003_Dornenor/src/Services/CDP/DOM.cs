using Microsoft.UI.Input;
using System.Dynamic;
using System.Threading.Tasks;

namespace Dornenor.Services.CDP
{
    /// <summary>
    /// Defines the DOM domain.
    /// </summary>
    public class DOM : Domain
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DOM"/> class.
        /// </summary>
        /// <param name="webView2">The web view2 service.</param>
        /// <param name="serializer">The serializer.</param>
        /// <param name="logger">The logger.</param>
        public DOM(WebView2Service webView2, Dornenor.Serializers.Serializer serializer, Dornenor.Loggers.Logger logger) : base(webView2, serializer, logger)
        {
        }

        /// <summary>
        /// Sets the files for the given file input element.
        /// </summary>
        /// <param name="files">The array of file paths</param>
        /// <param name="nodeId">The node id to set the files on</param>
        /// <param name="backendNodeId">Alternative to node ID for specifying the input element</param>
        /// <param name="objectId">Alternative to node ID for specifying the input element</param>
        public async Task SetFileInputFiles(string[] files, int? nodeId = null, int? backendNodeId = null, string objectId = null)
        {
            // An ExpandoObject serialises only the members that were added, so the node ids left
            // unset are omitted from the JSON instead of being sent as null.
            dynamic parameters = new ExpandoObject();
            // The paths are passed as they are; the page's input element receives them.
            parameters.files = files;

            if (nodeId.HasValue)
            {
                parameters.nodeId = nodeId;
            }

            if (backendNodeId.HasValue)
            {
                parameters.backendNodeId = backendNodeId;
            }

            if (objectId != null)
            {
                parameters.objectId = objectId;
            }

            string result = Serializer.Serialize(parameters);
            // The protocol response is discarded, and a failed dispatch only shows up in the log.
            await this.WebView2.CallDevToolsProtocolMethodAsync("DOM.setFileInputFiles", result).ConfigureAwait(false);
        }
    }
}
