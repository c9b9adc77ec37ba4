// Stand-in for GrapeCity.Spreadsheet.WorksheetReference (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class WorksheetReference
    {
        public global::GrapeCity.Spreadsheet.Reference Range { get; set; }
        public global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }
        public WorksheetReference(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.Reference copyingRef) { }
        public static global::GrapeCity.Spreadsheet.WorksheetReference Empty { get; set; }
        public WorksheetReference(global::GrapeCity.Spreadsheet.Worksheet destinationSheet, int row, int column) { }
    }
}
