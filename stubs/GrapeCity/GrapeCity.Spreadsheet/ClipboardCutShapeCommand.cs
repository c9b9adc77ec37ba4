// Stand-in for GrapeCity.Spreadsheet.ClipboardCutShapeCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class ClipboardCutShapeCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public ClipboardCutShapeCommand(global::GrapeCity.Spreadsheet.Worksheet sheet) { }
    }
}
