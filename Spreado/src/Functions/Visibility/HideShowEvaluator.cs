/*
 * Decides per cell whether a row, column or cell should be hidden, and writes the strings "HIDE"
 * or "SHOW" into the formula result. HideShowCellRules holds the per-cell tests, and
 * HideShowEvaluator takes one of them as a delegate and applies it to a scalar, an array or a cell
 * reference. The optional second argument sets any-mode: one hidden cell is enough, or every cell
 * must be hidden. The shape of the output depends on the evaluation context: one value per row,
 * one value per column, or one value per cell.
 */
using GrapeCity.CalcEngine;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace Spreado.Functions.Visibility;

internal static class HideShowCellRules
{
    /// <summary>
    /// Only error values hide. The context goes unused here, but the parameter keeps the same
    /// signature as the delegate the evaluator expects.
    /// </summary>
    internal static bool ShouldHideForError(IReadonlyPrimitiveValue cell, IEvaluationContext ctx)
        => cell.ValueType == PrimitiveValueType.Error;

    internal static bool ShouldHideForBlank(IReadonlyPrimitiveValue cell, IEvaluationContext ctx)
    {
        // A truly blank cell hides, and so does text that is empty or only whitespace, such as "
        // ". Numbers, logicals and errors never count as blank, so a 0 stays shown.
        return cell.ValueType switch
        {
            PrimitiveValueType.Blank => true,
            PrimitiveValueType.Text => string.IsNullOrWhiteSpace(cell.GetText(ctx, false)),
            _ => false,
        };
    }

    /// <summary>
    /// Only a logical FALSE hides. A blank, the number 0 or the text "FALSE" are not logical
    /// values, so they stay shown.
    /// </summary>
    internal static bool ShouldHideForFalse(IReadonlyPrimitiveValue cell, IEvaluationContext ctx)
        => cell.ValueType == PrimitiveValueType.Logical && !cell.GetLogical(ctx, false);

    /// <summary>
    /// Errors, blanks and whitespace-only text always hide. Any other value hides unless GetLogical
    /// reads it as TRUE.
    /// </summary>
    internal static bool ShouldHideForShowIfTrue(IReadonlyPrimitiveValue cell, IEvaluationContext ctx)
    {
        // These checks run before GetLogical, so GetLogical is only reached for values that are
        // not errors, blanks or blank text.
        if (cell.ValueType == PrimitiveValueType.Error)
        {
            return true;
        }

        if (cell.ValueType == PrimitiveValueType.Blank)
        {
            return true;
        }

        if (cell.ValueType == PrimitiveValueType.Text && string.IsNullOrWhiteSpace(cell.GetText(ctx, false)))
        {
            return true;
        }

        return !cell.GetLogical(ctx, false);
    }
}

/// <summary>
/// Shared evaluation for hide/show visibility functions (returns HIDE/SHOW per row or column).
/// </summary>
internal static class HideShowEvaluator
{
    /// <summary>
    /// Argument 0 is the value to test. When argument 1 is absent, any-mode defaults to true;
    /// otherwise argument 1 is read as a logical.
    /// </summary>
    internal static void Evaluate(
        IArguments arguments,
        IValue result,
        Func<IReadonlyPrimitiveValue, IEvaluationContext, bool> shouldHideCell)
    {
        var ctx = arguments.EvaluationContext!;
        var any = arguments.Count < 2 || ((IReadonlyPrimitiveValue)arguments[1]).GetLogical(ctx, true);
        EvaluateValue(arguments[0], ctx, result, any, shouldHideCell);
    }

    private static void EvaluateValue(
        IValue value,
        IEvaluationContext ctx,
        IValue result,
        bool any,
        Func<IReadonlyPrimitiveValue, IEvaluationContext, bool> shouldHideCell)
    {
        // The value kind picks the path: the four array kinds, the three reference kinds, or
        // everything else treated as a single value.
        switch (value.ValueType)
        {
            case ValueType.Array:
            case ValueType.DynamicArray:
            case ValueType.LinkedArray:
            case ValueType.LinkedDynamicArray:
                EvaluateValuesArray(value, ctx, result, any, shouldHideCell);
                break;
            case ValueType.Reference:
            case ValueType.IntersectionReference:
            case ValueType.UnionReference:
                EvaluateReference(value, ctx, result, any, shouldHideCell);
                break;
            default:
                EvaluateScalar(value.GetPrimitiveValue(ctx), ctx, result, shouldHideCell);
                break;
        }
    }

    private static void EvaluateScalar(
        IReadonlyPrimitiveValue cell,
        IEvaluationContext ctx,
        IValue result,
        Func<IReadonlyPrimitiveValue, IEvaluationContext, bool> shouldHideCell)
    {
        // A scalar still produces a 1x1 array, so the result always has array shape.
        var resultArray = result.CreateValuesArray(1, 1);
        resultArray[0, 0].SetValue(shouldHideCell(cell, ctx) ? "HIDE" : "SHOW", false);
        result.SetValue(resultArray);
    }

    private static void EvaluateValuesArray(
        IValue value,
        IEvaluationContext ctx,
        IValue result,
        bool any,
        Func<IReadonlyPrimitiveValue, IEvaluationContext, bool> shouldHideCell)
    {
        var source = value.GetValuesArray();
        // Each dimension takes the larger of the stored array size and the size the value reports.
        // For example, a stored 2x3 array that reports 4 rows is walked as 4x3.
        var rowCount = Math.Max(source.RowCount, value.GetRowCount(ctx));
        var colCount = Math.Max(source.ColumnCount, value.GetColumnCount(ctx));

        WriteArray(ctx, result, any, shouldHideCell, rowCount, colCount, (r, c) => source[r, c]);
    }

    private static void EvaluateReference(
        IValue value,
        IEvaluationContext ctx,
        IValue result,
        bool any,
        Func<IReadonlyPrimitiveValue, IEvaluationContext, bool> shouldHideCell)
    {
        var referenceSource = value.GetReferenceSource(ctx);
        // Only area 0 of the reference is read. Its bounds are inclusive, so rows 2 to 4 give 3
        // rows.
        var range = value.GetReference(ctx, 0);
        var rowCount = range.Row2 - range.Row + 1;
        var colCount = range.Column2 - range.Column + 1;
        var referenceArray = value.CreateValuesArray(rowCount, colCount);

        // The area's values are copied into an array of exactly that size before the shared writer
        // reads them by zero-based offset.
        referenceSource.GetValue(ctx, range.Row, range.Column, range.Row2, range.Column2, referenceArray, true);
        WriteArray(ctx, result, any, shouldHideCell, rowCount, colCount, (r, c) => referenceArray[r, c]);
    }

    private static void WriteArray(
        IEvaluationContext ctx,
        IValue result,
        bool any,
        Func<IReadonlyPrimitiveValue, IEvaluationContext, bool> shouldHideCell,
        int rowCount,
        int colCount,
        Func<int, int, IReadonlyPrimitiveValue> getCell)
    {
        // A context column of 0 gives one result per row, stacked into a rowCount x 1 array.
        if (ctx.ContextColumn == 0)
        {
            // Evaluated per row: flag when any/all cells in the row are hidden.
            var rows = result.CreateValuesArray(rowCount, 1);
            for (var r = 0; r < rowCount; r++)
            {
                var hiddenCount = 0;
                for (var c = 0; c < colCount; c++)
                {
                    if (shouldHideCell(getCell(r, c), ctx))
                    {
                        hiddenCount++;
                    }

                    // In any-mode the scan stops at the first hidden cell, because the row is
                    // already decided.
                    if (hiddenCount > 0 && any)
                    {
                        break;
                    }
                }

                // && binds tighter than ||, so this reads (hiddenCount > 0 && any) || hiddenCount
                // == colCount. With 3 columns and 2 of them hidden, any-mode gives HIDE and
                // all-mode gives SHOW. With zero columns, 0 == 0 gives HIDE.
                rows[r, 0].SetValue(hiddenCount > 0 && any || hiddenCount == colCount ? "HIDE" : "SHOW", false);
            }

            result.SetValue(rows);
            return;
        }

        // This is reached only when the context column is not 0. A context row of 0 gives one
        // result per column, laid out as a 1 x colCount array.
        if (ctx.ContextRow == 0)
        {
            // Evaluated per column: flag when any/all cells in the column are hidden.
            var columns = result.CreateValuesArray(1, colCount);
            for (var c = 0; c < colCount; c++)
            {
                var hiddenCount = 0;
                for (var r = 0; r < rowCount; r++)
                {
                    if (shouldHideCell(getCell(r, c), ctx))
                    {
                        hiddenCount++;
                    }

                    if (hiddenCount > 0 && any)
                    {
                        break;
                    }
                }

                // This mirrors the row case with the loops swapped: the column hides when any cell
                // is hidden in any-mode, or when all rowCount cells are hidden.
                columns[0, c].SetValue(hiddenCount > 0 && any || hiddenCount == rowCount ? "HIDE" : "SHOW", false);
            }

            result.SetValue(columns);
            return;
        }

        // When neither the context row nor the context column is 0, each cell gets its own result
        // and the any flag has no effect.
        var cells = result.CreateValuesArray(rowCount, colCount);
        for (var r = 0; r < rowCount; r++)
        {
            for (var c = 0; c < colCount; c++)
            {
                cells[r, c].SetValue(shouldHideCell(getCell(r, c), ctx) ? "HIDE" : "SHOW", false);
            }
        }

        result.SetValue(cells);
    }
}
