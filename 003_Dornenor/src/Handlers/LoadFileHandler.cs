/*
 * Puts a permitted local file into a file input element of the page shown in WebView2, identified
 * by DOM id, and reports FileLoaded or LoadFileFailed for that id. Handle checks in order: the
 * path must give an openable file entry, the path must be in the user's permitted files, and the
 * file must be readable as a system file. Only then does it inject the file. Injection looks up
 * the element through CDP Runtime.Evaluate and sets its files through CDP DOM. Lookup failures are
 * retried with growing delays, but WebView2 disposal or cancellation stops at once and is reported
 * separately.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Dornenor.Config;
using Dornenor.Contracts.Dispatchers;
using Dornenor.Entities;
using FileInfo = Dornenor.Entities.FileInfo;
using Dornenor.Facades;
using Dornenor.Loggers;
using Dornenor.Messages;
using static Dornenor.Services.CDP.Runtime;

namespace Dornenor.Handlers
{
    public class LoadFileHandler : Handler<LoadFile>
    {
        private WebView2Facade WebView2 { get; }

        public LoadFileHandler(IScopedDispatcher dispatcher, Logger logger, WebView2Facade webView2)
            : base(dispatcher, logger)
        {
            WebView2 = webView2;
        }

        /// <inheritdoc/>
        public async override Task Handle(LoadFile message)
        {
            try
            {
                var file = FileInfo.Create(message.Payload.Path);

                // Check for validity.
                if (!(file is Contracts.Entities.IFileSystemOpenable openable))
                {
                    throw new LoadFileException(LoadFileError.PathNotSupported);
                }

                // Check for permission.
                var permittedPaths = UserSettings.Values.PermittedFiles.Select(fi => fi.Path);
                // The comparison is exact string equality, so the same file written with different
                // casing or separators is denied.
                if (!permittedPaths.Contains(file.Path))
                {
                    throw new LoadFileException(LoadFileError.AccessDenied);
                }


                // Exceptions from this check, such as a missing file, fall to the general catch
                // and are reported wrapped in LoadFileException.
                var validPath = ValidateFilePath(openable.Path);

                await InjectFileIntoDOMInputField(message.Payload.Id, validPath)
                    .ConfigureAwait(false);

                await Dispatcher
                    .Dispatch(new FileLoaded(message.Payload.Id))
                    .ConfigureAwait(false);
            }
            catch (LoadFileException exception)
            {
                await Dispatcher
                    .Dispatch(new LoadFileFailed(message.Payload.Id, exception))
                    .ConfigureAwait(false);
            }
            catch (Exception exception)
            {
                await Dispatcher
                    .Dispatch(new LoadFileFailed(message.Payload.Id, new LoadFileException(exception)))
                    .ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Reading Length makes System.IO.FileInfo query the file and throws if it does not exist
        /// or is a directory. The path is returned unchanged.
        /// </summary>
        private static string ValidateFilePath(string path)
        {
            var file = new System.IO.FileInfo(path);

            // Trigger validation
            _ = file.Length;
            _ = file.IsReadOnly;

            return path;
        }

        /// <summary>
        /// Injects the selected file into the DOM input element with the given ID.
        /// </summary>
        /// <param name="id">DOM element ID.</param>
        /// <param name="path">File path.</param>
        /// <param name="retryAfterMS">Delay after which to retry this task if it fails.</param>
        /// <exception cref="InvalidObjectIdException">Thrown when the given element wasn't found.</exception>
        private async Task InjectFileIntoDOMInputField(string id, string path, int retryAfterMS = 50)
        {
            try
            {
                // The id is embedded as a JSON string literal and passed through CSS.escape, so
                // quotes or brackets in it cannot break the selector. A null id becomes an empty
                // string.
                var remoteObject = await WebView2
                    .CDP
                    .Runtime
                    .Evaluate($"document.querySelector(\"input[id='\" + CSS.escape({JsonSerializer.Serialize(id ?? string.Empty)}) + \"']\")")
                    .ConfigureAwait(false);

                // A null ObjectId means querySelector returned null, that is no matching element
                // yet. It is thrown so the retry path below handles it.
                if (remoteObject.ObjectId == null)
                {
                    throw new InvalidObjectIdException();
                }

                await WebView2
                    .CDP
                    .DOM
                    .SetFileInputFiles([path], objectId: remoteObject.ObjectId)
                    .ConfigureAwait(false);
            }
            // No retry in case of specific exceptions, and the load fails.
            // This happens when for example WebView2's buildin error page or anything non-Dornenor is the top frame.
            // Otherwise the user will see a log space spam of the same error until a page reload.
            catch (Exception exception) when (exception is ObjectDisposedException or InvalidOperationException or TaskCanceledException)
            {
                // The event is dispatched before rethrowing, so the failure is also reported by
                // Handle as LoadFileFailed.
                await Dispatcher
                    .Dispatch(new DisposedWebView2Detected(exception))
                    .ConfigureAwait(false);
                throw;
            }
            catch
            {
                // The delay doubles before each wait, starting from the default of 50. The waits
                // are 100, 200, 400, 800, 1600 and 3200 ms, and the next doubling reaches 6400, so
                // the exception is rethrown after 7 attempts. An exception thrown by a nested
                // retry leaves through this catch block without being caught again.
                retryAfterMS *= 2;
                if (retryAfterMS >= 4000)
                {
                    throw;
                }

                await Task
                    .Delay(retryAfterMS)
                    .ConfigureAwait(false);

                await InjectFileIntoDOMInputField(id, path, retryAfterMS).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Marks an element lookup that returned no object reference. Only the parameterless
        /// constructor is public.
        /// </summary>
        [Serializable]
        public class InvalidObjectIdException : Exception
        {
            protected InvalidObjectIdException(string message)
                : base(message)
            {
            }

            protected InvalidObjectIdException(string message, Exception innerException)
                : base(message, innerException)
            {
            }

            public InvalidObjectIdException()
                : this("Fetched object is a primitive value")
            {
            }


            protected InvalidObjectIdException(Exception innerException)
                : this("Fetched object is a primitive value", innerException)
            {
            }
        }
    }
}
