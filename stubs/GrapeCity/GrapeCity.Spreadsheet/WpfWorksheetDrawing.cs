// Stand-in for GrapeCity.Spreadsheet.WpfWorksheetDrawing (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class WpfWorksheetDrawing : global::GrapeCity.Spreadsheet.Drawing.WorksheetDrawing
    {
        public WpfWorksheetDrawing(global::GrapeCity.Spreadsheet.Worksheet worksheet) { }
    }
}
