// Stand-in for GrapeCity.Spreadsheet.TableSubTotalCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class TableSubTotalCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public TableSubTotalCommand(global::GrapeCity.Spreadsheet.Worksheet worksheet, object name, int column, global::GrapeCity.Spreadsheet.TotalsCalculation function) { }
    }
}
