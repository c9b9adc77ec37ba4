/*
 * Looks up localized strings in the shared Strings resource manager, which the static constructor
 * captures once for each closed generic type. It also loads cursors and bitmaps from application
 * resource streams. Each GetString overload forwards to one of two culture-taking versions. These
 * use the current UI culture when none is given and return the resource name itself when the
 * lookup or formatting throws.
 */
using System;
using System.Globalization;
using System.Reflection;

namespace GrapeCity.Wpf.SpreadSheet.Core
{
    using System.Resources;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media.Imaging;

    /// <summary>
    /// Used to store the resource strings, images, and so on.
    /// </summary>
    internal class SR<T>
    {
        private static readonly ResourceManager _resources;

        static SR()
        {
            _resources = UI.ResourceManagers.Strings;
        }

        public static string GetString(string name)
        {
            // Passes a null culture, which the target overload replaces with CurrentUICulture.
            return GetString(null, name);
        }

        public static string GetString(string name, params object[] args)
        {
            return GetString(null, name, args);
        }

        /// <summary>
        /// ResourceManager.GetString returns null for an unknown name rather than throwing. So name
        /// is returned only when the lookup itself throws, such as when no resources can be found.
        /// </summary>
        public static string GetString(CultureInfo uiCulture, string name)
        {
            if (uiCulture == null)
            {
                uiCulture = CultureInfo.CurrentUICulture;
            }
            try
            {
                return _resources.GetString(name, uiCulture);
            }
            catch
            {
                return name;
            }
        }

        public static string GetString(CultureInfo uiCulture, string name, params object[] args)
        {
            if (uiCulture == null)
            {
                uiCulture = CultureInfo.CurrentUICulture;
            }
            try
            {
                string resource = _resources.GetString(name, uiCulture);
                // Formats only when arguments are given. "Row {0}" with 5 yields "Row 5". A
                // malformed format string or a null resource makes string.Format throw, and name
                // is returned instead.
                if (args != null && args.Length > 0)
                {
                    return string.Format(resource, args);
                }
                return resource;
            }
            catch
            {
                return name;
            }
        }

        /// <summary>
        /// Get the Cursor.
        /// </summary>
        protected static Cursor GetCursorCore(string resourceIdFull, CultureInfo culture)
        {
            // The relative URI is resolved against the application's resources by
            // Application.GetResourceStream.
            var uri = new Uri(resourceIdFull, UriKind.Relative);
            var infos = Application.GetResourceStream(uri);

            // Looks up the Cursor constructor that takes a Stream and a bool through reflection.
            // When the running WPF has it, it is called with true; otherwise the single-stream
            // constructor is used.
            ConstructorInfo cursorWithOwnStream = typeof(Cursor).GetConstructor(new Type[] { typeof(System.IO.Stream), typeof(bool) });
            if (null != cursorWithOwnStream)
            {
                return cursorWithOwnStream.Invoke(new object[] { infos.Stream, true }) as Cursor;
            }

            return new Cursor(infos.Stream);
        }

        /// <summary>
        /// Get the BitmapImage.
        /// </summary>
        protected static BitmapImage GetImageCore(string resourceIdFull, CultureInfo culture)
        {
            var image = new BitmapImage();
            var uri = new Uri(resourceIdFull, UriKind.Relative);
            var infos = Application.GetResourceStream(uri);
            image.BeginInit();
            // The stream is not closed here. With the default cache option, the image may keep
            // reading from it after EndInit.
            image.StreamSource = infos.Stream;
            image.EndInit();

            return image;
        }
    }
}
