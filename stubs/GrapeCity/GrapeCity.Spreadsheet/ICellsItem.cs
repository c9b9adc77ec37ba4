// Stand-in for GrapeCity.Spreadsheet.ICellsItem (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ICellsItem : global::GrapeCity.Spreadsheet.IRange, global::GrapeCity.Spreadsheet.ICell
    {
        string Text { get; set; }
        bool Locked { get; set; }
        global::GrapeCity.Spreadsheet.IPivotCell PivotCell { get; }
        global::GrapeCity.Spreadsheet.IRange CurrentArray { get; }
        global::GrapeCity.Spreadsheet.PivotTables.IPivotTable PivotTable { get; }
        global::GrapeCity.Spreadsheet.IPivotItem PivotItem { get; }
        object Value { get; set; }
        string Formula { get; set; }
        int Row { get; }
        int Column { get; }
        int Row2 { get; }
        int Column2 { get; }
        string Address(bool arg0, bool arg1, global::GrapeCity.Spreadsheet.ReferenceStyle referenceStyle, bool arg3, global::GrapeCity.CalcEngine.CellReference arg4, bool arg5);
        global::GrapeCity.Spreadsheet.IRange MergeArea { get; }
        global::GrapeCity.Spreadsheet.IInterior Interior { get; }
        global::GrapeCity.Spreadsheet.IBorders Borders { get; }
        global::GrapeCity.Spreadsheet.Font Font { get; }
        int Orientation { get; set; }
        double RowHeight { get; set; }
        double ColumnWidth { get; set; }
        global::GrapeCity.Spreadsheet.VerticalAlignment VerticalAlignment { get; set; }
        global::GrapeCity.Spreadsheet.HorizontalAlignment HorizontalAlignment { get; set; }
        global::GrapeCity.Spreadsheet.ITable CreateTable();
        void Activate();
        void Merge();
        void Merge(bool arg0, bool arg1, bool arg2);
        global::GrapeCity.Spreadsheet.ITable CreateTable(bool hasHeaders, string tableName, string tableStyleName);
    }
}
