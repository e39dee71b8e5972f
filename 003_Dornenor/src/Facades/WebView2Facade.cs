using Dornenor.Services;
using System;
using System.Threading.Tasks;

namespace Dornenor.Facades
{
    /// <summary>
    /// Narrow view of WebView2Service that forwards calls and re-raises the ready event. What reaches
    /// the web app can be overridden, so the dispatcher runs without a WebView2 too.
    /// </summary>
    public class WebView2Facade
    {
        public event EventHandler? OnWebView2Ready;

        public WebView2CDPFacade CDP { get; }

        private WebView2Service WebView2 { get; }

        public virtual async Task<bool> IsReady() => await WebView2.IsReady().ConfigureAwait(false);

        public WebView2Facade(WebView2Service webView2, WebView2CDPFacade cdp)
        {
            WebView2 = webView2;
            CDP = cdp;

            // The forwarding lambda keeps this facade alive as long as the service raises the
            // event.
            webView2.OnWebView2Ready += (sender, e) => OnWebView2Ready?.Invoke(sender, e);
        }

        public virtual async Task PostWebMessageAsJson(string message) => await WebView2.PostWebMessageAsJson(message).ConfigureAwait(false);

        public virtual Task<string> ExecuteScriptAsync(string javaScript) => WebView2.ExecuteScriptAsync(javaScript);

        public Task<string> CallDevToolsProtocolMethodAsync(string methodName, string parametersAsJson) => WebView2.CallDevToolsProtocolMethodAsync(methodName, parametersAsJson);
    }
}
