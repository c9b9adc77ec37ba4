/*
 * Builds a spill array from the batch's level rows. EvaluateCore copies the rows from
 * BatchAccess.GetAllLevelRows, then sorts and filters the copy through CriteriaEngine, using
 * ResolveField to read field values. The first argument then selects one of three output shapes.
 * DistinctSorted supplies the unique, case-insensitively ordered analyte names and level keys used
 * as headers. For the grid shape, a two-level dictionary finds the row for each analyte/level
 * pair, and every filled grid cell registers navigation to the compound that produced it.
 */
using GrapeCity.CalcEngine;
using Valrebex.Core.Models.Method;
using Spreado.Data;
using Spreado.Functions.Abstractions;
using Spreado.Navigation;

namespace Spreado.Functions.Value;

/// <summary>
/// _Q.AllLevels(componentField, [sortBy], [filterBy])
///
/// Hidden alias; users call Q.AllLevels.
///
/// Result shape:
///   Analyte.Name → 1 row × N cols (one column per distinct analyte name)
///   LevelId      → M rows × 1 col (one row per distinct level key)
///   otherwise    → grid: first row is level keys, first column is analyte names,
///                  remaining cells are the component value for each analyte/level
///
/// Missing analyte/level pairs yield blank cells.
/// </summary>
public sealed class AllLevelsFunction : ValrebexFunctionBase
{
    public const string FunctionName = "Q.AllLevels";

    public AllLevelsFunction()
        : base(name: "_Q.AllLevels",
               minArgs: 1,
               maxArgs: 13,
               attributes: FunctionAttributes.NoCalculationData
                         | FunctionAttributes.DependsOnCellValue)
    {
    }

    protected override void EvaluateCore(IArguments arguments, IValue result)
    {
        IEvaluationContext context = arguments.EvaluationContext;
        // Argument 0 always exists because minArgs is 1. It is compared case-insensitively below,
        // so "analyte.name" and "LevelId" also select the special shapes.
        string componentField = arguments[0].GetText(context, semanticEquals: true).Trim();

        // The rows are copied into a new list so that the in-place sort and filter never change
        // the list that BatchAccess returns.
        List<BatchAccess.AllLevelRow> rows = new(BatchAccess.GetAllLevelRows());

        // Sort starts at argument 1 and filter at argument 2, after the component field argument.
        CriteriaEngine.SortBy<BatchAccess.AllLevelRow>(rows, arguments, startIdx: 1,
            resolver: ResolveField);
        // Filtering runs after sorting, on the already ordered list.
        CriteriaEngine.FilterBy<BatchAccess.AllLevelRow>(rows, arguments, startIdx: 2,
            resolver: ResolveField);

        // When the batch has no rows or the filter removes them all, this returns an empty spill
        // result before any shape is built.
        if (rows.Count == 0)
        {
            result.SetValue(SpillResults.CreateEmpty(result));
            return;
        }

        // Analyte.Name: 1 row × N cols of distinct sorted analyte names. LevelId:
        // M rows × 1 col of distinct sorted level keys.
        // Every other component: analytes down, levels across, blanks where pairs are missing.
        if (componentField.Equals("ANALYTE.NAME", StringComparison.OrdinalIgnoreCase))
        {
            // Example: rows for analytes "B", "a" and "B" produce two columns, "a" then "B".
            List<string> analytes = DistinctSorted(rows, static row => row.Compound.Analyte.Name);
            IValuesArray arr = result.CreateValuesArray(rowCount: 1, colCount: analytes.Count);
            for (int c = 0; c < analytes.Count; c++)
            {
                arr[0, c].SetValue(analytes[c], semanticEquals: true);
            }

            result.SetValue(arr);
            return;
        }

        // Each distinct level key gets one row, whatever analytes share it.
        if (componentField.Equals("LEVELID", StringComparison.OrdinalIgnoreCase))
        {
            List<string> levels = DistinctSorted(rows, static row => row.LevelKey);
            IValuesArray arr = result.CreateValuesArray(rowCount: levels.Count, colCount: 1);
            for (int r = 0; r < levels.Count; r++)
            {
                arr[r, 0].SetValue(levels[r], semanticEquals: true);
            }

            result.SetValue(arr);
            return;
        }

        List<string> analyteNames = DistinctSorted(rows, static row => row.Compound.Analyte.Name);
        List<string> levelKeys = DistinctSorted(rows, static row => row.LevelKey);

        // Both dictionary levels ignore case, matching DistinctSorted, so the header strings find
        // rows whose names differ only in casing.
        Dictionary<string, Dictionary<string, BatchAccess.AllLevelRow>> lookup = new(analyteNames.Count,
            StringComparer.OrdinalIgnoreCase);
        foreach (BatchAccess.AllLevelRow row in rows)
        {
            if (!lookup.TryGetValue(row.Compound.Analyte.Name, out Dictionary<string, BatchAccess.AllLevelRow>? byLevel))
            {
                byLevel = new Dictionary<string, BatchAccess.AllLevelRow>(StringComparer.OrdinalIgnoreCase);
                lookup[row.Compound.Analyte.Name] = byLevel;
            }

            // Dictionary.Add throws if two remaining rows share the same analyte and level key
            // (ignoring case), so each pair must appear at most once after filtering.
            byLevel.Add(row.LevelKey, row);
        }

        // The extra row and column hold the headers, and cell [0,0] is never set. Example: 2
        // analytes and 3 levels give a 3×4 grid.
        IValuesArray grid = result.CreateValuesArray(rowCount: analyteNames.Count + 1,
                                                      colCount: levelKeys.Count + 1);
        for (int c = 0; c < levelKeys.Count; c++)
        {
            grid[0, c + 1].SetValue(levelKeys[c], semanticEquals: true);
        }

        for (int r = 0; r < analyteNames.Count; r++)
        {
            grid[r + 1, 0].SetValue(analyteNames[r], semanticEquals: true);
            // Every name in analyteNames came from rows, so the lookup normally succeeds; on a
            // miss the row keeps only its name.
            if (!lookup.TryGetValue(analyteNames[r], out Dictionary<string, BatchAccess.AllLevelRow>? byLevel))
            {
                continue;
            }

            for (int c = 0; c < levelKeys.Count; c++)
            {
                // A missing analyte/level pair leaves the cell blank and registers no navigation
                // for it.
                if (!byLevel.TryGetValue(levelKeys[c], out BatchAccess.AllLevelRow? cell))
                {
                    continue;
                }

                // The value is read from the compound together with its response for this level.
                object? value = FieldResolver.GetLevelValue(cell.Compound, cell.Response, componentField);
                ValueWriter.SetCellValue(grid[r + 1, c + 1], value);

                // Navigation targets the compound row that produced this (analyte, level) cell.
                CellNavigation.Register(context, r + 1, c + 1,
                    cell.Compound.Sample.RelativeFilePath,
                    cell.Compound.Analyte.Name);
            }
        }

        result.SetValue(grid);
    }

    /// <summary>
    /// Keeps the first spelling seen of each value, compared case-insensitively, then sorts
    /// ordinally ignoring case. Example: "L2", "l2", "L10" become "L10", "L2", because '1' sorts
    /// before '2'.
    /// </summary>
    private static List<string> DistinctSorted(List<BatchAccess.AllLevelRow> rows,
                                               Func<BatchAccess.AllLevelRow, string> selector)
    {
        List<string> values = new(rows.Count);
        HashSet<string> seen = new(rows.Count, StringComparer.OrdinalIgnoreCase);
        foreach (BatchAccess.AllLevelRow row in rows)
        {
            string value = selector(row);
            if (seen.Add(value))
            {
                values.Add(value);
            }
        }

        values.Sort(StringComparer.OrdinalIgnoreCase);
        return values;
    }

    /// <summary>
    /// Resolver used by both sort and filter. It answers the two pseudo-fields from the row itself
    /// and passes any other name to FieldResolver.GetLevelValue.
    /// </summary>
    private static object? ResolveField(BatchAccess.AllLevelRow levelRow, string fieldName)
    {
        if (fieldName.Equals("ANALYTE.NAME", StringComparison.OrdinalIgnoreCase))
        {
            return levelRow.Compound.Analyte.Name;
        }

        if (fieldName.Equals("LEVELID", StringComparison.OrdinalIgnoreCase))
        {
            return levelRow.LevelKey;
        }

        return FieldResolver.GetLevelValue(levelRow.Compound, levelRow.Response, fieldName);
    }
}
