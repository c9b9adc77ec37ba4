// Stand-in for GrapeCity.Spreadsheet.ISheets (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ISheets : global::System.Collections.Generic.IEnumerable<global::GrapeCity.Spreadsheet.ISheet>
    {
        int Count { get; }
        global::GrapeCity.Spreadsheet.Worksheet this[int i] { get; set; }
        global::GrapeCity.Spreadsheet.Worksheet this[string i] { get; set; }
    }
}
