// Stand-in for ViewportArea, the name under which the pivot-table cell type reads a CellLocation's SpreadsheetAreas value
// (the cell body is the worksheet area).
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    internal static class ViewportArea
    {
        public const SpreadsheetAreas Body = SpreadsheetAreas.Worksheet;
    }
}
