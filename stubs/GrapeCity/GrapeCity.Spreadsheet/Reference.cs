// Stand-in for GrapeCity.Spreadsheet.Reference (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Keeps Row, Column, Row2, Column2, RowCount and ColumnCount as independent auto-properties
    /// that no constructor sets, so they stay zero; every query such as IsEmpty, Contains, Overlaps
    /// and IntersectWith gives false or null, both implicit conversions give null, and the explicit
    /// ITable members return defaults and ignore values set.
    /// </summary>
    public class Reference : global::GrapeCity.Spreadsheet.ITable
    {
        public Reference(string reference) { }
        public static global::GrapeCity.Spreadsheet.Reference Empty { get; set; }
        public Reference(object row, object column, object row2 = default, object column2 = default) { }
        public int Row { get; set; }
        public int Column { get; set; }
        public int Row2 { get; set; }
        public int Column2 { get; set; }
        public bool IsEmpty() => default!;
        public global::GrapeCity.Spreadsheet.Reference IntersectWith(ref global::GrapeCity.Spreadsheet.Reference rr2) => default!;
        public int RowCount { get; set; }
        public bool IsOneCell() => default!;
        public bool IsIntersected(int row, int column, int row2 = default, int column2 = default) => default!;
        public int ColumnCount { get; set; }
        public bool Overlaps(global::GrapeCity.Spreadsheet.Reference targetRange) => default!;
        public bool IsOverlapped(int viewRow, int viewColumn, int viewRow2, int viewColumn2) => default!;
        public bool Contains(int row, int column) => default!;
        public bool Overlaps(int arg0, int arg1, int arg2, int arg3) => default!;
        public global::GrapeCity.Spreadsheet.ITopLeft TopLeft { get; set; }
        public global::GrapeCity.Spreadsheet.IBottomRight BottomRight { get; set; }
        public static implicit operator global::GrapeCity.Spreadsheet.Reference(global::GrapeCity.CalcEngine.RangeReference reference) => default!;
        public static implicit operator global::GrapeCity.CalcEngine.RangeReference(global::GrapeCity.Spreadsheet.Reference reference) => default!;
        public bool Equals(ref global::GrapeCity.Spreadsheet.Reference other) => default!;
        string global::GrapeCity.Spreadsheet.ITable.Name { get => default!; set { } }
        global::GrapeCity.Spreadsheet.IDataBodyRange global::GrapeCity.Spreadsheet.ITable.DataBodyRange { get => default!; }
        global::GrapeCity.Spreadsheet.IRange global::GrapeCity.Spreadsheet.ITable.Range { get => default!; }
        global::GrapeCity.Spreadsheet.Worksheet global::GrapeCity.Spreadsheet.ITable.Worksheet { get => default!; }
        bool global::GrapeCity.Spreadsheet.ITable.ShowHeaders { get => default!; set { } }
        bool global::GrapeCity.Spreadsheet.ITable.ShowTableStyleRowStripes { get => default!; set { } }
        bool global::GrapeCity.Spreadsheet.ITable.ShowTableStyleColumnStripes { get => default!; set { } }
        global::GrapeCity.Spreadsheet.ITableStyle global::GrapeCity.Spreadsheet.ITable.TableStyle { get => default!; set { } }
        bool global::GrapeCity.Spreadsheet.ITable.ShowTotals { get => default!; set { } }
        global::GrapeCity.Spreadsheet.ITotalsRowRange global::GrapeCity.Spreadsheet.ITable.TotalsRowRange { get => default!; }
        bool global::GrapeCity.Spreadsheet.ITable.Active { get => default!; }
        bool global::GrapeCity.Spreadsheet.ITable.ShowTableStyleFirstColumn { get => default!; set { } }
        bool global::GrapeCity.Spreadsheet.ITable.ShowTableStyleLastColumn { get => default!; set { } }
        bool global::GrapeCity.Spreadsheet.ITable.ShowAutoFilterDropDown { get => default!; }
        public Reference() { }
        void global::GrapeCity.Spreadsheet.ITable.Delete(bool arg0) { }
        void global::GrapeCity.Spreadsheet.ITable.Resize(global::GrapeCity.Spreadsheet.IRange range) { }
        bool global::GrapeCity.Spreadsheet.ITable.ShowAutoFilter { get => default!; set { } }
        global::GrapeCity.Spreadsheet.ITableColumns global::GrapeCity.Spreadsheet.ITable.TableColumns { get => default!; set { } }
    }
}
