/*
 * Editor commands for array formulas on the active worksheet. One selects the array that contains
 * the active cell. The other two re-enter that cell's array formula over a range sized either by
 * evaluating the formula or by the current selection. Both fit commands share GetArrayFormula,
 * which prefers a FormulaArray on the cell itself and otherwise reads the top-left cell of the
 * dynamic array running through the cell. Each command does nothing when the active sheet is not a
 * Worksheet, there is no active cell, or no formula is found.
 */
namespace Valrebex.WPF.Views.Report.Designer;

/// <summary>
/// 動態陣列函式相關指令：選取陣列、依資料自動填入
/// </summary>
internal static class SpreadDesignerArrayCommands
{
    /// <summary>
    /// 選取目前活動儲存格所屬的動態陣列範圍
    /// </summary>
    internal static void SelectArray(SpreadDesignerContext context)
    {
        // The as cast gives null for any active sheet that is not a Worksheet, and the
        // null-conditional then leaves cell null as well.
        GrapeCity.Spreadsheet.Worksheet worksheet = context.ActiveSheet as GrapeCity.Spreadsheet.Worksheet;
        GrapeCity.Spreadsheet.IRange cell = worksheet?.ActiveCell;
        if (worksheet is null || cell is null)
        {
            return;
        }

        // An array formula on the cell takes precedence; the dynamic array lookup runs only when
        // the cell has none.
        if (TrySelectArrayFormula(worksheet, cell))
        {
            return;
        }

        GrapeCity.Spreadsheet.Reference range = worksheet.GetDynamicArrayRange(cell.Row, cell.Column, false, false);
        // An empty reference means the cell is not part of any dynamic array, so the selection
        // stays as it was.
        if (range.IsEmpty())
        {
            return;
        }

        worksheet.Range(range).Select();
    }

    /// <summary>
    /// 依陣列公式回傳的實際列/欄數，自動調整範圍大小後填入陣列公式
    /// </summary>
    internal static void FitData(SpreadDesignerContext context)
    {
        GrapeCity.Spreadsheet.Worksheet worksheet = context.ActiveSheet as GrapeCity.Spreadsheet.Worksheet;
        GrapeCity.Spreadsheet.IRange cell = worksheet?.ActiveCell;
        if (worksheet is null || cell is null)
        {
            return;
        }

        // The anchor is the array's top-left cell when the formula was found through the dynamic
        // range, and otherwise the active cell.
        string formula = GetArrayFormula(worksheet, cell, out GrapeCity.Spreadsheet.IRange anchor);
        if (formula is null || anchor is null)
        {
            return;
        }

        GrapeCity.Spreadsheet.CalculationEngine engine = context.Workbook?.WorkbookSet?.CalculationEngine;
        if (engine is null)
        {
            return;
        }

        // Evaluating at the anchor rather than the active cell lets relative references resolve as
        // they do in the array's top-left cell.
        GrapeCity.CalcEngine.IValue result = engine.Evaluate(
            formula, worksheet, new GrapeCity.Spreadsheet.CellReference(anchor.Row, anchor.Column));
        // The counts are clamped to at least 1, so a zero count still gives a one-cell target. For
        // example, a 3-by-2 result with the active cell at row 5, column 1 gives rows 5 to 7 and
        // columns 1 to 2.
        int rows = Math.Max(1, result.GetRowCount(engine.EvaluationContext));
        int columns = Math.Max(1, result.GetColumnCount(engine.EvaluationContext));

        // The target starts at the active cell, not at the anchor, so running this from inside a
        // spilled range places the new array at that cell.
        GrapeCity.Spreadsheet.IRange target = worksheet.Cells[cell.Row, cell.Column, cell.Row + rows - 1, cell.Column + columns - 1];
        target.FormulaArray = formula;
        target.Select();
    }

    /// <summary>
    /// 將現有陣列公式填到目前選取範圍大小的區域
    /// </summary>
    internal static void FitSelection(SpreadDesignerContext context)
    {
        GrapeCity.Spreadsheet.Worksheet worksheet = context.ActiveSheet as GrapeCity.Spreadsheet.Worksheet;
        GrapeCity.Spreadsheet.IRange cell = worksheet?.ActiveCell;
        GrapeCity.Spreadsheet.IRange selection = worksheet?.Selection;
        if (worksheet is null || cell is null || selection is null)
        {
            return;
        }

        // The anchor is discarded because the selection alone sets the size.
        string formula = GetArrayFormula(worksheet, cell, out _);
        if (formula is null)
        {
            return;
        }

        // Only the selection's row and column counts are used, counted from the active cell. For
        // example, a 4-by-3 selection with the active cell at row 2, column 2 covers rows 2 to 5
        // and columns 2 to 4.
        GrapeCity.Spreadsheet.IRange target = worksheet.Cells[
            cell.Row,
            cell.Column,
            cell.Row + selection.RowCount - 1,
            cell.Column + selection.ColumnCount - 1];
        target.FormulaArray = formula;
        target.Select();
    }

    /// <summary>
    /// 儲存格含陣列公式時選取其範圍
    /// </summary>
    private static bool TrySelectArrayFormula(GrapeCity.Spreadsheet.Worksheet worksheet, GrapeCity.Spreadsheet.IRange cell)
    {
        if (string.IsNullOrWhiteSpace(cell.FormulaArray))
        {
            return false;
        }

        // CurrentArray gives the whole block the cell belongs to; when it is null, the cell alone
        // is selected.
        GrapeCity.Spreadsheet.IRange array = worksheet.Cells[cell.Row, cell.Column].CurrentArray ?? cell;
        worksheet.Cells[array.Row, array.Column, array.Row + array.RowCount - 1, array.Column + array.ColumnCount - 1].Select();
        return true;
    }

    /// <summary>
    /// 取得含此儲存格之動態陣列範圍的陣列公式（anchor 輸出為陣列左上角儲存格）
    /// </summary>
    private static string GetArrayFormula(
        GrapeCity.Spreadsheet.Worksheet worksheet,
        GrapeCity.Spreadsheet.IRange cell,
        out GrapeCity.Spreadsheet.IRange anchor)
    {
        // The anchor defaults to the cell, so the FormulaArray path returns a usable anchor
        // without further lookup.
        anchor = cell;
        if (!string.IsNullOrWhiteSpace(cell.FormulaArray))
        {
            return cell.FormulaArray;
        }

        GrapeCity.Spreadsheet.Reference range = worksheet.GetDynamicArrayRange(cell.Row, cell.Column, false, false);
        if (range.IsEmpty())
        {
            return null;
        }

        anchor = worksheet.Range(range).Cells[0, 0];
        // A top-left cell can hold a plain spilling formula instead of a FormulaArray, so its
        // Formula is returned in that case.
        return string.IsNullOrWhiteSpace(anchor.FormulaArray) ? anchor.Formula : anchor.FormulaArray;
    }
}
