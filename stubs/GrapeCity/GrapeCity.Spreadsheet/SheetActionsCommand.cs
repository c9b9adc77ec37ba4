// Stand-in for GrapeCity.Spreadsheet.SheetActionsCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class SheetActionsCommand
    {
        public SheetActionsCommand(global::GrapeCity.Spreadsheet.Worksheet worksheet, string newName) { }
    }
}
