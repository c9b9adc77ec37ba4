/*
 * Mirrors Win32 window-management structures and codes: margins, a point, min/max tracking info,
 * system-command codes and window-message identifiers.
 */
namespace DevComponents.WPF.Controls
{
    internal struct MARGINS
    {
        public int Left;
        public int Right;
        public int Top;
        public int Bottom;
    }

    internal struct POINT
    {
        public int x;
        public int y;
    }

    /// <summary>
    /// Fields appear in the Win32 MINMAXINFO order; a C# struct is laid out sequentially by
    /// default, so reordering them would change the native layout.
    /// </summary>
    internal struct MINMAXINFO
    {
        public POINT ptReserved;
        public POINT ptMaxSize;
        public POINT ptMaxPosition;
        public POINT ptMinTrackSize;
        public POINT ptMaxTrackSize;
    }

    /// <summary>
    /// These are the Win32 WM_SYSCOMMAND command codes, so each value must stay exactly as the
    /// platform defines it.
    /// </summary>
    internal enum SC
    {
        SIZE = 0xF000,
        MOVE = 0xF010,
        MINIMIZE = 0xF020,
        MAXIMIZE = 0xF030,
        CLOSE = 0xF060,
        RESTORE = 0xF120
    }

    internal enum WM
    {
        MOVE = 0x0003,
        SIZE = 0x0005,
        SETTEXT = 0x000C,
        SETTINGCHANGE = 0x001A,
        GETMINMAXINFO = 0x0024,
        WINDOWPOSCHANGED = 0x0047,
        SETICON = 0x0080,
        NCCALCSIZE = 0x0083,
        NCHITTEST = 0x0084,
        NCACTIVATE = 0x0086,
        NCLBUTTONDOWN = 0x00A1,
        NCLBUTTONUP = 0x00A2,
        NCRBUTTONUP = 0x00A5,
        SYSCOMMAND = 0x0112,
        ENTERSIZEMOVE = 0x0231,
        EXITSIZEMOVE = 0x0232,
        DWMCOMPOSITIONCHANGED = 0x031E
    }
}
