/*
 * Loads the standard Windows warning icon through the user32 LoadIcon call and exposes it as a WPF
 * bitmap. The bitmap is created on first access, and later accesses reuse it while the field stays
 * set.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;

namespace GrapeCity.Wpf.SpreadSheet.Helpers
{
    internal static class SystemIcons
    {
        [DllImport("user32.dll", EntryPoint = "LoadIcon", CharSet = CharSet.Auto, SetLastError = true)]
        static extern nint IntLoadIcon(HandleRef hInst, nint iconId);

        /// <summary>
        /// With a null module handle, LoadIcon looks up one of the predefined system icons rather
        /// than an application resource.
        /// </summary>
        private static HandleRef NullHandleRef = new HandleRef(null, System.IntPtr.Zero);

        private const nint IDI_WARNING = 32515;

        private static BitmapSource? _warning;
        public static BitmapSource Warning
        {
            get
            {
                if (_warning == null)
                {
                    nint icon = IntLoadIcon(NullHandleRef, IDI_WARNING);
                    // Int32Rect.Empty converts the whole icon rather than a sub-rectangle of it.
                    _warning = Imaging.CreateBitmapSourceFromHIcon(icon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions()); ;
                }
                return _warning;
            }
        }

    }
}
