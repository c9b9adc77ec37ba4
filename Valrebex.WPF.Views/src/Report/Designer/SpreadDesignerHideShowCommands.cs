/*
 * Fills the sheet's first row or first column with formulas that call the given function over
 * parts of the selection, and writes the label HIDE into A1. A selection wider than one column
 * gives one formula per column; otherwise each selected row gets one formula.
 */
using GrapeCity.Spreadsheet;

namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// Writes a worksheet function over each selected column into the first row, or over each
/// selected row into the first column, and labels cell A1 "HIDE".
/// </summary>
internal static class SpreadDesignerHideShowCommands
{
    internal static void Apply(SpreadDesignerContext context, string functionName)
    {
        Worksheet? sheet = context.ActiveSheet as Worksheet;
        IRange? activeCell = sheet?.ActiveCell;
        IRange? selection = sheet?.Selection;
        // Without a worksheet, active cell or selection, nothing is written, not even the label.
        if (sheet is null || activeCell is null || selection is null)
        {
            return;
        }

        // The label is written before the checks below, so A1 holds HIDE even when those checks
        // return without adding formulas.
        sheet.Cells[0, 0].Value = "HIDE";

        if (selection.ColumnCount > 1)
        {
            if (selection.Row == 0)
            {
                return;
            }

            // Column A is skipped so the A1 label stays intact. For example, selection B3:C5 with
            // function F puts =F(B3:B5) in B1 and =F(C3:C5) in C1.
            for (int col = selection.Column == 0 ? 1 : selection.Column; col < selection.Column + selection.ColumnCount; col++)
            {
                IRange cell = sheet.Range(new Reference(
                    selection.Row,
                    col,
                    selection.Row + selection.RowCount - 1,
                    col));
                sheet.Cells[0, col].Formula =
                    $"={functionName}({cell.Address(false, false, ReferenceStyle.A1, false, null)})";
            }

            return;
        }

        // This path also covers a single cell. A selection in column A is rejected.
        if (selection.Column == 0)
        {
            return;
        }

        // Row 1 is skipped so A1 keeps its label. For example, C1:C3 with F puts =F(C2) in A2 and
        // =F(C3) in A3.
        for (int row = selection.Row == 0 ? 1 : selection.Row; row < selection.Row + selection.RowCount; row++)
        {
            IRange cell = sheet.Range(new Reference(
                row,
                selection.Column,
                row,
                selection.Column + selection.ColumnCount - 1));
            sheet.Cells[row, 0].Formula =
                $"={functionName}({cell.Address(false, false, ReferenceStyle.A1, false, null)})";
        }
    }
}
