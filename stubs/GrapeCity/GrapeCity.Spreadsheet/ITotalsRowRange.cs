// Stand-in for GrapeCity.Spreadsheet.ITotalsRowRange (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ITotalsRowRange
    {
        object Value { get; set; }
        int Row { get; set; }
    }
}
