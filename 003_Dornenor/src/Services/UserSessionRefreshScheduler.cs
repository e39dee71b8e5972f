/*
 * Keeps the current user's session fresh by waiting until its expiry time, dispatching a SignIn
 * message and reacting to the SignedIn, SignInCanceled or SignInFailed reply. One
 * CancellationTokenSource governs the whole chain: Schedule and Suspend cancel and replace it, and
 * every wait and handler observes the token captured when the chain started. Message subscriptions
 * are kept as unsubscribe actions and removed together once any outcome arrives or the chain is
 * cancelled. A successful sign-in schedules the next refresh, while a failure can sign the user
 * out and re-evaluate.
 */
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Dispatchers;
using Dornenor.Entities;
using Dornenor.Messages;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dornenor.Services
{
    public class UserSessionRefreshScheduler : IDisposable
    {
        private bool Disposed;
        private Dispatcher Dispatcher { get; }
        private CancellationTokenSource TokenSource { get; set; } = new();
        /// <summary>
        /// Unsubscribe callbacks for the dispatcher registrations of a pending sign-in or sign-out.
        /// The list also serves as its own lock.
        /// </summary>
        private List<Action> ActionsToUnsubscribe { get; } = new();
        private readonly object TokenLock = new object();

        public UserSessionRefreshScheduler(Dispatcher dispatcher)
        {
            Dispatcher = dispatcher;
        }

        /// <summary>
        /// Restarts scheduling, so Suspend cancels any running wait or pending sign-in before the
        /// new chain starts on the fresh token.
        /// </summary>
        public async Task Schedule(bool signOutWhenFailed)
        {
            // cancel current session scheduling
            Suspend();

            await Schedule(signOutWhenFailed, TokenSource.Token).ConfigureAwait(false);
        }

        public static bool IsSessionUpdated(User user)
        {
            var result = !user.IsExpired();

            return result;
        }

        /// <summary>
        /// Cancelling and replacing happen under one lock, so another Suspend cannot interleave
        /// between them. Anything holding the old token stops, and later calls see the new source.
        /// </summary>
        public void Suspend()
        {
            lock (TokenLock)
            {
                TokenSource.Cancel();
                TokenSource = new();
            }
        }

        private async Task Schedule(bool signOutWhenFailed, CancellationToken cancellationToken)
        {
            // Nothing is scheduled for a user of Unknown type.
            var user = UserSettings.Values.CurrentUser;
            if (user.Type == Contracts.Entities.UserType.Unknown)
            {
                return;
            }

            if (user.IsExpired())
            {
                await SignIn(user, signOutWhenFailed, cancellationToken).ConfigureAwait(false);
            }
            else
            {
                // Reschedule is started but not awaited, so Schedule returns while the wait runs
                // in the background.
                Reschedule(user.ExpiredAt, cancellationToken).ConfigureAwait(false);
            }
        }

        private async Task Reschedule(DateTime at, CancellationToken cancellationToken)
        {
            try
            {
                // Task.Delay rejects delays above int.MaxValue milliseconds. For example, an
                // expiry 30 days away (2,592,000,000 ms) returns without waiting, and this chain
                // schedules no refresh.
                var offset = at - DateTime.UtcNow;

                // ~24 days
                if (offset.TotalMilliseconds > int.MaxValue)
                {
                    return;
                }

                await Task.Delay(offset, cancellationToken).ConfigureAwait(false);

                // The timer path always passes true, so a later failed refresh signs the user out
                // whatever the original argument was.
                await Schedule(true, cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation drops any subscriptions this chain left behind.
                ClearActions();
            }
        }

        // If a token was expired, sign in again silently.
        private async Task SignIn(User user, bool signOutWhenFailed, CancellationToken cancellationToken)
        {
            try
            {
                // RunContinuationsAsynchronously keeps the awaiting code from running inline
                // inside the dispatcher handler that completes the promise.
                var promise = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                using var registration = cancellationToken.Register(() => promise.TrySetCanceled());

                // Each handler clears all three registrations first, so only the first outcome
                // counts. TrySetResult tolerates a promise already completed by cancellation.
                lock (ActionsToUnsubscribe)
                {
                    ActionsToUnsubscribe.Add(
                        Dispatcher.Register<SignedIn>((message, dispatcher) =>
                        {
                            ClearActions();
                            promise.TrySetResult(true);

                            if (!cancellationToken.IsCancellationRequested)
                            {
                                // Success schedules the next refresh on the same token without
                                // awaiting it.
                                Schedule(signOutWhenFailed, cancellationToken).ConfigureAwait(false);
                            }
                        })
                    );

                    ActionsToUnsubscribe.Add(
                        Dispatcher.Register<SignInCanceled>((message, dispatcher) =>
                        {
                            ClearActions();
                            promise.TrySetResult(false);

                            // A cancelled sign-in is handled exactly like a failed one.
                            if (signOutWhenFailed)
                            {
                                SignOut(dispatcher, signOutWhenFailed, cancellationToken).ConfigureAwait(false);
                            }
                        })
                    );

                    ActionsToUnsubscribe.Add(
                        Dispatcher.Register<SignInFailed>((message, dispatcher) =>
                        {
                            ClearActions();
                            promise.TrySetResult(false);

                            if (signOutWhenFailed)
                            {
                                SignOut(dispatcher, signOutWhenFailed, cancellationToken).ConfigureAwait(false);
                            }
                        })
                    );
                }

                await Dispatcher.Dispatch(new SignIn(user)).ConfigureAwait(false);

                // Completes with the sign-in result, or throws on cancellation, which clears the
                // pending registrations. The handlers above schedule again or sign out.
                await promise.Task.ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                ClearActions();
            }
        }

        private async Task SignOut(IScopedDispatcher dispatcher, bool signOutWhenFailed, CancellationToken cancellationToken)
        {
            try
            {
                var promise = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

                using var registration = cancellationToken.Register(() => promise.TrySetCanceled());

                lock (ActionsToUnsubscribe)
                {
                    ActionsToUnsubscribe.Add(
                        dispatcher.Register<SignedOut>((message, _) =>
                        {
                            ClearActions();
                            promise.TrySetResult(true);
                        })
                    );
                }

                // SignOut(false) goes through the scoped dispatcher of the failed sign-in message,
                // and the chain waits for SignedOut before re-evaluating the user with Schedule.
                await dispatcher.Dispatch(new SignOut(false)).ConfigureAwait(false);

                await promise.Task.ConfigureAwait(false);

                if (!cancellationToken.IsCancellationRequested)
                {
                    await Schedule(signOutWhenFailed, cancellationToken).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Runs every stored unsubscribe action under the list lock and then empties the list, so a
        /// second call does nothing.
        /// </summary>
        private void ClearActions()
        {
            lock (ActionsToUnsubscribe)
            {
                foreach (var action in ActionsToUnsubscribe)
                {
                    action();
                }

                ActionsToUnsubscribe.Clear();
            }
        }

        /// <summary>
        /// The Disposed flag makes repeat calls do nothing. Disposal removes subscriptions and
        /// cancels the current chain before disposing its token source.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (Disposed) return;

            if (disposing)
            {
                // Dispose managed resources
                ClearActions();
                TokenSource.Cancel();
                TokenSource.Dispose();
            }

            Disposed = true;
        }

        #region Disposable

        public void Dispose()
        {
            // Dispose for itself
            Dispose(true);

            // Dispose for entire inheritance chain
            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
