/*
 * Stores the user's answer to the consent request as the metered-connection setting, then echoes
 * the same value in CTAConsentRegistered.
 */
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Loggers;
using Dornenor.Messages;

namespace Dornenor.Handlers
{
    public class RegisterCTAConsentHandler : Handler<RegisterCTAConsent>
    {
        public RegisterCTAConsentHandler(IScopedDispatcher dispatcher, Logger logger)
            : base(dispatcher, logger)
        {
        }

        /// <inheritdoc/>
        public async override Task Handle(RegisterCTAConsent message)
        {
            UserSettings.Values.IsMeteredConnectionUsageAllowed = message.Agreed;
            await Dispatcher.Dispatch(new CTAConsentRegistered(message.Agreed)).ConfigureAwait(false);
        }
    }
}
