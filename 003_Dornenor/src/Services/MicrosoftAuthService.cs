/*
 * Obtains Microsoft identity tokens through MSAL by trying a silent acquisition first and falling
 * back to an interactive prompt parented to the app window. The public AcquireToken overloads
 * resolve an account from a cached account id, a username hint or a user's system-account
 * preference. They then funnel into one private AcquireToken, which picks between the
 * operating-system account path (AutoLogin) and the cached-account path. Group policy fixes the
 * default client at construction, while AutoLogin picks its client from the system account type,
 * and remote configuration can block it. MSAL failures are wrapped in the app's own exception
 * types, tagged with the API that failed.
 */
using Dornenor.Config;
using Dornenor.Entities;
using Dornenor.Loggers;
using Microsoft.Identity.Client;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dornenor.Services
{
    public class MicrosoftAuthService
    {
        private Logger Logger { get; }
        private WindowService Window { get; }
        private ECSConfiguration ECSConfiguration { get; }
        private GroupPolicy GroupPolicy { get; }
        /// <summary>
        /// The common client serves cached-account flows when consumer sign-in is allowed. The
        /// commercial client serves them otherwise and also handles AAD auto login. The consumer
        /// client is used only for MSA auto login.
        /// </summary>
        private IPublicClientApplication CommonMSALClient { get; }
        private IPublicClientApplication ConsumerMSALClient { get; }
        private IPublicClientApplication CommercialMSALClient { get; }
        private IPublicClientApplication DefaultMSALClient { get; }

        public MicrosoftAuthService(
            Logger logger,
            WindowService window,
            ECSConfiguration ecsConfiguration,
            GroupPolicy groupPolicy,
            IPublicClientApplication commonMSALClient,
            IPublicClientApplication consumerMSALClient,
            IPublicClientApplication commercialMSALClient)
        {
            Logger = logger;
            Window = window;
            ECSConfiguration = ecsConfiguration;
            GroupPolicy = groupPolicy;
            CommonMSALClient = commonMSALClient;
            ConsumerMSALClient = consumerMSALClient;
            CommercialMSALClient = commercialMSALClient;

            // With consumer accounts disabled by group policy, the commercial client becomes the
            // default, so every account lookup and non-system token request goes through it.
            DefaultMSALClient = CommonMSALClient;
            if (!GroupPolicy.ConsumerEnabled)
            {
                DefaultMSALClient = CommercialMSALClient;
            }
        }

        /// <summary>
        /// See to: https://learn.microsoft.com/en-us/azure/active-directory/develop/v2-oauth-ropc#extra-query-parameters
        /// </summary>
        private static Dictionary<string, string> DefaultParams { get; } = new()
        {
            // MSAL might return 403 error when authentication multiple times if the resource parameter is empty
            { "resource", "" },
        };

        /// <summary>
        /// Looks the account up by identifier first, then by login hint. When no cached account is
        /// found, the interactive fallback receives the login hint so the prompt can be prefilled.
        /// </summary>
        public async Task<MicrosoftLoggedInResult> AcquireToken(string identifier, string loginHint, IEnumerable<string> scopes, Dictionary<string,string>? extraParams = null)
        {
            var account = await FindAccount(identifier, loginHint).ConfigureAwait(false);
            var result = await AcquireToken(account, scopes, extraParams, loginHint).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// A user flagged to default to the system account skips the account cache and goes
        /// straight to AutoLogin. Otherwise only the stored identifier is used, with no login hint.
        /// </summary>
        public async Task<MicrosoftLoggedInResult> AcquireToken(User user, IEnumerable<string> scopes, Dictionary<string,string>? extraParams = null)
        {
            // Try to login with system account without SSO if default to system account
            if (user.DefaultToSystemAccount)
            {
                var loginResult = await AutoLogin(scopes, extraParams).ConfigureAwait(false);

                return loginResult;
            }

            var result = await AcquireToken(user.Identifier, scopes, extraParams).ConfigureAwait(false);

            return result;
        }

        public async Task<MicrosoftLoggedInResult> AcquireToken(string identifier, IEnumerable<string> scopes, Dictionary<string,string>? extraParams = null)
        {
            var account = await FindAccountByAccountId(identifier).ConfigureAwait(false);
            var result = await AcquireToken(account, scopes, extraParams).ConfigureAwait(false);
            return result;
        }

        /// <summary>
        /// The OS account goes to AutoLogin. Any other account, including null, gets one silent
        /// attempt on the default client and then an interactive one. Silent failures never reach
        /// the caller. Interactive failures are rethrown as MicrosoftAuthCanceledException when the
        /// user cancelled and as MicrosoftAuthException otherwise.
        /// </summary>
        private async Task<MicrosoftLoggedInResult> AcquireToken(IAccount? account, IEnumerable<string> scopes, Dictionary<string,string>? extraParams = null, string? loginHint = null)
        {
            // Login with system account
            if (account == PublicClientApplication.OperatingSystemAccount)
            {
                var loginResult = await AutoLogin(scopes, extraParams).ConfigureAwait(false);
                return loginResult;
            }

            try
            {
                var result = await AcquireTokenSilent(account, DefaultMSALClient, scopes, extraParams).ConfigureAwait(false);
                return result;
            }
            catch (MsalUiRequiredException)
            {
                // Do nothing because we want to do sign-in from Edge or other browser when there is no acount in Edge
            }
            catch (MicrosoftAuthInteractionRequiredException)
            {
                // Do nothing because we want to do sign-in from Edge or other browser when there is no acount in Edge
            }
            catch (Exception ex)
            {
                // Unexpected silent failures are logged instead of thrown, so the interactive
                // prompt still gets its chance.
                Logger.Log(new MicrosoftAuthException(AcquireTokenApiName.AcquireTokenSilent, ex));
            }

            try
            {
                var result = await AcquireTokenInteractive(account, DefaultMSALClient, scopes, extraParams, loginHint).ConfigureAwait(false);

                return result;
            }
            catch (MsalException ex) when (ex.ErrorCode == "authentication_canceled")
            {
                // MSAL reports user cancellation with the error code authentication_canceled, and
                // mapping it separately lets callers tell cancellation apart from failure.
                throw new MicrosoftAuthCanceledException(AcquireTokenApiName.AcquireTokenInteractive, ex);
            }
            catch (Exception ex)
            {
                throw new MicrosoftAuthException(AcquireTokenApiName.AcquireTokenInteractive, ex);
            }
        }

        /// <summary>
        /// Signs in as the Windows account, throwing MicrosoftAutoLoginInteractionRequiredException
        /// when the system account type is blocked or has no matching client. AAD uses the
        /// commercial client, MSA uses the consumer client only when group policy allows consumer
        /// accounts, and any other type leaves the client null. For example, an MSA system account
        /// with consumers disabled by policy throws here even if remote configuration allows auto
        /// login.
        /// </summary>
        private async Task<MicrosoftLoggedInResult> AutoLogin(IEnumerable<string> scopes, Dictionary<string,string>? extraParams = null)
        {
            if (DisallowedSystemAccountTypesToAutoLogin.Contains(AppConfiguration.SystemAccountType))
            {
                throw new MicrosoftAutoLoginInteractionRequiredException(AppConfiguration.SystemAccountType);
            }
            IPublicClientApplication? client = null;
            if (AppConfiguration.SystemAccountType == AccountType.AAD)
            {
                client = CommercialMSALClient;
            }
            if (AppConfiguration.SystemAccountType == AccountType.MSA && GroupPolicy.ConsumerEnabled)
            {
                client = ConsumerMSALClient;
            }
            if (client is null)
            {
                throw new MicrosoftAutoLoginInteractionRequiredException(AppConfiguration.SystemAccountType);
            }

            // Unlike the cached-account path, a silent failure other than MsalUiRequiredException
            // is thrown at once instead of falling through to the interactive prompt.
            try
            {
                var result = await AcquireTokenSilent(PublicClientApplication.OperatingSystemAccount, client, scopes, extraParams).ConfigureAwait(false);
                return result;
            }
            catch (MsalUiRequiredException)
            {
                // Do nothing because we want to do sign-in from Edge or other browser when there is no acount in Edge
            }
            catch (Exception ex)
            {
                throw new MicrosoftAuthException(AcquireTokenApiName.AcquireTokenSilent, ex);
            }

            try
            {
                var result = await AcquireTokenInteractive(PublicClientApplication.OperatingSystemAccount, client, scopes, extraParams).ConfigureAwait(false);

                return result;
            }
            catch (MsalException ex) when (ex.ErrorCode == "authentication_canceled")
            {
                throw new MicrosoftAuthCanceledException(AcquireTokenApiName.AcquireTokenInteractive, ex);
            }
            catch (Exception ex)
            {
                throw new MicrosoftAuthException(AcquireTokenApiName.AcquireTokenInteractive, ex);
            }
        }

        /// <summary>
        /// Rebuilt on every read from the current remote configuration, with Unknown always
        /// blocked. For example, DisableAutoLogin set to Commercial yields Unknown and AAD, so an
        /// AAD system account must sign in interactively. Any other value blocks only Unknown.
        /// </summary>
        private AccountType[] DisallowedSystemAccountTypesToAutoLogin
        {
            get
            {
                HashSet<AccountType> types = new HashSet<AccountType> { AccountType.Unknown };

                switch (ECSConfiguration.DisableAutoLogin)
                {
                    case ECSConfiguration.DisableAutoLoginValue.Consumer:
                        types.Add(AccountType.MSA);
                        break;
                    case ECSConfiguration.DisableAutoLoginValue.Commercial:
                        types.Add(AccountType.AAD);
                        break;
                    case ECSConfiguration.DisableAutoLoginValue.Both:
                        types.Add(AccountType.MSA);
                        types.Add(AccountType.AAD);
                        break;
                }
                
                return types.ToArray();
            }
        }

        /// <summary>
        /// A null account means the cache lookup found nothing, so it raises the
        /// interaction-required exception that the core flow catches to move on to the interactive
        /// prompt.
        /// </summary>
        private static async Task<MicrosoftLoggedInResult> AcquireTokenSilent(IAccount? account, IPublicClientApplication client, IEnumerable<string> scopes, Dictionary<string,string>? extraParameters = null)
        {
            if (account == null)
            {
                throw new MicrosoftAuthInteractionRequiredException();
            }

            scopes ??= Array.Empty<string>();
            extraParameters ??= DefaultParams;
            // When the caller passes its own dictionary, TryAdd writes a resource entry into that
            // instance if it is missing, while the shared defaults already contain one. MSAL
            // receives a fresh copy built by ToDictionary.
            extraParameters.TryAdd("resource", "");

            var authResult = await client
                .AcquireTokenSilent(scopes, account)
                .WithExtraQueryParameters(extraParameters.ToDictionary(kv => kv.Key, kv => kv.Value))
                .ExecuteAsync()
                .ConfigureAwait(false);

            // Rejects a token issued for a different identity than requested, compared by home
            // account identifier. The OS account sentinel is exempt from this check.
            if (account != PublicClientApplication.OperatingSystemAccount && authResult.Account.HomeAccountId.Identifier != account.HomeAccountId.Identifier)
            {
                throw new MicrosoftAuthAccountMismatchException(AcquireTokenApiName.AcquireTokenSilent);
            }

            var result = MicrosoftLoggedInResult.Create(authResult, AcquireTokenApiName.AcquireTokenSilent);
            return result;
        }

        /// <summary>
        /// The MSAL call runs through Window.InvokeAsync and is parented to the window handle, so
        /// the prompt belongs to the app window.
        /// </summary>
        private async Task<MicrosoftLoggedInResult> AcquireTokenInteractive(IAccount? account, IPublicClientApplication client, IEnumerable<string> scopes, Dictionary<string,string>? extraParameters = null, string? loginHint = null)
        {
            scopes ??= Array.Empty<string>();
            extraParameters ??= DefaultParams;
            extraParameters.TryAdd("resource", "");

            var authResult = await Window.InvokeAsync(() =>
            {
                var builder = client
                    .AcquireTokenInteractive(scopes)
                    .WithParentActivityOrWindow(Window.Handle)
                    .WithExtraQueryParameters(extraParameters.ToDictionary(kv => kv.Key, kv => kv.Value));

                // An account takes precedence over the login hint, and the hint is used only when
                // no cached account was found.
                if (account != null)
                {
                    builder.WithAccount(account);
                }
                else if (loginHint != null)
                {
                    builder.WithLoginHint(loginHint);
                }

                return builder.ExecuteAsync();
            }).ConfigureAwait(false);

            // Without an account there is no expected identity, so whatever account the user picks
            // in the prompt is accepted.
            if (account != null && account != PublicClientApplication.OperatingSystemAccount && authResult.Account.HomeAccountId.Identifier != account.HomeAccountId.Identifier)
            {
                throw new MicrosoftAuthAccountMismatchException(AcquireTokenApiName.AcquireTokenInteractive);
            }

            var result = MicrosoftLoggedInResult.Create(authResult, AcquireTokenApiName.AcquireTokenInteractive);
            return result;
        }

        /// <summary>
        /// A non-blank identifier wins over the login hint even if its lookup then finds nothing,
        /// and whitespace-only values count as absent. For example, identifier "  " with hint
        /// "user1" searches by username.
        /// </summary>
        private async Task<IAccount?> FindAccount(string identifier, string loginHint)
        {
            if (!string.IsNullOrWhiteSpace(identifier))
            {
                return await FindAccountByAccountId(identifier).ConfigureAwait(false);
            }

            if (!string.IsNullOrWhiteSpace(loginHint))
            {
                return await FindAccountByUsername(loginHint).ConfigureAwait(false);
            }

            return null;
        }

        // Find IAccount which exists in SSO of MSAL
        private async Task<IAccount?> FindAccountByAccountId(string identifier)
        {
            if (string.IsNullOrEmpty(identifier))
            {
                return null;
            }

            try
            {
                // Lookup errors are logged and turned into null, which the silent step treats as
                // no cached account, leading to the interactive prompt.
                var account = await DefaultMSALClient.GetAccountAsync(identifier).ConfigureAwait(false);

                return account;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                return null;
            }
        }

        /// <summary>
        /// Scans all accounts cached by the default client and returns the first whose username
        /// matches case-insensitively. An empty username or a lookup error yields null.
        /// </summary>
        private async Task<IAccount?> FindAccountByUsername(string username)
        {
            try
            {
                IAccount? account = null;
                if (!string.IsNullOrEmpty(username))
                {
                    account = (await DefaultMSALClient.GetAccountsAsync().ConfigureAwait(false)).FirstOrDefault(acc => acc.Username.Equals(username, StringComparison.OrdinalIgnoreCase));
                }

                return account;
            }
            catch (Exception ex)
            {
                Logger.Log(ex);
                return null;
            }
        }
    }
}
