// Stand-in for GrapeCity.Spreadsheet.Commands.RangeActionsCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public class RangeActionsCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public RangeActionsCommand(global::GrapeCity.Spreadsheet.Worksheet sheet, object selections, object manipulationOptions) { }
        public RangeActionsCommand(global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, int column, int rowCount, int columnCount, global::GrapeCity.Spreadsheet.Worksheet worksheet2, int row2, int column2, object all, global::GrapeCity.Spreadsheet.Commands.RangeActionsCommand.Actions actions, bool arg10) { }
        public enum Actions
        {
            Column,
            Move,
            Row,
            Duplicate,
        }
        public enum MergeOption
        {
            MergeCenter,
            MergeAcross,
            MergeCells,
            Unmerge,
        }
    }
}
