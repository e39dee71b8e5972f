/*
 * Saves and restores a window's restored-state bounds and maximized flag through the Win32
 * window-placement calls. Snapshot reads the placement on the window's own thread and packs it
 * into an immutable WindowPlacement, whose properties carry JSON names for storage. Apply writes
 * such a value back. Given null, it first derives a default from the monitor work area, and it
 * maximizes through the presenter when asked. WindowPlacement instances compare through a hash of
 * their five values.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.InteropServices;
using Dornenor.Services;
using Json = System.Text.Json.Serialization;

namespace Dornenor.Utils
{
    public class WindowPlacementManager
    {
        private WindowService Window { get; }

        public WindowPlacementManager(WindowService window)
        {
            Window = window;
        }

        public async Task<WindowPlacement> Snapshot()
        {
            var placement = new NativeMethods.WindowPlacementInfo();
            // Win32 needs the structure's length field filled before GetWindowPlacement writes
            // into it.
            placement.Size = Marshal.SizeOf(placement);

            // Runs through the window's InvokeAsync, so the native call and the presenter state
            // are both read there; a failed native call yields null.
            return await Window.InvokeAsync(() =>
            {
                return NativeMethods.GetWindowPlacement(Window.Handle, ref placement)
                    ? new WindowPlacement(
                        placement.NormalPosition.Left, 
                        placement.NormalPosition.Top, 
                        placement.NormalPosition.Width, 
                        placement.NormalPosition.Height,
                        Window.WindowState == Microsoft.UI.Windowing.OverlappedPresenterState.Maximized)
                    : null;
            }).ConfigureAwait(false);
        }

        public void Apply(WindowPlacement windowPlacementSettings)
        {
            if (windowPlacementSettings is null)
            {
                // With no saved settings, the default layout is sized from this work area; if it
                // cannot be read, the window is left untouched.
                var workArea = GetPrimaryMonitorWorkArea();
                if (workArea == null)
                {
                    return;
                }

                // Initial window dimensions (capped at 1080p)
                int width = Math.Min(Math.Max(workArea.Value.Width, 0), 1920);
                int height = Math.Min(Math.Max(workArea.Value.Height, 0), 1080);

                // Top-left position within monitor range
                int left = Math.Max((workArea.Value.Width - width) / 2, 0);
                int top = Math.Max((workArea.Value.Height - height) / 2, 0);

                // If the work area is no wider than the cap, maximise the window by default
                bool maximised = workArea.Value.Width <= 1920;

                // Worked cases: a 2560×1440 area gives 1920×1080 at left 320, top 180, not
                // maximized. A 1366×768 area gives 1366×768 at 0,0, maximized because it is no
                // wider than 1920.
                windowPlacementSettings = new WindowPlacement(left, top, width, height, maximised);
            }

            // Get current window placement
            var placement = new NativeMethods.WindowPlacementInfo();
            placement.Size = Marshal.SizeOf(placement);

            // Apply window position / size while preserving min/max positions
            if (NativeMethods.GetWindowPlacement(Window.Handle, ref placement))
            {
                // Only the normal rectangle is replaced. Right and bottom are edges, so left 320
                // with width 1920 gives right 2240.
                placement.NormalPosition.Left = windowPlacementSettings.Left;
                placement.NormalPosition.Top = windowPlacementSettings.Top;
                placement.NormalPosition.Right = windowPlacementSettings.Left + windowPlacementSettings.Width;
                placement.NormalPosition.Bottom = windowPlacementSettings.Top + windowPlacementSettings.Height;
            }

            NativeMethods.SetWindowPlacement(Window.Handle, ref placement);
            // Maximise the window if requested
            if (windowPlacementSettings.IsMaximized)
            {
                // Set after the normal bounds are written, so those bounds are in place before the
                // window is maximized.
                Window.WindowState = Microsoft.UI.Windowing.OverlappedPresenterState.Maximized;
            }
        }

        /// <summary>
        /// Gives the work area of the monitor that MonitorFromWindow returns for the window handle,
        /// or null when GetMonitorInfo fails or any call throws.
        /// </summary>
        private NativeMethods.Rect? GetPrimaryMonitorWorkArea()
        {
            try
            {
                var monitor = NativeMethods.MonitorFromWindow(Window.Handle, 0);
                var info = new NativeMethods.MonitorInfo();
                info.Size = Marshal.SizeOf(info);

                if (!NativeMethods.GetMonitorInfo(monitor, ref info))
                {
                    return null;
                }

                return info.WorkArea;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>
    /// Immutable; stored as JSON under the names below, with Rect excluded and rebuilt from the
    /// four numbers.
    /// </summary>
    public class WindowPlacement
    {
        public WindowPlacement(int left, int top, int width, int height, bool isMaximized)
        {
            this.Left = left;
            this.Top = top;
            this.Width = width;
            this.Height = height;
            this.IsMaximized = isMaximized;
        }

        [Json.JsonPropertyName("left")]
        public int Left { get; }

        [Json.JsonPropertyName("top")]
        public int Top { get; }

        [Json.JsonPropertyName("width")]
        public int Width { get; }

        [Json.JsonPropertyName("height")]
        public int Height { get; }

        [Json.JsonPropertyName("isMaximized")]
        public bool IsMaximized { get; }

        [Json.JsonIgnore]
        public Windows.Graphics.RectInt32 Rect => new Windows.Graphics.RectInt32(this.Left, this.Top, this.Width, this.Height);

        public override bool Equals(object obj)
        {
            // Object's Equals is reference equality here, a fast path for the same instance; other
            // WindowPlacement objects go to the typed overload.
            if (base.Equals(obj))
            {
                return true;
            }

            var o = obj as WindowPlacement;
            return o is not null && this.Equals(o);
        }

        /// <summary>
        /// Equality rests on GetHashCode alone, so two placements are equal whenever their hashes
        /// match, and changing the hash changes which placements compare equal.
        /// </summary>
        public bool Equals(WindowPlacement other)
        {
            if (other is null)
            {
                return false;
            }

            try
            {
                return this.GetHashCode() == other.GetHashCode();
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Non-cryptographic hash function
        public override int GetHashCode()
        {
            // A djb2-style hash over the formatted values, run in two lanes: even-index characters
            // feed hash1 and odd ones hash2, each step multiplying by 33 through shift-and-add.
            // For "0|0|10|10|False", 15 characters long, the last pass feeds index 14 into hash1
            // and breaks. Overflow wraps unless the build is checked.
            const int seed = 5381;
            int hash1 = seed, hash2 = seed;
            string data = $"{this.Left}|{this.Top}|{this.Width}|{this.Height}|{this.IsMaximized}";

            for (var i = 0; i < data.Length && data[i] != '\0'; i += 2)
            {
                hash1 = ((hash1 << 5) + hash1) ^ data[i];

                if (i == data.Length - 1 || data[i + 1] == '\0')
                {
                    break;
                }

                hash2 = ((hash2 << 5) + hash2) ^ data[i + 1];
            }

            return hash1 + (hash2 * 1566083941);
        }

        public static bool operator ==(WindowPlacement self, WindowPlacement other)
        {
            // "is null" avoids calling this operator recursively; two nulls are equal, and a null
            // on either side never equals an instance.
            if (self is null)
            {
                return other is null;
            }

            return self.Equals(other);
        }

        public static bool operator !=(WindowPlacement self, WindowPlacement other)
        {
            return !(self == other);
        }		
    }
}
