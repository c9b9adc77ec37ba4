/*
 * Finds which compounds are selected on the active sheet, as pairs of sample path and compound
 * name. Every cell of every selected area, or the active cell when there is no selection, is
 * resolved through four sources in turn: navigation metadata, the cell's raw visual value, its
 * visualization data, and finally its text looked up in the batch. Pairs collect in a HashSet, so
 * exact duplicates collapse.
 */
using Spreado.Data;
using Spreado.Visual;
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;

namespace Spreado.Navigation;

/// <summary>
/// Resolves compound names and their sample paths from selected cells.
/// </summary>
public static class SpreadSelectedCompounds
{
    /// <summary>
    /// Unique compound names in the current selection (all cells in the range).
    /// </summary>
    public static IReadOnlyList<string> GetSelectedCompoundNames(BelnoRex spread)
    {
        // Names are deduplicated ignoring case, so "Caffeine" paired with two different samples
        // gives one name.
        return GetSelectedCompoundPairs(spread)
            .Select(p => p.CompoundName)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// Unique sample path and compound pairs in the current selection, or in the active cell
    /// when there is no selection.
    /// </summary>
    public static IReadOnlyList<(string SamplePath, string CompoundName)> GetSelectedCompoundPairs(BelnoRex spread)
    {
        var workbook = spread.Workbook;
        var worksheet = workbook?.ActiveSheet;
        if (worksheet is null)
        {
            // When there is no workbook or no active sheet, the result is an empty list.
            return Array.Empty<(string, string)>();
        }

        var results = new HashSet<(string SamplePath, string CompoundName)>();
        var selection = worksheet.Selection;
        if (selection is null)
        {
            worksheet.View.GetActiveCell(out var row, out var column);
            TryAddCompoundFromCell(spread, workbook, worksheet, row, column, results);
            return results.ToList();
        }

        foreach (var area in EnumerateAreas(selection))
        {
            // Each area spans start plus count, so an area starting at row 3 with 2 rows covers
            // rows 3 and 4.
            for (var row = area.Row; row < area.Row + area.RowCount; row++)
            {
                for (var column = area.Column; column < area.Column + area.ColumnCount; column++)
                {
                    TryAddCompoundFromCell(spread, workbook, worksheet, row, column, results);
                }
            }
        }

        return results.ToList();
    }

    /// <summary>
    /// Resolves the compound of a cell from navigation metadata, visualization data,
    /// and finally from the cell text.
    /// </summary>
    private static void TryAddCompoundFromCell(
        BelnoRex spread,
        IWorkbook workbook,
        IWorksheet worksheet,
        int row,
        int column,
        HashSet<(string SamplePath, string CompoundName)> pairs)
    {
        // Negative indexes are skipped before any lookup.
        if (row < 0 || column < 0)
        {
            return;
        }

        // The row's sample path is the fallback when a target carries no sample path of its own.
        // It may stay null.
        CellNavigation.TryGetRowSamplePath(spread, workbook, worksheet.Name, row, out var rowSamplePath);

        // A source counts only if it yields a nonblank compound name, because AddCompoundPair
        // returns false otherwise. In that case the next source is tried.
        if (CellNavigation.TryGet(
                spread,
                workbook,
                worksheet.Name,
                row,
                column,
                out var cellNavigationTarget)
            && AddCompoundPair(
                cellNavigationTarget.SampleRelativePath ?? rowSamplePath,
                cellNavigationTarget.CompoundName,
                pairs))
        {
            return;
        }

        if (CellNavigation.TryGetTargetFromVisualizationData(
                VisualCellValues.GetRawValue(worksheet, row, column),
                rowSamplePath,
                out var navigationTarget)
            && AddCompoundPair(navigationTarget.SampleRelativePath ?? rowSamplePath, navigationTarget.CompoundName, pairs))
        {
            return;
        }

        // If the raw cell value is not usable directly, the decoded visualization data is tried
        // next.
        if (VisualCellValues.TryGetVisualizationData(worksheet, row, column, out var visualizationData)
            && CellNavigation.TryGetTargetFromVisualizationData(visualizationData, rowSamplePath, out navigationTarget)
            && AddCompoundPair(navigationTarget.SampleRelativePath ?? rowSamplePath, navigationTarget.CompoundName, pairs))
        {
            return;
        }

        var scalarName = worksheet.Cells[row, column]?.Text?.Trim();
        if (string.IsNullOrWhiteSpace(scalarName))
        {
            return;
        }

        // Sample file names are not compounds.
        if (BatchAccess.FindSample(scalarName) is not null)
        {
            return;
        }

        // A compound known for the row's sample is preferred.
        if (!string.IsNullOrWhiteSpace(rowSamplePath)
            && BatchAccess.FindCompound(rowSamplePath, scalarName) is not null)
        {
            AddCompoundPair(rowSamplePath, scalarName, pairs);
            return;
        }

        // Otherwise any analyte with this name is accepted. It is still paired with the row's
        // sample path, which may be null.
        if (BatchAccess.FindCompoundByAnalyteName(scalarName) is not null)
        {
            AddCompoundPair(rowSamplePath, scalarName, pairs);
        }
    }

    /// <summary>
    /// A blank name returns false, so the caller moves on to the next source. Both parts are
    /// trimmed, and a blank sample path is stored as null, so (" run1\s01.d ", " Caffeine ")
    /// becomes ("run1\s01.d", "Caffeine").
    /// </summary>
    private static bool AddCompoundPair(
        string? samplePath,
        string? compoundName,
        HashSet<(string SamplePath, string CompoundName)> pairs)
    {
        if (string.IsNullOrWhiteSpace(compoundName))
        {
            return false;
        }

        var trimmedCompoundName = compoundName.Trim();
        var trimmedSamplePath = string.IsNullOrWhiteSpace(samplePath) ? null : samplePath.Trim();
        pairs.Add((trimmedSamplePath!, trimmedCompoundName));
        return true;
    }

    private static IEnumerable<IRange> EnumerateAreas(IRange selection)
    {
        // When the selection lists areas, each one is yielded; otherwise the selection itself is
        // treated as a single area.
        if (selection.Areas.Count > 0)
        {
            for (var areaIndex = 0; areaIndex < selection.Areas.Count; areaIndex++)
            {
                yield return selection.Areas[areaIndex];
            }

            yield break;
        }

        yield return selection;
    }
}
