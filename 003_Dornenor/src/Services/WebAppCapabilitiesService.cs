/*
 * Reads the capability object that the hosted web page publishes on window.dornenorWebApp and
 * stores it as WebAppCapabilities. Initialize evaluates a script in WebView2 and treats a missing
 * object as empty capabilities. It reports a disposed or unusable WebView2 through a
 * DisposedWebView2Detected message and falls back to defaults when the JSON is malformed.
 */
using System;
using System.Threading.Tasks;
using System.Text.Json;
using Dornenor.Dispatchers;
using Dornenor.Entities;
using Dornenor.Facades;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Serializers;

namespace Dornenor.Services
{
    public class WebAppCapabilitiesService
    {
        public WebAppCapabilities Capabilities { get; private set; }

        private Serializer Serializer { get; }
        private WebView2Facade WebView2 { get; }
        private Dispatcher Dispatcher { get; }
        private Logger Logger { get; }

        public WebAppCapabilitiesService(Serializer serializer, WebView2Facade webView2, Dispatcher dispatcher, Logger logger)
        {
            Serializer = serializer;
            WebView2 = webView2;
            Dispatcher = dispatcher;
            Logger = logger;
        }

        public async Task Initialize()
        {
            string capabilities;
            try
            {
                // ExecuteScriptAsync returns the result as JSON text, so an absent object or
                // property arrives as the string null rather than a null reference.
                capabilities = await WebView2.ExecuteScriptAsync("window.dornenorWebApp && window.dornenorWebApp.capabilities").ConfigureAwait(false);
                if (string.IsNullOrEmpty(capabilities) || capabilities == "null")
                {
                    Capabilities = new();
                    return;
                }
            }
            catch (Exception ex) when (ex is ObjectDisposedException or InvalidOperationException or TaskCanceledException)
            {
                // Other components learn about the dead WebView2 through the dispatcher, while
                // this service still leaves a default-constructed Capabilities.
                await Dispatcher.Dispatch(new DisposedWebView2Detected(ex)).ConfigureAwait(false);
                Capabilities = new();
                return;
            }

            try
            {
                Capabilities = Serializer.Deserialize<WebAppCapabilities>(capabilities);
            }
            catch (JsonException ex)
            {
                // Malformed JSON is logged and replaced with defaults instead of being thrown to
                // the caller.
                Logger.Log(ex);
                Capabilities = new();
            }
        }
    }
}
