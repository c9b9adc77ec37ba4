// Stand-in for GrapeCity.Spreadsheet.Commands.TableActionsCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public class TableActionsCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public TableActionsCommand(global::GrapeCity.Spreadsheet.Table t, global::GrapeCity.Spreadsheet.Reference userRange) { }
        public bool IsUIAction { get; set; }
        public TableActionsCommand(global::GrapeCity.Spreadsheet.Table table, int column, int column2, int deltaRow, bool arg4 = default, object all = default, global::GrapeCity.Spreadsheet.Commands.RangeActionsCommand.Actions move = default) { }
        public static global::GrapeCity.Spreadsheet.Commands.ICreate Create(global::GrapeCity.Spreadsheet.Worksheet arg0, global::GrapeCity.Spreadsheet.Reference selection, global::GrapeCity.Spreadsheet.YesNoGuess hasHeader, global::GrapeCity.Spreadsheet.IName name) => default!;
        public TableActionsCommand(global::GrapeCity.Spreadsheet.ITable table, global::GrapeCity.Spreadsheet.TableActions action, bool value) { }
        public TableActionsCommand(global::GrapeCity.Spreadsheet.ITable table) { }
        public TableActionsCommand(global::GrapeCity.Spreadsheet.ITable table, string newName) { }
    }
}
