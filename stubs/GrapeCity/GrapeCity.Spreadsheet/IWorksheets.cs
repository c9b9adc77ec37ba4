// Stand-in for GrapeCity.Spreadsheet.IWorksheets (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IWorksheets : global::System.Collections.Generic.IEnumerable<global::GrapeCity.Spreadsheet.IWorksheet>
    {
        int Count { get; }
        global::GrapeCity.Spreadsheet.Worksheet Add(object arg0 = default, int arg1 = default);
        global::GrapeCity.Spreadsheet.Worksheet this[string findName] { get; set; }
        global::GrapeCity.Spreadsheet.Worksheet this[int findName] { get; set; }
    }
}
