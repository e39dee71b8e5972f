using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;
using System;
using System.Threading.Tasks;

namespace Dornenor.Services
{
    /// <summary>
    /// Represents the WebView2 service.
    /// </summary>
    public class WebView2Service
    {
        /// <summary>
        /// Occurs when the web view is set and ready to be used.
        /// </summary>
        public event EventHandler OnWebView2Ready;

        /// <summary>
        /// Gets or sets the web view instance.
        /// </summary>
        private WebView2 WebView2 { get; set; }

        /// <summary>
        /// Gets the window service.
        /// </summary>
        private WindowService WindowService { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WebView2Service"/> class.
        /// </summary>
        /// <param name="windowService">The window service.</param>
        public WebView2Service(WindowService windowService)
        {
            this.WindowService = windowService;
        }

        /// <summary>
        /// Sets the web view.
        /// </summary>
        /// <param name="webView2">The web view.</param>
        public void SetWebView2(WebView2 webView2)
        {
            this.WebView2 = webView2;
            // The event is raised on every call, including a repeated one. The control may not
            // have its CoreWebView2 yet, so IsReady is the check for actual use.
            this.OnWebView2Ready?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Determines whether the WebView2 is ready.
        /// </summary>
        /// <returns>
        ///   <c>true</c> if ready; otherwise, <c>false</c>.
        /// </returns>
        public async Task<bool> IsReady()
        {
            // The field is checked off the UI thread first, to avoid a dispatch when no control
            // has been set.
            if (this.WebView2 == null)
            {
                return false;
            }

            try
            {
                // CoreWebView2 is read on the UI thread because the WinUI control must only be
                // touched from that thread. Any failure, including a missing dispatcher, reads as
                // not ready.
                return await this.WindowService.InvokeAsync(() => this.WebView2.CoreWebView2 != null).ConfigureAwait(false);
            }
            catch
            {
                return false;
            }
        } // IsReady

        /// <summary>
        /// Posts the specified string as web message (JSON format) to WebView2 Host.
        /// </summary>
        /// <param name="message">The string follows the specified JSON format.</param>
        public async Task PostWebMessageAsJson(string message)
        {
            // Does nothing when there is no control or its core is not created yet.
            await this.WindowService.InvokeAsync(() => WebView2?.CoreWebView2?.PostWebMessageAsJson(message)).ConfigureAwait(false);
        }

        /// <summary>
        /// Executes the specified JavaScript.
        /// </summary>
        /// <param name="javaScript">The Java script.</param>
        /// <returns>The result string of execute Java script. This function returns a string typed Data that is a JSON encoded string.If the result is undefined, contains a reference cycle, or otherwise is not able to be encoded into JSON, then the result is considered to be null, which is encoded in JSON as the string "null".</returns>
        public async Task<string> ExecuteScriptAsync(string javaScript)
        {
            return await this.WindowService.InvokeAsync(
                async () =>
                {
                    // Runs on the UI thread, and the awaited script result is passed back through
                    // the dispatcher task.
                    return this.WebView2 is null ? null : await this.WebView2.ExecuteScriptAsync(javaScript);
                }).ConfigureAwait(false);
        }

        /// <summary>
        /// Calls CDP methods asynchronous.
        /// </summary>
        /// <param name="methodName">Name of the method.</param>
        /// <param name="parametersAsJson">The parameters as json.</param>
        /// <returns>A task representing the asynchronous operation that, when completed returns the parameters property of the corresponding CDP event in JSON format.</returns>
        public async Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson)
        {
            return await this.WindowService.InvokeAsync(
                async () =>
                {
                    // The result is the protocol method's return value as a JSON string. It is null
                    // without a control or its core, and InvokeAsync yields the default (null) if
                    // dispatching fails.
                    return this.WebView2?.CoreWebView2 is { } core ? await core.CallDevToolsProtocolMethodAsync(methodName, parametersAsJson) : null;
                }).ConfigureAwait(false);
        }
    }
}
