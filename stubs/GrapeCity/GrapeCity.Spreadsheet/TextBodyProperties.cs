// Stand-in for GrapeCity.Spreadsheet.TextBodyProperties (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class TextBodyProperties
    {
        public bool HorizontalCenter { get; set; }
        public bool WrapText { get; set; }
        public global::GrapeCity.Spreadsheet.TextOrientation VerticalText { get; set; }
        public global::GrapeCity.Spreadsheet.VerticalAnchor VerticalAnchor { get; set; }
        public global::GrapeCity.Drawing.TextOverflowType HorizontalOverflow { get; set; }
        public global::GrapeCity.Drawing.TextOverflowType VerticalOverflow { get; set; }
        public double InsetLeft { get; set; }
        public double InsetRight { get; set; }
        public double InsetTop { get; set; }
        public double InsetBottom { get; set; }
    }
}
