namespace Fast.Model;

/// <summary>Holds the active sort descriptors and lazily maintains the bidirectional view↔model
/// row mappings; the model itself is never mutated.</summary>
public sealed class SortManager {
private readonly GridModel _model;
private readonly List<SortDescriptor> _descriptors = [];
/// <summary>
/// Both maps null means identity: view row equals model row.
/// </summary>
private int[]? _viewToModel, _modelToView;
/// <summary>
/// Previous arrangement, kept only as the tie-break order for the next rebuild.
/// </summary>
private int[]? _stableBaseViewToModel;
/// <summary>
/// Null marks the maps stale; otherwise it holds the NaturalSort setting the maps were built with,
/// so toggling that setting forces a rebuild.
/// </summary>
private bool? _mapsUsedNaturalSort;

internal SortManager(GridModel model) => _model = model;

public IReadOnlyList<SortDescriptor> Descriptors => _descriptors;

/// <param name="descriptors">Replaces the current sort with the given descriptors.</param>
public void Set(IEnumerable<SortDescriptor> descriptors) {
    _descriptors.Clear();
    _descriptors.AddRange(descriptors);
    Invalidate();
}

/// <summary>Header click: replaces the sort, or with <paramref name="append"/> (ctrl) appends/flips a descriptor.</summary>
public void Toggle(int columnIndex, bool append) {
    var idx = _descriptors.FindIndex(d => d.ColumnIndex == columnIndex);
    if (!append) {
        // A plain click on the only sorted column cycles it; a plain click anywhere else resets
        // the sort to that column ascending.
        if (idx == 0 && _descriptors.Count == 1) {
            // Three-state per-column cycle: asc → desc → clear.
            if (_descriptors[0].Ascending)
                _descriptors[0] = new SortDescriptor(columnIndex, Ascending: false);
            else
                _descriptors.Clear();
        } else {
            _descriptors.Clear();
            _descriptors.Add(new SortDescriptor(columnIndex, Ascending: true));
        }
    } else if (idx >= 0) {
        // A ctrl-click on a column already in the sort flips ascending to descending, then removes
        // it, while the other columns keep their priorities.
        if (_descriptors[idx].Ascending)
            _descriptors[idx] = new SortDescriptor(columnIndex, Ascending: false);
        else
            _descriptors.RemoveAt(idx);
    } else {
        // A ctrl-click on a new column appends it as the lowest priority.
        _descriptors.Add(new SortDescriptor(columnIndex, Ascending: true));
    }
    Invalidate();
}

/// <summary>Sort-priority info for a column: 1-based rank and the descriptor, or null if unsorted.</summary>
public (int Priority, SortDescriptor Descriptor)? GetSortInfo(int columnIndex) {
    // The list order is the priority order, so rank is the index plus one.
    for (var i = 0; i < _descriptors.Count; i++)
        if (_descriptors[i].ColumnIndex == columnIndex)
            return (i + 1, _descriptors[i]);
    return null;
}

public int ViewToModel(int viewRow) {
    EnsureMaps();
    // The uint cast rejects negatives and out-of-range rows in one test; such rows, like every row
    // when unsorted, map to themselves.
    return _viewToModel is { } map && (uint)viewRow < (uint)map.Length ? map[viewRow] : viewRow;
}

public int ModelToView(int modelRow) {
    EnsureMaps();
    return _modelToView is { } map && (uint)modelRow < (uint)map.Length ? map[modelRow] : modelRow;
}

/// <summary>Marks the mappings stale (rows changed or filter updated). While sorting is active the
/// current arrangement is retained solely as the comparator's previous-view tie relation for the
/// next rebuild request; lifecycle hooks invalidate after replacing the row data/filter image.</summary>
public void Invalidate() => InvalidateMaps();

private void InvalidateMaps() {
    // Keep the old view as the tie-break base before dropping the maps.
    if (_viewToModel is not null)
        _stableBaseViewToModel = _viewToModel;
    _viewToModel = _modelToView = null;
    _mapsUsedNaturalSort = null;
}

private void EnsureMaps() {
    // No sort at all: the tie base is cleared too, so the next sort ties back to model order.
    if (_descriptors.Count == 0) {
        _viewToModel = _modelToView = null;
        _stableBaseViewToModel = null;
        return;
    }

    var useNaturalSort = _model.Config.NaturalSort;
    // The cache is reused only while the row count and natural setting match; other row changes
    // depend on Invalidate being called.
    if (_viewToModel is { } cached && cached.Length == _model.RowCount
        && _mapsUsedNaturalSort == useNaturalSort)
        return;

    var previousViewPos = BuildPreviousViewPositions(_model.RowCount, _stableBaseViewToModel);
    var viewToModel = BuildSortedViewToModel(_model.RowCount, previousViewPos);
    _viewToModel = viewToModel;
    var modelToView = _modelToView = new int[_model.RowCount];
    for (var i = 0; i < viewToModel.Length; i++)
        modelToView[viewToModel[i]] = i;
    _mapsUsedNaturalSort = useNaturalSort;
    // The new arrangement becomes the tie-break base for the next rebuild, so repeated sorts never
    // reshuffle equal rows.
    _stableBaseViewToModel = viewToModel;
}

private int[] BuildSortedViewToModel(int rowCount, int[] previousViewPos) {
    // Snapshot key arrays once indexed by model row, so each sort compare reads a cached
    // object[] directly (O(R·C) store reads instead of O(R log R · C)).
    var comparer = new RowComparer(SnapshotSortKeys(rowCount), _descriptors, previousViewPos,
        _model.Config.NaturalSort);
    var mergeBlocks = BuildMergeBlocks(rowCount);
    if (mergeBlocks is null) {
        var ordered = new int[rowCount];
        for (var i = 0; i < rowCount; i++)
            ordered[i] = i;
        // Introsort + the previous view tie-break is deterministic and stable by construction
        // (List<T>.Sort/Array.Sort are documented unstable, so this is a deliberate contract).
        Array.Sort(ordered, comparer);
        return ordered;
    }

    // Group the rows by block root; every row, merged or not, belongs to exactly one block.
    var blocks = new Dictionary<int, List<int>>();
    for (var row = 0; row < rowCount; row++) {
        var block = mergeBlocks[row];
        if (!blocks.TryGetValue(block, out var members))
            blocks[block] = members = [];
        members.Add(row);
    }
    // Rows inside a block keep their previous view order.
    foreach (var members in blocks.Values)
        members.Sort((a, b) => previousViewPos[a].CompareTo(previousViewPos[b]));

    // Only roots are sorted, so each block is placed by its root row's keys; the root is the
    // block's lowest model row.
    var representatives = blocks.Keys.ToArray();
    Array.Sort(representatives, comparer);
    var sorted = new int[rowCount];
    var write = 0;
    foreach (var representative in representatives)
        foreach (var row in blocks[representative])
            sorted[write++] = row;
    return sorted;
}

private int[]? BuildMergeBlocks(int rowCount) {
    var hasVerticalMerge = false;
    foreach (var merge in _model.Merges) {
        if (merge.RowSpan > 1) {
            hasVerticalMerge = true;
            break;
        }
    }
    // Without vertical merges, a null result selects the plain per-row sort.
    if (!hasVerticalMerge || rowCount <= 0)
        return null;

    var parent = new int[rowCount];
    for (var i = 0; i < rowCount; i++)
        parent[i] = i;

    int Find(int x) {
        while (parent[x] != x) {
            // Path halving keeps later Find calls short.
            parent[x] = parent[parent[x]];
            x = parent[x];
        }
        return x;
    }
    void Union(int a, int b) {
        a = Find(a);
        b = Find(b);
        if (a == b) return;
        // Attaching the larger index to the smaller makes each root the lowest row of its block.
        if (a < b)
            parent[b] = a;
        else
            parent[a] = b;
    }

    foreach (var merge in _model.Merges) {
        if (merge.RowSpan <= 1)
            continue;
        var first = merge.Row;
        // Spans are clipped to the rows that exist and to row 0.
        var lastExclusive = Math.Min(merge.Row + merge.RowSpan, rowCount);
        if (first < 0)
            first = 0;
        for (var row = first + 1; row < lastExclusive; row++)
            Union(first, row);
    }

    var blocks = new int[rowCount];
    for (var row = 0; row < rowCount; row++)
        blocks[row] = Find(row);
    return blocks;
}

private static int[] BuildPreviousViewPositions(int rowCount, int[]? previousViewToModel) {
    // A missing base, or one whose length no longer matches the row count, falls back to model
    // order.
    if (previousViewToModel is null || previousViewToModel.Length != rowCount) {
        var identity = new int[rowCount];
        for (var row = 0; row < rowCount; row++)
            identity[row] = row;
        return identity;
    }

    var positions = new int[rowCount];
    for (var view = 0; view < previousViewToModel.Length; view++) {
        var row = previousViewToModel[view];
        // Out-of-range entries are skipped, and rows not listed keep position 0.
        if ((uint)row < (uint)rowCount)
            positions[row] = view;
    }
    return positions;
}

/// <summary>Snapshots each sort column's cell values once (indexed by model row), so the
/// comparator does array reads instead of per-compare store reads + allocations.</summary>
private object?[][] SnapshotSortKeys(int rowCount) {
    var keys = new object?[_descriptors.Count][];
    for (var d = 0; d < _descriptors.Count; d++) {
        var col = _descriptors[d].ColumnIndex;
        var values = new object?[rowCount];
        for (var row = 0; row < rowCount; row++)
            values[row] = _model.GetCellValue(row, col);
        keys[d] = values;
    }
    return keys;
}

/// <summary>The sort comparator, hoisted to a type so the keys/direction/naturalness are plain
/// fields.</summary>
private sealed class RowComparer : IComparer<int> {
    private readonly object?[][] _keys;
    private readonly List<SortDescriptor> _descriptors;
    private readonly int[] _previousViewPos;
    private readonly bool _naturalSort;

    public RowComparer(object?[][] keys, List<SortDescriptor> descriptors, int[] previousViewPos,
        bool naturalSort) {
        _keys = keys; _descriptors = descriptors;
        _previousViewPos = previousViewPos; _naturalSort = naturalSort;
    }

    public int Compare(int a, int b) {
        for (var d = 0; d < _descriptors.Count; d++) {
            var keys = _keys[d];
            // The first descriptor that tells the rows apart decides; descending negates the
            // result.
            var cmp = CompareValues(keys[a], keys[b], _naturalSort);
            if (cmp != 0)
                return _descriptors[d].Ascending ? cmp : -cmp;
        }
        // Deterministic tie-break: every rebuild uses the previous view, never model order.
        return _previousViewPos[a].CompareTo(_previousViewPos[b]);
    }

    private static int CompareValues(object? a, object? b, bool naturalSort) {
        // Nulls sort first ascending, and last when descending because the result is negated.
        if (a is null && b is null) return 0;
        if (a is null) return -1;
        if (b is null) return 1;
        // Enums of the same type sort by display name (their string form).
        if (a is Enum && b is Enum && a.GetType() == b.GetType())
            return CompareText(a.ToString()!, b.ToString()!, naturalSort);
        // If either side is a string, both are compared as text, so mixed types never reach
        // CompareTo.
        if (a is string || b is string)
            return CompareText(a.ToString()!, b.ToString()!, naturalSort);
        if (a.GetType() == b.GetType() && a is IComparable c)
            return c.CompareTo(b);
        // Different numeric types compare by value as doubles, for example int 3 against double
        // 2.5; if conversion throws, text comparison is used instead.
        if (a is IConvertible && b is IConvertible) {
            try { return Comparer<double>.Default.Compare(
                      Convert.ToDouble(a), Convert.ToDouble(b)); }
            catch { /* fall through to text */ }
        }
        return CompareText(a.ToString()!, b.ToString()!, naturalSort);
    }

    /// <summary>
    /// Both paths are culture-aware and case-insensitive; only the handling of digit runs differs.
    /// </summary>
    private static int CompareText(string sa, string sb, bool naturalSort) =>
        naturalSort
            ? NaturalStringComparer.Compare(sa, sb, StringComparison.CurrentCultureIgnoreCase)
            : string.Compare(sa, sb, StringComparison.CurrentCultureIgnoreCase);
}
}
