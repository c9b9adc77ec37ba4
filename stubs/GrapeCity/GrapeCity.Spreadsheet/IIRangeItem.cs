// Stand-in for GrapeCity.Spreadsheet.IIRangeItem (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IIRangeItem : global::GrapeCity.Spreadsheet.ICell
    {
        string Text { get; }
        string Value { get; set; }
    }
}
