// Stand-in for GrapeCity.Spreadsheet.IIWorksheetNames (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IIWorksheetNames
    {
        global::GrapeCity.Spreadsheet.IName Add(string name, string refersTo);
        global::GrapeCity.Spreadsheet.IName this[string name, global::GrapeCity.Spreadsheet.IWorksheet sheet] { get; }
        global::GrapeCity.Spreadsheet.IName Add(string name, string refersTo, string comment, int row = default, int column = default, object arg5 = default);
        global::GrapeCity.Spreadsheet.IName this[string name] { get; set; }
    }
}
