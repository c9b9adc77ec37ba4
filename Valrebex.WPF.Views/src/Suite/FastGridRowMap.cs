/*
 * Static helpers that read records and cells from a GridControl and convert between view rows and
 * model rows. Selection state can be saved with CaptureCellSelection and put back with
 * RestoreAfterRebind once the grid's model has changed. The restore trims the saved ranges and
 * cells to the new row and column counts. If nothing survives, it makes a fallback model row
 * current instead. Selected-cell enumeration walks the view-row ranges but reports model rows.
 */
using Fast;
using Fast.Grid;

namespace Valrebex.WPF.Views.Suite;

internal static class FastGridRowMap
{
	/// <summary>
	/// Value and RowRecord are read from the model, and ModelRow is a model index rather than a
	/// view row.
	/// </summary>
	public readonly record struct SelectedCell(object? Value, object? RowRecord, int ModelRow, int Column);

	/// <summary>
	/// Ranges, Current and Anchor are kept in the selection's own view coordinates, as
	/// EnumerateSelectedCells reads them.
	/// </summary>
	public readonly record struct CellSelectionSnapshot(IReadOnlyList<GridRange> Ranges, CellRef Current, CellRef Anchor, SelectionKind Kind);

	public static object? GetCurrentRecord(GridControl grid)
	{
		return grid.CurrentRowItem;
	}

	public static T? GetCurrentRecord<T>(GridControl grid) where T : class
	{
		return grid.CurrentRowItem as T;
	}

	public static object? GetRecordAtViewRow(GridControl grid, int viewRow)
	{
		return grid.GetRowItem(viewRow);
	}

	public static T? GetRecordAtViewRow<T>(GridControl grid, int viewRow) where T : class
	{
		return grid.GetRowItem(viewRow) as T;
	}

	public static IEnumerable<int> EnumerateSelectedModelRows(GridControl grid)
	{
		return grid.SelectedModelRows;
	}

	public static IEnumerable<SelectedCell> EnumerateSelectedCells(GridControl grid)
	{
		Fast.Model.GridModel model = grid.Model;
		// Overlapping ranges would cover the same cell twice, so the set keys on (model row,
		// column) and each cell is yielded once.
		HashSet<(int, int)> seen = new HashSet<(int, int)>();
		foreach (GridRange range in grid.Selection.Ranges)
		{
			for (int viewRow = range.Top; viewRow <= range.Bottom; viewRow++)
			{
				int modelRow = model.ViewToModelRow(viewRow);
				// A view row that maps to a negative model row is skipped, along with every column
				// of it.
				if (modelRow < 0)
				{
					continue;
				}
				object? rowRecord = model.GetRowItem(modelRow);
				for (int col = range.Left; col <= range.Right; col++)
				{
					// Columns outside the model's column count are ignored, as are cells already
					// yielded.
					if (col >= 0 && col < model.ColumnCount && seen.Add((modelRow, col)))
					{
						yield return new SelectedCell(model.GetCellValue(modelRow, col), rowRecord, modelRow, col);
					}
				}
			}
		}
		// The current cell is used only when no range yielded anything, so a bare cursor position
		// still gives one cell.
		if (seen.Count > 0)
		{
			yield break;
		}
		CellRef current = grid.Selection.Current;
		if (current.Row >= 0 && current.Column >= 0)
		{
			int currentModelRow = model.ViewToModelRow(current.Row);
			if (currentModelRow >= 0 && current.Column < model.ColumnCount)
			{
				yield return new SelectedCell(model.GetCellValue(currentModelRow, current.Column), model.GetRowItem(currentModelRow), currentModelRow, current.Column);
			}
		}
	}

	public static CellSelectionSnapshot CaptureCellSelection(GridControl grid)
	{
		// ToArray builds a new array, so the snapshot does not follow later changes to the
		// selection's range collection.
		return new CellSelectionSnapshot(grid.Selection.Ranges.ToArray(), grid.Selection.Current, grid.Selection.Anchor, grid.Selection.Kind);
	}

	public static void RestoreAfterRebind(GridControl grid, CellSelectionSnapshot? snapshot, int fallbackModelRow, int fallbackColumn)
	{
		if (snapshot.HasValue && TryRestoreCellSelection(grid, snapshot.Value))
		{
			return;
		}
		SetCurrentModelRow(grid, fallbackModelRow, fallbackColumn);
	}

	public static bool TryRestoreCellSelection(GridControl grid, CellSelectionSnapshot snapshot)
	{
		// An empty model has nowhere to put a selection, so the caller's fallback row is used.
		if (grid.Model.RowCount <= 0 || grid.Model.ColumnCount <= 0)
		{
			return false;
		}
		List<GridRange> clampedRanges = new List<GridRange>(snapshot.Ranges.Count);
		foreach (GridRange range in snapshot.Ranges)
		{
			if (TryClampRange(range, grid.Model, out var clamped))
			{
				clampedRanges.Add(clamped);
			}
		}
		// If every saved range lay wholly outside the new model, restoring fails and
		// RestoreAfterRebind falls back to SetCurrentModelRow.
		if (clampedRanges.Count == 0)
		{
			return false;
		}
		CellRef current = ClampCell(snapshot.Current, grid.Model);
		CellRef anchor = ClampCell(snapshot.Anchor, grid.Model);
		grid.Selection.Restore(current, anchor, clampedRanges, snapshot.Kind);
		EnsureVisible(grid, current);
		return true;
	}

	private static bool TryClampRange(GridRange range, Fast.Model.GridModel model, out GridRange clamped)
	{
		// A range wholly beyond the model is dropped, and one that overlaps it is trimmed. For
		// example, rows 8..15 on a 10-row model become rows 8..9.
		if (range.Bottom < 0 || range.Right < 0 || range.Top >= model.RowCount || range.Left >= model.ColumnCount)
		{
			clamped = default(GridRange);
			return false;
		}
		clamped = new GridRange(Math.Clamp(range.Top, 0, model.RowCount - 1), Math.Clamp(range.Left, 0, model.ColumnCount - 1), Math.Clamp(range.Bottom, 0, model.RowCount - 1), Math.Clamp(range.Right, 0, model.ColumnCount - 1));
		return true;
	}

	private static CellRef ClampCell(CellRef cell, Fast.Model.GridModel model)
	{
		// Math.Max keeps the upper bound at 0 or more, because Math.Clamp throws when max is below
		// min, as with -1 on an empty model.
		return new CellRef(Math.Clamp(cell.Row, 0, Math.Max(0, model.RowCount - 1)), Math.Clamp(cell.Column, 0, Math.Max(0, model.ColumnCount - 1)));
	}

	public static IEnumerable<T> EnumerateSelectedRecords<T>(GridControl grid) where T : class
	{
		foreach (object item in grid.SelectedRowItems)
		{
			if (item is T typed)
			{
				yield return typed;
			}
		}
	}

	public static void SelectModelRows(GridControl grid, IEnumerable<int> modelRows)
	{
		// Out-of-range model rows are dropped, and the rest are mapped to view rows, deduplicated
		// and sorted. The first row then starts a new selection and the others are added to it.
		List<int> viewRows = modelRows
			.Where(m => m >= 0 && m < grid.Model.RowCount)
			.Select(m => grid.Model.ModelToViewRow(m))
			.Distinct()
			.OrderBy(v => v)
			.ToList();
		// When no given row is valid, the first row is selected if the grid has any rows.
		if (viewRows.Count == 0)
		{
			if (grid.Model.RowCount > 0)
			{
				grid.Selection.SelectRow(0);
			}
			return;
		}
		grid.Selection.SelectRow(viewRows[0]);
		for (int i = 1; i < viewRows.Count; i++)
		{
			grid.Selection.AddRow(viewRows[i]);
		}
	}

	public static void SetCurrentModelRow(GridControl grid, int modelRow, int column = 0)
	{
		// A negative model row leaves the current cell and scroll position unchanged.
		if (modelRow >= 0)
		{
			CellRef viewCell = new CellRef(grid.Model.ModelToViewRow(modelRow), column);
			grid.Selection.SetCurrent(viewCell);
			EnsureVisible(grid, viewCell);
			// Scrolling is repeated at Loaded priority, after pending layout. It runs only if the
			// current cell is still the one set here, so a later move is not scrolled back.
			grid.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, () =>
			{
				CellRef current = grid.Selection.Current;
				if (current.Row == viewCell.Row && current.Column == viewCell.Column)
				{
					EnsureVisible(grid, current);
				}
			});
		}
	}

	private static void EnsureVisible(GridControl grid, CellRef viewCell)
	{
		// Scrolling is attempted only for a non-negative cell in a grid with at least one row and
		// one column.
		if (viewCell.Row >= 0 && viewCell.Column >= 0 && grid.Model.RowCount != 0 && grid.Model.ColumnCount != 0)
		{
			grid.EnsureVisible(viewCell);
		}
	}
}
