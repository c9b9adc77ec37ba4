/*
 * Builds a spilled grid of compound field values from three tables: field names (argument 0, where
 * a scalar becomes a 1×1 table), sample keys (argument 1) and compound names (argument 2). Each
 * combination of one cell from each table fills one output cell. The output height is the product
 * of the three row counts, and the width is the product of the three column counts. For each cell,
 * SelectionContext resolves the key and the name, and BatchAccess finds the chosen result.
 * FieldResolver then reads the field, and CellNavigation records the cell's file path and analyte
 * name.
 */
using GrapeCity.CalcEngine;
using ValueType = GrapeCity.CalcEngine.ValueType;
using Spreado.Data;
using Spreado.Functions.Abstractions;
using Spreado.Navigation;

namespace Spreado.Functions.Value;

public sealed class KeyCompoundFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.KeyCompound";

    public KeyCompoundFunction()
        : base("_Q.KeyCompound", 2, 3, FunctionAttributes.ReferenceDependent)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var evaluationContext = arguments.EvaluationContext;
        ObjectTable keyTable = arguments[0].ValueType switch // メインカラムは key リスト（スカラーは1行1列に包む）
        {
            ValueType.Array or ValueType.LinkedDynamicArray or ValueType.LinkedArray or ValueType.DynamicArray
                => arguments[0].ToObjectTable(evaluationContext),
            _ => ConvertScalarToTable(((IReadonlyPrimitiveValue)arguments[0]).GetText(evaluationContext, true).Trim()),
        };
        // A blank scalar or an empty array leaves no field names. The function then returns the
        // #VALUE error instead of an empty spill.
        if (keyTable.Objects.Length == 0)
        {
            ((IPrimitiveValue)result).SetValue(CalcError.Value);
            return;
        }

        var smpTable = arguments[1].ToObjectTable(evaluationContext); // SmpKey表（引数省略なら規定値1×1）
        if (arguments[1].ValueType == ValueType.Empty)
        {
            // An Empty second argument is replaced outright by a 1×1 table holding the current
            // sample key. The table read on the line above is discarded.
            smpTable = CreateDefaultSmpKeyTable();
        }

        var compoundTable = arguments.Count > 2
            ? arguments[2].ToObjectTable(evaluationContext) // Compound表（引数省略なら規定値1×1）
            : CreateDefaultCompoundTable();
        if (arguments.Count > 2 && arguments[2].ValueType == ValueType.Empty)
        {
            // Only cell [0,0] is overwritten, so this relies on the table built from an Empty
            // argument having at least one cell. When the argument is omitted altogether,
            // CreateDefaultCompoundTable supplies the same value.
            compoundTable.Objects[0, 0] = SelectionContext.CurrentCompoundName ?? string.Empty;
        }

        // These flags choose between the array resolvers and the scalar resolvers below. A
        // defaulted or Empty argument is not an array type, so its cell goes through the scalar
        // resolver.
        var smpKeyIsDynamicArray = arguments[1].ValueType == ValueType.Array || arguments[1].ValueType == ValueType.LinkedArray || arguments[1].ValueType == ValueType.DynamicArray || arguments[1].ValueType == ValueType.LinkedDynamicArray;
        var compKeyIsDynamicArray = arguments.Count > 2 && (arguments[2].ValueType == ValueType.Array || arguments[2].ValueType == ValueType.LinkedArray || arguments[2].ValueType == ValueType.DynamicArray || arguments[2].ValueType == ValueType.LinkedDynamicArray);
        var spillRowCount = keyTable.RowCount * smpTable.RowCount * compoundTable.RowCount;
        var spillColCount = keyTable.ColCount * smpTable.ColCount * compoundTable.ColCount;
        // Any table with zero rows or zero columns makes the product zero, and the result is then
        // a 0×0 array. For example, an empty compound array yields zero rows.
        if (spillRowCount == 0 || spillColCount == 0)
        {
            result.SetValue(result.CreateValuesArray(0, 0));
            return;
        }

        var spillArray = result.CreateValuesArray(spillRowCount, spillColCount);
        for (var keyRow = 0; keyRow < keyTable.RowCount; keyRow++)
        {
            for (var smpRow = 0; smpRow < smpTable.RowCount; smpRow++)
            {
                for (var compRow = 0; compRow < compoundTable.RowCount; compRow++)
                {
                    // Rows are ordered by field row, then sample row, with compound row changing
                    // fastest. With 2 sample rows and 3 compound rows, keyRow 1, smpRow 0 and
                    // compRow 2 give 1×6 + 0×3 + 2 = 8. Columns on the next loops follow the same
                    // scheme.
                    var arrayRow = keyRow * (smpTable.RowCount * compoundTable.RowCount) + smpRow * compoundTable.RowCount + compRow;
                    for (var keyCol = 0; keyCol < keyTable.ColCount; keyCol++)
                    {
                        for (var smpCol = 0; smpCol < smpTable.ColCount; smpCol++)
                        {
                            for (var compCol = 0; compCol < compoundTable.ColCount; compCol++)
                            {
                                var arrayCol = keyCol * (smpTable.ColCount * compoundTable.ColCount) + smpCol * compoundTable.ColCount + compCol;
                                var fieldName = keyTable.GetString(keyRow, keyCol); // メインカラムのフィールド名
                                var smpKeyArg = smpTable.GetString(smpRow, smpCol);
                                var smpKey = smpKeyIsDynamicArray ? SelectionContext.ResolveSmpKeyFromArray(smpKeyArg) : SelectionContext.ResolveSmpKey(smpKeyArg);
                                var analyteArg = compoundTable.GetString(compRow, compCol);
                                var analyteName = compKeyIsDynamicArray
                                    ? SelectionContext.ResolveCompoundNameFromArray(analyteArg)
                                    : SelectionContext.ResolveCompoundName(analyteArg);
                                // When no chosen result matches, cellCompound is null and filePath
                                // is empty. FieldResolver still receives the null compound.
                                var chosenResult = BatchAccess.FindChosenResultByKeyAndAnalyte(smpKey, analyteName);
                                var cellCompound = chosenResult?.Compound;
                                var filePath = cellCompound?.Sample?.RelativeFilePath ?? string.Empty;
                                var value = FieldResolver.GetCompoundValue(cellCompound, fieldName);
                                ValueWriter.SetCellValue(spillArray[arrayRow, arrayCol], value);
                                // Every cell is registered, including cells with no matching
                                // result.
                                CellNavigation.Register(evaluationContext, arrayRow, arrayCol, filePath, analyteName);
                            }
                        }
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

    private static ObjectTable CreateDefaultCompoundTable()
    {
        // 化合物指定が省略された場合は、直近にクリックしたCompound名
        var table = new ObjectTable(1, 1);
        table.Objects[0, 0] = SelectionContext.CurrentCompoundName ?? string.Empty;
        return table;
    }

    private static ObjectTable CreateDefaultSmpKeyTable()
    {
        // SmpKey指定が省略された場合は、直近にクリックしたシートのSampleを使う
        var table = new ObjectTable(1, 1);
        table.Objects[0, 0] = SelectionContext.CurrentSmpKey ?? string.Empty;
        return table;
    }
}
