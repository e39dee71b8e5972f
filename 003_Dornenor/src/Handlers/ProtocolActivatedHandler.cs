/*
 * Turns a protocol activation of the app into an app-level message, unless an earlier handler
 * already handled it. The URI is tried against the open, launch, new-video and dispatch protocols
 * in that order, and the first match decides the message. A URI that matches none is rebuilt on
 * the consumer app's address and dispatched as Navigate.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Activations.Protocol;
using Dornenor.Activations.Protocol.DispatchProtocol;
using Dornenor.Activations.Protocol.LaunchProtocol;
using Dornenor.Activations.Protocol.NewVideoProtocol;
using Dornenor.Activations.Protocol.OpenProtocol;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Entities;
using FileInfo = Dornenor.Entities.FileInfo;
using Dornenor.Loggers;
using Dornenor.Messages;

namespace Dornenor.Handlers
{
    public class ProtocolActivatedHandler : Handler<ProtocolActivated>
    {
        /// <inheritdoc/>
        public override Priority Priority => Priority.Lowest;

        public ProtocolActivatedHandler(IScopedDispatcher dispatcher, Logger logger)
            : base(dispatcher, logger)
        {
        }

        /// <inheritdoc/>
        public override async Task Handle(ProtocolActivated message)
        {
            // Returning here also skips PreventDefault, leaving that to whoever handled the
            // message.
            if (message.Handled)
            {
                Logger.Log("Message has been handled, ignoring");
                return;
            }

            // Must be called even if this message was dispatched from a WebView2 handled link (prevents the browser repeating the action as a Windows Protocol).
            message.PreventDefault();

            if (OpenProtocol.TryMatch(message.TargetUri, out OpenProtocolResult? openProtocolResult))
            {
                // Each path goes through FileInfo.Create, and entries it cannot map to null are
                // dropped. The sequence is lazy, so this runs when the file list is enumerated.
                var files = openProtocolResult
                    .Files
                    .Select(FileInfo.Create)
                    .Where(file => file != null);
                await Dispatcher.Dispatch(new FileActivated("open", files, openProtocolResult.Referrer)).ConfigureAwait(false);
                return;
            }

            if (LaunchProtocol.TryMatch(message.TargetUri, out LaunchProtocolResult? launchProtocolResult))
            {
                await Dispatcher.Dispatch(new Navigate(launchProtocolResult.Uri, launchProtocolResult.Referrer)).ConfigureAwait(false);
                return;
            }

            if (NewVideoProtocol.TryMatch(message.TargetUri, out NewVideoProtocolResult? newVideoProtocolResult))
            {
                await Dispatcher.Dispatch(new NewVideoActivated(newVideoProtocolResult.Referrer)).ConfigureAwait(false);
                return;
            }

            if (DispatchProtocol.TryMatch(message.TargetUri, out DispatchProtocolResult? messageProtocolResult))
            {
                await Dispatcher.Dispatch(new MessageActivated(messageProtocolResult.Message, messageProtocolResult.Referrer)).ConfigureAwait(false);
                return;
            }

            // Use local UriBuilder to overcome quirks from Uri.TryCreate
            var uri = new UriBuilder(AppConfiguration.ConsumerAppUrl)
            {
                Path = message.TargetUri.LocalPath,
                Query = message.TargetUri.Query.TrimStart('?'),
                Fragment = message.TargetUri.Fragment.TrimStart('#')
            }.Uri;

            // The referrer is parsed from the rebuilt query, which includes its leading '?'.
            var referrer = Entities.Referrer.Create(queryString: uri.Query);
            await Dispatcher.Dispatch(new Navigate(uri, referrer)).ConfigureAwait(false);
        }
    }
}
