// Stand-in for GrapeCity.Spreadsheet.ColorFilter (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class ColorFilter : global::GrapeCity.Spreadsheet.Filter
    {
        public bool ByFillColor { get; set; }
        public global::GrapeCity.Spreadsheet.Fill Fill { get; set; }
        public global::GrapeCity.Spreadsheet.Color FontColor { get; set; }
    }
}
