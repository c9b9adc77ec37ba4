/*
 * Lists calibration levels as a single spilled column for one sample and a table of compound
 * names. For each compound cell, the compound is found in the sample, or by analyte name alone.
 * Its calibration responses are sorted using criteria read from argument 0 and filtered using
 * criteria from argument 3, both through FieldResolver.GetLevelValue. The responses are then
 * appended in compound-table order, row by row. Cells for missing compounds contribute nothing.
 */
using GrapeCity.CalcEngine;
using ValueType = GrapeCity.CalcEngine.ValueType;
using Valrebex.Core.Models.Method;
using Spreado.Data;
using Spreado.Functions.Abstractions;
using Spreado.Navigation;

namespace Spreado.Functions.Value;

public sealed class LevelsFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.Levels";

    public LevelsFunction()
        : base("_Q.Levels", 0, 15, FunctionAttributes.ReferenceDependent)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        var evaluationContext = arguments.EvaluationContext;
        // The `!` only suppresses the nullable warning. ResolveSampleArgument's result is passed
        // on as is.
        var samplePath = arguments.Count > 1 ? SelectionContext.ResolveSampleArgument(arguments, 1)! : SelectionContext.CurrentSampleRelativePath; // サンプルファイルパス（省略時は CurrentSampleRelativePath）

        var compoundTable = arguments.Count > 2
            ? arguments[2].ToObjectTable(evaluationContext) // Compound表（引数省略なら規定値）
            : CreateDefaultCompoundTable();
        if (arguments.Count > 2 && arguments[2].ValueType == ValueType.Empty)
        {
            compoundTable.Objects[0, 0] = SelectionContext.CurrentCompoundName ?? string.Empty;
        }

        var compoundKeyIsDynamicArray = arguments.Count > 2 && (arguments[2].ValueType == ValueType.Array || arguments[2].ValueType == ValueType.LinkedArray || arguments[2].ValueType == ValueType.DynamicArray || arguments[2].ValueType == ValueType.LinkedDynamicArray);

        var rows = new List<(string AnalyteName, Response Response)>();
        for (var compoundRow = 0; compoundRow < compoundTable.RowCount; compoundRow++)
        {
            for (var compoundCol = 0; compoundCol < compoundTable.ColCount; compoundCol++)
            {
                var compoundArg = compoundTable.GetString(compoundRow, compoundCol);
                var compoundName = compoundKeyIsDynamicArray
                    ? SelectionContext.ResolveCompoundNameFromArray(compoundArg)
                    : SelectionContext.ResolveCompoundName(compoundArg); // 指定名または Q.Compound の値
                // The fallback can return a compound from another sample. In that case its levels
                // are listed while navigation still uses samplePath.
                var compound = BatchAccess.FindCompound(samplePath, compoundName) // 指定があれば該当Sample、なければ Analyte名で探す
                               ?? BatchAccess.FindCompoundByAnalyteName(compoundName);
                if (compound is null) { continue; }

                var responses = BatchAccess.GetCalibrationLevels(compound).ToList();
                // Sorting happens before filtering, so the filter keeps the sorted order.
                CriteriaEngine.SortBy(responses, arguments, 0, (response, field) => FieldResolver.GetLevelValue(compound, response, field));
                CriteriaEngine.FilterBy(responses, arguments, 3, (response, field) => FieldResolver.GetLevelValue(compound, response, field));
                foreach (var response in responses)
                {
                    // The analyte name stored comes from the found compound, not from the argument
                    // text. It is later used for navigation.
                    rows.Add((compound.Analyte.Name, response));
                }
            }
        }

        if (rows.Count == 0)
        {
            result.SetValue(SpillResults.CreateEmpty(result));
            return;
        }

        var spillArray = result.CreateValuesArray(rows.Count, 1);
        for (var i = 0; i < rows.Count; i++)
        {
            var (analyteName, response) = rows[i];
            var cellPath = string.IsNullOrWhiteSpace(response.RelativeFilePath) ? response.DisplayDoseName ?? string.Empty : response.RelativeFilePath; // ファイル相対パスがなければ DisplayDoseName を表示名の代替にして空セルを避ける
            spillArray[i, 0].SetValue(cellPath, true);
            // Every row registers the same sample path. The text shown in the cell may differ from
            // that path.
            CellNavigation.Register(evaluationContext, i, 0, samplePath, analyteName);
        }

        result.SetValue(spillArray);
    }

    private static ObjectTable CreateDefaultCompoundTable()
    {
        // 化合物指定が省略された場合は、直近にクリックしたCompound名
        var table = new ObjectTable(1, 1);
        table.Objects[0, 0] = SelectionContext.CurrentCompoundName ?? string.Empty;
        return table;
    }
}
