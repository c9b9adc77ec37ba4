/*
 * Converts calc-engine values into plain .NET results: text, logicals, numbers and two-dimensional
 * ObjectTables. Table conversion branches on the value's ValueType. Values arrays are read
 * directly, references are first copied out of their reference source into a fresh values array,
 * and anything else becomes a 1x1 table. Every cell then passes through ReadPrimitiveCell, which
 * flattens blank and error cells to the empty string. The PreservingErrors variants differ only in
 * keeping error cells as the object returned by GetError. GetText and GetScalarString sit on top
 * of these readers.
 */
using GrapeCity.CalcEngine;
using ValueType = GrapeCity.CalcEngine.ValueType;

namespace Spreado.Data;

internal static class CalcValueExtensions
{
    /// <summary>
    /// The typed cell reader is tried first, and its result is kept whenever it is a string: text
    /// cells, blank and error cells (both giving the empty string), and other kinds with non-empty
    /// text. Numbers, logicals, dates and times come back as non-string objects, so they fall back
    /// to the primitive value's own text rendering.
    /// </summary>
    public static string GetText(this IValue value, IEvaluationContext ctx)
    {
        IPrimitiveValue primitiveValue = value.GetPrimitiveValue(ctx);

        return ReadPrimitiveCell(primitiveValue, ctx) as string
            ?? primitiveValue.GetText(ctx, false);
    }

    /// <summary>
    /// Blank values short-circuit to the empty string. Otherwise the top-left cell is tried in this
    /// order: a DateTime in round-trip "O" format, then Convert.ToString of a non-error object,
    /// then the table's own string for that cell, and finally the value's text.
    /// </summary>
    public static string GetScalarString(this IValue value, IEvaluationContext ctx)
    {
        if (value.ValueType == ValueType.Blank)
        {
            return string.Empty;
        }

        // Only cell (0, 0) is read, so a multi-cell range yields its first cell.
        ObjectTable scalarTable = value.ToObjectTable(ctx);
        if (scalarTable.RowCount > 0 && scalarTable.ColCount > 0)
        {
            object? scalarValue = scalarTable.GetObject(0, 0);
            // The "O" format gives the same culture-independent text on every machine.
            if (scalarValue is DateTime dateTimeValue)
            {
                return dateTimeValue.ToString("O");
            }

            if (scalarValue is not null and not CalcError)
            {
                string scalarString = Convert.ToString(scalarValue);
                // Empty strings, such as the one ReadPrimitiveCell returns for a blank or error
                // cell, are not accepted here and fall through to the next source.
                if (!string.IsNullOrEmpty(scalarString))
                {
                    return scalarString;
                }
            }

            string scalarText = scalarTable.GetString(0, 0);
            if (!string.IsNullOrEmpty(scalarText))
            {
                return scalarText;
            }
        }

        return value.GetText(ctx, true);
    }

    public static bool GetLogical(this IValue value, IEvaluationContext ctx)
    {
        return value.GetPrimitiveValue(ctx).GetLogical(ctx, false);
    }

    public static double GetNumber(this IValue value, IEvaluationContext ctx)
    {
        return value.GetPrimitiveValue(ctx).GetNumber(ctx, false);
    }

    /// <summary>
    /// Same dispatch as ToObjectTable, but error cells keep their error object instead of becoming
    /// empty strings.
    /// </summary>
    public static ObjectTable ToObjectTablePreservingErrors(this IValue value, IEvaluationContext ctx)
    {
        return value.ValueType switch
        {
            ValueType.ValuesArray => ValuesArrayToTablePreservingErrors(value, ctx),
            ValueType.Reference or
            ValueType.ReferenceArray or
            ValueType.ValidReference => ReferenceToTablePreservingErrors(value, ctx),
            _ => SingleValueToTablePreservingErrors(value, ctx),
        };
    }

    public static ObjectTable ToObjectTable(this IValue value, IEvaluationContext ctx)
    {
        return value.ValueType switch
        {
            ValueType.ValuesArray => ValuesArrayToTable(value, ctx),
            ValueType.Reference or
            ValueType.ReferenceArray or
            ValueType.ValidReference => ReferenceToTable(value, ctx),
            _ => SingleValueToTable(value, ctx),
        };
    }

    /// <summary>
    /// A single value becomes a 1x1 table so callers can always loop over rows and columns.
    /// </summary>
    private static ObjectTable SingleValueToTablePreservingErrors(IValue value, IEvaluationContext ctx)
    {
        ObjectTable scalarTable = new(1, 1);
        scalarTable.Objects[0, 0] = ReadPrimitiveCellPreservingErrors(value.GetPrimitiveValue(ctx), ctx);
        return scalarTable;
    }

    private static ObjectTable SingleValueToTable(IValue value, IEvaluationContext ctx)
    {
        ObjectTable scalarTable = new(1, 1);
        scalarTable.Objects[0, 0] = ReadPrimitiveCell(value.GetPrimitiveValue(ctx), ctx);
        return scalarTable;
    }

    private static ObjectTable ValuesArrayToTablePreservingErrors(IValue value, IEvaluationContext ctx)
    {
        IValuesArray valuesArray = value.GetValuesArray();
        // Each dimension takes the larger of the array's own size and the size the value reports,
        // and every cell in that area is read.
        int rowCount = Math.Max(valuesArray.RowCount, value.GetRowCount(ctx));
        int colCount = Math.Max(valuesArray.ColumnCount, value.GetColumnCount(ctx));
        ObjectTable table = new(rowCount, colCount);

        for (int row = 0; row < rowCount; row++)
        {
            for (int col = 0; col < colCount; col++)
            {
                table.Objects[row, col] = ReadPrimitiveCellPreservingErrors(valuesArray[row, col], ctx);
            }
        }

        return table;
    }

    private static ObjectTable ValuesArrayToTable(IValue value, IEvaluationContext ctx)
    {
        IValuesArray valuesArray = value.GetValuesArray();
        int rowCount = Math.Max(valuesArray.RowCount, value.GetRowCount(ctx));
        int colCount = Math.Max(valuesArray.ColumnCount, value.GetColumnCount(ctx));
        ObjectTable table = new(rowCount, colCount);

        for (int row = 0; row < rowCount; row++)
        {
            for (int col = 0; col < colCount; col++)
            {
                table.Objects[row, col] = ReadPrimitiveCell(valuesArray[row, col], ctx);
            }
        }

        return table;
    }

    /// <summary>
    /// Only the first range of the reference (index 0) is read. Bounds are inclusive, so Row 2 to
    /// Row2 4 gives 3 rows. The range's values are copied into a new values array before each cell
    /// is converted.
    /// </summary>
    private static ObjectTable ReferenceToTablePreservingErrors(IValue value, IEvaluationContext ctx)
    {
        IReferenceSource referenceSource = value.GetReferenceSource(ctx);
        RangeReference reference = value.GetReference(ctx, 0);
        int rowCount = reference.Row2 - reference.Row + 1;
        int colCount = reference.Column2 - reference.Column + 1;
        IValuesArray valuesArray = value.CreateValuesArray(rowCount, colCount);
        referenceSource.GetValue(ctx, reference.Row, reference.Column, reference.Row2, reference.Column2, valuesArray, true);

        ObjectTable table = new(rowCount, colCount);
        for (int row = 0; row < rowCount; row++)
        {
            for (int col = 0; col < colCount; col++)
            {
                table.Objects[row, col] = ReadPrimitiveCellPreservingErrors(valuesArray[row, col], ctx);
            }
        }

        return table;
    }

    /// <summary>
    /// Same as ReferenceToTablePreservingErrors except that error cells become empty strings.
    /// </summary>
    private static ObjectTable ReferenceToTable(IValue value, IEvaluationContext ctx)
    {
        IReferenceSource referenceSource = value.GetReferenceSource(ctx);
        RangeReference reference = value.GetReference(ctx, 0);
        int rowCount = reference.Row2 - reference.Row + 1;
        int colCount = reference.Column2 - reference.Column + 1;
        IValuesArray valuesArray = value.CreateValuesArray(rowCount, colCount);
        referenceSource.GetValue(ctx, reference.Row, reference.Column, reference.Row2, reference.Column2, valuesArray, true);

        ObjectTable table = new(rowCount, colCount);
        for (int row = 0; row < rowCount; row++)
        {
            for (int col = 0; col < colCount; col++)
            {
                table.Objects[row, col] = ReadPrimitiveCell(valuesArray[row, col], ctx);
            }
        }

        return table;
    }

    private static object? ReadPrimitiveCellPreservingErrors(IReadonlyPrimitiveValue cell, IEvaluationContext ctx)
    {
        // Error cells return the engine's error object; every other kind is read exactly as
        // ReadPrimitiveCell reads it.
        if (cell.ValueType == PrimitiveValueType.Error)
        {
            return cell.GetError(ctx);
        }

        return ReadPrimitiveCell(cell, ctx);
    }

    /// <summary>
    /// Blank and error cells both map to the empty string, so callers cannot tell them apart from
    /// empty text. Kinds not listed prefer non-empty text and otherwise return the raw object.
    /// </summary>
    private static object? ReadPrimitiveCell(IReadonlyPrimitiveValue cell, IEvaluationContext ctx)
    {
        return cell.ValueType switch
        {
            PrimitiveValueType.Blank => string.Empty,
            PrimitiveValueType.String => cell.GetText(ctx, false),
            PrimitiveValueType.Number => cell.GetNumber(ctx, false),
            PrimitiveValueType.Logical => cell.GetLogical(ctx, false),
            PrimitiveValueType.Date => cell.GetDate(ctx, false),
            PrimitiveValueType.Time => cell.GetTime(ctx, false),
            PrimitiveValueType.Error => string.Empty,
            _ => cell.GetText(ctx, false) is { Length: > 0 } text ? text : cell.GetObject(ctx, false),
        };
    }
}
