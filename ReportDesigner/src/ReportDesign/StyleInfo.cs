/*
 * Groups optional visual and protection settings for a cell style into one set of public fields.
 */
using GrapeCity.Spreadsheet;

namespace ReportDesign
{
    class StyleInfo
    {
        public System.Windows.Media.Brush Background;
        public System.Windows.Media.Brush Foreground;
        public BorderLine BorderTop;
        public BorderLine BorderBottom;
        public BorderLine BorderLeft;
        public BorderLine BorderRight;
        public System.Windows.Media.FontFamily FontFamily;
        /// <summary>
        /// Nullable so that "not specified" can be told apart from an explicit false.
        /// </summary>
        public bool? Focusable;
        public bool? Locked;
    }
}
