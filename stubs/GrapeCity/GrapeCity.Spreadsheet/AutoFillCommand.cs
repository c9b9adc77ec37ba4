// Stand-in for GrapeCity.Spreadsheet.AutoFillCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class AutoFillCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public AutoFillCommand(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.Reference sourceRange, int row, int column, int row2, int column2, global::GrapeCity.Spreadsheet.AutoFillType arg6) { }
    }
}
