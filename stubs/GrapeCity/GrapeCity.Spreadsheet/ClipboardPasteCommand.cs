// Stand-in for GrapeCity.Spreadsheet.ClipboardPasteCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class ClipboardPasteCommand
    {
        public static global::GrapeCity.Spreadsheet.Commands.Command Paste(global::GrapeCity.Spreadsheet.Worksheet sheet, object options) => default!;
    }
}
