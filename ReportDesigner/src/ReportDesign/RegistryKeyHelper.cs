/*
 * Maps the designer window's state, size and location, named settings, last print margins and
 * recent or pinned files and places onto string values in the store. Numbers are written and read
 * with the invariant culture. Each reader falls back when a value is missing or unreadable: Normal
 * state, a 1024 by 768 size, a null location, or unchanged margin arguments. Margins and recent
 * lists use list storage, so each write replaces the whole stored list.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using ReportDesign.Models;
using ReportDesign.Views;

namespace ReportDesign
{
    /// <summary>
    /// Reads and writes the designer window's state, size and location, its settings, the last
    /// custom print margins and the recent and pinned files and places.
    /// </summary>
    internal static partial class RegistryKeyHelper
    {
        /// <summary>
        /// "R" round-trips the double exactly, and the invariant culture keeps the stored text
        /// independent of the user's culture.
        /// </summary>
        static string Format(double value) => value.ToString("R", CultureInfo.InvariantCulture);

        /// <summary>
        /// A missing value arrives as null, fails TryParse and yields the default.
        /// </summary>
        static double Parse(string text, double defaultValue) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value) ? value : defaultValue;

        public static WindowState ReadDesignerWindowStateFromRegistry()
        {
            // A missing or unrecognised name falls back to Normal.
            return Enum.TryParse(ReadValue("WindowState", null), out WindowState state) ? state : WindowState.Normal;
        }

        public static void WriteDesignerWindowStateToRegistry(WindowState state)
        {
            WriteValue("WindowState", state.ToString());
        }

        public static Size ReadDesignerSizeFromRegistry()
        {
            // Each dimension falls back on its own: a stored Width of 900 with no Height gives 900
            // by 768.
            return new Size(Parse(ReadValue("Width", null), 1024), Parse(ReadValue("Height", null), 768));
        }

        public static void WriteDesignerSizeToRegistry(Size size)
        {
            // Two separate writes; in file mode each one rewrites the whole file.
            WriteValue("Width", Format(size.Width));
            WriteValue("Height", Format(size.Height));
        }

        /// <summary>
        /// Null when no location has been stored yet: the window is then centred on the screen.
        /// </summary>
        public static Point? ReadDesignerLocationFromRegistry()
        {
            // NaN marks a missing or unparseable coordinate, and both coordinates must be present.
            var left = Parse(ReadValue("Left", null), double.NaN);
            var top = Parse(ReadValue("Top", null), double.NaN);
            if (double.IsNaN(left) || double.IsNaN(top))
                return null;
            return new Point(left, top);
        }

        public static void WriteDesignerLocationToRegistry(Point location)
        {
            WriteValue("Left", Format(location.X));
            WriteValue("Top", Format(location.Y));
        }

        public static string ReadDesignerSettingFromRegistry(string name, string defaultValue)
        {
            // The prefix keeps settings apart from the window values, so a setting called "Width"
            // is stored as "Setting.Width".
            return ReadValue("Setting." + name, defaultValue);
        }

        public static void WriteDesignerSetting(string name, string value)
        {
            WriteValue("Setting." + name, value);
        }

        /// <summary>
        /// Leaves the arguments as they are when no margins have been stored.
        /// </summary>
        public static void ReadLastMarginsFromRegistry(ref Thickness margin, ref double headerMargin, ref double footerMargin)
        {
            // Unparseable entries become NaN, which the check below rejects.
            var values = ReadList("LastMargins").Select(v => Parse(v, double.NaN)).ToList();
            if (values.Count != 6 || values.Any(double.IsNaN))
                return;
            margin = new Thickness(values[0], values[1], values[2], values[3]);
            headerMargin = values[4];
            footerMargin = values[5];
        }

        public static void WriteLastMarginsToRegistry(Thickness margin, double headerMargin, double footerMargin)
        {
            WriteList("LastMargins", new[] { margin.Left, margin.Top, margin.Right, margin.Bottom, headerMargin, footerMargin }.Select(Format));
        }

        /// <summary>
        /// Adds the stored files, most recent first, to the list (the pinned list when pinned is true).
        /// </summary>
        public static void ReadRecentFileFromRegistry(ObservableCollection<RecentFileInfo> files, bool pinned)
        {
            // At most RecentFile.MAXCOUNT entries are taken even if more are stored. They are
            // appended to the collection without clearing it.
            foreach (var path in ReadList(pinned ? "PinnedFile" : "RecentFile").Take(RecentFile.MAXCOUNT))
            {
                var fileInfo = new FileInfo(path);
                // The name, full path and directory are all derived from the stored path string.
                files.Add(new RecentFileInfo(fileInfo.Name, fileInfo.FullName, fileInfo.DirectoryName, OpenSaveFileHelper.GetImageFormPath(path)));
            }
        }

        public static void WriteRecentFileToRegistry(ObservableCollection<RecentFileInfo> files, bool pinned)
        {
            // The collection's order becomes the index order, so a later read restores the same
            // order.
            WriteList(pinned ? "PinnedFile" : "RecentFile", files.Select(f => f.FilePath));
        }

        public static void ReadRecentPlaceFromRegistry(ObservableCollection<RecentPlaceInfo> places, bool pinned)
        {
            foreach (var path in ReadList(pinned ? "PinnedPlace" : "RecentPlace").Take(RecentFile.MAXCOUNT))
            {
                var directoryInfo = new DirectoryInfo(path);
                // The entry's name and full path come from the stored path string.
                places.Add(new RecentPlaceInfo(directoryInfo.Name, directoryInfo.FullName));
            }
        }

        public static void WriteRecentPlaceToRegistry(ObservableCollection<RecentPlaceInfo> places, bool pinned)
        {
            // Stored in the collection's order, like the file lists.
            WriteList(pinned ? "PinnedPlace" : "RecentPlace", places.Select(p => p.DirectoryPath));
        }
    }
}
