/*
 * Extends the WPF tooltip so that each time it opens, on Windows build 22000 or later outside
 * high-contrast mode, it asks the Desktop Window Manager for small rounded corners on the
 * tooltip's own window.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// Represents a tooltip control that is explicitly designed for use in GrapeCity WPF SpreadSheet.
    /// </summary> 
    public class EnhancedToolTip : ToolTip
    {
        [DllImport("dwmapi.dll", EntryPoint = "DwmSetWindowAttribute")]
        internal static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);
            // All three conditions must hold. In high-contrast mode the system's default corners
            // are kept.
            if (Environment.OSVersion.Version.Major >= 10 && Environment.OSVersion.Version.Build >= 22000 && !(SystemParameters.HighContrast))
            {
                var hwndSource = (HwndSource)PresentationSource.FromVisual(this);
                var cornerPreference = 3/*DWMWCP_ROUNDSMALL*/;
                // The window handle comes from the presentation source created for the open
                // tooltip, and the size argument is that of an int.
                DwmSetWindowAttribute(hwndSource.Handle, 33/*DWMWA_WINDOW_CORNER_PREFERENCE*/, ref cornerPreference, Marshal.SizeOf<int>(cornerPreference));
            }
        }
    }
}
