// Stand-in for GrapeCity.Spreadsheet.PivotTables.IPivotTable (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet.PivotTables
{
    public interface IPivotTable
    {
        global::GrapeCity.Spreadsheet.PivotTables.IPivotFields RowFields { get; }
        bool ShowDrillIndicators { get; }
        int CompactRowIndent { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotFields ColumnFields { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPageFields PageFields { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IDataPivotField DataPivotField { get; }
        bool DataOnRows { get; }
        global::GrapeCity.Spreadsheet.PivotTables.ITableRange TableRange1 { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotFields PivotFields { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotFormulas PivotFormulas { get; }
        bool FieldListSortAscending { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IDataFields DataFields { get; }
        global::GrapeCity.Spreadsheet.WorksheetReference Location { get; }
        global::GrapeCity.Spreadsheet.IRange TableRange2 { get; }
        string Name { get; }
        bool? MergeLabels { get; }
        bool? DisplayErrorString { get; }
        string ErrorString { get; }
        bool? DisplayNullString { get; }
        string NullString { get; }
        bool? HasAutoFormat { get; }
        bool ColumnGrand { get; }
        bool RowGrand { get; }
        bool? AllowMultipleFilters { get; }
        bool? DisplayFieldCaptions { get; }
        bool? ShowValuesRow { get; }
        bool PrintDrillIndicators { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotCache PivotCache { get; }
        string Summary { get; }
        string AlternativeText { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IDataBodyRange DataBodyRange { get; }
        global::GrapeCity.Spreadsheet.Printing.Order PageFieldOrder { get; }
        int PageFieldWrapCount { get; }
        global::GrapeCity.Spreadsheet.ITableStyle TableStyle { get; }
        bool? ShowTableStyleColumnHeaders { get; set; }
        bool? ShowTableStyleColumnStripes { get; set; }
        bool? ShowTableStyleRowHeaders { get; set; }
        bool? ShowTableStyleRowStripes { get; set; }
    }
}
