using Fast.Model;

namespace Fast.Grid;

/// <summary>
/// Selection state in <b>view-row</b> space. Hit-testing converts screen → view coords; rendering overlays the
/// selected rects onto the visible view rows (per-pixel-row selection colour).
///
/// <para>Multi-range: <see cref="Ranges"/> holds one-or-more disjoint <see cref="GridRange"/> instances. The
/// last entry is always the "active" range — keyboard Shift+navigation, mouse-drag extension, anchor recompute
/// all read/write it. Callers that want the final selection (commands, export, count) read <see cref="Ranges"/>
/// in order. <see cref="AddRow"/> / <see cref="AddColumn"/> / <see cref="AddCurrent"/> append new ranges;
/// <see cref="SelectRow"/> / <see cref="SelectColumn"/> / <see cref="SelectAll"/> replace the whole set.</para>
/// </summary>
public sealed class SelectionModel
{
    private readonly GridModel _model;

    public SelectionModel( GridModel model )
    {
        _model = model;
        // Starts with one single-cell range so Range, which reads the last entry, is valid before
        // any selection call.
        _ranges = new List<GridRange> { new GridRange( 0, 0, 0, 0 ) };
        Current = new CellRef( 0, 0 );
        Anchor  = new CellRef( 0, 0 );
    }

    public CellRef Current { get; private set; }
    public CellRef Anchor  { get; private set; }

    public SelectionKind Kind { get; private set; }

    public event Action? SelectionChanged;

    /// <summary>Extend <paramref name="range"/> outward to include every merged cell region it touches in
    /// VIEW space. Iterates until stable so cascading merges (a merged region touching another merged region)
    /// are swallowed by one Shift+click accordingly.</summary>
    public GridRange ExpandToMerges( GridRange range )
    {
        bool changed = true;
        GridRange current = range;
        // A union can reach a merge already passed in this pass, so the scan repeats until a full
        // pass changes nothing; each pass only grows the rect, so the loop ends.
        while ( changed )
        {
            changed = false;
            foreach ( var m in _model.Merges )
            {
                if ( !_model.TryGetMergeViewRange( m, out var mView ) ) { continue; }
                if ( !current.Intersects( mView ) ) { continue; }
                var union = current.Union( mView );
                if ( union != current ) { current = union; changed = true; }
            }
        }
        return current;
    }

    /// <summary>The active (last) range. Always defined; never empty after construction.</summary>
    public GridRange Range => _ranges[ ^1 ];

    /// <summary>All disjoint ranges currently selected, in insertion order. Most of the time this has a single
    /// element; multi-range appears after <see cref="AddRow"/>/<see cref="AddColumn"/>/<see cref="AddCurrent"/>
    /// calls (Ctrl+click on a body cell, row header, or column header).</summary>
    public IReadOnlyList<GridRange> Ranges => _ranges;

    private readonly List<GridRange> _ranges;

    /// <summary>Replace all ranges with a single selection.</summary>
    private void ReplaceRanges( GridRange range )
    {
        _ranges.Clear();
        _ranges.Add( range );
    }

    /// <summary>Mutate the active (last) range in place without changing the rest.</summary>
    private void SetActiveRange( GridRange range ) { _ranges[ ^1 ] = range; }

    // Ctrl+drag selection toggle: _toggleBase snapshots the selection when the drag begins; ApplyToggle rebuilds
    // the range list from that snapshot on every move (or from the current ranges when no snapshot exists).
    private List<GridRange>? _toggleBase;
    private bool _toggleAdd;
    private SelectionKind _toggleKind;

    private void ApplyToggle( GridRange rect )
    {
        // Rebuilding from the drag-start snapshot on each move lets a drag that shrinks back give
        // cells back; without a snapshot the live ranges are the basis, so repeated calls
        // compound.
        var basis = _toggleBase ?? _ranges.ToList();
        var next = new List<GridRange>();
        foreach ( var r in basis )
        {
            // Every existing range is cut around the swept rect first, so an added rect never
            // overlaps an older range and the ranges stay disjoint.
            foreach ( var piece in r.Except( rect ) ) { next.Add( piece ); }
        }
        if ( _toggleAdd ) { next.Add( rect ); }
        // Removing the swept rect can leave nothing selected; falling back to the merge-expanded
        // current cell keeps the rule that Range always has at least one entry.
        if ( next.Count == 0 ) { next.Add( ExpandToMerges( GridRange.Single( Current ) ) ); }
        _ranges.Clear();
        _ranges.AddRange( next );
        Kind = _toggleKind;
        SelectionChanged?.Invoke();
    }

    /// <summary>
    /// Math.Max keeps the upper bound at 0 on an empty grid; Math.Clamp throws when max is below
    /// min, so without it a zero-row or zero-column model would throw here.
    /// </summary>
    private CellRef Clamp( CellRef c ) => new(
        Math.Clamp( c.Row,    0, Math.Max( 0, _model.RowCount    - 1 ) ),
        Math.Clamp( c.Column, 0, Math.Max( 0, _model.ColumnCount - 1 ) ) );

    public void SetCurrent( CellRef cell )
    {
        cell = Clamp( cell );
        Current = cell;
        Anchor  = cell;
        ReplaceRanges( ExpandToMerges( GridRange.Single( cell ) ) );
        Kind = SelectionKind.Cells;
        SelectionChanged?.Invoke();
    }

    /// <summary>Add a new single-cell range (Ctrl+click). The previous selection is preserved; <see cref="Current"/>
    /// and <see cref="Anchor"/> move to the new cell, and all subsequent shift+extends operate on it.</summary>
    public void AddCurrent( CellRef cell )
    {
        cell = Clamp( cell );
        Current = cell;
        Anchor  = cell;
        _ranges.Add( ExpandToMerges( GridRange.Single( cell ) ) );
        Kind = SelectionKind.Cells;
        SelectionChanged?.Invoke();
    }

    /// <summary>Begin a “range-toggle” drag (Ctrl+drag): all the cells swept in this drag are removed from the
    /// selection, or — if the mousedown landed on an un-selected cell — added. <see cref="ExtendToggle"/> grows
    /// the toggled region; the starting cell is toggled immediately.</summary>
    public void BeginToggle( CellRef cell )
    {
        cell = Clamp( cell );
        _toggleBase = _ranges.ToList();
        // Add-or-remove is decided once from the mousedown cell, before the selection changes, so
        // the whole drag keeps one direction.
        _toggleAdd  = !IsSelected( cell.Row, cell.Column );
        _toggleKind = SelectionKind.Cells;
        Current = cell;
        Anchor  = cell;
        ApplyToggle( ExpandToMerges( GridRange.Single( cell ) ) );
    }

    /// <summary>Update the toggled rect to span the anchor…cell; each move is applied relative to the selection
    /// captured when the drag began. Without an active toggle drag this falls back to <see cref="ExtendTo"/>.</summary>
    public void ExtendToggle( CellRef cell )
    {
        if ( _toggleBase == null ) { ExtendTo( cell ); return; }
        cell = Clamp( cell );
        // Current is pinned to the anchor cell while the swept rect changes.
        Current = Anchor;
        var rect = ExpandToMerges( GridRange.FromCells( Anchor, cell ) );
        // The kind comes from the toggle start, not Kind, so a row or column drag keeps whole
        // strips whatever the earlier kind was.
        if ( _toggleKind == SelectionKind.Rows )
        {
            // Widening after merge expansion gives full rows; a merge outside these rows is not
            // pulled in by the widening.
            rect = new GridRange( rect.Top, 0, rect.Bottom, _model.ColumnCount - 1 );
        }
        else if ( _toggleKind == SelectionKind.Columns )
        {
            rect = new GridRange( 0, rect.Left, _model.RowCount - 1, rect.Right );
        }
        ApplyToggle( rect );
    }

    /// <summary>End the drag; the base is no longer needed.</summary>
    public void EndToggle() { _toggleBase = null; }

    /// <summary>Shift+arrow / mouse-drag extension from the anchor cell. The active range is the anchor→cell rect; the
    /// anchor stays put so successive extends produce the same shape.</summary>
    public void ExtendTo( CellRef cell )
    {
        cell = Clamp( cell );
        var rect = ExpandToMerges( GridRange.FromCells( Anchor, cell ) );
        if ( Kind == SelectionKind.Rows )
        {
            rect = new GridRange( rect.Top, 0, rect.Bottom, _model.ColumnCount - 1 );
        }
        else if ( Kind == SelectionKind.Columns )
        {
            rect = new GridRange( 0, rect.Left, _model.RowCount - 1, rect.Right );
        }
        // An unchanged rect raises no event, so dragging within one cell does not redraw on every
        // mouse move.
        if ( Current == Anchor && Range == rect ) { return; }
        // Current goes back to the anchor, so after a drag the active cell is the corner the
        // extension started from.
        Current = Anchor;
        SetActiveRange( rect );
        SelectionChanged?.Invoke();
    }

    /// <summary>Move <see cref="Current"/> to <paramref name="cell"/> without touching <see cref="Anchor"/>,
    /// <see cref="Range"/> or <see cref="Ranges"/>.</summary>
    public void MoveCurrentWithin( CellRef cell )
    {
        Current = Clamp( cell );
        SelectionChanged?.Invoke();
    }

    public void SelectRow( int viewRow, bool extend = false )
    {
        viewRow = Math.Clamp( viewRow, 0, Math.Max( 0, _model.RowCount - 1 ) );
        // Shift+click only extends when the selection is already rows; otherwise a header click
        // starts a new single-row selection.
        if ( extend && Kind == SelectionKind.Rows )
        {
            // With extend, only the active range is replaced, so ranges added earlier with
            // Ctrl+click stay selected.
            var rect = ExpandToMerges( new GridRange( Anchor.Row, 0, viewRow, _model.ColumnCount - 1 ) );
            if ( Range == rect ) { return; }
            SetActiveRange( rect );
        }
        else
        {
            Anchor = new CellRef( viewRow, 0 );
            Current = Anchor;
            ReplaceRanges( ExpandToMerges( new GridRange( viewRow, 0, viewRow, _model.ColumnCount - 1 ) ) );
            Kind = SelectionKind.Rows;
        }
        SelectionChanged?.Invoke();
    }

    /// <summary>Ctrl+click on a row header: add a new rows-selection entry without disturbing the others. The new
    /// entry becomes the active range, the anchor moves to its top-left, and subsequent Shift+drag extension
    /// grows from here. Kind is forced to <see cref="SelectionKind.Rows"/>.</summary>
    public void AddRow( int viewRow )
    {
        viewRow = Math.Clamp( viewRow, 0, Math.Max( 0, _model.RowCount - 1 ) );
        Anchor = new CellRef( viewRow, 0 );
        Current = Anchor;
        _ranges.Add( ExpandToMerges( new GridRange( viewRow, 0, viewRow, _model.ColumnCount - 1 ) ) );
        Kind = SelectionKind.Rows;
        SelectionChanged?.Invoke();
    }

    /// <summary>Begin a row-range-toggle drag (Ctrl+drag on a row header): every row swept this drag is removed from the
    /// whole-row selection, or — if the mousedown landed on an un-selected row — added. The toggle operates
    /// on whole-row ranges via the same <see cref="ApplyToggle"/> path used by <see cref="BeginToggle"/>.</summary>
    public void BeginToggleRow( int viewRow )
    {
        viewRow = Math.Clamp( viewRow, 0, Math.Max( 0, _model.RowCount - 1 ) );
        _toggleBase = _ranges.ToList();
        _toggleAdd  = !IsEntireRowSelected( viewRow );
        _toggleKind = SelectionKind.Rows;
        Anchor = new CellRef( viewRow, 0 );
        Current = Anchor;
        ApplyToggle( ExpandToMerges( new GridRange( viewRow, 0, viewRow, _model.ColumnCount - 1 ) ) );
    }

    public void SelectColumn( int col, bool extend )
    {
        col = Math.Clamp( col, 0, Math.Max( 0, _model.ColumnCount - 1 ) );
        if ( extend && Kind == SelectionKind.Columns )
        {
            var rect = ExpandToMerges( new GridRange( 0, Anchor.Column, _model.RowCount - 1, col ) );
            if ( Range == rect ) { return; }
            SetActiveRange( rect );
        }
        else
        {
            Anchor = new CellRef( 0, col );
            Current = Anchor;
            ReplaceRanges( ExpandToMerges( new GridRange( 0, col, _model.RowCount - 1, col ) ) );
            Kind = SelectionKind.Columns;
        }
        SelectionChanged?.Invoke();
    }

    /// <summary>Ctrl+click on a column header: same multi-range add as <see cref="AddRow"/>, but for column ranges.
    /// Force <see cref="SelectionKind.Columns"/>.</summary>
    public void AddColumn( int col )
    {
        col = Math.Clamp( col, 0, Math.Max( 0, _model.ColumnCount - 1 ) );
        Anchor = new CellRef( 0, col );
        Current = Anchor;
        _ranges.Add( ExpandToMerges( new GridRange( 0, col, _model.RowCount - 1, col ) ) );
        Kind = SelectionKind.Columns;
        SelectionChanged?.Invoke();
    }

    /// <summary>Begin a column-range-toggle drag (Ctrl+drag on a column header). See <see cref="BeginToggleRow"/>.</summary>
    public void BeginToggleColumn( int col )
    {
        col = Math.Clamp( col, 0, Math.Max( 0, _model.ColumnCount - 1 ) );
        _toggleBase = _ranges.ToList();
        _toggleAdd  = !IsEntireColumnSelected( col );
        _toggleKind = SelectionKind.Columns;
        Anchor = new CellRef( 0, col );
        Current = Anchor;
        ApplyToggle( ExpandToMerges( new GridRange( 0, col, _model.RowCount - 1, col ) ) );
    }

    public void SelectAll()
    {
        Anchor = new CellRef( 0, 0 );
        Current = Anchor;
        // Unlike the row and column paths this is not merge-expanded, since the whole grid already
        // holds every merge.
        ReplaceRanges( new GridRange( 0, 0, Math.Max( 0, _model.RowCount - 1 ), Math.Max( 0, _model.ColumnCount - 1 ) ) );
        Kind = SelectionKind.All;
        SelectionChanged?.Invoke();
    }

    /// <summary>True when (<paramref name="viewRow"/>, <paramref name="col"/>) lies inside at least one of the
    /// current selection ranges. Multi-range selection is additive: any range covering the cell lights it up.</summary>
    public bool IsSelected( int viewRow, int col )
    {
        foreach ( var r in _ranges ) { if ( r.Contains( viewRow, col ) ) { return true; } }
        return false;
    }

    /// <summary>True when <paramref name="viewRow"/> is spanned by any of the ranges (used by the row header
    /// to highlight). Multi-range selection: a row is "in selection" if it falls between any range's top/bottom
    /// rows, regardless of the column extent.</summary>
    public bool IsRowInSelection( int viewRow )
    {
        foreach ( var r in _ranges ) { if ( viewRow >= r.Top && viewRow <= r.Bottom ) { return true; } }
        return false;
    }

    /// <summary>True when <paramref name="col"/> is spanned by any of the ranges (used by the column header).</summary>
    public bool IsColInSelection( int col )
    {
        foreach ( var r in _ranges ) { if ( col >= r.Left && col <= r.Right ) { return true; } }
        return false;
    }

    /// <summary>True when the whole column <paramref name="col"/> is covered. For a column selection, checks
    /// whether a range spans that column over every row; for any other selection, verifies that every row's cell
    /// in that column is selected.</summary>
    public bool IsEntireColumnSelected( int col )
    {
        if ( _model.ColumnCount <= 0 ) { return false; }
        col = Math.Clamp( col, 0, _model.ColumnCount - 1 );
        // A grid with columns but no rows has no cells to test, so a column counts as whole if any
        // range spans it or the kind is Columns or All.
        if ( _model.RowCount <= 0 ) { return IsColInSelection( col ) || Kind is SelectionKind.Columns or SelectionKind.All; }
        if ( Kind == SelectionKind.All ) { return true; }
        // For column selections only a range spanning every row counts; several partial ranges
        // that together cover the column do not.
        if ( Kind == SelectionKind.Columns )
        {
            foreach ( var r in _ranges )
            {
                if ( col >= r.Left && col <= r.Right && r.Top <= 0 && r.Bottom >= _model.RowCount - 1 ) { return true; }
            }
            return false;
        }
        // Other kinds check each cell, so a column built from many Ctrl+click cells still counts
        // as whole; cost grows with RowCount times the range count.
        for ( int r = 0; r < _model.RowCount; r++ ) { if ( !IsSelected( r, col ) ) { return false; } }
        return true;
    }

    /// <summary>True when the whole row <paramref name="viewRow"/> is covered. For a row selection, checks
    /// whether a range spans that row over every column; for any other selection, verifies that every column's
    /// cell in that row is selected.</summary>
    public bool IsEntireRowSelected( int viewRow )
    {
        if ( _model.RowCount <= 0 ) { return false; }
        viewRow = Math.Clamp( viewRow, 0, _model.RowCount - 1 );
        // With no columns a row cannot be cell-checked, so any range spanning the row or a Rows or
        // All kind counts.
        if ( _model.ColumnCount <= 0 ) { return IsRowInSelection( viewRow ) || Kind is SelectionKind.Rows or SelectionKind.All; }
        if ( Kind == SelectionKind.All ) { return true; }
        if ( Kind == SelectionKind.Rows )
        {
            foreach ( var r in _ranges )
            {
                if ( viewRow >= r.Top && viewRow <= r.Bottom && r.Left <= 0 && r.Right >= _model.ColumnCount - 1 ) { return true; }
            }
            return false;
        }
        for ( int c = 0; c < _model.ColumnCount; c++ ) { if ( !IsSelected( viewRow, c ) ) { return false; } }
        return true;
    }

    /// <summary>Restore a previously captured selection state. <paramref name="current"/> and
    /// <paramref name="anchor"/> are coordinates; <paramref name="ranges"/> is the set of disjoint ranges to
    /// select, each clamped to the grid and expanded over merged cells. <paramref name="kind"/> selects the
    /// overlay's per-cell-vs-per-row-vs-per-column draw. Lets Undo / Redo reselect exactly what the user saw
    /// when the edit was made.</summary>
    public void Restore( CellRef current, CellRef anchor, IEnumerable<GridRange> ranges, SelectionKind kind )
    {
        Current = Clamp( current );
        Anchor = Clamp( anchor );
        _ranges.Clear();
        // Ranges are clamped before merge expansion, because saved ranges may exceed a grid that
        // has since shrunk.
        foreach ( var r in ranges ) { _ranges.Add( ExpandToMerges( ClampRange( r ) ) ); }
        // An empty saved list still leaves one range, at the restored current cell.
        if ( _ranges.Count == 0 ) { _ranges.Add( ExpandToMerges( GridRange.Single( Current ) ) ); }
        Kind = kind;
        SelectionChanged?.Invoke();
    }

    /// <summary>Clamp a range to the grid's current row/column extent.</summary>
    private GridRange ClampRange( GridRange r )
    {
        var top    = Clamp( new CellRef( r.Top,    r.Left  ) );
        var bottom = Clamp( new CellRef( r.Bottom, r.Right ) );
        return new GridRange( top.Row, top.Column, bottom.Row, bottom.Column );
    }

    /// <summary>Select exactly the given view rows (deduplicated + ordered). Consecutive rows collapse into a
    /// single range; non-consecutive picks become a multi-range selection (one strip per contiguous run).
    /// <see cref="Kind"/> is forced to <see cref="SelectionKind.Rows"/> and <see cref="Anchor"/> moves to the
    /// first row for any subsequent Shift+click extension.</summary>
    public void SetRowSelection( IEnumerable<int> viewRows )
    {
        // Out-of-range indices are dropped, not clamped, so a stale row is not turned into the
        // last row. Example: rows 5, 3, 4, 9, 3 give 3..5 and 9.
        var sorted = viewRows.Where( r => r >= 0 && r < _model.RowCount ).Distinct().OrderBy( r => r ).ToList();
        _ranges.Clear();
        // With no valid rows this falls back to a single cell selection at the top-left, not an
        // empty list.
        if ( sorted.Count == 0 )
        {
            Current = Clamp( new CellRef( 0, 0 ) );
            Anchor  = Current;
            _ranges.Add( ExpandToMerges( GridRange.Single( Current ) ) );
            Kind    = SelectionKind.Cells;
            SelectionChanged?.Invoke();
            return;
        }
        int runStart = sorted[ 0 ];
        int runEnd   = runStart;
        for ( int i = 1; i < sorted.Count; i++ )
        {
            // Only a gap ends a run; because the list is sorted and distinct, each strip is one
            // contiguous block.
            if ( sorted[ i ] == runEnd + 1 )
            {
                runEnd = sorted[ i ];
            }
            else
            {
                _ranges.Add( ExpandToMerges( new GridRange( runStart, 0, runEnd, _model.ColumnCount - 1 ) ) );
                runStart = runEnd = sorted[ i ];
            }
        }
        _ranges.Add( ExpandToMerges( new GridRange( runStart, 0, runEnd, _model.ColumnCount - 1 ) ) );
        Anchor  = new CellRef( sorted[ 0 ], 0 );
        Current = Anchor;
        Kind    = SelectionKind.Rows;
        SelectionChanged?.Invoke();
    }

    /// <summary>Select exactly the given columns (dedup + ordered). Consecutive picks union into one range;
    /// non-consecutive picks become a multi-range selection (one strip per contiguous run). <see cref="Kind"/>
    /// forces to <see cref="SelectionKind.Columns"/> and <see cref="Anchor"/> moves to the first column.</summary>
    public void SetColumnSelection( IEnumerable<int> cols )
    {
        // As with rows, invalid columns are dropped before runs are built; columns 2, 0, 1 make
        // one range 0..2.
        var sorted = cols.Where( c => c >= 0 && c < _model.ColumnCount ).Distinct().OrderBy( c => c ).ToList();
        _ranges.Clear();
        if ( sorted.Count == 0 )
        {
            Current = Clamp( new CellRef( 0, 0 ) );
            Anchor  = Current;
            _ranges.Add( ExpandToMerges( GridRange.Single( Current ) ) );
            Kind    = SelectionKind.Cells;
            SelectionChanged?.Invoke();
            return;
        }
        int runStart = sorted[ 0 ];
        int runEnd   = runStart;
        for ( int i = 1; i < sorted.Count; i++ )
        {
            if ( sorted[ i ] == runEnd + 1 )
            {
                runEnd = sorted[ i ];
            }
            else
            {
                _ranges.Add( ExpandToMerges( new GridRange( 0, runStart, _model.RowCount - 1, runEnd ) ) );
                runStart = runEnd = sorted[ i ];
            }
        }
        _ranges.Add( ExpandToMerges( new GridRange( 0, runStart, _model.RowCount - 1, runEnd ) ) );
        Anchor  = new CellRef( 0, sorted[ 0 ] );
        Current = Anchor;
        Kind    = SelectionKind.Columns;
        SelectionChanged?.Invoke();
    }
}
