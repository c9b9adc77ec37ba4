// Stand-in for GrapeCity.Spreadsheet.Commands.CommandResult (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.Commands
{
    public class CommandResult
    {
        public bool Success { get; set; }
        public object CustomData { get; set; }
        public global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }
        public int SelectionLength { get; set; }
        public global::GrapeCity.Spreadsheet.Commands.ISelection GetSelection(int i) => default!;
        public global::GrapeCity.Spreadsheet.UI.ActionCategory ActionCategory { get; set; }
        public global::GrapeCity.Spreadsheet.CommandActions CommandAction { get; set; }
        public global::GrapeCity.CalcEngine.IValue Value { get; set; }
    }
}
