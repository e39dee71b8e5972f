/*
 * Starts linking an account with Google by opening a browser authorization page and waiting for
 * the app to be activated through its own protocol on a redirect path. Handle registers a
 * ProtocolActivated listener before launching the browser, so the callback cannot arrive
 * unobserved. The listener reads error, code and jwt from the redirect query and dispatches either
 * LinkedWithGoogle or LinkWithGoogleFailed. The static StopListening is shared by all instances,
 * so a new linking request removes the listener of the previous one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Serializers;
using Dornenor.Utils;
using Windows.System;

namespace Dornenor.Handlers
{
    public class LinkWithGoogleHandler : Handler<LinkWithGoogle>
    {
        /// <summary>
        /// Recomputed on each access from the configured app protocols. For example, a scheme "foo"
        /// yields "foo:/link/google/handle".
        /// </summary>
        private static IEnumerable<Uri> ValidRedirectUrls =>
            AppConfiguration
                .AppProtocols
                .Select(protocol => new Uri(protocol.Scheme + ":/link/google/handle"));

        private Serializer Serializer { get; }

        /// <summary>
        /// Ends the listener of the linking under way, if any.
        /// </summary>
        private static Action? StopListening;

        public LinkWithGoogleHandler(IScopedDispatcher dispatcher, Logger logger, Serializer serializer)
            : base(dispatcher, logger)
        {
            Serializer = serializer;
        }

        /// <inheritdoc/>
        public async override Task Handle(LinkWithGoogle message)
        {
            // The listener stays registered until a matching activation arrives, the browser fails
            // to open or linking starts again; unrelated activations return early without calling
            // done.
            StopListening?.Invoke();
            // Declared before assignment so the lambda below can call the removal action that
            // Register returns.
            Action done = null;
            done = StopListening = Dispatcher
                .Register<ProtocolActivated>(async (ProtocolActivated msg, IScopedDispatcher dispatcher) => {
                    // Ignore when
                    // 1 - The target URI doesn't match any of our redirect URLs
                    if (ValidRedirectUrls.All(url => url.GetLeftPart(UriPartial.Path) != msg.TargetUri.GetLeftPart(UriPartial.Path)))
                    {
                        return;
                    }

                    // Handle the result
                    done();
                    msg.PreventDefault();

                    var query = HttpUtilityExtensions.FromQueryString(msg.TargetUri.Query);

                    var error = query.Get("error");
                    if (!string.IsNullOrEmpty(error))
                    {
                        await dispatcher
                            .Dispatch(new LinkWithGoogleFailed(error))
                            .ConfigureAwait(false);

                        return;
                    }

                    var code = query.Get("code");
                    var jwt = query.Get("jwt");

                    if (string.IsNullOrEmpty(code) || string.IsNullOrEmpty(jwt))
                    {
                        var additionalInfo = "Invalid google connection result";
                        if (!string.IsNullOrEmpty(code))
                        {
                            // Shows at most 10 characters and always drops the last one. A
                            // 30-character code shows 10, and a 1-character code shows none.
                            additionalInfo += $"; Code: {code.Substring(0, Math.Min(code.Length - 1, 10))}...";
                        }

                        if (!string.IsNullOrEmpty(jwt))
                        {
                            // Same truncation with a limit of 5: a 3-character jwt shows its first
                            // 2 characters.
                            additionalInfo += $"; JWT: {jwt.Substring(0, Math.Min(jwt.Length - 1, 5))}...";
                        }

                        await dispatcher
                            .Dispatch(new LinkWithGoogleFailed("GOOGLE_LINK_INVALID_RESULT"))
                            .ConfigureAwait(false);

                        return;
                    }

                    await dispatcher
                        .Dispatch(new LinkedWithGoogle(code, jwt))
                        .ConfigureAwait(false);
                });

            // The code and JWT from the request go to the consumer app's connect page, not to the
            // redirect listener.
            var result = await LaunchUri(GetAuthorizationUrl(message.Payload.Code, message.Payload.JWT))
                .ConfigureAwait(false);

            // If the browser cannot be opened, no redirect will come, so the listener is removed
            // before reporting failure.
            if (!result)
            {
                done();
                await Dispatcher
                    .Dispatch(new LinkWithGoogleFailed("GOOGLE_FAILED_TO_OPEN_OAUTH_WINDOW"))
                    .ConfigureAwait(false);
            }
        }

        private Uri GetAuthorizationUrl(string code, string jwt)
        {
            // The state parameter is this dictionary serialized by the injected Serializer.
            Dictionary<string, string> state = new()
            {
                ["app_variant"] = "windows-native"
            };

            var query = new System.Collections.Specialized.NameValueCollection
            {
                ["code"] = code,
                ["jwt"] = jwt,
                ["state"] = Serializer.Serialize(state)
            };

            // Host and scheme come from ConsumerAppUrl; its path and query are replaced.
            var builder = new UriBuilder(AppConfiguration.ConsumerAppUrl)
            {
                Path = "/v2/link/google/connect",
                Query = query.ToQueryString()
            };

            return builder.Uri;
        }

        private static async Task<bool> LaunchUri(Uri uri)
        {
            return await Launcher.LaunchUriAsync(uri);
        }
    }
}
