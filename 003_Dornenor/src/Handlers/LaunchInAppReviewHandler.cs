using System;
using System.Threading.Tasks;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Contracts.Handlers;
using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Services;
using Windows.Services.Store;

namespace Dornenor.Handlers;

/// <summary>
/// Opens the store's rate-and-review dialog and reports exactly one outcome: submitted, cancelled
/// or failed.
/// </summary>
public class LaunchInAppReviewHandler : Handler<LaunchInAppReview>
{
    private WindowService Window { get; }
    private StoreContextService StoreContextService { get; }

    public LaunchInAppReviewHandler(IScopedDispatcher dispatcher, Logger logger, WindowService window, StoreContextService storeContextService) : base(dispatcher, logger)
    {
        Window = window;
        StoreContextService = storeContextService;
    }

    public override async Task Handle(LaunchInAppReview message)
    {
        try
        {
            // Re-initialize StoreContextService
            StoreContextService.Initialize();

            // The dialog request runs through the window so it is made on the main window's
            // thread.
            var result = await Window.InvokeAsync(async () => await StoreContextService.Context.RequestRateAndReviewAppAsync()).ConfigureAwait(false);

            switch (result.Status)
            {
                case StoreRateAndReviewStatus.Succeeded:
                    // Success indicates that the dialog box was successfully closed and that the rating/review was submitted.
                    // The wasUpdated property can be checked to determine if the user updated their rating/review rather than providing a new rating/review.
                    await Dispatcher.Dispatch(new InAppReviewSubmitted(result.WasUpdated)).ConfigureAwait(false);
                    break;

                case StoreRateAndReviewStatus.CanceledByUser:
                    // Canceled indicates that the user canceled the dialog box.
                    await Dispatcher.Dispatch(new InAppReviewCancelled()).ConfigureAwait(false);
                    break;

                case StoreRateAndReviewStatus.NetworkError:
                case StoreRateAndReviewStatus.Error:
                // Network errors, general errors and any unlisted status all end up as the same
                // failure message, carrying the store's extended error.
                default:
                    // Error indicates that an exception was returned when the dialog box was shown.
                    // Check extendedError property in StoreRateAndReviewResult for more information about the error.
                    await Dispatcher.Dispatch(new InAppReviewFailed(result.ExtendedError)).ConfigureAwait(false);
                    break;
            }
        }
        catch (Exception exception)
        {
            // Exceptions thrown before or while showing the dialog become the same failure
            // message, so callers handle a single failure path.
            await Dispatcher.Dispatch(new InAppReviewFailed(exception)).ConfigureAwait(false);
        }
    }
}
