// Stand-in for GrapeCity.Spreadsheet.UndoRedoManager (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Every Execute overload, Undo and Redo return a default CommandResult without running or
    /// recording anything, and Clear does nothing; the object overload takes any command type the
    /// others don't match.
    /// </summary>
    public class UndoRedoManager
    {
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(global::GrapeCity.Spreadsheet.Commands.Command command, global::GrapeCity.Spreadsheet.IWorkbook workbook = default, bool arg2 = default) => default!;
        public void Clear() { }
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Redo() => default!;
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Undo() => default!;
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(global::GrapeCity.Spreadsheet.ZoomScaleCommand command, global::GrapeCity.Spreadsheet.IWorkbook workbook = default, bool arg2 = default) => default!;
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(global::GrapeCity.Spreadsheet.SheetActionsCommand command, global::GrapeCity.Spreadsheet.IWorkbook workbook = default, bool arg2 = default) => default!;
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(global::GrapeCity.Spreadsheet.Commands.StyleActionsCommand command, global::GrapeCity.Spreadsheet.IWorkbook workbook = default, bool arg2 = default) => default!;
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(global::GrapeCity.Spreadsheet.FormatCellsActionCommand command, global::GrapeCity.Spreadsheet.IWorkbook workbook = default, bool arg2 = default) => default!;
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(global::GrapeCity.Spreadsheet.ClipboardCopyCommand command, global::GrapeCity.Spreadsheet.IWorkbook workbook = default, bool arg2 = default) => default!;
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(object command, global::GrapeCity.Spreadsheet.IWorkbook workbook = default, bool arg2 = default) => default!;
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(global::GrapeCity.Spreadsheet.Charts.ChartCommand command, global::GrapeCity.Spreadsheet.IWorkbook workbook = default, bool arg2 = default) => default!;
    }
}
