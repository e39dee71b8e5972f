/*
 * Runs the Google connection flow by sending the user to the consumer app's OAuth page and
 * catching the redirect that comes back into the app. `Handle` first registers a one-off listener
 * for protocol activations. It then opens the authorization URL in the system's default handler.
 * The listener reacts only to URIs whose path matches an integration redirect for the requested
 * slug. From that redirect's query string it dispatches either a connected message or a failure.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.System;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Serializers;
using Dornenor.Utils;
using Dornenor.Config;
using Dornenor.Services;

namespace Dornenor.Handlers;

public class ConnectToGoogleHandler : Handler<ConnectToGoogle>
{
    private Serializer Serializer { get; }
    public ConnectToGoogleHandler(
        IScopedDispatcher dispatcher,
        Logger logger,
        Serializer serializer
    ) : base(dispatcher, logger)
    {
        Serializer = serializer;
    }
    public override async Task Handle(ConnectToGoogle message)
    {
        // The listener is registered before the browser is launched, so the redirect cannot arrive
        // before anyone is listening. It stays registered even if the launch fails.
        Dispatcher.Register<ProtocolActivated>(async (ProtocolActivated msg, IScopedDispatcher dispatcher, Action done) =>
        {
            // There is one valid redirect per configured app protocol. The comparison ignores the
            // query, so any URI with a matching scheme and path counts as the OAuth result.
            if (GetValidRedirectUrls(message.Payload.Slug).All(url => url.GetLeftPart(UriPartial.Path) != msg.TargetUri.GetLeftPart(UriPartial.Path)))
            {
                return;
            }
            // `done` and `PreventDefault` are reached only for a matching redirect. Unrelated
            // protocol activations return without calling them.
            done();
            msg.PreventDefault();
            var result = msg.TargetUri.Query.FromQueryString();
            var error = result.Get("error");
            // An `error` value from the provider is passed on as the failure reason.
            if (!string.IsNullOrEmpty(error))
            {
                await dispatcher.Dispatch(new ConnectToGoogleFailed(message.Payload.Slug, error)).ConfigureAwait(false);
                return;
            }
            var accessToken = result.Get("access_token");
            string? subjectId = result.Get("sub");
            // `expires_in` must parse as an integer. Together with a non-empty access token this
            // is the minimum for success. `sub` is optional and may be null.
            var isExpiresIncluded = int.TryParse(result.Get("expires_in"), out int expiresIn);
            if (string.IsNullOrEmpty(accessToken) || !isExpiresIncluded)
            {
                await dispatcher.Dispatch(new ConnectToGoogleFailed(message.Payload.Slug, "GOOGLE_INTEGRATION_INVALID_RESULT")).ConfigureAwait(false);
                return;
            }
            await dispatcher.Dispatch(new ConnectedToGoogle(message.Payload.Slug, accessToken!, subjectId!, expiresIn)).ConfigureAwait(false);
        });
        if (!await LaunchUri(GetAuthorizationUrl(message.Payload.Slug, message.Payload.AuthorizationCode)).ConfigureAwait(false))
        {
            await Dispatcher.Dispatch(new ConnectToGoogleFailed(message.Payload.Slug, "GOOGLE_FAILED_TO_OPEN_OAUTH_WINDOW")).ConfigureAwait(false);
        }
    }
    /// <summary>
    /// Builds the consumer app URL with its path replaced by the slug's connect endpoint. The query
    /// holds the code and a serialized state that marks the request as coming from the Windows
    /// native app.
    /// </summary>
    Uri GetAuthorizationUrl(string slug, string authorizationCode)
    {
        Dictionary<string, string> state = new Dictionary<string, string>
        {
            { "app_variant", "windows-native" }
        };
        NameValueCollection query = new NameValueCollection
        {
            ["code"] = authorizationCode,
            ["state"] = Serializer.Serialize(state)
        };
        var builder = new UriBuilder(AppConfiguration.ConsumerAppUrl)
        {
            Path = $"/v2/oauth/auth/{slug}/connect",
            Query = query.ToQueryString(),
        };
        return builder.Uri;
    }
    private static IEnumerable<Uri> GetValidRedirectUrls(string slug)
    {
        return AppConfiguration.AppProtocols.Select(protocol => new Uri($"{protocol.Scheme}:/integrations/{slug}/handle"));
    }
    /// <summary>
    /// Returns the launcher's result, so false means the system could not open the URI.
    /// </summary>
    private static async Task<bool> LaunchUri(Uri uri)
    {
        return await Launcher.LaunchUriAsync(uri);
    }
}
