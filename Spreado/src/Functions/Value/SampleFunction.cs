/*
 * Builds a spilled grid of sample field values from a table of field names (argument 0) and a
 * table of sample paths (argument 1). The sample argument defaults to the current sample's
 * relative path when omitted or Empty. Each field cell and sample cell pair gives one output cell.
 * Each sample path is resolved through SelectionContext and looked up with BatchAccess, and
 * FieldResolver reads the field. Each cell is registered with CellNavigation under that sample
 * path and no compound.
 */
using GrapeCity.CalcEngine;
using ValueType = GrapeCity.CalcEngine.ValueType;
using Spreado.Data;
using Spreado.Functions.Abstractions;
using Spreado.Navigation;

namespace Spreado.Functions.Value;

public sealed class SampleFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.Sample";

    public SampleFunction()
        : base("_Q.Sample", 1, 2, FunctionAttributes.VolatileFunction)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var evaluationContext = arguments.EvaluationContext;
        ObjectTable fieldTable = arguments[0].ValueType switch // メインカラムはフィールド名（スカラーは1行1列に包む）
        {
            ValueType.Array or ValueType.LinkedDynamicArray or ValueType.LinkedArray or ValueType.DynamicArray
                => arguments[0].ToObjectTable(evaluationContext),
            _ => ConvertScalarToTable(((IReadonlyPrimitiveValue)arguments[0]).GetText(evaluationContext, true).Trim()),
        };

        var sampleTable = arguments.Count > 1
            ? arguments[1].ToObjectTable(evaluationContext) // サンプル表（引数省略なら規定値1×1）
            : CreateDefaultSampleTable();
        if (arguments.Count > 1 && arguments[1].ValueType == ValueType.Empty)
        {
            // Only cell [0,0] is set, so the table from an Empty argument must have at least one
            // cell. This gives the same value as CreateDefaultSampleTable.
            sampleTable.Objects[0, 0] = SelectionContext.CurrentSampleRelativePath ?? string.Empty;
        }

        // The flag selects the array resolver below. Defaulted and Empty samples use the scalar
        // resolver.
        var sampleIsDynamicArray = arguments.Count > 1 && (arguments[1].ValueType == ValueType.Array || arguments[1].ValueType == ValueType.LinkedArray || arguments[1].ValueType == ValueType.DynamicArray || arguments[1].ValueType == ValueType.LinkedDynamicArray);

        // A blank field scalar gives an empty field table, so both counts are zero and no cells
        // are filled.
        var rowCount = fieldTable.RowCount * sampleTable.RowCount;
        var colCount = fieldTable.ColCount * sampleTable.ColCount;
        var spillArray = result.CreateValuesArray(rowCount, colCount);

        for (var fieldRow = 0; fieldRow < fieldTable.RowCount; fieldRow++)
        {
            for (var sampleRow = 0; sampleRow < sampleTable.RowCount; sampleRow++)
            {
                // Rows group by field first. With 4 samples, fieldRow 1 and sampleRow 2 give row 6.
                var arrayRow = fieldRow * sampleTable.RowCount + sampleRow;

                for (var fieldCol = 0; fieldCol < fieldTable.ColCount; fieldCol++)
                {
                    for (var sampleCol = 0; sampleCol < sampleTable.ColCount; sampleCol++)
                    {
                        // Columns group by field as rows do. With 3 sample columns, fieldCol 1 and
                        // sampleCol 2 give column 5.
                        var arrayCol = fieldCol * sampleTable.ColCount + sampleCol;
                        var fieldName = fieldTable.GetString(fieldRow, fieldCol);
                        var samplePathArg = sampleTable.GetString(sampleRow, sampleCol);
                        var samplePath = sampleIsDynamicArray
                            ? SelectionContext.ResolveSamplePathFromArray(samplePathArg)
                            : SelectionContext.ResolveSamplePath(samplePathArg);
                        // The sample may not be found. FieldResolver still receives whatever
                        // FindSample returns.
                        var sample = BatchAccess.FindSample(samplePath);
                        var value = FieldResolver.GetSampleValue(sample, fieldName);
                        ValueWriter.SetCellValue(spillArray[arrayRow, arrayCol], value);
                        // The resolved path is registered even when no sample matched it.
                        CellNavigation.Register(evaluationContext, arrayRow, arrayCol, samplePath, null);
                    }
                }
            }
        }

        result.SetValue(spillArray);
    }

    private static ObjectTable ConvertScalarToTable(string scalar)
    {
        if (string.IsNullOrWhiteSpace(scalar))
        {
            return new ObjectTable(0, 0);
        }

        var singleCell = new ObjectTable(1, 1);
        singleCell.Objects[0, 0] = scalar;
        return singleCell;
    }

    private static ObjectTable CreateDefaultSampleTable() // 直前にクリックしたサンプルの相対ファイルパス
    {
        var table = new ObjectTable(1, 1);
        table.Objects[0, 0] = SelectionContext.CurrentSampleRelativePath ?? string.Empty;
        return table;
    }
}
