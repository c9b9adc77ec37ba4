// Stand-in for GrapeCity.Wpf.SpreadSheet.Utilities.SelectionAdapterBase (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Utilities
{
    public class SelectionAdapterBase
    {
        public static void RefineContinueCellSelecting(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Spreadsheet.Worksheet activeSheet, int originalRow, int originalColumn, ref int row, ref int column, ref int row2, ref int column2) { }
    }
}
