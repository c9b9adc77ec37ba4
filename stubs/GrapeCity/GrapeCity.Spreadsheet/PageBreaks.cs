// Stand-in for GrapeCity.Spreadsheet.PageBreaks (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class PageBreaks
    {
        public int NextBreakFromId(int index, out int modelwleft) { modelwleft = default!; return default!; }
        public int NextBreak(int pagebreak, out int modelwleft) { modelwleft = default!; return default!; }
        public int Count { get; set; }
    }
}
