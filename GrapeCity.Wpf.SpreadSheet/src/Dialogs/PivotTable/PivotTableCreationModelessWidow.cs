/*
 * A modeless window for pivot table creation that passes its button options to the base window. As
 * a formula editor, it builds a selected table's expression through the table's pivot source
 * expression, using the item specifiers and column id span it is given.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs.PivotTable
{
    internal class PivotTableCreationModelessWidow : ModelessWindow, IFormulaEditor
    {
        public PivotTableCreationModelessWidow(BelnoRex spreadSheet, bool showApplyButton = false, bool showOkButton = true, bool showCancelButton = true, bool showCloseButton = false)
            : base(spreadSheet, showApplyButton, showOkButton, showCancelButton, showCloseButton)
        {
        }

        Expression IFormulaEditor.GetTableSelectionExpression(Table table, StructuredItemSpecifiers itemSpecifiers, int fromColumnId, int toColumnId)
        {
            return table.GetPivotTableSourceExpression(itemSpecifiers, fromColumnId, toColumnId);
        }
    }
}
