// Stand-in for GrapeCity.Spreadsheet.ClipboardCopyCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class ClipboardCopyCommand
    {
        public ClipboardCopyCommand(global::GrapeCity.Spreadsheet.Worksheet sheet, int row, int column, int row2, int column2, object all, bool isCut) { }
    }
}
