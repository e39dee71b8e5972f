using Dornenor.Loggers;
using Dornenor.Messages;
using Dornenor.Utils;
using System;
using System.Globalization;
using System.Runtime.Caching;
using System.Threading.Tasks;

namespace Dornenor.ExceptionHandlers
{
    /// <summary>
    /// Hooks process-wide unhandled and unobserved task exceptions and logs each distinct one once;
    /// Dispose unhooks them.
    /// </summary>
    public class GlobalExceptionHandler : IDisposable
    {
        private Logger Logger { get; }

        private ObjectCache Cache { get; }

        private bool Disposed;

        public GlobalExceptionHandler(Logger logger, ObjectCache cache)
        {
            Logger = logger;
            Cache = cache;
        }

        /// <summary>
        /// This is a last-resort to show an error on screen when the win32/WebView2 app fails to respond.
        /// Do not use this method when the win32 app is running normally as it will block eveything.
        /// </summary>
        public static void ShowErrorMessageBox(Exception ex)
        {
            NativeMethods.MessageBox(IntPtr.Zero, ex.Message, string.Empty, 0);
        }

        public void Initialize()
        {
            AppDomain.CurrentDomain.UnhandledException += UnhandledExceptionHandler;
            TaskScheduler.UnobservedTaskException += UnobservedTaskExceptionHandler;
        }

        /// <summary>
        /// This is a fatal error handler that displays a error window and brings down the application.
        /// It should ONLY be used only for exceptions that are expected to raise.
        /// </summary>
        public void HandleCriticalException(object exception)
        {
            if (exception == null)
            {
                return;
            }

            // The cache key is the exception hash code, so the same object reported through
            // several paths is logged once.
            if (GeneralHelper.IsDuplicated(Cache, exception.GetHashCode().ToString(CultureInfo.InvariantCulture)))
            {
                return;
            }

            var exceptionText = Convert.ToString(exception, CultureInfo.InvariantCulture);

            // Non-Exception objects are wrapped in a thrown InvalidOperationException so the
            // wrapper carries a stack trace, then handled again.
            if (exception is not Exception ex)
            {
                try
                {
                    throw new InvalidOperationException(exceptionText);
                }
                catch (Exception e)
                {
                    HandleCriticalException(e);
                }

                return;
            }

            Logger.Log(new AppCrashed(ex));
            // Blocking message box; logging comes first so the crash is recorded even if the box
            // stays open.
            ShowErrorMessageBox(ex);
        }

        /// <summary>
        /// This is the last line of defense for logging `AppCrashed` event.
        /// </summary>
        public void HandleUncaughtException(object exception)
        {
            if (exception == null)
            {
                return;
            }

            if (GeneralHelper.IsDuplicated(Cache, exception.GetHashCode().ToString(CultureInfo.InvariantCulture)))
            {
                return;
            }

            // Same wrapping as the critical path; the wrapper has a new hash code, so the
            // duplicate check lets it through.
            if (exception is not Exception e)
            {
                try
                {
                    throw new InvalidOperationException(Convert.ToString(exception, CultureInfo.InvariantCulture));
                }
                catch (Exception ex)
                {
                    HandleUncaughtException(ex);
                }

                return;
            }

            Logger.Log(new UncaughtExceptionDetected(e));
        }

        private void UnhandledExceptionHandler(object sender, System.UnhandledExceptionEventArgs e)
        {
            HandleUncaughtException(e.ExceptionObject);
        }

        private void UnobservedTaskExceptionHandler(object sender, UnobservedTaskExceptionEventArgs e)
        {
            HandleUncaughtException(e.Exception);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls do nothing after the first.
            if (Disposed)
            {
                return;
            }

            if (disposing)
            {
                AppDomain.CurrentDomain.UnhandledException -= UnhandledExceptionHandler;
                TaskScheduler.UnobservedTaskException -= UnobservedTaskExceptionHandler;
            }

            Disposed = true;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
