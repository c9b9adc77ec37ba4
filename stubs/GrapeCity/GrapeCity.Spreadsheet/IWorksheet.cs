// Stand-in for GrapeCity.Spreadsheet.IWorksheet (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Extends ISheet with cells, ranges, tables, view, rows and columns. Here UsedRange and
    /// ColumnFooter give null, ProtectContents and Unprotect give false, and Protect, Copy and
    /// Delete do nothing for any implementer without its own.
    /// </summary>
    public interface IWorksheet : global::GrapeCity.Spreadsheet.ISheet
    {
        global::GrapeCity.Spreadsheet.IRange UsedRange => default!;
        global::GrapeCity.Spreadsheet.IColumnFooter ColumnFooter => default!;
        bool ProtectContents => default!;
        void Protect(global::GrapeCity.Spreadsheet.WorksheetLocks locks, string password) { }
        bool Unprotect(string password) => default!;
        void Copy(int index) { }
        void Delete() { }
        global::GrapeCity.Spreadsheet.Outline Outline { get; }
        global::GrapeCity.Spreadsheet.Styles Styles { get; }
        global::GrapeCity.Spreadsheet.Workbook Workbook { get; }
        void Activate();
        global::GrapeCity.Spreadsheet.IIWorksheetNames Names { get; }
        global::GrapeCity.Spreadsheet.Sort Sort { get; }
        global::GrapeCity.Spreadsheet.Cells Cells { get; }
        void Calculate();
        global::GrapeCity.Spreadsheet.Tables Tables { get; }
        int RowCount { get; set; }
        int ColumnCount { get; set; }
        global::GrapeCity.Spreadsheet.IWorksheetView View { get; }
        global::GrapeCity.Spreadsheet.IColumnHeader ColumnHeader { get; }
        global::GrapeCity.Spreadsheet.IRowHeader RowHeader { get; }
        global::GrapeCity.Spreadsheet.IIWorksheetColumns Columns { get; }
        global::GrapeCity.Spreadsheet.IRows Rows { get; }
        string Name { get; set; }
        int Index { get; }
        object GetValue(int row, int column);
        global::GrapeCity.Spreadsheet.AutoFilter AutoFilter { get; set; }
        void InsertRows(int arg0, int arg1);
        global::GrapeCity.Spreadsheet.IRange Range(global::GrapeCity.Spreadsheet.Reference reference);
        void RemoveRows(int arg0, int arg1);
        global::GrapeCity.Spreadsheet.IShapes Shapes { get; set; }
    }
}
