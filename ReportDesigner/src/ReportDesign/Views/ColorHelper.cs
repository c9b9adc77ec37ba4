using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using GrapeCity.Core;
using GrapeCity.Spreadsheet;

namespace ReportDesign.Views
{
    /// <summary>
    /// Colour helpers of the ribbon: the colour bar under the colour buttons' icons, the chart colour
    /// palettes and colour names for tooltips.
    /// </summary>
    internal static class ColorHelper
    {
        /// <summary>
        /// A sheet's gridline colour index is the indexed colour plus this offset.
        /// </summary>
        public const int EXCEL_INDEX_COLOR_TRANSLATE = 8;

        static readonly SchemeThemeColors[] Accents =
        {
            SchemeThemeColors.Accent1, SchemeThemeColors.Accent2, SchemeThemeColors.Accent3,
            SchemeThemeColors.Accent4, SchemeThemeColors.Accent5, SchemeThemeColors.Accent6
        };

        /// <summary>
        /// Sets the button's icon to its image (Images/{imageName}16.png) with a bar of the colour
        /// under it; no colour leaves the bar transparent.
        /// </summary>
        public static void SetButtonColor(Control button, string imageName, System.Windows.Media.Color? color)
        {
            var image = new BitmapImage(new Uri(Common.ResourceHelper.GetImageFullPath(imageName + "16.png"), UriKind.Absolute));
            var group = new DrawingGroup();
            group.Children.Add(new ImageDrawing(image, new Rect(0, 0, 16, 16)));
            group.Children.Add(new GeometryDrawing(new SolidColorBrush(color ?? Colors.Transparent), null, new RectangleGeometry(new Rect(0, 12, 16, 4))));
            var icon = new DrawingImage(group);
            icon.Freeze();
            switch (button)
            {
                case Fluent.DropDownButton dropDown:
                    dropDown.Icon = icon;
                    break;
                case Fluent.Button plain:
                    plain.Icon = icon;
                    break;
            }
        }

        /// <summary>
        /// The theme colours of a chart colour palette and the chart colour style it sets. The
        /// colourful palettes (styles 10 to 13) take count accents in turn starting at the
        /// palette's own; the monochromatic ones (styles 14 and up) repeat one accent.
        /// </summary>
        public static SchemeColor[] GetQuickColors(int index, out int chartColor, int count, bool colorful)
        {
            chartColor = (colorful ? 10 : 14) + index;
            var colors = new SchemeColor[count];
            for (int i = 0; i < count; i++)
            {
                var accent = colorful ? Accents[(index + i) % Accents.Length] : Accents[index % Accents.Length];
                colors[i] = SchemeColor.CreateThemeColor(accent);
            }
            return colors;
        }

        /// <summary>
        /// The name of the named colour nearest to the colour (by distance in RGB).
        /// </summary>
        public static string GetClosestColorName(IWorkbook workbook, GrapeCity.Spreadsheet.Color color)
        {
            string name = null;
            int best = int.MaxValue;
            foreach (var property in typeof(Colors).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                var known = (System.Windows.Media.Color)property.GetValue(null);
                if (known.A == 0)
                    continue;
                int dr = known.R - color.R, dg = known.G - color.G, db = known.B - color.B;
                int distance = dr * dr + dg * dg + db * db;
                if (distance < best)
                {
                    best = distance;
                    name = property.Name;
                }
            }
            return name;
        }
    }
}
