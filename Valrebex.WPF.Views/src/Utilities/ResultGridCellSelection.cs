/*
 * Saves a grid's selected cells as logical keys (sample path, analyte name, quant key, column key)
 * and maps them back to view coordinates after the rows are rebuilt or reordered. Capture runs the
 * selected cells and the current and anchor cells through TryKey. TryRestore builds lookup tables
 * from the rebuilt row list and the grid's columns, resolves each key through TryViewCell, and
 * passes the ranges to the grid's selection. Capture must run before the rebuild and TryRestore
 * after it, and each index in rows is used as a model row. Cells whose record lacks a sample path
 * or analyte name, or whose column has no key, are dropped.
 */
using System.Collections.Generic;
using Fast;
using Fast.Grid;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Captures and restores Fast.Grid cell selection across result-grid rebuilds.
/// </summary>
/// <remarks>
/// Saved as record references + column keys, not view indices - a flat-list rebuild reorders rows, so
/// resolving after the rebuild ensures the selection lands on the same logical cells.
/// </remarks>
internal static class ResultGridCellSelection
{
    /// <summary>
    /// Snapshots the current selection as logical cell identities.
    /// </summary>
    public static Snapshot Capture(Fast.Grid.GridControl grid)
    {
        var cells = new List<CellKey>();
        // A cell reported more than once yields a single key, while the list keeps the order in
        // which keys were first seen.
        var seen = new HashSet<CellKey>();
        foreach (var cell in FastGridRowMap.EnumerateSelectedCells(grid))
        {
            if (TryKey(grid, cell.RowRecord, cell.Column, out var key) && seen.Add(key))
            {
                cells.Add(key);
            }
        }

        // The return values are ignored, so a current or anchor cell that cannot be keyed stays
        // null and TryRestore substitutes a fallback.
        TryKeyFromView(grid, grid.Selection.Current, out var current);
        TryKeyFromView(grid, grid.Selection.Anchor, out var anchor);
        return new Snapshot(cells, current, anchor, grid.Selection.Kind);
    }

    /// <summary>
    /// Resolves <paramref name="snapshot"/> against the rebuilt grid. Returns false (selection left as
    /// is) when nothing of it survived or the grid has no rows.
    /// </summary>
    public static bool TryRestore(Fast.Grid.GridControl grid, IReadOnlyList<object> rows, Snapshot snapshot)
    {
        // With nothing saved or nothing to restore into, it returns false before any lookup is
        // built.
        if (snapshot.Cells.Count == 0 || rows.Count == 0 || grid.Model.RowCount <= 0)
        {
            return false;
        }

        var rowIndex = BuildRowIndex(rows);
        var colIndex = BuildColumnIndex(grid);
        var ranges = new List<GridRange>(snapshot.Cells.Count);
        foreach (var key in snapshot.Cells)
        {
            if (TryViewCell(grid, key, rowIndex, colIndex, out var cell))
            {
                ranges.Add(GridRange.Single(cell));
            }
        }

        // Every saved key failed to resolve, so the existing selection is left untouched.
        if (ranges.Count == 0)
        {
            return false;
        }

        // Without a resolvable current cell, it falls back to the last restored cell. For example,
        // if the saved cells resolve to (3,2) and (7,4), current becomes (7,4). The anchor then
        // falls back to current.
        var current = TryViewCell(grid, snapshot.Current, rowIndex, colIndex, out var restoredCurrent) ? restoredCurrent : new CellRef(ranges[^1].Top, ranges[^1].Left);
        var anchor = TryViewCell(grid, snapshot.Anchor, rowIndex, colIndex, out var restoredAnchor) ? restoredAnchor : current;
        grid.Selection.Restore(current, anchor, ranges, snapshot.Kind);
        return true;
    }

    private static bool TryKeyFromView(Fast.Grid.GridControl grid, CellRef viewCell, out CellKey? key)
    {
        key = null;
        // A negative row or column means there is no cell, for example no current cell.
        if (viewCell.Row < 0 || viewCell.Column < 0)
        {
            return false;
        }

        // View rows are translated to model rows before GetRowItem. A negative result means there
        // is no model row to key.
        var modelRow = grid.Model.ViewToModelRow(viewCell.Row);
        if (modelRow < 0)
        {
            return false;
        }

        var record = grid.Model.GetRowItem(modelRow);
        if (!TryKey(grid, record, viewCell.Column, out var k))
        {
            return false;
        }

        key = k;
        return true;
    }

    private static bool TryKey(Fast.Grid.GridControl grid, object? record, int column, out CellKey key)
    {
        key = default;
        var compound = ResultGridRecordCompounds.TryGetCompound(record);
        var samplePath = compound?.Sample?.RelativeFilePath;
        var analyteName = compound?.Analyte?.Name;
        if (string.IsNullOrWhiteSpace(samplePath) || string.IsNullOrWhiteSpace(analyteName))
        {
            return false;
        }

        var columnKey = grid.Model.GetColumn(column)?.Key;
        if (string.IsNullOrEmpty(columnKey))
        {
            return false;
        }

        // The quant key comes from the record's result, so rows for the same sample and analyte
        // stay distinct when their results resolve to different quant keys.
        key = new CellKey(samplePath!, analyteName!, AnalyteQuantSelectionCoordinator.ResolveQntKey(ResultGridRecordCompounds.TryGetResult(record)), columnKey!);
        return true;
    }

    private static Dictionary<(string SamplePath, string AnalyteName, string QntKey), int> BuildRowIndex(IReadOnlyList<object> rows)
    {
        // Row identity is matched case-insensitively through RowIdComparer, so a path or name that
        // differs only in letter case still finds its row.
        var index = new Dictionary<(string, string, string), int>(rows.Count, RowIdComparer.Instance);
        for (var i = 0; i < rows.Count; i++)
        {
            var compound = ResultGridRecordCompounds.TryGetCompound(rows[i]);
            var samplePath = compound?.Sample?.RelativeFilePath;
            var analyteName = compound?.Analyte?.Name;
            if (string.IsNullOrWhiteSpace(samplePath) || string.IsNullOrWhiteSpace(analyteName))
            {
                continue;
            }

            var qntKey = AnalyteQuantSelectionCoordinator.ResolveQntKey(ResultGridRecordCompounds.TryGetResult(rows[i]));
            // TryAdd keeps the first row for a repeated identity, so a key can only land on the
            // earliest matching row.
            index.TryAdd((samplePath!, analyteName!, qntKey), i);
        }

        return index;
    }

    private static Dictionary<string, int> BuildColumnIndex(Fast.Grid.GridControl grid)
    {
        // Column keys are matched ordinally and case-sensitively, unlike row ids. For a duplicate
        // key, the first column wins.
        var index = new Dictionary<string, int>(grid.Model.ColumnCount, System.StringComparer.Ordinal);
        for (var i = 0; i < grid.Model.ColumnCount; i++)
        {
            var key = grid.Model.GetColumn(i)?.Key;
            if (!string.IsNullOrEmpty(key))
            {
                index.TryAdd(key!, i);
            }
        }

        return index;
    }

    private static bool TryViewCell(Fast.Grid.GridControl grid, CellKey? key, IReadOnlyDictionary<(string, string, string), int> rowIndex, IReadOnlyDictionary<string, int> colIndex, out CellRef cell)
    {
        cell = default;
        if (key is not { } k)
        {
            return false;
        }

        // Both the row and the column must still exist after the rebuild, or the cell is skipped.
        if (!rowIndex.TryGetValue((k.SamplePath, k.AnalyteName, k.QntKey), out var modelRow) || !colIndex.TryGetValue(k.ColumnKey, out var column))
        {
            return false;
        }

        // A negative view row means the model row is not shown in the current view, so that cell
        // is not restored.
        var viewRow = grid.Model.ModelToViewRow(modelRow);
        if (viewRow < 0)
        {
            return false;
        }

        cell = new CellRef(viewRow, column);
        return true;
    }

    /// <summary>
    /// Logical identity of one grid cell. QntKey is part of the row id so a compound's per-quant rows
    /// stay distinct when the grid expands "show all quants" rows.
    /// </summary>
    public readonly record struct CellKey(string SamplePath, string AnalyteName, string QntKey, string ColumnKey);

    /// <summary>
    /// Logical identity of the selection - kind, the cells themselves, and which is current/anchor.
    /// </summary>
    public readonly record struct Snapshot(IReadOnlyList<CellKey> Cells, CellKey? Current, CellKey? Anchor, SelectionKind Kind);

    /// <summary>
    /// Compares each of the three parts of a row identity with OrdinalIgnoreCase.
    /// </summary>
    private sealed class RowIdComparer : IEqualityComparer<(string SamplePath, string AnalyteName, string QntKey)>
    {
        public static readonly RowIdComparer Instance = new();

        public bool Equals((string SamplePath, string AnalyteName, string QntKey) x, (string SamplePath, string AnalyteName, string QntKey) y)
        {
            return System.StringComparer.OrdinalIgnoreCase.Equals(x.SamplePath, y.SamplePath)
                && System.StringComparer.OrdinalIgnoreCase.Equals(x.AnalyteName, y.AnalyteName)
                && System.StringComparer.OrdinalIgnoreCase.Equals(x.QntKey, y.QntKey);
        }

        public int GetHashCode((string SamplePath, string AnalyteName, string QntKey) obj)
        {
            // The hash uses the same case-insensitive comparer as Equals, so tuples that compare
            // equal also hash equally.
            return System.HashCode.Combine(System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.SamplePath), System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.AnalyteName), System.StringComparer.OrdinalIgnoreCase.GetHashCode(obj.QntKey));
        }
    }
}
