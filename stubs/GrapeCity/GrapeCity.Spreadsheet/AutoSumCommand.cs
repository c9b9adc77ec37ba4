// Stand-in for GrapeCity.Spreadsheet.AutoSumCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class AutoSumCommand
    {
        public static global::GrapeCity.Spreadsheet.Commands.Command Create(global::GrapeCity.Spreadsheet.Worksheet sheet, global::GrapeCity.Spreadsheet.BuiltinFunction function, bool selectedCellsOnly) => default!;
    }
}
