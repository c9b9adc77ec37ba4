using System.Collections;

namespace Fast.Model;

/// <summary>High-level describer of a grid – content + config. Knows nothing about visual realisation.</summary>
public sealed class GridModel
{
	readonly Dictionary<string, object> _data = new();
	private readonly SortManager _sortManager;

	public GridModel() { this._sortManager = new SortManager(this); }

	public IReadOnlyDictionary<string, object> Data => this._data;
	public List<ColumnDef> Columns { get; } = new();
	public Dictionary<int, RowDef> Rows { get; } = new();
	public CellStore Cells { get; } = new();
	public List<MergedRange> Merges { get; } = new();
	private Dictionary<(int row, int col), MergedRange>? _mergeAt;
	private bool _mergeIndexDirty = true;
	public int RowCount { get; private set; }
	public int ColumnCount { get; private set; }

	/// <summary>
	/// Number of leading column-header rows (headers go above <c>Columns</c>
	/// data). <c>0</c> hides them; <c>1</c> reproduces the classic single header
	/// row; <c>2+</c> allows grouped multi-line headers.
	/// </summary>
	public int ColumnHeaderRows { get; set; } = 1;

	/// <summary>
	/// Number of leading row-header columns (gutter to the left of <c>Columns</c>
	/// data). <c>0</c> hides them; <c>1</c> is the classic gutter.
	/// </summary>
	public int RowHeaderColumns { get; set; } = 1;

	/// <summary>Optional per header row title-bar height overrides (missing = auto).</summary>
	public Dictionary<int, double> ColumnHeaderRowHeights { get; } = new();

	/// <summary>Optional per header column width overrides for the row-header gutter (missing = auto).</summary>
	public Dictionary<int, double> RowHeaderColumnWidths { get; } = new();

	/// <summary>
	/// Sparse, optional per-cell data for the column-header rows:
	/// <c>(headerRow, column)</c> → text / spans. Absent entries use
	/// <c>Columns[column]</c> (the last header row). Row-header group cells live in <c>RowHeaderCells</c>.
	/// </summary>
	public Dictionary<(int Row, int Col), HeaderCellDef> ColumnHeaderCells { get; } = new();

	/// <summary>
	/// Per-cell data for the row-header gutter (modelRow, <c>headerCol</c>) when
	/// <c>RowHeaderColumns &gt; 1</c>.
	/// </summary>
	public Dictionary<(int Row, int Col), HeaderCellDef> RowHeaderCells { get; } = new();

	public GridConfig Config { get; } = new();

	public event Action? Changed;

	/// <summary>Raised after sort descriptors change (not for underlying data edits).</summary>
	public event Action<IReadOnlyList<SortDescriptor>>? SortChanged;

	/// <summary>Raised after a cell value is edited in place.</summary>
	public event Action<int, int, object?>? CellValueEdited;

	public void RaiseChanged()
	{
		// Lazy indexes are dropped even while notifications are suspended, so lookups made inside
		// a batch see the current columns and data.
		this.InvalidateIndexes();
		if (this._changeSuspendCount > 0)
		{
			return;
		}
		this.Changed?.Invoke();
	}

	public void BeginUpdate() => this._changeSuspendCount++;
	public void EndUpdate()
	{
		// An unmatched EndUpdate is ignored rather than driving the counter negative.
		if (this._changeSuspendCount <= 0) {
			return; }

		if (--this._changeSuspendCount != 0) {
			return; }

		// Cell edits made during the batch are replayed in their original order, once the
		// outermost EndUpdate is reached. The sort is invalidated once for all of them, and a
		// single Changed follows.
		List<(int, int, object?)>? edits = this._deferredCellEdits;
		this._deferredCellEdits = null;
		if (edits is {Count: > 0})
		{
			this.InvalidateSort();
			foreach ((int row, int col, object? value) in edits)
			{
				this.CellValueEdited?.Invoke(row, col, value);
			}
		}

		this.InvalidateIndexes();
		this.Changed?.Invoke();
	}

	int _changeSuspendCount;
	List<(int Row, int Col, object? Value)>? _deferredCellEdits;

	void InvalidateIndexes()
	{
		this._columnKeyIndex = null;
		this._sharedGroups = null;
		this._listElementTypes = null;
	}

	Dictionary<string, int>? _columnKeyIndex;
	/// <summary>
	/// The index is rebuilt on first use after every RaiseChanged or EndUpdate.
	/// </summary>
	internal Dictionary<string, int> ColumnKeyIndex => this._columnKeyIndex ??= this.BuildColumnKeyIndex();
	int[][]? _sharedGroups;
	Dictionary<string, Type?>? _listElementTypes;

	Dictionary<string, int> BuildColumnKeyIndex()
	{
		var index = new Dictionary<string, int>(this.Columns.Count, StringComparer.Ordinal);
		for (int i = 0; i < this.Columns.Count; i++)
		{
			string? key = this.Columns[i].Key;
			// Columns with a null or empty Key are not indexed. On duplicate keys the first column
			// wins, and matching is ordinal and case-sensitive.
			if (key is { Length: > 0 })
			{
				index.TryAdd(key, i);
			}
		}
		return index;
	}

	/// <summary>Merge whose cell set includes <paramref name="row"/>,<paramref name="col"/> (model coords), or null.</summary>
	public MergedRange? GetMergeAt(int row, int col)
	{
		if (this.Merges.Count == 0)
		{
			return null;
		}
		this.EnsureMergeIndex();
		// Cells covered by more than one merge map to whichever merge comes later in Merges.
		return this._mergeAt!.TryGetValue((row, col), out MergedRange m) ? m : null;
	}

	private void InvalidateMergeIndex()
	{
		this._mergeIndexDirty = true;
		this._mergeAt = null;
	}

	private void EnsureMergeIndex()
	{
		// The index is rebuilt lazily, mapping every covered cell to its merge. Cost grows with
		// the total merged area.
		if (!this._mergeIndexDirty && this._mergeAt is not null)
		{
			return;
		}
		var map = new Dictionary<(int, int), MergedRange>();
		foreach (MergedRange range in this.Merges)
		{
			int end = range.Row + range.RowSpan;
			int rightEnd = range.Column + range.ColSpan;
			for (int gr = range.Row; gr < end; gr++)
			{
				for (int gc = range.Column; gc < rightEnd; gc++)
				{
					map[(gr, gc)] = range;
				}
			}
		}
		this._mergeAt = map;
		this._mergeIndexDirty = false;
	}

	/// <summary>Vertical extent of a merge in current view rows (model rows remapped through the sort mapping).</summary>
	public bool TryGetMergeViewRange(MergedRange merge, out GridRange viewRange)
	{
		int left = merge.Column;
		int right = merge.Column + merge.ColSpan - 1;
		// A single-row merge always maps to one view row, so no contiguity check is needed.
		if (merge.RowSpan <= 1)
		{
			int vr = this.ModelToViewRow(merge.Row);
			viewRange = new GridRange(vr, left, vr, right);
			return true;
		}

		// Each spanned model row is mapped to its view row, and the min and max are kept.
		int minView = int.MaxValue, maxView = int.MinValue;
		for (int k = 0; k < merge.RowSpan; k++)
		{
			int mr = merge.Row + k;
			// A merge reaching past RowCount has no view extent.
			if (mr < 0 || mr >= this.RowCount)
			{
				viewRange = default;
				return false;
			}
			int vr = this.ModelToViewRow(mr);
			if (vr < minView)
			{
				minView = vr;
			}

			if (vr > maxView)
			{
				maxView = vr;
			}
		}
		viewRange = new GridRange(minView, left, maxView, right);
		// After sorting the rows must stay contiguous as a rectangle.
		return maxView - minView + 1 == merge.RowSpan;
	}

	/// <summary>Range rendered for the cell at <paramref name="viewRow"/>,<paramref name="col"/> (whole merge, or just that cell).</summary>
	public GridRange GetEffectiveViewRange(int viewRow, int col)
	{
		int mr = this.ViewToModelRow(viewRow);
		// When the merge cannot be placed as a rectangle, only the single cell is rendered for it.
		if (this.GetMergeAt(mr, col) is { } merge && this.TryGetMergeViewRange(merge, out GridRange range))
		{
			return range;
		}
		return new GridRange(viewRow, col, viewRow, col);
	}

	/// <summary>Grow <paramref name="range"/> (view coords) to absorb every merge it touches, transitively.</summary>
	public GridRange ExpandRangeToMerges(GridRange range)
	{
		bool changed = true;
		GridRange r = new(range.Top, range.Left, range.Bottom, range.Right);
		// Absorbing one merge can make the range touch a merge already passed over, so the passes
		// repeat until one makes no growth.
		while (changed)
		{
			changed = false;
			foreach (MergedRange merge in this.Merges)
			{
				if (!this.TryGetMergeViewRange(merge, out GridRange mr))
				{
					continue;
				}
				if (!r.Intersects(mr))
				{
					continue;
				}

				GridRange union = r.Union(mr);
				if (union != r)
				{
					r = union;
					changed = true;
				}
			}
		}
		return r;
	}

	/// <returns>
	/// <c>(topHeaderRow, leftCol, rowSpan, colSpan)</c> when
	/// (<paramref name="headerRow"/>, <paramref name="col"/>) lies inside an authored
	/// multi-line column-header merge; otherwise null. Independent of the data
	/// <c>MergedRange</c> table.
	/// </returns>
	public (int, int, int, int)? GetColumnHeaderMergeAt(int headerRow, int col)
	{
		// A linear scan over all sparse header cells. Single cells are skipped, and the first
		// spanning entry that covers the position is returned.
		foreach (KeyValuePair<(int Row, int Col), HeaderCellDef> kv in this.ColumnHeaderCells)
		{
			HeaderCellDef spec = kv.Value;
			if (spec.RowSpan <= 1 && spec.ColSpan <= 1)
			{
				continue;
			}

			if (headerRow >= kv.Key.Row && headerRow < kv.Key.Row + spec.RowSpan
				&& col >= kv.Key.Col && col < kv.Key.Col + spec.ColSpan)
			{
				return (kv.Key.Row, kv.Key.Col, spec.RowSpan, spec.ColSpan);
			}
		}
		return null;
	}

	/// <summary>
	/// Row-header analogue of <see cref="GetColumnHeaderMergeAt"/>: merges
	/// in the gutter (<c>headerCol</c> indexes into <see cref="RowHeaderColumns"/>).
	/// </summary>
	public (int Row, int Col, int RowSpan, int ColSpan)? GetRowHeaderMergeAt(int row, int headerCol)
	{
		foreach (KeyValuePair<(int Row, int Col), HeaderCellDef> kv in this.RowHeaderCells)
		{
			HeaderCellDef spec = kv.Value;
			if (spec.RowSpan <= 1 && spec.ColSpan <= 1)
			{
				continue;
			}

			if (row >= kv.Key.Row && row < kv.Key.Row + spec.RowSpan
				&& headerCol >= kv.Key.Col && headerCol < kv.Key.Col + spec.ColSpan)
			{
				return (kv.Key.Row, kv.Key.Col, spec.RowSpan, spec.ColSpan);
			}
		}
		return null;
	}

	/// <summary>
	/// Text for the column-header cell at (<paramref name="headerRow"/>, <paramref name="col"/>).
	/// Sparse <see cref="ColumnHeaderCells"/> win; otherwise the last header row uses
	/// <c>Columns[col]</c>; other rows default to empty.
	/// </summary>
	public string GetColumnHeaderText(int headerRow, int col)
	{
		// A sparse entry with null Text falls through to the defaults below, so a header cell can
		// carry spans without text.
		if (this.ColumnHeaderCells.TryGetValue((headerRow, col), out HeaderCellDef spec) && spec.Text is not null)
		{
			return spec.Text;
		}

		// Only the last header row falls back to the column definition. Its order is GridHeader,
		// then Key, then the spreadsheet letter name.
		if (headerRow == this.ColumnHeaderRows - 1)
		{
			var column = this.GetColumn(col);
			return column?.GridHeader ?? column?.Key ?? ColumnIndexToLetters(col);
		}
		return string.Empty;
	}

	/// <summary>Text for the row-header gutter cell at (<paramref name="row"/>, <paramref name="headerCol"/>).</summary>
	public string GetRowHeaderText(int row, int headerCol)
	{
		if (this.RowHeaderCells.TryGetValue((row, headerCol), out HeaderCellDef spec) && spec.Text is not null)
		{
			return spec.Text;
		}

		return this.GetRow(row)?.HeaderText ?? string.Empty;
	}

	/// <summary>
	/// Whether the final gutter column auto-numbers this model row, which happens when
	/// <see cref="GridConfig.ShowRowHeaderNumbers"/> is on, no column shows row numbers
	/// and the cell has no explicit text.
	/// </summary>
	public bool IsRowHeaderNumberCell(int headerCol, int modelRow)
	{
		// A column of RowNumber values replaces the gutter numbers, so the grid never shows two
		// numbering columns.
		if (!this.Config.ShowRowHeaderNumbers || this.RowHeaderColumns == 0 || this.HasRowNumberColumn())
		{
			return false;
		}

		// Only the innermost gutter column, next to the data, is numbered.
		if (headerCol != this.RowHeaderColumns - 1)
		{
			return false;
		}

		// Explicit sparse / row-model text wins over auto numbering.
		if (this.RowHeaderCells.TryGetValue((modelRow, headerCol), out HeaderCellDef spec) && spec.Text is not null)
		{
			return false;
		}

		// Numbering applies only when the row definition has no HeaderText either.
		return this.GetRow(modelRow)?.HeaderText is null;
	}

	public string FormatRowHeaderNumber(int viewRow) => RowNumber.FormatDisplay(viewRow, this.Config.RowHeaderNumberStart);

	/// <summary>
	/// Whether any column carries <see cref="RowNumber"/> content (which suppresses the
	/// separate auto-numbered gutter to avoid two row-number columns).
	/// </summary>
	public bool HasRowNumberColumn()
	{
		for (int c = 0; c < this.Columns.Count; c++)
		{
			if (this.Columns[c].ValueType == typeof(RowNumber))
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// FixedRows is clamped to 0..RowCount, so a setting larger than the current data never freezes
	/// rows that do not exist.
	/// </summary>
	public int EffectiveFixedRows => Math.Clamp(this.Config.FixedRows, 0, this.RowCount);
	public int EffectiveFixedColumns => Math.Clamp(this.Config.FixedColumns, 0, this.ColumnCount);

	public static string ColumnIndexToLetters(int index)
	{
		string result = string.Empty;
		// Bijective base-26 with no zero digit. 0 → "A", 25 → "Z", 26 → "AA", 701 → "ZZ". A
		// negative index gives an empty string.
		index++;
		while (index > 0)
		{
			index--;
			result = (char) ('A' + index % 26) + result;
			index /= 26;
		}
		return result;
	}

	// ---------------------- sorting (delegates to SortManager) ----------------------

	/// <summary>Map a view (display) row index to the underlying model row index.</summary>
	public int ViewToModelRow(int viewRow) => this._sortManager.ViewToModel(viewRow);

	/// <summary>Map a model row index to the current view row index.</summary>
	public int ModelToViewRow(int modelRow) => this._sortManager.ModelToView(modelRow);

	private void InvalidateSort() => this._sortManager.Invalidate();

	public IReadOnlyList<SortDescriptor> SortDescriptors => this._sortManager.Descriptors;

	/// <summary>Replace the entire sort stack. Fires <see cref="SortChanged"/> and <see cref="Changed"/>.</summary>
	public void SetSort(IEnumerable<SortDescriptor> descriptors)
	{
		this._sortManager.Set(descriptors);
		this.SortChanged?.Invoke(this.SortDescriptors);
		this.RaiseChanged();
	}

	/// <summary>
	/// Toggle a column's sort (no-op when <see cref="GridConfig.AllowSort"/> is off).
	/// <paramref name="append"/>=true adds to the stack; false makes it a single-column sort.
	/// </summary>
	public void ToggleSort(int columnIndex, bool append)
	{
		if (!this.Config.AllowSort)
		{
			return;
		}

		this._sortManager.Toggle(columnIndex, append);
		this.SortChanged?.Invoke(this.SortDescriptors);
		this.RaiseChanged();
	}

	/// <summary>Returns the (priority, descriptor) for a given column, or null when not sorted on it.</summary>
	public (int Priority, SortDescriptor Descriptor)? GetSortInfo(int columnIndex)
		=> this._sortManager.GetSortInfo(columnIndex);

	public void SetDimensions(int rows, int columns)
	{
		this.RowCount = Math.Max(0, rows);
		this.ColumnCount = Math.Max(0, columns);
		// Columns is padded or trimmed to exactly ColumnCount. Row definitions and cells beyond
		// the new size are left in place.
		while (this.Columns.Count < this.ColumnCount)
		{
			this.Columns.Add(new ColumnDef());
		}

		if (this.Columns.Count > this.ColumnCount)
		{
			this.Columns.RemoveRange(this.ColumnCount, this.Columns.Count - this.ColumnCount);
		}

		this.InvalidateSort();
		this.RaiseChanged();
	}

	/// <summary>
	/// Hard structural reset for reused models.
	/// Clears <see cref="Columns"/>, <see cref="Cells"/>, column-header cells, and
	/// merges, then sets the dimensions and fills the cell store densely.
	/// </summary>
	public void ResetColumnStructure(int rows, int columns)
	{
		this.BeginUpdate();
		try
		{
			this.Columns.Clear();
			// Row definitions and row-header cells are not cleared by this reset.
			this.Cells.Clear();
			this.ColumnHeaderCells.Clear();
			this.Merges.Clear();
			this.InvalidateMergeIndex();
			this.SetDimensions(rows, columns);
			// The update scope makes the whole reset raise one Changed instead of one per step.
			this.Cells.EnsureDense(rows, columns);
		}
		finally
		{
			this.EndUpdate();
		}
	}

	public void SetData(IDictionary<string, object?> data)
	{
		this._data.Clear();
		foreach (KeyValuePair<string, object?> kvp in data)
		{
			// Null values are stored as they are, and readers treat them as absent or non-list.
			this._data[kvp.Key] = kvp.Value!;
		}

		this.InvalidateSort();
		this.RaiseChanged();
	}

	public void SetDataEntry(string key, object? value)
	{
		this._data[key] = value!;
		this.InvalidateSort();
		this.RaiseChanged();
	}

	public ColumnDef GetOrCreateColumn(int index)
	{
		while (this.Columns.Count <= index)
		{
			this.Columns.Add(new ColumnDef());
		}

		if (index >= this.ColumnCount)
		{
			// GetOrCreateColumn, GetOrCreateRow and GetOrCreateCell grow the counts silently. No
			// Changed is raised by them.
			this.ColumnCount = index + 1;
		}
		return this.Columns[index];
	}

	public RowDef GetOrCreateRow(int index)
	{
		if (index >= this.RowCount)
		{
			this.RowCount = index + 1;
		}
		if (!this.Rows.TryGetValue(index, out RowDef? row))
		{
			this.Rows[index] = row = new RowDef();
		}
		return row;
	}

	public CellDef GetOrCreateCell(int row, int col)
	{
		if (row >= this.RowCount) {
			this.RowCount = row + 1; }

		if (col >= this.ColumnCount)
		{
			this.GetOrCreateColumn(col);
		}
		return this.Cells.GetOrCreate(row, col);
	}

	public int FindColumnIndex(string? key)
	{
		if (string.IsNullOrEmpty(key))
		{
			return -1;
		}
		// Lookup against a lazily-built index, rebuilt after every change notification.
		return this.ColumnKeyIndex.TryGetValue(key, out int index) ? index : -1;
	}

	public void AddMerge(int row, int col, int rowSpan, int colSpan)
	{
		// A 1×1 span is no merge and is ignored. A zero or negative span on one axis is stored as
		// 1 when the other axis spans.
		if (rowSpan <= 1 && colSpan <= 1)
		{
			return;
		}
		this.Merges.Add(new MergedRange(row, col, Math.Max(1, rowSpan), Math.Max(1, colSpan)));
		this.InvalidateMergeIndex();
		if (row + rowSpan > this.RowCount)
		{
			this.RowCount = row + rowSpan;
		}
		if (col + colSpan > this.ColumnCount)
		{
			this.SetColumnCountAtLeast(col + colSpan);
		}
		this.InvalidateSort();
		this.RaiseChanged();
	}

	private void SetColumnCountAtLeast(int count)
	{
		while (this.Columns.Count < count)
		{
			this.Columns.Add(new ColumnDef());
		}
		if (this.ColumnCount < count)
		{
			this.ColumnCount = count;
		}
	}

	// ---------------------- structural mutation ----------------------

	/// <summary>
	/// Inserts an empty row at <paramref name="index"/>: every row at
	/// <c>index..</c> shifts down one (rows, cells, row-header cells, merges); the
	/// inserted row has no entry. Merges spanning the position grow by one.
	/// </summary>
	public void InsertRow(int index)
	{
		this.RowCount++;
		ShiftKeys(this.Rows, index, +1);
		this.Cells.ShiftRows(index, +1);
		this.ShiftHeaderRows(index, +1);
		for (int i = 0; i < this.Merges.Count; i++)
		{
			MergedRange m = this.Merges[i];
			// A merge starting at the inserted index moves down whole. Only merges starting above
			// and reaching into the index grow.
			if (m.Row >= index)
			{
				this.Merges[i] = m with { Row = m.Row + 1 };
			}
			else if (m.Row + m.RowSpan > index)
			{
				this.Merges[i] = m with { RowSpan = m.RowSpan + 1 };
			}
		}
		this.InvalidateMergeIndex();
		this.InvalidateSort();
		this.RaiseChanged();
	}

	/// <summary>
	/// Deletes row <paramref name="index"/> (and any cell content on it); rows after
	/// shift up by one. Single-row merges on it are removed, merges spanning it shrink
	/// by one, merges below shift up.
	/// </summary>
	public void DeleteRow(int index)
	{
		if (this.RowCount == 0)
		{
			return;
		}

		// The index itself is not checked here. Row definitions at the index are dropped, and
		// later ones shift up.
		this.RowCount--;
		this.Rows.Remove(index);
		ShiftKeys(this.Rows, index + 1, -1);
		this.Cells.RemoveRow(index);
		this.ShiftHeaderRows(index + 1, -1);
		// The loop walks backwards so that RemoveAt does not skip the next merge.
		for (int i = this.Merges.Count - 1; i >= 0; i--)
		{
			MergedRange m = this.Merges[i];
			if (m.Row > index)
			{
				this.Merges[i] = m with { Row = m.Row - 1 };
			}
			else if (m.Row + m.RowSpan > index)
			{
				if (m.RowSpan <= 1)
				{
					this.Merges.RemoveAt(i);
				}
				else
				{
					this.Merges[i] = m with { RowSpan = m.RowSpan - 1 };
				}
			}
		}
		this.InvalidateMergeIndex();
		this.InvalidateSort();
		this.RaiseChanged();
	}

	/// <summary>
	/// Moves model rows to just above <paramref name="insertBeforeModelRow"/> using Excel
	/// row-move semantics: non-selected rows close the gap, then the selected block is
	/// inserted as a contiguous block. Row count is unchanged and nothing is added or
	/// removed (unlike insert/delete). Returns the model indices of the moved block after
	/// the move (empty on no-op).
	/// </summary>
	public IReadOnlyList<int> MoveRows(IEnumerable<int> modelRows, int insertBeforeModelRow)
	{
		int n = this.RowCount;
		if (n <= 1)
		{
			return Array.Empty<int>();
		}

		int[] moving = modelRows.Where(r => r >= 0 && r < n).Distinct().OrderBy(r => r).ToArray();
		if (moving.Length == 0 || moving.Length == n)
		{
			return Array.Empty<int>();
		}

		int insertBefore = Math.Clamp(insertBeforeModelRow, 0, n);
		// The drop point lies inside or right after an already contiguous selection, so the order
		// would not change.
		if (insertBefore >= moving[0] && insertBefore <= moving[^1] + 1 && moving[^1] - moving[0] + 1 == moving.Length)
		{
			return Array.Empty<int>(); // contiguous block, no net move
		}

		var movingSet = new HashSet<int>(moving);
		var rest = new List<int>(n - moving.Length);
		for (int r = 0; r < n; r++)
			if (!movingSet.Contains(r))
			{
				rest.Add(r);
			}

		// Moving rows that sit before the drop point are no longer in rest, so the position is
		// counted in rest coordinates. Example: n = 5, moving {1,3}, insertBefore 4. rest =
		// [0,2,4] and insertAt = 4 - 2 = 2, giving newOrder [0,2,1,3,4], and the method returns
		// [2,3].
		int insertAt = insertBefore - moving.Count(r => r < insertBefore);
		insertAt = Math.Clamp(insertAt, 0, rest.Count);

		// newOrder maps each new index to the old index that now sits there. The remap helpers
		// invert it into oldToNew.
		var newOrder = new int[n];
		int pos = 0;
		for (int i = 0; i < insertAt; i++)
		{
			newOrder[pos++] = rest[i];
		}

		int absStart = pos;
		foreach (int r in moving)
		{
			newOrder[pos++] = r;
		}

		for (int i = insertAt; i < rest.Count; i++)
		{
			newOrder[pos++] = rest[i];
		}

		// A move can still reproduce the original order even when the contiguous check above does
		// not catch it. Nothing is touched and no change is raised in that case.
		bool identity = true;
		for (int old = 0; old < n; old++)
		{
			if (newOrder[old] != old)
			{
				identity = false;
				break;
			}
		}
		if (identity)
		{
			return Array.Empty<int>();
		}

		// All remaps run under one update scope, so listeners see a single Changed once everything
		// is consistent.
		this.BeginUpdate();
		try
		{
			// Only list entries whose length equals RowCount are treated as row-aligned and
			// permuted. Lists of any other length and non-list entries keep their order.
			foreach (string? key in this._data.Keys.ToList())
			{
				if (this._data[key] is IList list && list.Count == n)
				{
					ApplyListPermutation(list, newOrder);
				}
			}

			RemapRowKeyed(this.Rows, newOrder);
			this.Cells.RemapRows(newOrder);
			RemapRowHeaderCells(this.RowHeaderCells, newOrder);
			this.RemapMerges(newOrder);
			this.InvalidateSort();
		}
		finally
		{
			this.EndUpdate();
		}
		// The moved block always ends up contiguous, starting at absStart in the new order.
		return Enumerable.Range(absStart, moving.Length).ToArray();
	}

	/// <summary>
	/// Moves columns to just before <paramref name="insertBeforeCol"/> using Excel
	/// column-move semantics (same contract as <see cref="MoveRows"/>).
	/// </summary>
	public IReadOnlyList<int> MoveColumns(IEnumerable<int> columns, int insertBeforeCol)
	{
		int n = this.ColumnCount;
		if (n <= 1)
		{
			return Array.Empty<int>();
		}

		int[] moving = columns.Where(c => c >= 0 && c < n).Distinct().OrderBy(c => c).ToArray();
		if (moving.Length == 0 || moving.Length == n)
		{
			return Array.Empty<int>();
		}

		int insertBefore = Math.Clamp(insertBeforeCol, 0, n);
		if (insertBefore >= moving[0] && insertBefore <= moving[^1] + 1 && moving[^1] - moving[0] + 1 == moving.Length)
		{
			return Array.Empty<int>();
		}

		var movingSet = new HashSet<int>(moving);
		var rest = new List<int>(n - moving.Length);
		for (int c = 0; c < n; c++)
			if (!movingSet.Contains(c))
			{
				rest.Add(c);
			}

		int insertAt = insertBefore - moving.Count(c => c < insertBefore);
		insertAt = Math.Clamp(insertAt, 0, rest.Count);

		var newOrder = new int[n];
		int pos = 0;
		for (int i = 0; i < insertAt; i++)
		{
			newOrder[pos++] = rest[i];
		}

		int absStart = pos;
		foreach (int c in moving)
		{
			newOrder[pos++] = c;
		}

		for (int i = insertAt; i < rest.Count; i++)
		{
			newOrder[pos++] = rest[i];
		}

		bool identity = true;
		for (int old = 0; old < n; old++)
		{
			if (newOrder[old] != old)
			{
				identity = false;
				break;
			}
		}
		if (identity)
		{
			return Array.Empty<int>();
		}

		this.BeginUpdate();
		try
		{
			List<ColumnDef> oldCols = this.Columns.ToList();
			// Columns can hold fewer entries than ColumnCount. Padding first makes every index
			// below n assignable, and slots without an old definition get a fresh ColumnDef.
			while (this.Columns.Count < n)
			{
				this.Columns.Add(new ColumnDef());
			}

			for (int newCol = 0; newCol < n; newCol++)
			{
				this.Columns[newCol] = newCol < oldCols.Count && newOrder[newCol] < oldCols.Count
					? oldCols[newOrder[newCol]]
					: new ColumnDef();
			}

			if (this.Columns.Count > n)
			{
				this.Columns.RemoveRange(n, this.Columns.Count - n);
			}

			this.Cells.RemapColumns(newOrder);
			RemapColumnHeaderCells(this.ColumnHeaderCells, newOrder);
			this.RemapMergesByColumn(newOrder);
			// Sort keys follow their columns to the new positions, and descriptors pointing
			// outside 0..n-1 are dropped. The manager is set directly here, so SortChanged is not
			// raised.
			this.RemapSortDescriptors(newOrder);
			this.InvalidateSort();
		}
		finally
		{
			this.EndUpdate();
		}
		return Enumerable.Range(absStart, moving.Length).ToArray();
	}

	private static void ApplyListPermutation(IList list, int[] newOrder)
	{
		// All items are read into a snapshot before any write, because newOrder indexes the list's
		// old positions.
		var items = new object?[newOrder.Length];
		for (int i = 0; i < newOrder.Length; i++)
		{
			items[i] = list[newOrder[i]];
		}

		// Fixed-size lists such as arrays cannot be cleared, so their slots are overwritten in
		// place. Other lists are cleared and refilled.
		if (list.IsFixedSize)
		{
			for (int i = 0; i < items.Length; i++)
			{
				list[i] = items[i];
			}
		}
		else
		{
			list.Clear();
			foreach (object? item in items)
			{
				list.Add(item);
			}
		}
	}

	private static void RemapColumnHeaderCells(Dictionary<(int Row, int Col), HeaderCellDef> cells, int[] newOrder)
	{
		if (cells.Count == 0)
		{
			return;
		}

		int n = newOrder.Length;
		var oldToNew = new int[n];
		for (int newCol = 0; newCol < n; newCol++)
		{
			oldToNew[newOrder[newCol]] = newCol;
		}

		var moved = new Dictionary<(int Row, int Col), HeaderCellDef>(cells.Count);
		foreach ((var key, HeaderCellDef value) in cells)
		{
			if (key.Col >= 0 && key.Col < n)
			{
				moved[(key.Row, oldToNew[key.Col])] = value;
			}
			else
			{
				moved[key] = value;
			}
		}

		cells.Clear();
		foreach (KeyValuePair<(int Row, int Col), HeaderCellDef> kv in moved)
		{
			cells[kv.Key] = kv.Value;
		}
	}

	private void RemapMergesByColumn(int[] newOrder)
	{
		if (this.Merges.Count == 0)
		{
			return;
		}

		int n = newOrder.Length;
		var oldToNew = new int[n];
		for (int newCol = 0; newCol < n; newCol++)
		{
			oldToNew[newOrder[newCol]] = newCol;
		}

		for (int i = 0; i < this.Merges.Count; i++)
		{
			MergedRange m = this.Merges[i];
			if (m.Column < 0 || m.Column >= n)
			{
				continue;
			}

			if (m.ColSpan <= 1)
			{
				this.Merges[i] = m with { Column = oldToNew[m.Column] };
				continue;
			}

			// Spanned columns may become non-contiguous after a move crosses the merge;
			// keep the leading contiguous run.
			int[] mapped = Enumerable.Range(m.Column, m.ColSpan)
				.Where(c => c < n)
				.Select(c => oldToNew[c])
				.OrderBy(c => c)
				.ToArray();
			if (mapped.Length == 0)
			{
				continue;
			}

			int start = mapped[0];
			int span = 1;
			for (int k = 1; k < mapped.Length; k++)
			{
				if (mapped[k] != start + span)
				{
					break;
				}

				span++;
			}

			this.Merges[i] = m with { Column = start, ColSpan = span };
		}
		this.InvalidateMergeIndex();
	}

	private void RemapSortDescriptors(int[] newOrder)
	{
		if (this.SortDescriptors.Count == 0)
		{
			return;
		}

		int n = newOrder.Length;
		var oldToNew = new int[n];
		for (int newCol = 0; newCol < n; newCol++)
		{
			oldToNew[newOrder[newCol]] = newCol;
		}

		var mapped = new List<SortDescriptor>();
		foreach (SortDescriptor sd in this.SortDescriptors)
		{
			if (sd.ColumnIndex >= 0 && sd.ColumnIndex < n)
			{
				mapped.Add(sd with { ColumnIndex = oldToNew[sd.ColumnIndex] });
			}
		}

		this._sortManager.Set(mapped);
	}

	private static void RemapRowKeyed<T>(Dictionary<int, T> dict, int[] newOrder)
	{
		if (dict.Count == 0)
		{
			return;
		}

		int n = newOrder.Length;
		var oldToNew = new int[n];
		for (int newRow = 0; newRow < n; newRow++)
		{
			oldToNew[newOrder[newRow]] = newRow;
		}

		// The result is built in a new dictionary and copied back. Re-keying in place would
		// overwrite entries whose new key matches another entry's old key. Keys outside 0..n-1 are
		// kept unchanged.
		var moved = new Dictionary<int, T>(dict.Count);
		foreach ((int key, T value) in dict)
		{
			if (key >= 0 && key < n)
			{
				moved[oldToNew[key]] = value;
			}
			else
			{
				moved[key] = value;
			}
		}

		dict.Clear();
		foreach (KeyValuePair<int, T> kv in moved)
		{
			dict[kv.Key] = kv.Value;
		}
	}

	private static void RemapRowHeaderCells(Dictionary<(int Row, int Col), HeaderCellDef> cells, int[] newOrder)
	{
		if (cells.Count == 0)
		{
			return;
		}

		int n = newOrder.Length;
		var oldToNew = new int[n];
		for (int newRow = 0; newRow < n; newRow++)
		{
			oldToNew[newOrder[newRow]] = newRow;
		}

		var moved = new Dictionary<(int Row, int Col), HeaderCellDef>(cells.Count);
		foreach ((var key, HeaderCellDef value) in cells)
		{
			if (key.Row >= 0 && key.Row < n)
			{
				moved[(oldToNew[key.Row], key.Col)] = value;
			}
			else
			{
				moved[key] = value;
			}
		}

		cells.Clear();
		foreach (KeyValuePair<(int Row, int Col), HeaderCellDef> kv in moved)
		{
			cells[kv.Key] = kv.Value;
		}
	}

	private void RemapMerges(int[] newOrder)
	{
		if (this.Merges.Count == 0)
		{
			return;
		}

		int n = newOrder.Length;
		var oldToNew = new int[n];
		for (int newRow = 0; newRow < n; newRow++)
		{
			oldToNew[newOrder[newRow]] = newRow;
		}

		for (int i = 0; i < this.Merges.Count; i++)
		{
			MergedRange m = this.Merges[i];
			// Merges anchored outside the current row range are left as they are.
			if (m.Row < 0 || m.Row >= n)
			{
				continue;
			}

			if (m.RowSpan <= 1)
			{
				this.Merges[i] = m with { Row = oldToNew[m.Row] };
				continue;
			}

			// A merge's rows can end up scattered by the move. Only the run starting at the
			// smallest new index is kept. Example: old rows 2..4 mapped to {1,3,4} gives Row 1,
			// RowSpan 1.
			int[] mapped = Enumerable.Range(m.Row, m.RowSpan)
				.Where(r => r < n)
				.Select(r => oldToNew[r])
				.OrderBy(r => r)
				.ToArray();
			if (mapped.Length == 0)
			{
				continue;
			}

			int start = mapped[0];
			int span = 1;
			for (int k = 1; k < mapped.Length; k++)
			{
				if (mapped[k] != start + span)
				{
					break;
				}

				span++;
			}

			this.Merges[i] = m with { Row = start, RowSpan = span };
		}
		this.InvalidateMergeIndex();
	}

	/// <summary>
	/// Inserts an empty column at <paramref name="index"/>: every column at
	/// <c>index..</c> shifts right one (cells, header cells, merges); the new column
	/// gets a fresh <see cref="ColumnDef"/> and merges spanning the position grow by one.
	/// </summary>
	public void InsertColumn(int index)
	{
		// An index past the end appends the new definition instead of throwing.
		this.Columns.Insert(Math.Min(index, this.Columns.Count), new ColumnDef());
		this.ColumnCount++;
		this.Cells.ShiftColumns(index, +1);
		this.ShiftHeaderColumnKeys(index, +1);
		for (int i = 0; i < this.Merges.Count; i++)
		{
			MergedRange m = this.Merges[i];
			if (m.Column >= index)
			{
				this.Merges[i] = m with { Column = m.Column + 1 };
			}
			else if (m.Column + m.ColSpan > index)
			{
				this.Merges[i] = m with { ColSpan = m.ColSpan + 1 };
			}
		}
		this.InvalidateMergeIndex();
		this.InvalidateSort();
		this.RaiseChanged();
	}

	/// <summary>
	/// Deletes column <paramref name="index"/> (its cell content and its
	/// <see cref="ColumnDef"/>); columns after shift left by one. Single-column merges
	/// on it are removed, spanning merges shrink by one, merges to the right shift.
	/// </summary>
	public void DeleteColumn(int index)
	{
		if (this.ColumnCount == 0)
		{
			return;
		}

		// Columns can be shorter than ColumnCount, so the definition is removed only when it
		// exists.
		if (index < this.Columns.Count)
		{
			this.Columns.RemoveAt(index);
		}
		this.ColumnCount--;
		this.Cells.RemoveColumn(index);
		this.ShiftHeaderColumnKeys(index + 1, -1);
		for (int i = this.Merges.Count - 1; i >= 0; i--)
		{
			MergedRange m = this.Merges[i];
			if (m.Column > index)
			{
				this.Merges[i] = m with { Column = m.Column - 1 };
			}
			else if (m.Column + m.ColSpan > index)
			{
				if (m.ColSpan <= 1)
				{
					this.Merges.RemoveAt(i);
				}
				else
				{
					this.Merges[i] = m with { ColSpan = m.ColSpan - 1 };
				}
			}
		}
		this.InvalidateMergeIndex();
		this.InvalidateSort();
		this.RaiseChanged();
	}

	private static void ShiftKeys<T>(Dictionary<int, T> dict, int from, int delta)
	{
		if (dict.Count == 0 || delta == 0) {
			return; }

		var entriesToMove = new List<KeyValuePair<int, T>>(dict.Count);
		foreach (KeyValuePair<int, T> pair in dict)
		{
			if (pair.Key >= from) {
				entriesToMove.Add(pair); }
		}
		// Entries are re-keyed in an order that never lands on a key still waiting to move.
		// Growing keys go highest first and shrinking keys go lowest first. With keys {3,4} and
		// delta +1, moving 4→5 before 3→4 keeps 4's value from being overwritten.
		entriesToMove.Sort((a, b) => delta > 0 ? b.Key.CompareTo(a.Key) : a.Key.CompareTo(b.Key));
		foreach (KeyValuePair<int, T> pair in entriesToMove)
		{
			dict.Remove(pair.Key);
			dict[pair.Key + delta] = pair.Value;
		}
	}

	/// <summary>
	/// Shift row-header cells on a row insert / delete at model <paramref name="from"/>;
	/// on delete, cells of the deleted row are dropped first.
	/// </summary>
	private void ShiftHeaderRows(int from, int delta)
	{
		if (delta < 0)
		{
			// On delete the caller passes from = index + 1 and delta = -1, so this is the deleted
			// row. Its cells are dropped before the shift so that later rows move onto an empty
			// slot.
			int deletedRow = from + delta;
			var doomed = new List<(int Row, int Col)>();
			foreach ((int row, int col) in this.RowHeaderCells.Keys)
			{
				if (row == deletedRow)
				{
					doomed.Add((row, col));
				}
			}
			foreach ((int row, int col) in doomed)
			{
				this.RowHeaderCells.Remove((row, col));
			}
		}
		ShiftKeyed(this.RowHeaderCells, from, delta, static k => k.Row, static (k, d) => (k.Row + d, k.Col));
	}

	/// <summary>Shift column-header cells, drop deleted-column cells (column insert / delete).</summary>
	private void ShiftHeaderColumnKeys(int from, int delta)
	{
		if (delta < 0)
		{
			// On delete the caller passes from = index + 1 and delta = -1, so this is the deleted
			// column. Its header cells are removed before later columns shift onto that index.
			int deletedCol = from + delta;
			var doomed = new List<(int Row, int Col)>();
			foreach ((int row, int col) in this.ColumnHeaderCells.Keys)
			{
				if (col == deletedCol)
				{
					doomed.Add((row, col));
				}
			}
			foreach ((int row, int col) in doomed)
			{
				this.ColumnHeaderCells.Remove((row, col));
			}
		}
		ShiftKeyed(this.ColumnHeaderCells, from, delta, static k => k.Col, static (k, d) => (k.Row, k.Col + d));
	}

	private static void ShiftKeyed<TKey, TValue>(
		Dictionary<TKey, TValue> dict,
		int from,
		int delta,
		Func<TKey, int> axis,
		Func<TKey, int, TKey> shift)
		where TKey : notnull
	{
		if (dict.Count == 0 || delta == 0)
		{
			return;
		}

		var moving = new List<KeyValuePair<TKey, TValue>>(dict.Count);
		foreach (KeyValuePair<TKey, TValue> pair in dict)
		{
			if (axis(pair.Key) >= from)
			{
				moving.Add(pair);
			}
		}

		// Same collision-avoiding order as ShiftKeys: descending on the shifted axis for a
		// positive delta, ascending for a negative one.
		moving.Sort((a, b) =>
		{
			int ia = axis(a.Key);
			int ib = axis(b.Key);
			return delta > 0 ? ib.CompareTo(ia) : ia.CompareTo(ib);
		});

		foreach (KeyValuePair<TKey, TValue> pair in moving)
		{
			dict.Remove(pair.Key);
			dict[shift(pair.Key, delta)] = pair.Value;
		}
	}

	public CellDef? GetCell(int row, int col) => this.Cells.Get(row, col);
	public ColumnDef? GetColumn(int col) => col < 0 || col >= this.Columns.Count ? null : this.Columns[col];
	public RowDef? GetRow(int row) => this.Rows.GetValueOrDefault(row);

	/// <summary>Resolve the binding that applies to (row, col), taking the most specific source.</summary>
	public CellBinding? ResolveBinding(int row, int col) => this.ResolveBinding(row, col, this.GetCell(row, col));

	// Cell binding wins, then the column's, then the row's; the winning level replaces
	// the others wholesale (no field-by-field merge). An unindexed column or row binding
	// over a list value is indexed by the row or column respectively.
	CellBinding? ResolveBinding(int row, int col, CellDef? cell)
	{
		CellBinding? cellBinding = cell?.Binding;
		if (cellBinding is not null)
		{
			return cellBinding;
		}

		CellBinding? columnBinding = this.GetColumn(col)?.Binding;
		if (columnBinding is not null)
		{
			// An unindexed column binding over a list reads element [row]. An unindexed row
			// binding reads element [col] instead.
			return columnBinding.Index is null && this.Data.GetValueOrDefault(columnBinding.DataKey) is IList
				? columnBinding.WithIndex(row)
				: columnBinding;
		}

		CellBinding? rowBinding = this.GetRow(row)?.Binding;
		if (rowBinding is not null)
		{
			return rowBinding.Index is null && this.Data.GetValueOrDefault(rowBinding.DataKey) is IList
				? rowBinding.WithIndex(col)
				: rowBinding;
		}

		return null;
	}

	/// <summary>Value, type, and style for the painter (model coordinates).</summary>
	public CellLook Look(int row, int col)
	{
		ColumnDef? column = this.GetColumn(col);
		// RowNumber columns ignore cells, bindings and data. The painter formats the number from
		// the view row, and RowNumberStart defaults to 1.
		if (column?.ValueType == typeof(RowNumber))
		{
			return new CellLook(
				new RowNumber(column.RowNumberStart ?? 1),
				typeof(RowNumber),
				this.GetCellStyle(row, col),
				column.SourceList);
		}

		CellDef? cell = this.GetCell(row, col);
		CellBinding? binding = this.ResolveBinding(row, col, cell);
		// Value order: the cell's own binding, then its inline value, then the resolved
		// binding, then the column key's data entry.
		object? value = cell?.Binding is { } cellOwnBinding
			? cellOwnBinding.GetValue(this.Data)
			: cell is { HasValue: true } ? cell.Value
			: binding is not null ? binding.GetValue(this.Data)
			: this.GetColumnKeyValue(row, col, column);
		// The declared binding type is preferred, then the column's type. The runtime type of the
		// value is used last, and it is null when the value is null.
		Type? valueType = binding?.GetPropertyType(this.Data) ?? column?.ValueType ?? value?.GetType();
        CellStyle? style = CellStyle.Resolve(
            cell?.Style,
            binding is not null ? this.FindSharedListBindingCellStyle(row, col, binding) : null,
            this.GetSharedColumnStyle(col),
            this.GetRow(row)?.Style);
        // A cell's source list replaces the column's. The two lists are not combined.
        return new CellLook(value, valueType, style, cell?.SourceList ?? column?.SourceList);
	}

	public object? GetRowItem(int modelRow)
	{
		if (modelRow < 0 || modelRow >= this.RowCount)
		{
			return null;
		}

		// Row items come only from the list stored under "Items". Other keys and non-list values
		// give null.
		return this.TryGetListItem("Items", modelRow, out object? item) ? item : null;
	}

	public object? GetRowItemAtView(int viewRow)
	{
		if (viewRow < 0 || viewRow >= this.RowCount)
		{
			return null;
		}

		// View indexes go through the sort mapping, so callers can pass on-screen positions.
		int modelRow = this.ViewToModelRow(viewRow);
		return this.GetRowItem(modelRow);
	}

	public object? GetCellValueAtView(int viewRow, int col)
	{
		if (viewRow < 0 || viewRow >= this.RowCount)
		{
			return null;
		}

		int modelRow = this.ViewToModelRow(viewRow);
		return this.GetCellValue(modelRow, col);
	}

	// Fetches the element at modelRow from the list stored under key.
	private bool TryGetListItem(string key, int modelRow, out object? item)
	{
		item = null;
		if (!this._data.TryGetValue(key, out object? list)
			|| list is not IList l
			|| modelRow < 0
			|| modelRow >= l.Count)
		{
			return false;
		}
		item = l[modelRow];
		return true;
	}

	public object? GetCellValue(int row, int col)
	{
		if (this.IsRowNumberColumn(col))
		{
			return new RowNumber(this.GetColumn(col)?.RowNumberStart ?? 1);
		}

		CellDef? cell = this.GetCell(row, col);
		// A cell's own binding or inline value is read before any column or row binding is
		// resolved.
		if (cell is { } own)
		{
			if (own.Binding is { } b)
			{
				return b.GetValue(this.Data);
			}

			if (own.HasValue)
			{
				return own.Value;
			}
		}

		CellBinding? binding = this.ResolveBinding(row, col, cell);
		return binding is not null ? binding.GetValue(this.Data) : this.GetColumnKeyValue(row, col, this.GetColumn(col));
	}

	private object? GetColumnKeyValue(int row, int col, ColumnDef? column)
	{
		string? key = column?.Key;
		if (key is not null && this.Data.TryGetValue(key, out object? value))
		{
			// A list value is read at the row index, and an out-of-range index gives null. A
			// non-list value is returned for every row.
			return value is IList list ? (row >= 0 && row < list.Count ? list[row] : null) : value;
		}
		return null;
	}

	private bool IsRowNumberColumn(int col) => this.GetColumn(col)?.ValueType == typeof(RowNumber);

	public string FormatRowNumber(int viewRow, int col)
	{
		if (!this.IsRowNumberColumn(col))
		{
			return string.Empty;
		}
		return RowNumber.FormatDisplay(viewRow, this.GetColumn(col)?.RowNumberStart ?? 1);
	}

	public bool IsUpdating => this._changeSuspendCount > 0;

	public bool SetCellValue(int row, int col, object? value)
	{
		if (this.IsCellReadOnly(row, col))
		{
			return false;
		}
		// RowNumber cells are computed from the view row and cannot be written.
		if (this.GetCellValueType(row, col) == typeof(RowNumber))
		{
			return false;
		}
		CellBinding? binding = this.ResolveBinding(row, col);
		// When a binding applies, the write goes to the host data, and no CellDef is created. The
		// binding's result decides whether listeners are notified.
		if (binding is not null)
		{
			bool written = binding.SetValue(this.Data, value);
			if (written)
			{
				this.NotifyCellWritten(row, col, value);
			}
			return written;
		}
		// This can grow RowCount and ColumnCount when the cell lies outside the current
		// dimensions.
		CellDef cell = this.GetOrCreateCell(row, col);
		cell.Value = value;
		// HasValue marks the inline value as set, so a stored null still shadows column-key data.
		cell.HasValue = true;
		this.NotifyCellWritten(row, col, value);
		return true;
	}

	private void NotifyCellWritten(int row, int col, object? value)
	{
		// Inside an update scope the edit is queued and announced by EndUpdate. Outside one, the
		// sort is invalidated first because the edited value may change row order.
		if (this._changeSuspendCount > 0)
		{
			this._deferredCellEdits ??= new List<(int, int, object?)>();
			this._deferredCellEdits.Add((row, col, value));
			return;
		}
		this.InvalidateSort();
		this.RaiseChanged();
		this.CellValueEdited?.Invoke(row, col, value);
	}

	public bool IsCellReadOnly(int row, int col)
	{
		// A read-only grid overrides everything. Otherwise a cell's explicit flag beats its
		// column's, and the default is editable.
		if (this.Config.IsReadOnly)
		{
			return true;
		}

		bool? cellReadOnly = this.GetCell(row, col)?.IsReadOnly;
		return cellReadOnly ?? this.GetColumn(col)?.IsReadOnly ?? false;
	}

	/// <summary>Declared type of the underlying value (resolved via binding or column, else inferred from the live value).</summary>
	public Type? GetCellValueType(int row, int col)
	{
		if (this.IsRowNumberColumn(col))
		{
			return typeof(RowNumber);
		}
		// Order is the binding's property type, then the column's declared type. The runtime type
		// of the current value comes last.
		Type? boundType = this.ResolveBinding(row, col)?.GetPropertyType(this.Data);
		if (boundType is not null)
		{
			return boundType;
		}
		Type? columnType = this.GetColumn(col)?.ValueType;
		if (columnType is not null)
		{
			return columnType;
		}
		return this.GetCellValue(row, col)?.GetType();
	}

	public IReadOnlyList<object?>? GetCellSourceList(int row, int col) => this.GetCell(row, col)?.SourceList ?? this.GetColumn(col)?.SourceList;

	/// <summary>
	/// Style for (row, col), resolved from the cell, a sibling cell bound to the same list
	/// property, the shared column style, and the row style.
	/// </summary>
	public CellStyle? GetCellStyle(int row, int col)
	{
		CellBinding? binding = this.ResolveBinding(row, col);
		CellStyle? sharedBindingStyle = binding is not null
			? this.FindSharedListBindingCellStyle(row, col, binding)
			: null;
		return CellStyle.Resolve(
			this.GetCell(row, col)?.Style,
			sharedBindingStyle,
			this.GetSharedColumnStyle(col),
			this.GetRow(row)?.Style);
	}

	// A binding is treated as list-backed only when its data entry is an IList at runtime.
	private bool IsListDataKey(string dataKey) => this.Data.TryGetValue(dataKey, out object? obj) && obj is IList;

	private Type? GetListElementType(string dataKey)
	{
		if (this.Data.GetValueOrDefault(dataKey) is not IList list)
		{
			return null;
		}
		// Element types are cached per key until the next RaiseChanged clears the cache. A null
		// result is cached as well.
		this._listElementTypes ??= new Dictionary<string, Type?>();
		if (this._listElementTypes.TryGetValue(dataKey, out Type? found))
		{
			return found;
		}
		Type? element = null;
		foreach (Type iface in list.GetType().GetInterfaces())
		{
			if (iface.IsGenericType && iface.GetGenericTypeDefinition() == typeof(IList<>))
			{
				Type arg = iface.GetGenericArguments()[0];
				// IList<object> is skipped because it says nothing about the items. Nullable<T> is
				// reduced to T.
				if (arg != typeof(object))
				{
					element = Nullable.GetUnderlyingType(arg) ?? arg;
					break;
				}
			}
		}
		if (element is null)
		{
			// Without a typed list interface, the runtime type of the first non-null item is used.
			// An empty or all-null list gives null.
			foreach (object? item in list)
			{
				if (item is not null)
				{
					element = item.GetType();
					break;
				}
			}
		}
		this._listElementTypes[dataKey] = element;
		return element;
	}

	/// <summary>Style of the first column in the shared group containing <paramref name="col"/>.</summary>
	public CellStyle? GetSharedColumnStyle(int col)
	{
		IReadOnlyList<int> group = this.GetSharedGroupColumns(col);
		int anchorCol = group.Count > 0 ? group[0] : col;
		return this.GetColumn(anchorCol)?.Style;
	}

	/// <summary>
	/// All columns that share column styling and width with <paramref name="col"/>.
	/// <para>
	/// When <see cref="ColumnDef.SharedSizeGroup"/> is set, the group is every column with
	/// the same group name. Otherwise, for a column bound to a runtime <see cref="IList"/>,
	/// the group is every column binding the same property name either to the same data key
	/// or to another list with the same element type. Any other column forms its own group.
	/// </para>
	/// </summary>
	public IReadOnlyList<int> GetSharedGroupColumns(int col)
	{
		this.EnsureSharedGroups();
		// The unsigned cast rejects negative indexes in the same check. Out of range, a negative
		// column gets an empty group and any other column gets a group of itself.
		return this._sharedGroups is not null && (uint)col < (uint)this._sharedGroups.Length
			? this._sharedGroups[col]
			: col < 0 ? [] : [col];
	}

	private void EnsureSharedGroups()
	{
		// The cache is also rebuilt when the column count no longer matches its length.
		if (this._sharedGroups is not null && this._sharedGroups.Length == this.Columns.Count)
		{
			return;
		}
		int count = this.Columns.Count;
		var groups = new int[count][];
		if (count == 0)
		{
			this._sharedGroups = groups;
			return;
		}
		var assigned = new bool[count];
		for (int col = 0; col < count; col++)
		{
			// A column already placed by an earlier column's group is not scanned again. Members
			// of one group share the same array.
			if (assigned[col])
			{
				continue;
			}
			int[] group = this.CollectSharedGroup(col);
			foreach (int member in group)
			{
				if ((uint)member < (uint)count)
				{
					groups[member] = group;
					assigned[member] = true;
				}
			}
		}
		for (int col = 0; col < count; col++)
		{
			groups[col] ??= [col];
		}
		this._sharedGroups = groups;
	}

	private int[] CollectSharedGroup(int col)
	{
		ColumnDef? column = this.GetColumn(col);
		string? explicitGroup = column?.SharedSizeGroup;
		if (explicitGroup is { Length: > 0 })
		{
			var members = new List<int>();
			for (int other = 0; other < this.Columns.Count; other++)
			{
				// Group names are compared ordinally. An empty name counts as no group.
				if (string.Equals(this.Columns[other].SharedSizeGroup, explicitGroup, StringComparison.Ordinal))
				{
					members.Add(other);
				}
			}
			return members.Count > 0 ? members.ToArray() : [col];
		}

		CellBinding? binding = column?.Binding;
		if (binding is null || !this.IsListDataKey(binding.DataKey))
		{
			return [col];
		}

		Type? element = this.GetListElementType(binding.DataKey);
		var structural = new List<int>();
		for (int other = 0; other < this.Columns.Count; other++)
		{
			CellBinding? otherBinding = this.Columns[other].Binding;
			if (otherBinding is null || otherBinding.PropertyName != binding.PropertyName)
			{
				continue;
			}

			// The same data key and property always group. A different list groups only when both
			// element types are known and equal.
			if (otherBinding.DataKey == binding.DataKey)
			{
				structural.Add(other);
				continue;
			}

			if (element is not null
				&& this.IsListDataKey(otherBinding.DataKey)
				&& this.GetListElementType(otherBinding.DataKey) == element)
			{
				structural.Add(other);
			}
		}

		return structural.Count > 0 ? structural.ToArray() : [col];
	}

	private CellStyle? FindSharedListBindingCellStyle(int row, int col, CellBinding binding)
	{
		if (!this.IsListDataKey(binding.DataKey))
		{
			return null;
		}

		IReadOnlyList<int> group = this.GetSharedGroupColumns(col);
		// The first sibling in group order that binds the same key and property and has a cell
		// style supplies the style.
		for (int k = 0; k < group.Count; k++)
		{
			int siblingCol = group[k];
			if (siblingCol == col)
			{
				continue;
			}
			CellBinding? sibling = this.ResolveBinding(row, siblingCol);
			if (sibling is null
				|| sibling.DataKey != binding.DataKey
				|| sibling.PropertyName != binding.PropertyName)
			{
				continue;
			}
			CellStyle? fragment = this.GetCell(row, siblingCol)?.Style;
			if (fragment is not null)
			{
				return fragment;
			}
		}
		return null;
	}

	public void SetColumnWidth(int col, double width)
	{
		foreach (int member in this.GetSharedGroupColumns(col))
		{
			ColumnDef shape = this.GetOrCreateColumn(member);
			shape.Width = width;
			// An absolute width replaces any relative width, so the new value takes effect. Every
			// column in the shared group gets the same width.
			shape.RelativeWidth = null;
		}
		this.RaiseChanged();
	}

	public void ApplySharedColumnStyle(int col, CellStyle fragment)
	{
		foreach (int member in this.GetSharedGroupColumns(col))
		{
			// Columns in the group that have no definition yet are created here, and ColumnCount
			// grows with them.
			ColumnDef shape = this.GetOrCreateColumn(member);
			shape.Style = CellStyle.Merge(fragment, shape.Style);
		}
		this.RaiseChanged();
	}

	public void SetRowHeight(int row, double height)
	{
		this.GetOrCreateRow(row).Height = height;
		this.RaiseChanged();
	}

	/// <summary>Height (design px, at least 4) of one column-header row; <c>headerRow &lt; ColumnHeaderRows</c>.</summary>
	public void SetColumnHeaderRowHeight(int headerRow, double height)
	{
		// Header rows outside 0..ColumnHeaderRows-1 are ignored, and heights below 4 are raised to
		// 4.
		if (headerRow < 0 || headerRow >= this.ColumnHeaderRows)
		{
			return;
		}
		this.ColumnHeaderRowHeights[headerRow] = Math.Max(4, height);
		this.RaiseChanged();
	}

	/// <summary>Width (design px, at least 4) of one row-header gutter column; <c>headerCol &lt; RowHeaderColumns</c>.</summary>
	public void SetRowHeaderColumnWidth(int headerCol, double width)
	{
		// Gutter columns outside 0..RowHeaderColumns-1 are ignored, and widths below 4 are raised
		// to 4.
		if (headerCol < 0 || headerCol >= this.RowHeaderColumns)
		{
			return;
		}
		this.RowHeaderColumnWidths[headerCol] = Math.Max(4, width);
		this.RaiseChanged();
	}

	/// <param name="SourceList">
	/// Per-cell source list, taken from the cell or else its column; null when neither declares one.
	/// </param>
	public readonly record struct CellLook(
		object? Value,
		Type? ValueType,
		CellStyle? Style,
		IReadOnlyList<object?>? SourceList);
}
