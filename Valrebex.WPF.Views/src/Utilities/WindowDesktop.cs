using System;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Brings a window back where the user can reach it: a minimized window is restored, a normal one
/// is moved inside the virtual screen, and a shown one is activated.
/// </summary>
internal static class WindowDesktop
{
    internal static void EnsureOnDesktop(Window? window)
    {
        if (window == null)
        {
            return;
        }

        if (window.WindowState == WindowState.Minimized)
        {
            window.WindowState = WindowState.Normal;
        }

        // A window whose position is not set yet is placed by its startup location.
        if (window.WindowState == WindowState.Normal && !double.IsNaN(window.Left) && !double.IsNaN(window.Top))
        {
            double width = window.ActualWidth > 0 ? window.ActualWidth : double.IsNaN(window.Width) ? 0 : window.Width;
            double height = window.ActualHeight > 0 ? window.ActualHeight : double.IsNaN(window.Height) ? 0 : window.Height;
            double right = SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth;
            double bottom = SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight;
            // The right and bottom edges are pulled in first, then left and top are kept on screen,
            // so a window larger than the desktop ends at its top-left corner.
            window.Left = Math.Max(SystemParameters.VirtualScreenLeft, Math.Min(window.Left, right - width));
            window.Top = Math.Max(SystemParameters.VirtualScreenTop, Math.Min(window.Top, bottom - height));
        }

        if (window.IsVisible)
        {
            window.Activate();
        }
    }
}
