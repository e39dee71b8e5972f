/*
 * Handles SignIn by acquiring a Graph token for the payload user and then dispatching SignedIn. If
 * the token's account matches the payload user and that user has not expired, the payload user is
 * reused. Otherwise a new User is built from the token and stored as the current user first.
 * Consumer tenants get UserType.Consumer with no SharePoint host, while other tenants look up the
 * host through the Graph drive root and take Commercial flags from token claims. Each failure path
 * resets the current user and dispatches a message for that kind of failure.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Entities;
using Dornenor.Entities;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Microsoft.IdentityModel.JsonWebTokens;
using System;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Dornenor.Handlers
{

    public class SignInHandler : Handler<SignIn>
    {
        private MicrosoftAuthService MicrosoftAuthService { get; }

        private MicrosoftGraphApiGateway GraphApiService { get; }

        /// <summary>
        /// The single ".default" scope asks the identity platform for the Graph permissions already
        /// configured for the app.
        /// </summary>
        private static readonly string[] SignInScopes =
        {
            "https://graph.microsoft.com/.default"
        };

        public SignInHandler(IScopedDispatcher dispatcher, Logger logger, MicrosoftAuthService microsoftAuthService, MicrosoftGraphApiGateway graphApiService) : base(dispatcher, logger)
        {
            MicrosoftAuthService = microsoftAuthService;
            GraphApiService = graphApiService;
        }

        public override async Task Handle(SignIn message)
        {
            try
            {
                // Acquire the user token first
                var signInResult = await MicrosoftAuthService.AcquireToken(message.Payload.User, SignInScopes).ConfigureAwait(false);

                // Check if the current user has changed before constructing and dispatching the final SignedIn message
                bool currentUserUnchanged = message.Payload.User.Identifier == signInResult.HomeAccountId.Identifier && !message.Payload.User.IsExpired();
                // In this case no Graph call is made and UserSettings is left untouched.
                if (currentUserUnchanged)
                {
                    await Dispatcher.Dispatch(new SignedIn(message.Payload.User, signInResult)).ConfigureAwait(false);
                    return;
                }

                // The new user is stored before SignedIn is dispatched, so handlers of SignedIn
                // read it from UserSettings.
                User newUser = await ConstructCurrentUser(signInResult).ConfigureAwait(false);
                UserSettings.Values.CurrentUser = newUser;

                await Dispatcher.Dispatch(new SignedIn(newUser, signInResult)).ConfigureAwait(false);
            }
            catch (MicrosoftAutoLoginInteractionRequiredException ex) // silent login failed
            {
                // The silent flow needed interaction; the current user is replaced with a fresh
                // one and the system-account default is turned off.
                UserSettings.Values.CurrentUser = new User(defaultToSystemAccount: false);

                // Immediately terminate the signing-in process by dispatching AutoSignInDisabled since we don't want to prompt user with the login screen
                await Dispatcher.Dispatch(new AutoSignInDisabled(ex)).ConfigureAwait(false);
            }
            catch (MicrosoftAuthCanceledException ex) // user closed the login form
            {
                // The user closed the form, so the current user is reset the same way as for an
                // interaction-required failure.
                UserSettings.Values.CurrentUser = new User(defaultToSystemAccount: false);

                await Dispatcher.Dispatch(new SignInCanceled(ex)).ConfigureAwait(false);
            }
            catch (Exception ex) // an opaque exception
            {
                var currentUser = message.Payload.User;

                // Keeps only the payload user's DefaultToSystemAccount setting and drops the rest
                // of its state.
                UserSettings.Values.CurrentUser = new User(currentUser.DefaultToSystemAccount);

                await Dispatcher.Dispatch(new SignInFailed(ex)).ConfigureAwait(false);
            }
        }

        private async Task<User> ConstructCurrentUser(MicrosoftLoggedInResult signInResult)
        {
            // Skip retrieving SharePoint hostname for consumer accounts
            if (User.IsTenantMSA(signInResult.HomeAccountId.TenantId))
            {
                return new User(signInResult.HomeAccountId, null, UserType.Consumer);
            }

            // The token is parsed before the Graph call, so a malformed token throws before any
            // network request and is reported as SignInFailed.
            var token = new JsonWebToken(signInResult.AccessToken);

            string sharepointHostname = await GetTenantSharePointHostname(signInResult.AccessToken).ConfigureAwait(false);

            return new User(signInResult.HomeAccountId, sharepointHostname, ExtractUserType(token));
        }

        private async Task<string> GetTenantSharePointHostname(string accessToken)
        {
            var response = await GraphApiService.GetDriveRoot(accessToken).ConfigureAwait(false);
            var webUrl = response.WebUrl?.Host;
            // A missing WebUrl or an empty host throws here, and Handle's general catch turns it
            // into SignInFailed.
            if (string.IsNullOrEmpty(webUrl))
            {
                throw new InvalidOperationException("Unable to get SharePoint hostname");
            }
            return webUrl;
        }

        private static bool IsTokenSubjectToEUDB(JsonWebToken token)
        {
            // An absent claim gives null, so the result is false.
            var xms_tdbr = token.Claims.FirstOrDefault(claim => claim.Type == "xms_tdbr")?.Value;
            return xms_tdbr == "EU";
        }

        private static bool IsTokenGCC(JsonWebToken token)
        {
            var tenant_region_scope = token.Claims.FirstOrDefault(claim => claim.Type == "tenant_region_scope")?.Value;
            var tenant_region_sub_scope = token.Claims.FirstOrDefault(claim => claim.Type == "tenant_region_sub_scope")?.Value;
            // Both claims must match; for example, scope NA with no sub-scope gives false.
            return tenant_region_scope == "NA" && tenant_region_sub_scope == "GCC";
        }

        private static UserType ExtractUserType(JsonWebToken token)
        {
            // The EUDB check runs first, so a token carrying both the EU and the GCC claims yields
            // Commercial | EUDB only.
            if (IsTokenSubjectToEUDB(token))
            {
                return UserType.Commercial | UserType.EUDB;
            }
            else if (IsTokenGCC(token))
            {
                return UserType.Commercial | UserType.GCC;
            }

            return UserType.Commercial;
        }
    }
}
