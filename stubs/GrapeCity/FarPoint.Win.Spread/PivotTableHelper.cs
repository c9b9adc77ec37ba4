// Stand-in for FarPoint.Win.Spread.PivotTableHelper (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace FarPoint.Win.Spread
{
    public class PivotTableHelper
    {
        public static void GetFilters(global::GrapeCity.Spreadsheet.PivotTables.IPivotField pivotField, out global::GrapeCity.Spreadsheet.PivotTables.IPivotFilter labelFilter, out global::GrapeCity.Spreadsheet.PivotTables.IPivotFilter valueFilter) { labelFilter = default!; valueFilter = default!; }
        public static double GetIconPadding(int arg0) => default!;
        public static bool GetSortData(global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable, global::GrapeCity.Spreadsheet.IPivotCell pivotCell, global::GrapeCity.Spreadsheet.SortOrientation sortOrientation, out int pivotFieldIndex, out int pivotFieldIndexByDataField, out global::GrapeCity.Spreadsheet.SortType sortType, out bool isGrandTotal) { pivotFieldIndex = default!; pivotFieldIndexByDataField = default!; sortType = default!; isGrandTotal = default!; return default!; }
        public static bool CanGroup(global::GrapeCity.Spreadsheet.IPivotCell pivotCell) => default!;
        public static void ProcessGroup(global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable, global::GrapeCity.Spreadsheet.IRange selection, out string msg, out int index) { msg = default!; index = default!; }
    }
}
