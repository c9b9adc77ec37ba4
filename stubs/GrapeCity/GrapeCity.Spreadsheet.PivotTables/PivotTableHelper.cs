// Stand-in for GrapeCity.Spreadsheet.PivotTables.PivotTableHelper (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    /// <summary>
    /// Each member ignores its arguments and does no work. Booleans come back false, references
    /// null, integers zero, and each out parameter is set to its default. So HasFilterButton gives
    /// false, RefreshOnFileOpen changes nothing, and GetDataType gives PivotFieldDataType.DateTime,
    /// the zero member of this stub enum.
    /// </summary>
    public class PivotTableHelper
    {
        public static void RefreshOnFileOpen(global::GrapeCity.Spreadsheet.Workbook workbook) { }
        public static bool HasFilterButton(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int row, int column) => default!;
        public static global::GrapeCity.Spreadsheet.IPivotItem GetCollapsePivotItem(global::GrapeCity.Spreadsheet.IWorksheet worksheetInternal, int modelRow, int modelColumn, global::GrapeCity.Spreadsheet.IPivotItem pivotItem, bool arg4) => default!;
        public static void GetFilterButtonState(global::GrapeCity.Spreadsheet.IWorksheet sheet, int row, int column, out bool isFiltering, out global::GrapeCity.Spreadsheet.FieldSortType sortOrder) { isFiltering = default!; sortOrder = default!; }
        public static bool CanOverflow(global::GrapeCity.Spreadsheet.IWorksheet sheet, int row, int column) => default!;
        public static bool IsSortable(global::GrapeCity.Spreadsheet.PivotTables.IPivotField pivotField) => default!;
        public static void IsMoveable(global::GrapeCity.Spreadsheet.IPivotItem pivotItem, out bool isValueMovable, out bool isValueMoveToBack) { isValueMovable = default!; isValueMoveToBack = default!; }
        public static global::GrapeCity.Spreadsheet.PivotTables.PivotFieldDataType GetDataType(global::GrapeCity.Spreadsheet.PivotTables.IPivotField pivotField) => default!;
        public static global::System.IFormatProvider GetFunctionName(global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction function) => default!;
        public static global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction GetAutoConsolidationFunction(global::GrapeCity.Spreadsheet.PivotTables.IPivotField pvField) => default!;
        public static string GetDefaultNumberFormat(global::GrapeCity.Spreadsheet.Workbook workbook, global::GrapeCity.Spreadsheet.PivotTables.IPivotField pvField, global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction function) => default!;
        public static void GetBaseFieldItemIndexes(global::GrapeCity.Spreadsheet.Worksheet activeSheet, global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable, out int baseFieldIndex, out int baseItemIndex) { baseFieldIndex = default!; baseItemIndex = default!; }
        public static bool CanChangeFieldFunction(global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable, global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction selectedValue) => default!;
        public static global::GrapeCity.Spreadsheet.NumberFormat GetUpdateNumberFormat(global::GrapeCity.Spreadsheet.Workbook workbook, global::GrapeCity.Spreadsheet.PivotTables.IPivotField @field, global::GrapeCity.Spreadsheet.PivotTables.PivotFieldCalculation calculation, global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction function) => default!;
        /// <summary>
        /// Here every out value is its default, so selectedPeriods comes back null, start and end
        /// null, and the numeric bounds zero.
        /// </summary>
        public static void GetGroupFieldSettings(global::GrapeCity.Spreadsheet.PivotTables.IPivotField @field, out bool isDate, out double? start, out double? end, out double @by, out double autoStart, out double autoEnd, out bool[] selectedPeriods) { isDate = default!; start = default!; end = default!; @by = default!; autoStart = default!; autoEnd = default!; selectedPeriods = default!; }
        public static bool CanCreatePivotCacheSource(global::GrapeCity.Spreadsheet.Workbook workbook, string srcReference, out string validateMessage) { validateMessage = default!; return default!; }
        public static bool IsPivotTableAvailable(global::GrapeCity.Spreadsheet.Worksheet workingWorksheet, int row, int column, int row2, int column2) => default!;
        public static bool IsEditable(global::GrapeCity.Spreadsheet.IPivotCell pivotCell) => default!;
        public static bool IsFiltered(global::GrapeCity.Spreadsheet.PivotTables.IPivotField arg0) => default!;
        public static global::GrapeCity.Spreadsheet.PivotTables.IPivotField[] GetFilterPivotFields(global::GrapeCity.Spreadsheet.Worksheet activeSheet, int row, int column) => default!;
        public static bool BelongToSubtotal(global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable, int row) => default!;
        public static bool GetSortData(global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable, global::GrapeCity.Spreadsheet.IPivotCell pivotCell, global::GrapeCity.Spreadsheet.SortOrientation arg2, out int fieldIndex, out int itemIndex, out global::GrapeCity.Spreadsheet.SortType sortType, out bool clockwise) { fieldIndex = default!; itemIndex = default!; sortType = default!; clockwise = default!; return default!; }
        public static bool IsPivotTableAvailable(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int row, int column, int row2, int column2) => default!;
        public static bool CanGroup(global::GrapeCity.Spreadsheet.IPivotCell pivotCell) => default!;
    }
}
