// Stand-in for GrapeCity.Spreadsheet.FormatCellsActionCommand (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public class FormatCellsActionCommand
    {
        public FormatCellsActionCommand(global::GrapeCity.Spreadsheet.StyleFormat newFormat, global::GrapeCity.Spreadsheet.Worksheet activeSheet, bool? isMergedCell) { }
    }
}
