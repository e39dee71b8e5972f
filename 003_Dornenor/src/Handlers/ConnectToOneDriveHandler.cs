/*
 * Connects a OneDrive account by asking `MicrosoftAuthService` for a token with the requested
 * account, login hint and scopes. The result is reported as one of three messages: connected with
 * the access and ID tokens, canceled, or failed with the exception. The cancel catch has to stay
 * above the general one, because otherwise cancellations would be reported as failures.
 */
using System;
using System.Threading.Tasks;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;

namespace Dornenor.Handlers;

public class ConnectToOneDriveHandler: Handler<ConnectToOneDrive>
{
    private MicrosoftAuthService MicrosoftAuthService { get; }
    public ConnectToOneDriveHandler(
        IScopedDispatcher dispatcher,
        Logger logger,
        MicrosoftAuthService microsoftAuthService
    ) : base(dispatcher, logger)
    {
        MicrosoftAuthService = microsoftAuthService;
    }
    public override async Task Handle(ConnectToOneDrive message)
    {
        try
        {
            var tokenResult = await MicrosoftAuthService
                .AcquireToken(message.Payload.AccountId, message.Payload.LoginHint, message.Payload.Scopes)
                .ConfigureAwait(false);
            await Dispatcher.Dispatch(new ConnectedToOneDrive(tokenResult.AccessToken, tokenResult.IdToken)).ConfigureAwait(false);
        }
        catch (MicrosoftAuthCanceledException)
        {
            await Dispatcher.Dispatch(new ConnectToOneDriveCanceled()).ConfigureAwait(false);
        }
        catch (Exception ex)
        {
            await Dispatcher.Dispatch(new ConnectToOneDriveFailed(ex)).ConfigureAwait(false);
        }
    }
}
