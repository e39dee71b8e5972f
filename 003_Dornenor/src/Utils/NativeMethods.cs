/*
 * Declares the user32, kernel32 and shell32 entry points and the sequential structs they marshal.
 * It also wraps CommandLineToArgvW so callers get managed strings and the native buffer is freed
 * for them.
 */
using System.Runtime.InteropServices;

namespace Dornenor.Utils;

/// <summary>
/// The Win32 calls the window, its placement, its icon, the error box, the restart after an
/// update and the command line of a redirected launch need.
/// </summary>
public static class NativeMethods
{
    /// <summary>
    /// Sequential layout keeps the fields in Win32 RECT order (left, top, right, bottom), which the
    /// native calls read by position.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Rect
    {
        public int Left;
        public int Top;
        public int Right;
        public int Bottom;

        /// <summary>
        /// Right and Bottom are exclusive edges, so Left 100 and Right 900 give a width of 800.
        /// </summary>
        public readonly int Width => Right - Left;
        public readonly int Height => Bottom - Top;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct Point
    {
        public int X;
        public int Y;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct WindowPlacementInfo
    {
        /// <summary>
        /// Win32 reads this length field, so the caller sets it to the struct's byte size before
        /// GetWindowPlacement or SetWindowPlacement.
        /// </summary>
        public int Size;
        public int Flags;
        public int ShowCmd;
        public Point MinPosition;
        public Point MaxPosition;
        public Rect NormalPosition;
    }

    [StructLayout(LayoutKind.Sequential)]
    public struct MonitorInfo
    {
        /// <summary>
        /// As with the placement struct, Size must hold the struct's byte size before
        /// GetMonitorInfo fills it.
        /// </summary>
        public int Size;
        public Rect Monitor;
        public Rect WorkArea;
        public uint Flags;
    }

    public enum WindowLongIndexFlags
    {
        GWL_EXSTYLE = -20,
    }

    public static class WindowStyles
    {
        public const int WS_EX_LAYOUTRTL = 0x00400000;
    }

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetWindowPlacement(nint hWnd, ref WindowPlacementInfo lpwndpl);

    [DllImport("user32.dll", SetLastError = true)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool SetWindowPlacement(nint hWnd, ref WindowPlacementInfo lpwndpl);

    [DllImport("user32.dll")]
    public static extern nint MonitorFromWindow(nint hWnd, uint dwFlags);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern bool GetMonitorInfo(nint hMonitor, ref MonitorInfo lpmi);

    /// <summary>
    /// The name is an int, so the image is loaded by resource ordinal rather than by string name.
    /// </summary>
    [DllImport("user32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern nint LoadImage(nint hInst, int name, uint type, int cx, int cy, uint fuLoad);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    public static extern nint GetModuleHandle(string moduleName);

    /// <summary>
    /// The extended style fits in 32 bits, so the 32-bit entry serves both architectures.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "GetWindowLongW", SetLastError = true)]
    public static extern int GetWindowLongPtr(nint hWnd, WindowLongIndexFlags nIndex);

    /// <summary>
    /// Uses the same 32-bit entry as the getter, so only 32-bit style values are written.
    /// </summary>
    [DllImport("user32.dll", EntryPoint = "SetWindowLongW", SetLastError = true)]
    public static extern int SetWindowLongPtr(nint hWnd, WindowLongIndexFlags nIndex, int dwNewLong);

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    public static extern int MessageBox(nint hWnd, string text, string caption, uint type);

    [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
    public static extern int RegisterApplicationRestart(string? commandLine, int flags);

    /// <summary>
    /// Private: callers reach it only through CommandLineToArgs, which frees what it returns.
    /// </summary>
    [DllImport("shell32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern nint CommandLineToArgvW(string commandLine, out int count);

    [DllImport("kernel32.dll")]
    private static extern nint LocalFree(nint memory);

    /// <summary>
    /// Splits a command line the way Windows splits a program's arguments; the first is the program.
    /// </summary>
    public static string[] CommandLineToArgs(string commandLine)
    {
        var argv = CommandLineToArgvW(commandLine, out var count);
        // A zero pointer means the split failed, and an empty array is returned instead of
        // throwing.
        if (argv == 0) return [];

        try
        {
            // argv points to count consecutive pointers, each to a null-terminated UTF-16 string;
            // on 64-bit the third pointer sits at offset 2 × 8 = 16. ToArray copies every string
            // before the buffer is freed.
            return Enumerable.Range(0, count).Select(i => Marshal.PtrToStringUni(Marshal.ReadIntPtr(argv, i * nint.Size))!).ToArray();
        }
        finally
        {
            // The whole argument block is released with one LocalFree, in finally so it is freed
            // even if reading throws.
            LocalFree(argv);
        }
    }
}
