// Stand-in for GrapeCity.Spreadsheet.Commands.StyleActionsCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public class StyleActionsCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public StyleActionsCommand(object parameter, global::GrapeCity.Spreadsheet.Worksheet activeSheet, global::GrapeCity.Spreadsheet.Commands.FormatOption formatOption) { }
    }
}
