/*
 * Asks the shell through SHGetFileInfo for a path's icon handle, copies it into a WPF BitmapSource
 * sized 16 by 16, and destroys the native handle afterwards. When no icon comes back, it returns
 * null.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

using DrawingIcon = System.Drawing.Icon;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Retrieves the Explorer-shell icon for a folder path using P/Invoke.
/// </summary>
public static class ShellIconHelper
{
    // SHGetFileInfo constants
    private const uint _shgfiIcon = 0x000000100;
    private const uint _shgfiSmallicon = 0x000000001;
    /// <summary>
    /// Large is zero, so asking for a large icon leaves only the icon flag set.
    /// </summary>
    private const uint _shgfiLargeicon = 0x000000000;

    /// <summary>
    /// Returns a WPF BitmapSource for the Explorer folder icon (small or large shell icon), rendered at 16×16.
    /// </summary>
    public static BitmapSource? GetFolderIcon(string folderPath, bool smallIcon = true)
    {
        Shfileinfo psfi = new Shfileinfo();
        uint flags = _shgfiIcon | (smallIcon ? _shgfiSmallicon : _shgfiLargeicon);

        // The return value is ignored, and success is judged only by whether hIcon was filled.
        SHGetFileInfo(folderPath, 0, ref psfi, (uint)Marshal.SizeOf(psfi), flags);

        if (psfi.hIcon == IntPtr.Zero)
        {
            return null;
        }

        try
        {
            using DrawingIcon icon = DrawingIcon.FromHandle(psfi.hIcon);
            return Imaging.CreateBitmapSourceFromHIcon(
                icon.Handle,
                Int32Rect.Empty,
                BitmapSizeOptions.FromWidthAndHeight(16, 16));
        }
        finally
        {
            // Icon.FromHandle does not take ownership of the handle, so the HICON that
            // SHGetFileInfo returned is released here, including on the exception path.
            DestroyIcon(psfi.hIcon);
        }
    }

    /// <summary>
    /// Must match the native Unicode SHFILEINFO layout field by field, including the 260 and 80
    /// character inline buffers, because its size is passed as cbFileInfo.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct Shfileinfo
    {
        public IntPtr hIcon;
        public int iIcon;
        public uint dwAttributes;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
        public string szDisplayName;

        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
        public string szTypeName;
    }

    [DllImport("shell32.dll", CharSet = CharSet.Unicode)]
    private static extern IntPtr SHGetFileInfo(
        string pszPath,
        uint dwFileAttributes,
        ref Shfileinfo psfi,
        uint cbFileInfo,
        uint uFlags);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool DestroyIcon(IntPtr hIcon);
}
