/*
 * Requests a delegated Microsoft token for the current user and answers with a message tied to the
 * request's MessageId. It dispatches DelegatedTokenAcquired on success and
 * AcquireDelegatedTokenCanceled when the auth service throws MicrosoftAuthCanceledException. Any
 * other exception produces AcquireDelegatedTokenFailed.
 */
using System.Linq;
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;

namespace Dornenor.Handlers;

public class AcquireDelegatedTokenHandler(
    IScopedDispatcher dispatcher,
    Logger logger,
    MicrosoftAuthService microsoftAuthService)
    : Handler<AcquireDelegatedToken>(dispatcher, logger)
{
    private MicrosoftAuthService MicrosoftAuthService { get; } = microsoftAuthService;

    public override async Task Handle(AcquireDelegatedToken message)
    {
        var user = UserSettings.Values.CurrentUser;
        var messageId = message.Payload.MessageId;

        try
        {
            // A None user is turned into an exception so that the general catch reports it as a
            // failure instead of attempting acquisition.
            if (user.Type == Contracts.Entities.UserType.None)
            {
                throw new System.InvalidOperationException("Current user is none");
            }

            // ExtraParameters is copied into a new dictionary, or passed as null when it is
            // absent.
            var microsoftLoggedInResult = await MicrosoftAuthService.AcquireToken(
                user,
                message.Payload.Scopes,
                message.Payload.ExtraParameters?.ToDictionary(kv => kv.Key, kv => kv.Value)
            ).ConfigureAwait(false);
            await Dispatcher.Dispatch(new DelegatedTokenAcquired(messageId, microsoftLoggedInResult))
                .ConfigureAwait(false);
        }
        catch (MicrosoftAuthCanceledException e)
        {
            await Dispatcher.Dispatch(new AcquireDelegatedTokenCanceled(messageId, e)).ConfigureAwait(false);
        }
        catch (System.Exception e)
        {
            await Dispatcher.Dispatch(new AcquireDelegatedTokenFailed(messageId, e)).ConfigureAwait(false);
        }
    }
}
