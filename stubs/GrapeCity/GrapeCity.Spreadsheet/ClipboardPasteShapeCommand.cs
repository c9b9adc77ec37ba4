// Stand-in for GrapeCity.Spreadsheet.ClipboardPasteShapeCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class ClipboardPasteShapeCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public ClipboardPasteShapeCommand(global::GrapeCity.Spreadsheet.Worksheet sheet, string arg1) { }
    }
}
