// Stand-in for GrapeCity.Spreadsheet.LayoutManager (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Answers layout queries about panes, merged cells, outlines, row and column sizes and
    /// visibility, and steps between rows and columns through its IWorksheetNavigator members. Here
    /// every query gives 0, false or null and every setter does nothing, so pane counts are 0 and
    /// sizes are 0.
    /// </summary>
    public class LayoutManager : global::GrapeCity.Spreadsheet.IWorksheetNavigator
    {
        public int GetHorizontalPaneCount() => default!;
        public int GetVerticalPaneCount() => default!;
        public int GetScaledPaneOffsetX(int paneIndex) => default!;
        public int GetPaneColumn(int paneIndex) => default!;
        public int GetScaledPaneOffsetY(int paneIndex) => default!;
        public int GetPaneRow(int paneIndex) => default!;
        public void SetPaneRow(int arg0, int row) { }
        public void SetPaneOffsetY(int arg0, int arg1) { }
        public void SetPaneColumn(int arg0, int column) { }
        public void SetPaneOffsetX(int arg0, int arg1) { }
        public bool FindMergedCell(int mergeIndex, int baseIndex, int mergeIndex2, int baseIndex2, ref global::GrapeCity.Spreadsheet.Reference[] mergedRange) => default!;
        public global::GrapeCity.Spreadsheet.PageBreaks RowBreaks { get; set; }
        public global::GrapeCity.Spreadsheet.PageBreaks ColumnBreaks { get; set; }
        public bool IsOutlineAvailable(bool arg0) => default!;
        public global::GrapeCity.Spreadsheet.Outline ColumnOutline { get; set; }
        public global::GrapeCity.Spreadsheet.Outline RowOutline { get; set; }
        public void SetActivePane(int paneRow, int paneColumn) { }
        public int GetPaneOffsetY(int arg0) => default!;
        public int GetPaneOffsetX(int arg0) => default!;
        public void GetActivePane(out int paneRow, out int paneColumn) { paneRow = default!; paneColumn = default!; }
        public void SetColumnWidth(int index, int width) { }
        public void SetColumnHidden(int index, bool arg1) { }
        public void GenerateUILayout(int arg0, int arg1, bool isRowModel, global::System.Action<int, int, int, bool, global::GrapeCity.Spreadsheet.MergePolicy> arg3) { }
        public global::GrapeCity.Spreadsheet.IndexBitmap GetColumnAxisVisibility() => default!;
        public global::GrapeCity.Spreadsheet.IndexBitmap GetRowAxisVisibility() => default!;
        public double GetTotalVisibleSize() => default!;
        public int NextVisibleRow(int row) => default!;
        public bool IsIntersectedButNotOverlapMergedCell(int row, int column, int row2, int column2) => default!;
        public void GetPane(int row, int column, out int viewRow, out int viewColumn) { viewRow = default!; viewColumn = default!; }
        public int GetColumnWidth(int arg0) => default!;
        public int GetRowHeight(int arg0) => default!;
        public void SetRowHidden(int newRow, bool arg1) { }
        public double GetPaneWidth(int paneColumn) => default!;
        public double GetPaneHeight(int paneRow) => default!;
        public bool IsMergedCellAvailable(int row = default, int column = default, int row2 = default, int column2 = default) => default!;
        public global::GrapeCity.Spreadsheet.Reference FindOverlapMergedCell(int startRow, int startCol, int endRow, int endCol) => default!;
        public int GetMaxOutlineLevel(bool arg0) => default!;
        public bool GetColumnResizable(int modelIndex) => default!;
        public bool GetRowResizable(int modelIndex) => default!;
        /// <summary>
        /// Reports that no cell is merged, whatever cell is asked: mergedRange comes back as its
        /// default value and the result is false.
        /// </summary>
        public bool FindMergedCell(int baseRow, int baseCol, out global::GrapeCity.Spreadsheet.Reference mergedRange) { mergedRange = default!; return default!; }
        public int PreviousVisibleRow(int arg0) => default!;
        public bool FindMergedCell(int mergeIndex, int baseIndex, int mergeIndex2, int baseIndex2, out global::GrapeCity.Spreadsheet.Reference mergedRange) { mergedRange = default!; return default!; }
        int global::GrapeCity.Spreadsheet.IWorksheetNavigator.NextRow(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int row) => default!;
        int global::GrapeCity.Spreadsheet.IWorksheetNavigator.NextColumn(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int column) => default!;
        int global::GrapeCity.Spreadsheet.IWorksheetNavigator.PreviousRow(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int row) => default!;
        int global::GrapeCity.Spreadsheet.IWorksheetNavigator.PreviousColumn(global::GrapeCity.Spreadsheet.IWorksheet worksheet, int column) => default!;
    }
}
