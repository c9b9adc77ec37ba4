// Stand-in for GrapeCity.Spreadsheet.DifferentialFormat (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class DifferentialFormat
    {
        public global::GrapeCity.Spreadsheet.Border Border { get; set; }
        public global::GrapeCity.Spreadsheet.Fill Fill { get; set; }
        public global::GrapeCity.Spreadsheet.Font Font { get; set; }
        public string NumberFormat { get; set; }
        public void Clear() { }
    }
}
