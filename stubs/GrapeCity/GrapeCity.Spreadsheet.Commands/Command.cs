// Stand-in for GrapeCity.Spreadsheet.Commands.Command (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public class Command
    {
        public Command(global::GrapeCity.Spreadsheet.IWorksheet worksheet) { }
        public void SaveUndoState() { }
        protected virtual void SaveUndoStateCore() { }
        public virtual global::GrapeCity.Spreadsheet.UndoSupport UndoSupport { get; set; }
        public virtual global::GrapeCity.Spreadsheet.Commands.CommandResult Undo(bool fireEvent) => default!;
        public global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }
        public global::GrapeCity.Spreadsheet.Commands.CommandResult Execute(global::GrapeCity.Spreadsheet.IWorkbook workbook) => default!;
        public void Redo(global::GrapeCity.Spreadsheet.Workbook workbook) { }
        public bool IsUIAction { get; set; }
        protected virtual void ExecuteCore(ref global::GrapeCity.Spreadsheet.Commands.CommandResult commandResult, bool redo) { }
        public virtual global::GrapeCity.Spreadsheet.Commands.Command Clone() => default!;
        protected virtual global::GrapeCity.Spreadsheet.Commands.CommandResult BeforeExecute(bool redo) => default!;
        public Command() { }
    }
}
