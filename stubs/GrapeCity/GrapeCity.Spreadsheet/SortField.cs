// Stand-in for GrapeCity.Spreadsheet.SortField (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class SortField
    {
        public int Key { get; set; }
        public global::GrapeCity.Spreadsheet.Fill Fill { get; set; }
        public object FontColor { get; set; }
        public object Icon { get; set; }
        public global::GrapeCity.Spreadsheet.SortOn SortOn { get; set; }
        public global::GrapeCity.Spreadsheet.SortOrder Order { get; set; }
    }
}
