// Stand-in for GrapeCity.CalcEngine.RangeReference (class) of the spreadsheet engine and WPF libraries its control is built on: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
namespace GrapeCity.CalcEngine
{
    public class RangeReference
    {
        /// <summary>
        /// IsEmpty and IsOneCell always return false in this stub, and ToAbsolute and
        /// ToContextWithoutReorder return null, whatever the reference holds.
        /// </summary>
        public bool IsEmpty() => default!;
        public static global::GrapeCity.CalcEngine.RangeReference Empty { get; set; }
        public int Row { get; set; }
        public int Column { get; set; }
        public global::GrapeCity.Spreadsheet.CellReference TopLeft { get; set; }
        public bool IsWholeRow { get; set; }
        public bool IsWholeColumn { get; set; }
        public int Row2 { get; set; }
        public int Column2 { get; set; }
        public global::GrapeCity.Spreadsheet.CellReference BottomRight { get; set; }
        /// <summary>
        /// The constructors here ignore every argument, so Row, Column, Row2 and Column2 stay 0
        /// instead of taking the given positions.
        /// </summary>
        public RangeReference(object row, object col, global::GrapeCity.CalcEngine.CellRelation r1, object lastRow, object lastCol, global::GrapeCity.CalcEngine.CellRelation r2) { }
        public RangeReference(int modelRow, int modelColumn, object modelRow2, int modelColumn2) { }
        public global::GrapeCity.CalcEngine.RangeReference ToAbsolute(int row = default, int column = default) => default!;
        public global::GrapeCity.CalcEngine.RangeReference ToContextWithoutReorder(int baseRow, int baseCol) => default!;
        public bool IsOneCell() => default!;
        public RangeReference(global::GrapeCity.CalcEngine.CellReference cr, global::GrapeCity.CalcEngine.CellReference cr2) { }
        public void UnparseA1Reference(global::System.Text.StringBuilder builder, global::GrapeCity.CalcEngine.IReferenceSource relatedSheet, object arg2) { }
        public void UnparseR1C1Reference(global::System.Text.StringBuilder builder, global::GrapeCity.CalcEngine.IReferenceSource relatedSheet, object arg2) { }
        public void ReorderAbsolute() { }
        public RangeReference(int row, int column, global::GrapeCity.CalcEngine.CellRelation relation) { }
    }
}
