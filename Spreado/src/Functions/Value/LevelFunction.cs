/*
 * Builds a spilled grid of calibration-level field values for one sample path and tables of field
 * names, compound names and level names. The sample path comes from argument 1 and is null when
 * omitted. A compound is looked up in that sample, or by analyte name alone when that fails. The
 * level response is then found by level name, and FieldResolver reads the field from the compound
 * and response. Output size is the product of the three tables' row counts by the product of their
 * column counts. Each cell is registered with CellNavigation.
 */
using GrapeCity.CalcEngine;
using ValueType = GrapeCity.CalcEngine.ValueType;
using Spreado.Data;
using Spreado.Functions.Abstractions;
using Spreado.Navigation;

namespace Spreado.Functions.Value;

public sealed class LevelFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.Level";

    public LevelFunction()
        : base("_Q.Level", 1, 4, FunctionAttributes.ReferenceDependent)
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

        // Only a single scalar is read here, so unlike the compound and level arguments, this one
        // does not expand the grid.
        var samplePath = arguments.Count > 1
            ? SelectionContext.ResolveSamplePath(arguments[1].GetScalarString(evaluationContext))
            : null; // 省略可ならサンプル名を使えるが、サンプルは重複することがあるので、relative_file_path を使用

        var compoundTable = arguments.Count > 2
            ? arguments[2].ToObjectTable(evaluationContext) // Compound表（引数省略なら規定値1×1）
            : CreateDefaultCompoundTable();
        if (arguments.Count > 2 && arguments[2].ValueType == ValueType.Empty)
        {
            // This overwrites cell [0,0] with the current compound name when argument 2 is given
            // but Empty. It matches the default used when the argument is omitted.
            compoundTable.Objects[0, 0] = SelectionContext.CurrentCompoundName ?? string.Empty;
        }

        var levelTable = arguments.Count > 3
            ? arguments[3].ToObjectTable(evaluationContext) // Level名表（引数省略なら規定値1×1）
            : new ObjectTable(1, 1);
        var compoundKeyIsDynamicArray = arguments.Count > 2 && (arguments[2].ValueType == ValueType.Array || arguments[2].ValueType == ValueType.LinkedArray || arguments[2].ValueType == ValueType.DynamicArray || arguments[2].ValueType == ValueType.LinkedDynamicArray);

        // An empty field table, from a blank scalar, makes rowCount and colCount zero. No cells
        // are filled, and nothing is checked before that.
        var rowCount = fieldTable.RowCount * compoundTable.RowCount * levelTable.RowCount;
        var colCount = fieldTable.ColCount * compoundTable.ColCount * levelTable.ColCount;
        var spillArray = result.CreateValuesArray(rowCount, colCount);
        for (var fieldRow = 0; fieldRow < fieldTable.RowCount; fieldRow++) // 件数分のループ
        {
            for (var compoundRow = 0; compoundRow < compoundTable.RowCount; compoundRow++)
            {
                for (var levelRow = 0; levelRow < levelTable.RowCount; levelRow++)
                {
                    // The field row is the slowest index and the level row the fastest. With 2
                    // compound rows and 3 level rows, fieldRow 1, compoundRow 1 and levelRow 0
                    // give 1×6 + 1×3 + 0 = 9.
                    var arrayRow = fieldRow * (compoundTable.RowCount * levelTable.RowCount) + compoundRow * levelTable.RowCount + levelRow;

                    for (var fieldCol = 0; fieldCol < fieldTable.ColCount; fieldCol++)
                    {
                        for (var compoundCol = 0; compoundCol < compoundTable.ColCount; compoundCol++)
                        {
                            for (var levelCol = 0; levelCol < levelTable.ColCount; levelCol++)
                            {
                                var arrayCol = fieldCol * (compoundTable.ColCount * levelTable.ColCount) + compoundCol * levelTable.ColCount + levelCol;
                                var fieldName = fieldTable.GetString(fieldRow, fieldCol);
                                var compoundArg = compoundTable.GetString(compoundRow, compoundCol);
                                var compoundName = compoundKeyIsDynamicArray
                                    ? SelectionContext.ResolveCompoundNameFromArray(compoundArg)
                                    : SelectionContext.ResolveCompoundName(compoundArg);
                                var levelName = levelTable.GetString(levelRow, levelCol);

                                var compound = BatchAccess.FindCompound(samplePath, compoundName) // 指定があれば該当Sample、なければ該当Analyte名の最初
                                               ?? BatchAccess.FindCompoundByAnalyteName(compoundName);
                                // A missing compound skips the level lookup. A missing compound or
                                // missing response writes null into the cell.
                                var selectedResponse = compound is null ? null : BatchAccess.FindLevelResponse(compound, levelName);
                                var value = compound is not null && selectedResponse is not null
                                    ? FieldResolver.GetLevelValue(compound, selectedResponse, fieldName)
                                    : null;
                                ValueWriter.SetCellValue(spillArray[arrayRow, arrayCol], value);
                                // The cell links to the found compound's sample file when there is
                                // one. Otherwise it falls back to the requested sample path, which
                                // can be null.
                                var cellPath = compound?.Sample.RelativeFilePath ?? samplePath;
                                CellNavigation.Register(evaluationContext, arrayRow, arrayCol, cellPath, compoundName);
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
}
