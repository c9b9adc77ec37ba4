// Stand-in for GrapeCity.Spreadsheet.Worksheet (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet and Spreado; not the engine itself.
namespace GrapeCity.Spreadsheet
{
    /// <summary>
    /// Every method here has an empty body or returns its type's default (null, zero or false), out
    /// parameters come back as defaults, and properties only store what is assigned. Explicitly
    /// implemented interface members likewise return null or do nothing. So in this stub no cell
    /// value, formula, calculation, selection, sort or layout is read or changed, and calls such as
    /// Calculate or Activate have no effect, unlike the engine's worksheet.
    /// </summary>
    public class Worksheet : global::GrapeCity.Spreadsheet.IWorksheet, global::GrapeCity.Spreadsheet.ISheet, global::GrapeCity.CalcEngine.IReferenceSource
    {
        public global::GrapeCity.Spreadsheet.IRange UsedRange => default!;
        public void SetFormulaArray(int row, int column, int row2, int column2, string formula, bool update) { }
        public void GetValue(global::GrapeCity.CalcEngine.IEvaluationContext context, int row, int column, global::GrapeCity.CalcEngine.IPrimitiveValue value) { }
        public void GetValue(global::GrapeCity.CalcEngine.IEvaluationContext context, int row, int column, int row2, int column2, global::GrapeCity.CalcEngine.IValuesArray values, bool semanticEquals) { }
        public bool IsDrawingObjectAvailable() => default!;
        public global::GrapeCity.Spreadsheet.Drawing.WorksheetDrawing Drawing { get; set; }
        public global::GrapeCity.Spreadsheet.LayoutManager LayoutManager { get; set; }
        public global::GrapeCity.Spreadsheet.Workbook Workbook { get; set; }
        public global::GrapeCity.Spreadsheet.SubWorksheet ColumnHeader { get; set; }
        public bool IsBindingData() => default!;
        public global::GrapeCity.Spreadsheet.Data.DataManager DataManager { get; set; }
        public global::GrapeCity.Spreadsheet.Sort Sort { get; set; }
        public global::GrapeCity.Spreadsheet.WorksheetView View { get; set; }
        public int RowCount { get; set; }
        public int ColumnCount { get; set; }
        public global::GrapeCity.CalcEngine.IValue GetValue(int baseRow, int baseCol) => default!;
        public int PreviousNonEmptyColumnInRow(int baseRow, int column2, bool hasActiveDataCell, bool arg3 = default, bool arg4 = default) => default!;
        public bool IsEmpty(int baseRow, int oldColumn, int row2 = default, int col2 = default) => default!;
        public int NextNonEmptyColumnInRow(int baseRow, int column2, bool hasActiveDataCell = default, bool arg3 = default) => default!;
        public int NextNonEmptyRowInColumn(int baseCol, int row2, bool hasActiveDataCell) => default!;
        public int PreviousNonEmptyRowInColumn(int baseCol, int row2, bool hasActiveDataCell) => default!;
        public global::GrapeCity.Spreadsheet.IRange ActiveCell { get; set; }
        public global::GrapeCity.Spreadsheet.Cells Cells { get; set; }
        public global::GrapeCity.Spreadsheet.NumberFormat GetNumberFormat(int row, int sCol) => default!;
        public global::GrapeCity.Spreadsheet.WorkbookSet WorkbookSet { get; set; }
        public string Name { get; set; }
        public global::GrapeCity.Spreadsheet.Tables Tables { get; set; }
        public global::GrapeCity.Spreadsheet.SheetVisibility Visible { get; set; }
        public global::GrapeCity.Spreadsheet.Behaviors Behaviors { get; set; }
        public global::GrapeCity.Spreadsheet.IShapes Shapes { get; set; }
        public void Activate() { }
        public global::GrapeCity.Spreadsheet.IColumns Columns { get; set; }
        public global::GrapeCity.Spreadsheet.Color TabColor { get; set; }
        public global::GrapeCity.Spreadsheet.WorksheetType Type { get; set; }
        public global::GrapeCity.Spreadsheet.PageSetup PageSetup { get; set; }
        public global::GrapeCity.Spreadsheet.AutoFilter AutoFilter { get; set; }
        public void InsertColumns(int index, int arg1) { }
        public void RemoveColumns(int index, int arg1, bool arg2) { }
        public global::GrapeCity.Spreadsheet.DataValidations DataValidations { get; set; }
        public int Index { get; set; }
        public bool Delete(bool arg0 = default) => default!;
        public global::GrapeCity.Spreadsheet.Styles Styles { get; set; }
        public global::GrapeCity.Spreadsheet.SubWorksheet RowHeader { get; set; }
        public object Tag { get; set; }
        /// <summary>
        /// The name, type and factory arguments are ignored here, so Name stays null until it is
        /// set, whereas the engine's constructor names the sheet from its argument.
        /// </summary>
        public Worksheet(string name, global::GrapeCity.Spreadsheet.WorksheetType sheetType, global::GrapeCity.Spreadsheet.Factory factory) { }
        protected virtual bool AutoFitRow(int row, int column, int row2, int column2, bool includeCustomSize, bool includeHidden) => default!;
        protected virtual bool AutoFitColumn(int row1, int row2, int column, int column2, bool includeCustomSize, bool includeHidden) => default!;
        public bool ContainsLockedCell() => default!;
        public global::GrapeCity.Spreadsheet.IRange Selection { get; set; }
        public global::GrapeCity.Spreadsheet.Reference GetPreferredPrintArea() => default!;
        public void Evaluate(int row, int column, global::GrapeCity.CalcEngine.Expression expression, out global::GrapeCity.CalcEngine.IValue result, bool arg4 = default) { result = default!; }
        public void FireSelectionChange() { }
        public global::GrapeCity.Spreadsheet.WorksheetLocks Locks { get; set; }
        public void EnsureCalculated(int row, int column, int row2, int column2, bool arg4) { }
        public global::GrapeCity.Spreadsheet.Reference GetDynamicArrayRange(int row, int column, bool arg2, bool arg3) => default!;
        public global::GrapeCity.CalcEngine.Expression ParseFormula(string sDestination, int arg1, int arg2, bool a1Reference, bool arg4) => default!;
        public void RefineAccessibleRangeReference(ref global::GrapeCity.Spreadsheet.Reference destinationReference) { }
        public global::GrapeCity.Spreadsheet.IRange Range(global::GrapeCity.Spreadsheet.Reference[] references) => default!;
        public global::GrapeCity.Spreadsheet.IRange Range(global::GrapeCity.Spreadsheet.Reference reference) => default!;
        public void Select(bool replace) { }
        public global::GrapeCity.Spreadsheet.Worksheet Owner { get; set; }
        public int NextNonEmptyCell(int modelRow, int c) => default!;
        public int PreviousNonEmptyCell(int modelRow, int c) => default!;
        public string UnparseFormula(global::GrapeCity.CalcEngine.Expression expression, int arg1, int arg2, bool arg3) => default!;
        public void OnCellClick(int modelRow, int modelColumn) { }
        public bool OnBeforeDoubleClick(int modelRow, int modelColumn) => default!;
        protected virtual global::GrapeCity.Spreadsheet.IPivotTableCellType CreatePivotTableCellType(global::GrapeCity.Spreadsheet.PivotTables.IPivotTable pivotTable) => default!;
        protected virtual int GetPreferredCellSize(int row, int column, ref global::GrapeCity.Spreadsheet.CfExecutedResult cfResult, object cellValue, double fixedSize, bool preferHeight) => default!;
        public global::GrapeCity.Spreadsheet.StyleFormat GetStyleFormat(int row, double column, bool arg2) => default!;
        public global::GrapeCity.Spreadsheet.ProtectionMode ProtectionMode { get; set; }
        public void NotifyDataChanged(int newRow, int arg1, int newRow2, int arg3) { }
        public global::GrapeCity.Spreadsheet.ISelectNeighborNonEmptyCells SelectNeighborNonEmptyCells(int rw, int col3) => default!;
        public global::GrapeCity.Spreadsheet.WorksheetSubType SubType { get; set; }
        public global::GrapeCity.Spreadsheet.Outline Outline { get; set; }
        public global::GrapeCity.CalcEngine.IPrimitiveValue Aggregate(global::GrapeCity.Spreadsheet.AggregateFunction count, global::GrapeCity.CalcEngine.RangeReference[] areas, global::GrapeCity.CalcEngine.AggregateOption option) => default!;
        public global::GrapeCity.Spreadsheet.IWorksheetRows Rows { get; set; }
        public bool HasHeaders(int row, int column, int row2, int column2) => default!;
        public global::GrapeCity.Spreadsheet.IColumnFooter ColumnFooter { get; set; }
        public global::GrapeCity.Spreadsheet.IChartObjects ChartObjects { get; set; }
        public global::GrapeCity.Spreadsheet.Reference SelectNeighborNonEmptyCells(int row, int column, bool arg2) => default!;
        public global::GrapeCity.Spreadsheet.IProcessAutoMergedCells_ReCheck ProcessAutoMergedCells_ReCheck(int modelIndex, int modelIndex2, int modelIndex3, int modelIndex4, bool arg4, out int rowMergedCount) { rowMergedCount = default!; return default!; }
        public void SetValue(int newRow, int col, object value, bool arg3, bool arg4, bool arg5) { }
        public void SetFormula(int newRow, int col, int newRow2, int col2, string f, bool recalcAlways, bool update) { }
        public global::GrapeCity.Spreadsheet.IPivotTables PivotTables { get; set; }
        public string GetText(int row2, int arg1) => default!;
        global::GrapeCity.Spreadsheet.IIWorksheetNames global::GrapeCity.Spreadsheet.IWorksheet.Names { get => default!; }
        void global::GrapeCity.Spreadsheet.IWorksheet.Calculate() { }
        global::GrapeCity.Spreadsheet.IWorksheetView global::GrapeCity.Spreadsheet.IWorksheet.View { get => default!; }
        global::GrapeCity.Spreadsheet.IColumnHeader global::GrapeCity.Spreadsheet.IWorksheet.ColumnHeader { get => default!; }
        global::GrapeCity.Spreadsheet.IRowHeader global::GrapeCity.Spreadsheet.IWorksheet.RowHeader { get => default!; }
        global::GrapeCity.Spreadsheet.IIWorksheetColumns global::GrapeCity.Spreadsheet.IWorksheet.Columns { get => default!; }
        global::GrapeCity.Spreadsheet.IRows global::GrapeCity.Spreadsheet.IWorksheet.Rows { get => default!; }
        object global::GrapeCity.Spreadsheet.IWorksheet.GetValue(int row, int column) => default!;
        global::GrapeCity.Spreadsheet.IRange global::GrapeCity.Spreadsheet.ISheet.ActiveCell { get => default!; }
        global::GrapeCity.Spreadsheet.Printing.IPageSetup global::GrapeCity.Spreadsheet.ISheet.PageSetup { get => default!; }
        int global::GrapeCity.CalcEngine.IReferenceSource.Get3DReferenceIndex() => default!;
        public Worksheet() { }
        public void Calculate() { }
        public void CircleInvalid() { }
        public void ClearCircles() { }
        public bool ContainsArrayFormula(global::GrapeCity.Spreadsheet.Reference arg0) => default!;
        global::GrapeCity.Spreadsheet.IRange global::GrapeCity.Spreadsheet.IWorksheet.Range(global::GrapeCity.Spreadsheet.Reference reference) => default!;
        void global::GrapeCity.Spreadsheet.IWorksheet.InsertRows(int index, int count) { }
        void global::GrapeCity.Spreadsheet.IWorksheet.RemoveRows(int index, int count) { }
    }
}
