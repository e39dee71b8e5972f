/*
 * Groups the DOM and Runtime CDP services under one object, taken in through the constructor and
 * exposed read-only.
 */
using Dornenor.Services.CDP;

namespace Dornenor.Facades
{
    public class WebView2CDPFacade
    {
        public DOM DOM { get; }

        public Runtime Runtime { get; }

        public WebView2CDPFacade(DOM dom, Runtime runtime)
        {
            DOM = dom;
            Runtime = runtime;
        }
    }
}
