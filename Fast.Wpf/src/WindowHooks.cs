using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Shell;

namespace Fast.Wpf;

/// <summary>A borderless window maximizes onto its monitor's work area, not over the task bar.</summary>
public static class MaximizeWorkArea
{
    /// <summary>
    /// WM_GETMINMAXINFO. lParam points to a MINMAXINFO that this hook edits in place.
    /// </summary>
    private const int WmGetMinMaxInfo = 0x0024;
    private const uint MonitorDefaultToNearest = 2;

    public static void Attach(Window window) => WindowHook.Add(window, Hook);

    private static IntPtr Hook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
    {
        if (msg != WmGetMinMaxInfo)
            return IntPtr.Zero;
        var monitor = MonitorFromWindow(hwnd, MonitorDefaultToNearest);
        // GetMonitorInfo reads Size to know which structure it fills, so Size is set before the
        // call.
        var info = new MonitorInfo { Size = Marshal.SizeOf<MonitorInfo>() };
        // Without monitor data the message is left alone and the default maximized bounds apply.
        if (monitor == IntPtr.Zero || !GetMonitorInfo(monitor, ref info))
            return IntPtr.Zero;
        var mmi = Marshal.PtrToStructure<MinMaxInfo>(lParam);
        // MaxPosition is relative to the monitor's own origin. A work area at left 1960 on a
        // monitor at left 1920 gives 40.
        mmi.MaxPosition = new NativePoint(info.Work.Left - info.Monitor.Left, info.Work.Top - info.Monitor.Top);
        mmi.MaxSize = new NativePoint(info.Work.Right - info.Work.Left, info.Work.Bottom - info.Work.Top);
        Marshal.StructureToPtr(mmi, lParam, false);
        // handled stays false, so default processing still runs and sees the edited values.
        return IntPtr.Zero;
    }

    [DllImport("user32.dll")]
    private static extern IntPtr MonitorFromWindow(IntPtr hwnd, uint flags);

    [DllImport("user32.dll")]
    private static extern bool GetMonitorInfo(IntPtr monitor, ref MonitorInfo info);

    [StructLayout(LayoutKind.Sequential)]
    private struct NativePoint(int x, int y)
    {
        public int X = x;
        public int Y = y;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct NativeRect
    {
        public int Left, Top, Right, Bottom;
    }

    [StructLayout(LayoutKind.Sequential)]
    private struct MonitorInfo
    {
        public int Size;
        public NativeRect Monitor;
        public NativeRect Work;
        public uint Flags;
    }

    /// <summary>
    /// Field order mirrors the native MINMAXINFO; reordering would shift the marshaled offsets.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    private struct MinMaxInfo
    {
        public NativePoint Reserved;
        public NativePoint MaxSize;
        public NativePoint MaxPosition;
        public NativePoint MinTrackSize;
        public NativePoint MaxTrackSize;
    }
}

/// <summary>
/// The resize border of a borderless window wins over elements marked hit-test visible in the
/// chrome (such as a menu in the title bar), so the window can be resized from every edge.
/// </summary>
public static class WindowResizeHitTest
{
    private const int WmNcHitTest = 0x0084;

    public static void Attach(Window window) => WindowHook.Add(window, (IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) =>
    {
        // Maximized or minimized windows get no resize edges, and neither do windows whose
        // ResizeMode forbids resizing.
        if (msg != WmNcHitTest || window.WindowState != WindowState.Normal || window.ResizeMode is not (ResizeMode.CanResize or ResizeMode.CanResizeWithGrip))
            return IntPtr.Zero;
        // lParam holds screen coordinates as two signed 16-bit values.
        var screen = new Point((short)(lParam.ToInt64() & 0xFFFF), (short)((lParam.ToInt64() >> 16) & 0xFFFF));
        // Device-independent units, the same units as ActualWidth and the chrome border.
        var point = window.PointFromScreen(screen);
        var border = WindowChrome.GetWindowChrome(window)?.ResizeBorderThickness ?? new Thickness(6);
        var left = point.X < border.Left;
        var right = point.X >= window.ActualWidth - border.Right;
        var top = point.Y < border.Top;
        var bottom = point.Y >= window.ActualHeight - border.Bottom;
        // Corners are tested first, so a point in both the top and left bands gets the diagonal
        // code. The numbers are Win32 hit-test codes.
        var code = (top, bottom, left, right) switch
        {
            (true, _, true, _) => 13,   // top-left
            (true, _, _, true) => 14,   // top-right
            (_, true, true, _) => 16,   // bottom-left
            (_, true, _, true) => 17,   // bottom-right
            (true, _, _, _) => 12,      // top
            (_, true, _, _) => 15,      // bottom
            (_, _, true, _) => 10,      // left
            (_, _, _, true) => 11,      // right
            _ => 0
        };
        if (code == 0)
            return IntPtr.Zero;
        // Marking the message handled keeps later hooks, including the chrome's own, from claiming
        // the point.
        handled = true;
        return new IntPtr(code);
    });
}

/// <summary>Adds a window-message hook once the window has its handle.</summary>
internal static class WindowHook
{
    public static void Add(Window window, HwndSourceHook hook)
    {
        void Install()
        {
            if (HwndSource.FromHwnd(new WindowInteropHelper(window).Handle) is { } source)
                source.AddHook(hook);
        }

        // A window that already has its handle has already raised SourceInitialized, so the hook
        // is installed at once.
        if (new WindowInteropHelper(window).Handle != IntPtr.Zero)
            Install();
        else
            window.SourceInitialized += (_, _) => Install();
    }
}
