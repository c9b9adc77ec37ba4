// Stand-in for GrapeCity.Spreadsheet.ISheet (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface ISheet
    {
        string Name { get; set; }
        void Activate();
        object View { get; }
        bool IsBindingData();
        global::GrapeCity.Spreadsheet.Data.DataManager DataManager { get; }
        global::GrapeCity.Spreadsheet.LayoutManager LayoutManager { get; }
        int RowCount { get; }
        global::GrapeCity.Spreadsheet.IRange ActiveCell { get; }
        global::GrapeCity.Spreadsheet.IRange Selection { get; }
        global::GrapeCity.Spreadsheet.Printing.IPageSetup PageSetup { get; }
        object Drawing { get; }
        global::GrapeCity.Spreadsheet.WorkbookSet WorkbookSet { get; }
        global::GrapeCity.Spreadsheet.ProtectionMode ProtectionMode { get; }
        int Locks { get; }
        bool ContainsLockedCell();
        global::GrapeCity.Spreadsheet.WorksheetType Type { get; }
        int ColumnCount { get; }
        global::GrapeCity.Spreadsheet.Cells Cells { get; }
        global::GrapeCity.Spreadsheet.IRowHeader RowHeader { get; }
        global::GrapeCity.Spreadsheet.IColumnHeader ColumnHeader { get; }
        object Columns { get; }
        object Rows { get; }
        global::GrapeCity.Spreadsheet.SheetVisibility Visible { get; set; }
    }
}
