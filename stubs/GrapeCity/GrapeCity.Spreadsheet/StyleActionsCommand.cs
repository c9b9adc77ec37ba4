// Stand-in for GrapeCity.Spreadsheet.StyleActionsCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class StyleActionsCommand
    {
        public StyleActionsCommand(object parameter, global::GrapeCity.Spreadsheet.Worksheet activeSheet, global::GrapeCity.Spreadsheet.FormatOption formatOption) { }
        public StyleActionsCommand() { }
    }
}
