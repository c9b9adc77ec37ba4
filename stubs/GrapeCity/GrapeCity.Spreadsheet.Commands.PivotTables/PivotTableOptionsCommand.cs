// Stand-in for PivotTableOptionsCommand, the command the pivot-table options dialog fills in (engine class; no logic here).
namespace GrapeCity.Spreadsheet.Commands.PivotTables
{
    /// <summary>
    /// Declares the pivot-table options command as plain auto-properties with no logic behind them.
    /// In this stub the four static ToggleTableStyle factories return null instead of a command.
    /// BeforeExecute returns a new CommandResult whose fields all keep their defaults.
    /// </summary>
    public class PivotTableOptionsCommand : global::GrapeCity.Spreadsheet.Commands.Command
    {
        public string Name { get; set; }
        public bool? MergeLabels { get; set; }
        public int CompactRowIndent { get; set; }
        public global::GrapeCity.Spreadsheet.Printing.Order PageFieldOrder { get; set; }
        public int PageFieldWrapCount { get; set; }
        public bool? DisplayErrorString { get; set; }
        public string ErrorString { get; set; }
        public bool? DisplayNullString { get; set; }
        public string NullString { get; set; }
        public bool? HasAutoFormat { get; set; }
        public bool? ColGrand { get; set; }
        public bool? RowGrand { get; set; }
        public bool? AllowMultipleFilters { get; set; }
        public bool? ShowDrillIndicators { get; set; }
        public bool? DisplayFieldCaptions { get; set; }
        public bool? ShowValuesRow { get; set; }
        public bool? FieldListSortAscending { get; set; }
        public bool? PrintDrillIndicators { get; set; }
        public bool? RefreshOnFileOpen { get; set; }
        public string Summary { get; set; }
        public string AlternativeText { get; set; }
        public global::GrapeCity.Spreadsheet.Commands.CommandResult BeforeExecute() => new global::GrapeCity.Spreadsheet.Commands.CommandResult();
        public bool HideSubtotals { get; set; }
        public bool InsertBlankLine { get; set; }
        public bool RepeatAllLabels { get; set; }
        public global::GrapeCity.Spreadsheet.PivotTables.LayoutRowType RowAxisLayout { get; set; }
        public bool RowsColumnsGrand { get; set; }
        public bool ShowSubtotalsAtTop { get; set; }
        public static global::GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableOptionsCommand ToggleTableStyleBannedColumn(global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableOptionsCommand ToggleTableStyleBannedRow(global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableOptionsCommand ToggleTableStyleColumnHeaders(global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable) => default!;
        public static global::GrapeCity.Spreadsheet.Commands.PivotTables.PivotTableOptionsCommand ToggleTableStyleRowHeaders(global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable) => default!;
    }
}
