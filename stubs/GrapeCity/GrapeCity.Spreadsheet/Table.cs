// Stand-in for GrapeCity.Spreadsheet.Table (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Public auto-properties keep assigned values; methods, the indexer and explicit ITable
    /// members return default and drop values set.
    /// </summary>
    public class Table : global::GrapeCity.Spreadsheet.Reference, global::GrapeCity.Spreadsheet.ITable
    {
        public global::GrapeCity.Spreadsheet.Reference Range { get; set; }
        public string Name { get; set; }
        public global::GrapeCity.CalcEngine.Expression GetTableExpression(global::GrapeCity.CalcEngine.StructuredItemSpecifiers itemSpecifiers, int fromColumnId, int toColumnId) => default!;
        public global::GrapeCity.Spreadsheet.Sort Sort { get; set; }
        public global::GrapeCity.CalcEngine.Expression GetPivotTableSourceExpression(global::GrapeCity.CalcEngine.StructuredItemSpecifiers itemSpecifiers, int fromColumnId, int toColumnId) => default!;
        public bool ShowTotals { get; set; }
        public bool ShowHeaders { get; set; }
        public int HeaderRowCount { get; set; }
        public int TotalsRowCount { get; set; }
        public global::GrapeCity.Spreadsheet.ITableItem this[int arg0] { get => default!; set { } }
        public bool ShowAutoFilterDropDown { get; set; }
        public global::GrapeCity.Spreadsheet.Worksheet Worksheet { get; set; }
        public global::GrapeCity.Spreadsheet.AutoFilter AutoFilter { get; set; }
        public bool Active { get; set; }
        public int GetColumnId(string name) => default!;
        global::GrapeCity.Spreadsheet.IDataBodyRange global::GrapeCity.Spreadsheet.ITable.DataBodyRange { get => default!; }
        /// <summary>
        /// Read through ITable, Range gives null here even after the public Range property is set.
        /// </summary>
        global::GrapeCity.Spreadsheet.IRange global::GrapeCity.Spreadsheet.ITable.Range { get => default!; }
        bool global::GrapeCity.Spreadsheet.ITable.ShowTableStyleRowStripes { get => default!; set { } }
        bool global::GrapeCity.Spreadsheet.ITable.ShowTableStyleColumnStripes { get => default!; set { } }
        public global::GrapeCity.Spreadsheet.ITableStyle TableStyle { get => default!; set { } }
        global::GrapeCity.Spreadsheet.ITotalsRowRange global::GrapeCity.Spreadsheet.ITable.TotalsRowRange { get => default!; }
        bool global::GrapeCity.Spreadsheet.ITable.ShowTableStyleFirstColumn { get => default!; set { } }
        bool global::GrapeCity.Spreadsheet.ITable.ShowTableStyleLastColumn { get => default!; set { } }
    }
}
