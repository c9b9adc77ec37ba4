// Stand-in for GrapeCity.Spreadsheet.UI.UIHelper (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.UI
{
    /// <summary>
    /// Each method ignores its arguments and does no work. Booleans come back false, strings,
    /// objects and interfaces null, and counts zero. GetLegendEntryColor gives a tuple of two
    /// nulls, and every out parameter is its default. So ParseInput returns false with a null value
    /// and expression, and UpdateComboChartData and RestoreChart leave what they are given
    /// untouched.
    /// </summary>
    public class UIHelper
    {
        public static global::GrapeCity.Spreadsheet.FilterData GetPivotFilterData(global::GrapeCity.Spreadsheet.PivotTables.IPivotField pivotField, out global::GrapeCity.Spreadsheet.IndexBitmap indexBitmap) { indexBitmap = default!; return default!; }
        public static bool IsGroupField(global::GrapeCity.Spreadsheet.PivotTables.IPivotField pivotField, out int baseField, out bool isNumberGroup) { baseField = default!; isNumberGroup = default!; return default!; }
        public static global::GrapeCity.CalcEngine.IValue CreateValue() => default!;
        public static object GetAutoFillValue(global::GrapeCity.Spreadsheet.Worksheet worksheet, global::GrapeCity.Spreadsheet.Reference sourceRange, global::GrapeCity.Spreadsheet.Reference targetRange, out global::GrapeCity.Spreadsheet.AutoFillType autoFillType, out global::GrapeCity.Spreadsheet.NumberFormat numberFormat) { autoFillType = default!; numberFormat = default!; return default!; }
        public static object BackupCharts(global::GrapeCity.Spreadsheet.Charts.IChart chart) => default!;
        public static string GetChartDataRange(global::GrapeCity.Spreadsheet.Charts.IChart chart) => default!;
        public static void RestoreChart(global::GrapeCity.Spreadsheet.Charts.IChart chart, object backupData) { }
        public static global::GrapeCity.Spreadsheet.UI.IChartCategoryItems GetChartCategoryItems(global::GrapeCity.Spreadsheet.Charts.IChart chart, global::GrapeCity.Spreadsheet.Charts.ISeries series, int arg2, out bool isCellRefence) { isCellRefence = default!; return default!; }
        public static bool ParseInput(global::GrapeCity.Spreadsheet.Worksheet worksheet, string text, object arg2, int row, int column, out global::GrapeCity.CalcEngine.IPrimitiveValue value, out global::GrapeCity.CalcEngine.Expression expression, out int numberFormatId, global::GrapeCity.Spreadsheet.UI.ParseInputMode arg8 = default) { value = default!; expression = default!; numberFormatId = default!; return default!; }
        public static bool IsValidSeriesFormula(global::GrapeCity.Spreadsheet.Charts.ISeries series, string formula, global::GrapeCity.Spreadsheet.Worksheet worksheet, int row, double column, bool isA1, int @type, out int errorValue) { errorValue = default!; return default!; }
        public static global::GrapeCity.CalcEngine.IValue Format(global::GrapeCity.CalcEngine.IEvaluationContext evaluationContext, global::GrapeCity.CalcEngine.IValue value, global::GrapeCity.CalcEngine.ValueType array, bool arg3) => default!;
        public static string Format(global::GrapeCity.CalcEngine.IEvaluationContext evaluationContext, global::GrapeCity.CalcEngine.IValue value, out object error, int maxDisplayLength, bool arg4) { error = default!; return default!; }
        public static string GetAddress(global::GrapeCity.Spreadsheet.WorksheetReference wsReference, bool arg1, object isA1Reference) => default!;
        public static (global::GrapeCity.Drawing.Brush legendBrush, global::GrapeCity.Drawing.Pen seriesLine) GetLegendEntryColor(global::GrapeCity.Spreadsheet.Charts.ISeries series) => default!;
        public static int DetectSeriesCount(global::GrapeCity.Spreadsheet.IRange selection, global::GrapeCity.Spreadsheet.Charts.ChartType clusteredColumn) => default!;
        public static void UpdateComboChartData(global::GrapeCity.Spreadsheet.Charts.ChartCommand.SeriesChartTypeData[] settings, global::GrapeCity.Spreadsheet.Charts.ISeries series, global::GrapeCity.Spreadsheet.Charts.ChartType chartType, bool isSecondaryAxis) { }
        public static bool IsCompatibleSeriesCount(global::GrapeCity.Spreadsheet.Charts.ChartType newType, int seriesCount) => default!;
    }
}
