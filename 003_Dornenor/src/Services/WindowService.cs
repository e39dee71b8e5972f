using Dornenor.Loggers;
using Dornenor.Utils;
using CommunityToolkit.WinUI;
using Microsoft.UI;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Windowing;
using Microsoft.UI.Xaml;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Graphics;

namespace Dornenor.Services
{
    /// <summary>
    /// Represents the window service.
    /// </summary>
    public class WindowService
    {
        #region constants

        /// <summary>
        /// The resource identifier of the default application icon.
        /// </summary>
        private const int IDI_APPLICATION = 32512;

        /// <summary>
        /// The image type for loading an icon.
        /// </summary>
        private const int IMAGE_ICON = 1;

        #endregion constants

        /// <summary>
        /// Gets the native window handle.
        /// </summary>
        public nint Handle => WinRT.Interop.WindowNative.GetWindowHandle(this.Window);

        /// <summary>
        /// Gets or sets the bounds of the window.
        /// </summary>
        public RectInt32 Bounds
        {
            // The position and size come from AppWindow in screen coordinates, as X, Y, width and
            // height.
            get => new RectInt32(this.Window.AppWindow.Position.X, this.Window.AppWindow.Position.Y, this.Window.AppWindow.Size.Width, this.Window.AppWindow.Size.Height);
            set => Window.AppWindow.MoveAndResize(value);
        }

        /// <summary>
        /// Gets or sets the state of the window.
        /// </summary>
        public OverlappedPresenterState WindowState
        {
            get
            {
                // Presenters that are not overlapped, such as full screen, are reported as
                // Restored.
                return (Window.AppWindow.Presenter as OverlappedPresenter)?.State ?? OverlappedPresenterState.Restored;
            }
            set
            {
                // Setting the state is ignored unless the presenter is overlapped.
                if (Window.AppWindow.Presenter is not OverlappedPresenter presenter)
                {
                    return;
                }

                switch (value)
                {
                    case OverlappedPresenterState.Maximized:
                        presenter.Maximize();
                        break;

                    case OverlappedPresenterState.Minimized:
                        presenter.Minimize();
                        break;

                    case OverlappedPresenterState.Restored:
                        presenter.Restore();
                        break;
                }
            }
        }

        /// <summary>
        /// Gets or sets the window.
        /// </summary>
        private Window Window { get; set; }

        /// <summary>
        /// Gets or sets the dispatcher queue.
        /// </summary>
        private DispatcherQueue DispatcherQueue { get; set; }

        /// <summary>
        /// Gets the logger.
        /// </summary>
        private Logger Logger { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowService"/> class.
        /// </summary>
        /// <param name="logger">The logger.</param>
        public WindowService(Logger logger)
        {
            this.Logger = logger;
        }

        /// <summary>
        /// Sets the window.
        /// </summary>
        /// <param name="window">The window.</param>
        public void SetWindow(Window window)
        {
            this.Window = window;
            // The queue is captured here so that later calls can reach the window's UI thread from
            // any thread.
            this.DispatcherQueue = window.DispatcherQueue;
        }

        /// <summary>
        /// Sets the window icon
        /// </summary>
        public void SetIcon()
        {
            // The method returns without setting an icon when title bar customization is not
            // supported.
            if (!AppWindowTitleBar.IsCustomizationSupported())
            {
                return;
            }

            // Loads a 16x16 icon from the module named after the running executable's file name,
            // using the resource id IDI_APPLICATION.
            nint iconHandle = NativeMethods.LoadImage(NativeMethods.GetModuleHandle(Path.GetFileName(Environment.ProcessPath)), IDI_APPLICATION, IMAGE_ICON, 16, 16, 0);
            this.Window.AppWindow.SetIcon(Win32Interop.GetIconIdFromIcon(iconHandle));
        }

        /// <summary>
        /// Invokes logic on the UI thread and returns the result of the delegate asynchronously.
        /// </summary>
        /// <param name="callback">The result asynchronous delegate.</param>
        public async Task<TResult> InvokeAsync<TResult>(Func<Task<TResult>> callback)
        {
            try
            {
                // Before SetWindow, a missing queue surfaces as ObjectDisposedException, which the
                // filter logs and turns into a default result.
                ObjectDisposedException.ThrowIf(DispatcherQueue is null, DispatcherQueue);
                return await this.DispatcherQueue.EnqueueAsync(callback).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ObjectDisposedException or InvalidOperationException or COMException)
            {
                this.Logger.Log(ex);
                // Returns default for the result type (null or 0) instead of throwing. Callers
                // cannot tell a failed dispatch from a real default value.
                return default;
            }
        }

        /// <summary>
        /// Invokes logic on the UI thread and returns the result of the delegate asynchronously.
        /// </summary>
        /// <param name="callback">The result delegate.</param>
        public async Task<TResult> InvokeAsync<TResult>(Func<TResult> callback)
        {
            try
            {
                ObjectDisposedException.ThrowIf(DispatcherQueue is null, DispatcherQueue);
                // Uses the local EnqueueAsync for synchronous delegates, so the result and any
                // exception travel back through a TaskCompletionSource.
                return await this.EnqueueAsync(callback).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ObjectDisposedException or InvalidOperationException or COMException)
            {
                this.Logger.Log(ex);
                return default;
            }
        }

        /// <summary>
        /// Invokes logic on the UI thread asynchronously.
        /// </summary>
        /// <param name="callback">The enqueued action.</param>
        public async Task InvokeAsync(Action callback)
        {
            try
            {
                ObjectDisposedException.ThrowIf(DispatcherQueue is null, DispatcherQueue);
                await this.DispatcherQueue.EnqueueAsync(callback).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is ObjectDisposedException or InvalidOperationException or COMException)
            {
                this.Logger.Log(ex);
            }
        }

        /// <summary>
        /// Invokes asynchronous logic on the UI thread and completes when its task has completed.
        /// Its failures reach the caller, which handles them.
        /// </summary>
        /// <param name="callback">The enqueued function.</param>
        public Task InvokeAsync(Func<Task> callback)
        {
            ObjectDisposedException.ThrowIf(DispatcherQueue is null, DispatcherQueue);
            return this.DispatcherQueue.EnqueueAsync(callback);
        }

        /// <summary>
        /// Adds the specified result delegate to dispatcher queue.
        /// </summary>
        /// <param name="callback">The result delegate.</param>
        private Task<TResult> EnqueueAsync<TResult>(Func<TResult> callback)
        {
            TaskCompletionSource<TResult> taskCompletionSource = new TaskCompletionSource<TResult>();
            // The handler runs later on the UI thread. Each of its exceptions is stored on the
            // task, so none escapes into the dispatcher loop.
            if (!this.DispatcherQueue.TryEnqueue(new DispatcherQueueHandler(() =>
            {
                try
                {
                    TResult result = callback.Invoke();
                    taskCompletionSource.SetResult(result);
                }
                catch (Exception ex)
                {
                    taskCompletionSource.SetException(ex);
                }
            })))
            {
                // TryEnqueue returns false when the queue is shutting down. The
                // InvalidOperationException is caught by InvokeAsync and logged.
                taskCompletionSource.SetException(new InvalidOperationException("Failed to enqueue the operation"));
            }

            return taskCompletionSource.Task;
        }
    }
}
