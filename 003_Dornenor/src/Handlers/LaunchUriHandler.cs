/*
 * Launches an absolute URI requested by a LaunchUri message, then reports the outcome as either
 * UriLaunched or LaunchUriFailed. Each rejection is thrown as a LaunchUriException carrying a
 * LaunchUriError, and the catch blocks turn it into the failure message. IsUriAllowed decides
 * whether the scheme may be opened and also tells Handle whether it is http, because only non-http
 * schemes require a target package family name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Windows.System;

namespace Dornenor.Handlers
{
    public class LaunchUriHandler : Handler<LaunchUri>
    {
        /// <summary>
        /// Schemes that IsUriAllowed accepts without further checks, compared ignoring case.
        /// </summary>
        private static readonly List<string> HttpProtocols = [
            "http",
            "https"
        ];

        /// <summary>
        /// Prefixes a scheme must start with, ignoring case, to be allowed once it is neither
        /// http(s) nor one of the app's own schemes. For example, "ms-settings" passes and "mailto"
        /// is rejected.
        /// </summary>
        private static readonly List<string> AllowedMicrosoftProtocolPrefixes = [
            "ms-",
            "microsoft-",
        ];

        public LaunchUriHandler(IScopedDispatcher dispatcher, Logger logger)
            : base(dispatcher, logger)
        {

        }

        /// <inheritdoc/>
        public async override Task Handle(LaunchUri message)
        {
            try
            {
                // Relative strings fail here. A null or empty Uri also fails to parse and ends as
                // InvalidUri.
                if (!Uri.TryCreate(message.Payload.Uri, UriKind.Absolute, out Uri? uri))
                {
                    throw new LaunchUriException(LaunchUriError.InvalidUri);
                }

                if (!IsUriAllowed(uri, out bool isHttp))
                {
                    throw new LaunchUriException(LaunchUriError.UriNotAllowed);
                }

                // Non-http launches must name a target package. Http may omit it and then opens
                // with default options.
                if (!isHttp && string.IsNullOrEmpty(message.Payload.TargetApplicationPackageFamilyName))
                {
                    throw new LaunchUriException(LaunchUriError.PackageFamilyNameRequired);
                }

                LauncherOptions options = new();
                // When a package is given, it is checked even for http, and the launch is
                // restricted to that package.
                if (!string.IsNullOrEmpty(message.Payload.TargetApplicationPackageFamilyName))
                {
                    if (await Launcher.QueryUriSupportAsync(uri, LaunchQuerySupportType.Uri, message.Payload.TargetApplicationPackageFamilyName) != LaunchQuerySupportStatus.Available)
                    {
                        throw new LaunchUriException(LaunchUriError.PackageUnavailable);
                    }

                    options.TargetApplicationPackageFamilyName = message.Payload.TargetApplicationPackageFamilyName;
                }

                // Launcher reports an unsuccessful launch as false rather than as an exception, so
                // it is mapped to Unknown.
                if (!await Launcher.LaunchUriAsync(uri, options))
                {
                    throw new LaunchUriException(LaunchUriError.Unknown);
                }

                await Dispatcher
                    .Dispatch(new UriLaunched())
                    .ConfigureAwait(false);
            }
            catch (LaunchUriException exception)
            {
                await Dispatcher
                    .Dispatch(new LaunchUriFailed(exception))
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                // Any other exception, such as one thrown by the Launcher calls, reaches the same
                // failure message as an Unknown error with the original as inner exception.
                try
                {
                    // Wrap any exceptions in LaunchUriException for error code extraction.
                    throw new LaunchUriException(LaunchUriError.Unknown, exception);
                }
                catch (LaunchUriException uriException)
                {
                    await Dispatcher
                        .Dispatch(new LaunchUriFailed(uriException))
                        .ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// The order of checks matters: http(s) wins first, the app's own protocols are then
        /// rejected even if they carried an allowed prefix, and only then are prefixes tested.
        /// isHttp is true only on the first path.
        /// </summary>
        private static bool IsUriAllowed(Uri uri, out bool isHttp)
        {
            isHttp = false;

            // Always allowed.
            if (HttpProtocols.Any(protocol => protocol.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)))
            {
                isHttp = true;
                return true;
            }

            // Disallowed.
            if (AppConfiguration.AppProtocols.Any(protocol => protocol.Scheme.Equals(uri.Scheme, StringComparison.OrdinalIgnoreCase)))
            {
                return false;
            }

            // Allowed when the scheme is one of the permitted prefixes.
            return AllowedMicrosoftProtocolPrefixes.Exists(prefix => uri.Scheme.StartsWith(prefix, StringComparison.OrdinalIgnoreCase));
        }
    }
}
