// Stand-in for GrapeCity.Spreadsheet.Drawing.AnchorPoint (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Drawing
{
    public class AnchorPoint
    {
        public int Row { get; set; }
        public double RowOffset { get; set; }
        public int Column { get; set; }
        public double ColumnOffset { get; set; }
    }
}
