// Stand-in for GrapeCity.Spreadsheet.IWorksheetView (interface) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    public interface IWorksheetView
    {
        int ZoomScale { get; set; }
        bool FreezePanes { get; set; }
        bool Split { get; set; }
        bool DisplayOutline { get; set; }
        bool DisplayGridlines { get; set; }
        bool DefaultGridlineColor { get; set; }
        int GridlineColorIndex { get; set; }
        bool DisplayHeadings { get; set; }
        int SelectionCount { get; }
        global::GrapeCity.Spreadsheet.Reference GetSelection(int arg0);
        void GetActiveCell(out int row, out int column);
        global::GrapeCity.Spreadsheet.Reference[] GetSelections(bool arg0 = default);
        void ClearSelections(bool arg0 = default);
        void Reset();
        int SplitColumn { get; set; }
        int SplitRow { get; set; }
        void SetActiveCell(int row, int column, bool arg2 = default, bool arg3 = default);
        void AddSelection(int row, int column, int row2, int column2, bool arg4 = default, bool arg5 = default);
        bool IsBelongToSelection(int modelRow, int modelColumn);
        bool DisplayZeros { get; set; }
        double SplitHorizontal { get; set; }
        double SplitVertical { get; set; }
        bool TabSelected { get; set; }
        void ModifySelection(int value, int column, int row2, int column2, int selectionIndex = default);
        int ActiveCellIndex { get; set; }
        bool IsSelectSingleCell();
        void MoveActiveCell(global::GrapeCity.Spreadsheet.MoveDirection down, bool arg1, bool arg2, bool arg3);
        bool IsWholeRow(ref global::GrapeCity.CalcEngine.RangeReference previous);
        bool IsWholeColumn(ref global::GrapeCity.CalcEngine.RangeReference previous);
        void SetZoomScale(int zoom);
        void NotifyUISelection(int row, int column, int row2, int column2);
        bool Deselect(int startCellSelectingRow, int startCellSelectingColumn, int activeRow, int activeColumn, int activeRow2, int activeColumn2, bool arg6);
        object DisplayFormulas { get; }
        void ModifySelection(int value, int column, int row2, int column2, int selectionIndex = default, bool arg5 = default, bool arg6 = default);
    }
}
