// Stand-in for GrapeCity.Spreadsheet.TableStyleElement (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class TableStyleElement
    {
        public global::GrapeCity.Spreadsheet.DifferentialFormat Formatting { get; set; }
        public int StripeSize { get; set; }
    }
}
