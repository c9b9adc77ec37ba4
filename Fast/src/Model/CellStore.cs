/*
 * Stores each cell's CellDef customization under its (row, col) key, in one of two layouts: an
 * optional row-major dense array covering a fixed grid, and a dictionary for any key outside that
 * grid (or for every key once the array is gone). Get, Set, GetOrCreate and Remove use the dense
 * array when the coordinates fall inside its bounds and the dictionary otherwise. Count tracks
 * non-null entries across both layouts. Row and column removal, shifting and reordering first fold
 * the dense array into the dictionary, so after any of them the store stays sparse until
 * EnsureDense is called again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Fast.Model;

/// <summary>
/// Sparse map from (row, col) to the customized <see cref="CellDef"/>.
/// </summary>
public sealed class CellStore : IEnumerable<KeyValuePair<(int Row, int Col), CellDef>>
{
	/// <summary>
	/// Row-major cells for a _denseRows by _denseCols grid; a null slot means the cell has no
	/// customization, and cell (r, c) sits at index r * _denseCols + c.
	/// </summary>
	private CellDef?[]? _dense;
	private int _denseRows;
	private int _denseCols;
	/// <summary>
	/// Created lazily; holds keys outside the dense bounds, or all keys while _dense is null.
	/// </summary>
	private Dictionary<(int Row, int Col), CellDef>? _sparse;

	public int Count { get; private set; }
	/// <summary>
	/// Yields dense entries in row-major order first, then the sparse ones.
	/// </summary>
	public IEnumerable<CellDef> Values
	{
		get
		{
			var dense = _dense;
			if (dense != null)
			{
				foreach (var def in dense)
				{
					if (def != null)
					{
						yield return def;
					}
				}
			}
			var sparse = _sparse;
			if (sparse is { Count: > 0 })
			{
				foreach (var def in sparse.Values)
				{
					yield return def;
				}
			}
		}
	}
	public IEnumerable<(int Row, int Col)> Keys
	{
		get
		{
			foreach (var kv in this)
			{
				yield return kv.Key;
			}
		}
	}

	public void Clear()
	{
		_dense = null;
		_denseRows = _denseCols = 0;
		_sparse = null;
		Count = 0;
	}

	/// <summary>
	/// Switches the store to a row-major dense array sized for the whole grid. Every
	/// cell lookup the renderer/user makes then becomes two array reads instead of a
	/// tuple-keyed dictionary probe; cells customized before the call are discarded.
	/// </summary>
	public void EnsureDense(int rows, int cols)
	{
		rows = Math.Max(0, rows);
		cols = Math.Max(0, cols);
		_sparse = null;
		Count = 0;
		_denseRows = rows;
		_denseCols = cols;
		// A zero dimension leaves no array, so every later access falls through to the dictionary.
		_dense = rows == 0 || cols == 0 ? null : new CellDef[rows * cols];
	}

	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public CellDef? Get(int row, int col)
	{
		var dense = _dense;
		// Casting to uint turns a negative index into a huge value, so one comparison per axis
		// rejects both negative indices and indices past the end.
		if (dense != null && (uint)row < (uint)_denseRows && (uint)col < (uint)_denseCols)
		{
			return dense[row * _denseCols + col];
		}
		var sparse = _sparse;
		return sparse is null ? null : sparse.GetValueOrDefault((row, col));
	}

	public CellDef GetValueOrDefault((int Row, int Col) key) => Get(key.Row, key.Col)!;

	public bool TryGetValue((int Row, int Col) key, out CellDef def)
	{
		var value = Get(key.Row, key.Col);
		if (value is null)
		{
			def = null!;
			return false;
		}
		def = value;
		return true;
	}

	public CellDef GetOrCreate(int row, int col)
	{
		var dense = _dense;
		if (dense != null && (uint)row < (uint)_denseRows && (uint)col < (uint)_denseCols)
		{
			var index = row * _denseCols + col;
			var existing = dense[index];
			if (existing is not null)
			{
				return existing;
			}
			// A new cell is counted once here; later calls for the same coordinates return this
			// same instance.
			dense[index] = existing = new CellDef();
			Count++;
			return existing;
		}
		_sparse ??= new Dictionary<(int Row, int Col), CellDef>();
		if (_sparse.TryGetValue((row, col), out var found))
		{
			return found;
		}
		found = new CellDef();
		_sparse[(row, col)] = found;
		Count++;
		return found;
	}

	public CellDef this[(int Row, int Col) key]
	{
		get => TryGetValue(key, out var def) ? def : throw new KeyNotFoundException();
		set => Set(key.Row, key.Col, value);
	}

	public void Set(int row, int col, CellDef def)
	{
		ArgumentNullException.ThrowIfNull(def);
		var dense = _dense;
		if (dense != null && (uint)row < (uint)_denseRows && (uint)col < (uint)_denseCols)
		{
			var index = row * _denseCols + col;
			// Count rises only when an empty slot is filled; replacing an existing def leaves it
			// unchanged.
			if (dense[index] is null)
			{
				Count++;
			}
			dense[index] = def;
			return;
		}
		_sparse ??= new Dictionary<(int Row, int Col), CellDef>();
		if (_sparse.TryAdd((row, col), def))
		{
			Count++;
		}
		else
		{
			_sparse[(row, col)] = def;
		}
	}

	public bool Remove((int Row, int Col) key)
	{
		var dense = _dense;
		if (dense != null && (uint)key.Row < (uint)_denseRows && (uint)key.Col < (uint)_denseCols)
		{
			var index = key.Row * _denseCols + key.Col;
			if (dense[index] is null)
			{
				return false;
			}
			dense[index] = null;
			Count--;
			return true;
		}
		if (_sparse is null || !_sparse.Remove(key))
		{
			return false;
		}
		Count--;
		return true;
	}

	// Axis mutations below always work in the sparse side store.

	public void RemoveRow(int row)
	{
		// Cells on the removed row are dropped and every cell below it moves up one, so removing
		// row 2 moves (5, 1) to (4, 1) while (1, 1) keeps its key.
		EnsureSparse();
		if (_sparse is null || _sparse.Count == 0)
		{
			return;
		}
		var next = new Dictionary<(int Row, int Col), CellDef>(_sparse.Count);
		foreach (var kv in _sparse)
		{
			if (kv.Key.Row == row)
			{
				continue;
			}
			next[kv.Key.Row > row ? (kv.Key.Row - 1, kv.Key.Col) : kv.Key] = kv.Value;
		}
		ReplaceSparse(next);
	}

	public void RemoveColumn(int col)
	{
		EnsureSparse();
		if (_sparse is null || _sparse.Count == 0)
		{
			return;
		}
		var next = new Dictionary<(int Row, int Col), CellDef>(_sparse.Count);
		foreach (var kv in _sparse)
		{
			if (kv.Key.Col == col)
			{
				continue;
			}
			// Same rule as RemoveRow on the column axis: removing column 3 moves (0, 7) to (0, 6).
			next[kv.Key.Col > col ? (kv.Key.Row, kv.Key.Col - 1) : kv.Key] = kv.Value;
		}
		ReplaceSparse(next);
	}

	public void ShiftRows(int from, int delta)
	{
		if (delta == 0)
		{
			return;
		}
		EnsureSparse();
		// delta may be negative; only cells whose row is at or after from move, by exactly delta.
		ShiftAxis(rowAxis: true, from, delta);
	}

	public void ShiftColumns(int from, int delta)
	{
		if (delta == 0)
		{
			return;
		}
		EnsureSparse();
		ShiftAxis(rowAxis: false, from, delta);
	}

	public void RemapRows(int[] newOrder)
	{
		EnsureSparse();
		if (_sparse is null || _sparse.Count == 0)
		{
			return;
		}
		// newOrder[n] is the previous row shown at new position n, and old is its inverse; with
		// newOrder [2, 0, 1], old becomes [1, 2, 0], so a cell on row 2 moves to row 0.
		var old = Invert(newOrder);
		var count = newOrder.Length;
		var next = new Dictionary<(int Row, int Col), CellDef>(_sparse.Count);
		foreach (var kv in _sparse)
		{
			var (r, c) = kv.Key;
			// Rows outside 0 to newOrder.Length - 1 keep their original key.
			next[r >= 0 && r < count ? (old[r], c) : kv.Key] = kv.Value;
		}
		ReplaceSparse(next);
	}

	public void RemapColumns(int[] newOrder)
	{
		EnsureSparse();
		if (_sparse is null || _sparse.Count == 0)
		{
			return;
		}
		var old = Invert(newOrder);
		var count = newOrder.Length;
		var next = new Dictionary<(int Row, int Col), CellDef>(_sparse.Count);
		foreach (var kv in _sparse)
		{
			var (r, c) = kv.Key;
			next[c >= 0 && c < count ? (r, old[c]) : kv.Key] = kv.Value;
		}
		ReplaceSparse(next);
	}

	public IEnumerator<KeyValuePair<(int Row, int Col), CellDef>> GetEnumerator()
	{
		var dense = _dense;
		if (dense != null)
		{
			var cols = _denseCols;
			var total = dense.Length;
			for (var i = 0; i < total; i++)
			{
				var def = dense[i];
				if (def != null)
				{
					// Coordinates are recovered from the flat index; with 4 columns, index 9 is
					// (2, 1).
					yield return new KeyValuePair<(int Row, int Col), CellDef>((i / cols, i % cols), def);
				}
			}
		}
		var sparse = _sparse;
		if (sparse is { Count: > 0 })
		{
			foreach (var kv in sparse)
			{
				yield return kv;
			}
		}
	}

	IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

	private void ShiftAxis(bool rowAxis, int from, int delta)
	{
		if (_sparse is null || _sparse.Count == 0)
		{
			return;
		}
		var affected = new List<KeyValuePair<(int Row, int Col), CellDef>>(_sparse.Count);
		foreach (var kv in _sparse)
		{
			var index = rowAxis ? kv.Key.Row : kv.Key.Col;
			if (index >= from)
			{
				affected.Add(kv);
			}
		}
		// Process in the direction of travel so a shifted cell never overwrites one
		// that has not been moved yet.
		affected.Sort((a, b) =>
		{
			var ia = rowAxis ? a.Key.Row : a.Key.Col;
			var ib = rowAxis ? b.Key.Row : b.Key.Col;
			return delta <= 0 ? ia.CompareTo(ib) : ib.CompareTo(ia);
		});
		foreach (var kv in affected)
		{
			_sparse.Remove(kv.Key);
			var next = rowAxis
				? (kv.Key.Row + delta, kv.Key.Col)
				: (kv.Key.Row, kv.Key.Col + delta);
			_sparse[next] = kv.Value;
		}
	}

	private void EnsureSparse()
	{
		var dense = _dense;
		if (dense is null)
		{
			_sparse ??= new Dictionary<(int Row, int Col), CellDef>();
			return;
		}
		var cols = _denseCols;
		// The existing dictionary only holds keys outside the dense bounds, so merging the dense
		// cells into it creates no overlaps and leaves Count unchanged.
		var sparse = _sparse ?? new Dictionary<(int Row, int Col), CellDef>(Count);
		for (var i = 0; i < dense.Length; i++)
		{
			var def = dense[i];
			if (def != null)
			{
				sparse[(i / cols, i % cols)] = def;
			}
		}
		_dense = null;
		_denseRows = _denseCols = 0;
		_sparse = sparse;
	}

	private void ReplaceSparse(Dictionary<(int Row, int Col), CellDef> next)
	{
		_sparse = next;
		// Count is taken from the rebuilt dictionary because RemoveRow and RemoveColumn drop
		// entries while rebuilding it.
		Count = next.Count;
	}

	private static int[] Invert(int[] newOrder)
	{
		var old = new int[newOrder.Length];
		for (var n = 0; n < newOrder.Length; n++)
		{
			old[newOrder[n]] = n;
		}
		return old;
	}
}
