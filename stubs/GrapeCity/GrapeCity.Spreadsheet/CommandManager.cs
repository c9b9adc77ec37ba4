// Stand-in for GrapeCity.Spreadsheet.CommandManager (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class CommandManager
    {
        public CommandManager(global::GrapeCity.Spreadsheet.WorkbookSet workbookSet) { }
        public virtual global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(global::GrapeCity.Spreadsheet.Commands.Command command, global::GrapeCity.Spreadsheet.IWorkbook workbook = default, bool notifyUI = default) => default!;
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(global::GrapeCity.Spreadsheet.ZoomScaleCommand command, global::GrapeCity.Spreadsheet.IWorkbook workbook = default, bool notifyUI = default) => default!;
    }
}
