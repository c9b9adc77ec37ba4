// Stand-in for GrapeCity.Spreadsheet.IWorkbooks (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IWorkbooks : global::System.Collections.Generic.IEnumerable<global::GrapeCity.Spreadsheet.Workbook>
    {
        global::GrapeCity.Spreadsheet.Workbook Open(string filename, global::GrapeCity.Spreadsheet.IO.OpenXml.ImportContext context);
        int Count { get; }
        global::GrapeCity.Spreadsheet.Workbook Add(string name = default);
        global::GrapeCity.Spreadsheet.Workbook Open(global::System.IO.Stream stream, global::GrapeCity.Spreadsheet.IO.OpenXml.ImportContext context, bool arg2);
    }
}
