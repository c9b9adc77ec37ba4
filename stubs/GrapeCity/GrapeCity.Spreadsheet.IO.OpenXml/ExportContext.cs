// Stand-in for GrapeCity.Spreadsheet.IO.OpenXml.ExportContext (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.IO.OpenXml
{
    public class ExportContext
    {
        public ExportContext(object arg0, object arg1) { }
        public global::GrapeCity.Spreadsheet.ExportOptions Options { get; set; }
        public ExportContext() { }
    }
}
