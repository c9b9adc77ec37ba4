/*
 * Holds, as plain fields with no behavior, the source range, target range, fill type, pane row and
 * column, and worksheet of one drag-fill.
 */
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet
{
    class DragFillOptionData
    {
        internal Reference SourceRange;
        internal Reference TargetRange;
        internal AutoFillType FillType;
        internal int PaneRow;
        internal int PaneColumn;
        internal Worksheet Worksheet;
    }
}
