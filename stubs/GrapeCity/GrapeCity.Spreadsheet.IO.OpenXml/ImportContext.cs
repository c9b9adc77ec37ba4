// Stand-in for GrapeCity.Spreadsheet.IO.OpenXml.ImportContext (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.IO.OpenXml
{
    public class ImportContext
    {
        public ImportContext(object arg0, object arg1) { }
        public global::GrapeCity.Spreadsheet.IO.OpenXml.ImportOptions Options { get; set; }
        protected virtual global::GrapeCity.Spreadsheet.Workbook CreateImportingWorkbook(global::GrapeCity.Spreadsheet.WorkbookSet workbookSet, string workbookName, bool legacy) => default!;
    }
}
