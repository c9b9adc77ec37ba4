using System.Windows.Media;

namespace ReportDesign
{
    /// <summary>
    /// The base of what a hit test on the design spread reports.
    /// </summary>
    internal abstract class HitTestInfo
    {
    }

    /// <summary>
    /// The part of the spread a point falls in.
    /// </summary>
    internal enum SpreadArea
    {
        Cells,
        RowHeader,
        ColumnHeader,
        Corner
    }

    /// <summary>
    /// The twelve colours of a workbook theme.
    /// </summary>
    internal class ThemeColor
    {
        public Color BackgroundColor1 { get; set; }
        public Color TextColor1 { get; set; }
        public Color BackgroundColor2 { get; set; }
        public Color TextColor2 { get; set; }
        public Color Accent1 { get; set; }
        public Color Accent2 { get; set; }
        public Color Accent3 { get; set; }
        public Color Accent4 { get; set; }
        public Color Accent5 { get; set; }
        public Color Accent6 { get; set; }
        public Color Hyperlink { get; set; }
        public Color FollowedHyperlink { get; set; }
    }
}
