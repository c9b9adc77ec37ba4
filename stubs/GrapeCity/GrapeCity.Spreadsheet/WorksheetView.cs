// Stand-in for GrapeCity.Spreadsheet.WorksheetView (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Selection and active-cell methods do nothing or return defaults here: GetSelections gives
    /// null, GetActiveCell yields row 0 and column 0, and AddSelection or SetActiveCell records
    /// nothing. Properties only store what is set.
    /// </summary>
    public class WorksheetView : global::GrapeCity.Spreadsheet.IWorksheetView
    {
        public global::GrapeCity.Spreadsheet.Reference[] GetSelections(bool arg0 = default) => default!;
        public void ClearSelections(bool arg0 = default) { }
        public void AddSelection(int row, int column, int row2, int column2, bool active = default, bool arg5 = default) { }
        public bool FreezePanes { get; set; }
        public int SplitColumn { get; set; }
        public int SplitRow { get; set; }
        public void GetActiveCell(out int row, out int column) { row = default!; column = default!; }
        public int SelectionCount { get; set; }
        public global::GrapeCity.Spreadsheet.Reference GetSelection(int arg0) => default!;
        public bool DefaultGridlineColor { get; set; }
        public int ZoomScale { get; set; }
        public global::GrapeCity.Spreadsheet.CellReference TopLeftCell { get; set; }
        public void Reset() { }
        public void SetActiveCell(int row, int column, bool arg2 = default, bool arg3 = default) { }
        public bool DisplayGridlines { get; set; }
        public bool DisplayOutline { get; set; }
        public bool DisplayZeros { get; set; }
        public bool DisplayHeadings { get; set; }
        public int GridlineColorIndex { get; set; }
        public bool Split { get; set; }
        public double SplitHorizontal { get; set; }
        public double SplitVertical { get; set; }
        public bool TabSelected { get; set; }
        public bool IsBelongToSelection(int modelRow, int modelColumn) => default!;
        public void ModifySelection(int value, int column, int row2, int column2, int selectionIndex = default, bool arg5 = default, bool arg6 = default) { }
        public int ActiveCellIndex { get; set; }
        public bool IsSelectSingleCell() => default!;
        public void MoveActiveCell(global::GrapeCity.Spreadsheet.MoveDirection down, bool arg1, bool arg2, bool arg3) { }
        public bool IsWholeRow(ref global::GrapeCity.CalcEngine.RangeReference previous) => default!;
        public bool IsWholeColumn(ref global::GrapeCity.CalcEngine.RangeReference previous) => default!;
        public void NotifyUISelection(int row, int column, int row2, int column2) { }
        public bool Deselect(int startCellSelectingRow, int startCellSelectingColumn, int activeRow, int activeColumn, int activeRow2, int activeColumn2, bool arg6) => default!;
        public void SetZoomScale(int zoom) { }
        public object DisplayFormulas { get; set; }
        public void AddSelection(int row, int column, int row2, int column2, bool arg4) { }
    }
}
