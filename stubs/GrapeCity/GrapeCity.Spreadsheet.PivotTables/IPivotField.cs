// Stand-in for GrapeCity.Spreadsheet.PivotTables.IPivotField (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public interface IPivotField
    {
        global::GrapeCity.Spreadsheet.PivotTables.IPivotItems PivotItems { get; }
        bool EnableMultiplePageItems { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotTable PivotTable { get; }
        int Index { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IHiddenItems HiddenItems { get; }
        string Name { get; }
        global::GrapeCity.Spreadsheet.PivotTables.PivotFieldOrientation Orientation { get; }
        int Position { get; }
        object SourceName { get; }
        string Caption { get; }
        global::GrapeCity.Spreadsheet.PivotTables.PivotFieldCalculation Calculation { get; }
        bool IsCalculated { get; }
        global::GrapeCity.Spreadsheet.PivotTables.ICalculatedItems CalculatedItems { get; }
        string NumberFormat { get; }
        global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction Function { get; }
        string AutoSortField { get; }
        global::GrapeCity.Spreadsheet.FieldSortType AutoSortOrder { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IBaseField BaseField { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IBaseItem BaseItem { get; }
        global::GrapeCity.Spreadsheet.PivotTables.ConsolidationFunction Subtotals { get; }
        bool IncludeNewItemsInFilter { get; }
        bool LayoutCompactRow { get; }
        bool RepeatLabels { get; }
        bool LayoutBlankLine { get; }
        bool ShowAllItems { get; }
        global::GrapeCity.Spreadsheet.PivotTables.PivotFieldDataType DataType { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotFilters PivotFilters { get; }
        global::GrapeCity.Spreadsheet.PivotTables.LayoutFormType LayoutForm { get; }
        global::GrapeCity.Spreadsheet.PivotTables.SubtotalLocationType LayoutSubtotalLocation { get; }
    }
}
