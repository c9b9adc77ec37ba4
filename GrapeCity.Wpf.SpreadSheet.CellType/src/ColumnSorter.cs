/*
 * Orders the rows of an ItemsControl by one column's values without moving the items themselves,
 * by building two index maps: display position to source index and source index to display
 * position. ApplySort wraps each request in a SortOperation and runs it at once, or, if one is
 * already running, keeps it as the single pending request. The running operation fills its Indices
 * with 0..n-1 and sorts them by QuickSort, falling back to InsertionSort for small ranges;
 * CompareRows and SwapRows read and permute the running operation's Indices. When an operation
 * finishes, any pending request is started through the Dispatcher and SortChanged reports the
 * result. Strings are compared by CultureAwareComparer using the current culture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Threading;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

// sorting
internal class ColumnSorter
{
    /// <summary>
    /// Ranges where end - start is below this value, i.e. at most 15 elements, are sorted by
    /// insertion sort instead of partitioning.
    /// </summary>
    private const int QuickSortThreshold = 15;
    private ItemsControl _listView;
    private IComparer<object> _defaultComparer;
    /// <summary>
    /// Entry k holds the source index shown at display position k; null means unsorted, so index
    /// conversions return their input.
    /// </summary>
    private List<int> _sortedToUnsortedMap;
    /// <summary>
    /// Inverse of the map above: entry s holds the display position of source index s.
    /// </summary>
    private List<int> _unsortedToSortedMap;
    private ListSortDirection? _lastSortDirection;
    private ListColumn _lastSortedListColumn;
    /// <summary>
    /// Only one request runs at a time, and only the latest waiting request is kept: a second
    /// ApplySort during a run overwrites any earlier pending one.
    /// </summary>
    private SortOperation _requestProcess;
    private SortOperation _pendingRequest;
    public event EventHandler<SortChangedEventArgs> SortChanged;
    /// <summary>
    /// Supplies random pivot positions for QuickSort.
    /// </summary>
    private Random _rand = new Random();
    public ColumnSorter(ItemsControl listView)
    {
        _listView = listView;
    }

    public System.Windows.Controls.ItemsControl Host
    {
        get { return _listView; }
    }

    // get the item count
    public int ItemCount
    {
        get
        {
            if (Host != null)
            {
                // ItemCollection derives from CollectionView, so this cast holds for the items of
                // any ItemsControl.
                return ((CollectionView)Host.Items).Count;
            }
            return 0;
        }
    }

    public List<int> SortedIndices
    {
        get { return _sortedToUnsortedMap; }
    }

    public List<int> InverseIndices
    {
        get { return _unsortedToSortedMap; }
    }

    private IComparer<object> DefaultComparer
    {
        get
        {
            if (_defaultComparer == null)
            {
                // Created on first use with the culture current at that moment; later culture
                // changes do not reach this comparer.
                _defaultComparer = new CultureAwareComparer(CultureInfo.CurrentCulture);
            }
            return _defaultComparer;
        }
    }

    private SortOperation CurrentRequest
    {
        get { return _requestProcess; }
    }

    private List<int> CreateSequentialMap(int count)
    {
        var map = new List<int>();
        for (var i = 0; i < count; i++)
        {
            map.Add(i);
        }
        return map;
    }

    public void ClearSort()
    {
        ApplySort(null, null);
    }

    public void ApplySort(ListColumn targetListColumn, ListSortDirection? sortDirection)
    {
        // Nothing to do when clearing while no sort is recorded and none is running.
        if (targetListColumn == null && this.SortColumn == null && CurrentRequest == null)
        {
            return;
        }

        // A null column or null direction makes the operation clear both maps instead of sorting.
        var requestProcess = new SortOperation(this, targetListColumn, sortDirection);
        if (CurrentRequest == null)
        {
            // start request
            _requestProcess = requestProcess;
            StartRequestProcess();
        }
        else
        {
            // wait end of current request
            _pendingRequest = requestProcess;
        }
    }

    /// <summary>
    /// With a sorted map of [2,0,1] the inverse is [1,2,0], so source row 0 appears at display
    /// position 1.
    /// </summary>
    public int ToDisplayIndex(int unsorted)
    {
        if (_unsortedToSortedMap == null)
        {
            return unsorted;
        }
        return _unsortedToSortedMap[unsorted];
    }

    public int ToSourceIndex(int sorted)
    {
        if (_sortedToUnsortedMap == null)
        {
            return sorted;
        }
        return _sortedToUnsortedMap[sorted];
    }

    /// <summary>
    /// Reads from the running operation's column, so this is only valid while _requestProcess is
    /// set, i.e. during its Execute.
    /// </summary>
    private object GetColValue(int idx)
    {
        var item = Host.Items[idx];
        var colValue = this._requestProcess.Column.GetValueOrDefault(item);
        return colValue;
    }

    /// <summary>
    /// Takes positions in the operation's Indices, not source indices. Null and DBNull sort before
    /// all other values in ascending order, and pairs where neither value is IComparable count as
    /// equal.
    /// </summary>
    protected virtual int CompareRows(int indexA, int indexB)
    {
        // compare value
        var returnVal = 0;
        var valueA = GetColValue(this._requestProcess.Indices[indexA]);
        var valueB = GetColValue(this._requestProcess.Indices[indexB]);

        if (IsNull(valueA))
        {
            if (!IsNull(valueB))
            {
                returnVal = -1;
            }
        }
        else
        {
            if (IsNull(valueB))
            {
                returnVal = 1;
            }
            else
            {
                var isComparableA = valueA is IComparable;
                var isComparableB = valueB is IComparable;

                if (isComparableA || isComparableB)
                {
                    // Any exception thrown by the comparison ends the whole sort through the catch
                    // in Execute, which then reports failure.
                    returnVal = DefaultComparer.Compare(valueA, valueB);
                }
            }
        }

        if (returnVal == 0)
        {
            // Ties are broken by source index, e.g. equal values at sources 3 and 5 give -2, so 3
            // stays first; this happens before the direction is applied, so equal rows keep source
            // order even when descending.
            returnVal = this._requestProcess.Indices[indexA] - this._requestProcess.Indices[indexB];  //Stable quick-sort
        }
        else
        {
            if (this._requestProcess.Direction != ListSortDirection.Ascending)
            {
                returnVal = -returnVal;
            }
        }

        return returnVal;
    }

    /// <summary>
    /// Only the entries of Indices are exchanged; the items in the host are never moved.
    /// </summary>
    protected virtual void SwapRows(int indexA, int indexB)
    {
        var i = this._requestProcess.Indices[indexA];
        this._requestProcess.Indices[indexA] = this._requestProcess.Indices[indexB];
        this._requestProcess.Indices[indexB] = i;
    }

    private void StartRequestProcess()
    {
        if (_requestProcess != null)
        {
            // Subscribed before Execute because Execute runs synchronously and raises Completed
            // before it returns.
            _requestProcess.Completed += OnSortingFinished;
            _requestProcess.Execute();
        }
    }

    private void OnSortingFinished(object sender, SortOperation.SortCompletedEventArgs e)
    {
        this._requestProcess.Completed -= OnSortingFinished;
        // The pending request is promoted before the event is raised, so HasPendingSort below
        // reports whether another sort is queued.
        _requestProcess = _pendingRequest;
        _pendingRequest = null;
        if (_requestProcess != null)
        {
            // start pending request
            Host.Dispatcher.BeginInvoke(new Action(StartRequestProcess));
        }
        var process = sender as SortOperation;
        var prevsTargetColumn = SortColumn;
        // A failed sort leaves the recorded column and direction unchanged.
        if (e.Succeeded)
        {
            _lastSortDirection = process.Direction;
            // A clearing request has a null direction, so the recorded column is cleared as well.
            _lastSortedListColumn = _lastSortDirection != null ? process.Column : null;
        }
        OnSortChanged(new SortChangedEventArgs(_requestProcess != null, e.Succeeded, prevsTargetColumn, process.Column));
    }

    protected virtual void SortAllItems()
    {
        // Sorts the whole range; for an empty list this is QuickSort(0, -1), which returns at
        // once.
        QuickSort(0, ItemCount - 1);
    }

    private void InsertionSort(int start, int end)
    {
        for (var i = start + 1; i <= end; ++i)
        {
            // Moves element i left while its predecessor compares greater, stopping at start.
            for (var n = i; n > start && CompareRows(n - 1, n) > 0; n--)
            {
                SwapRows(n - 1, n);
            }
        }
    }

    private void QuickSort(int start, int end)
    {
        if (start >= end)
        {
            return;
        }

        // For example, start 0 and end 14 give 14, below 15, so 15 elements go to insertion sort,
        // while 16 or more are partitioned.
        if (end - start < QuickSortThreshold)
        {
            InsertionSort(start, end);
            return;
        }

        var i = start;
        var j = end - 1;

        // Random.Next excludes its upper bound, so the pivot comes from start..end-2 and is parked
        // at end, where every comparison below reads it.
        SwapRows(_rand.Next(i, j), end);

        // i skips elements less than the pivot and j skips elements greater than it; the
        // out-of-place pair they stop on is swapped.
        while (i < j)
        {
            while (i < j)
            {
                if (CompareRows(i, end) >= 0)
                {
                    break;
                }
                ++i;
            }

            while (j > i)
            {
                if (CompareRows(j, end) <= 0)
                {
                    break;
                }
                --j;
            }

            if (i < j)
            {
                SwapRows(i++, j--);
            }
        }

        // Moves the pivot into position j when the element there is greater, before recursing on
        // start..j and j+1..end.
        if (CompareRows(j, end) > 0)
        {
            SwapRows(j, end);
        }

        QuickSort(start, j);
        QuickSort(j + 1, end);
    }

    /// <summary>
    /// DBNull is treated the same as null so database values with no content sort together with
    /// nulls.
    /// </summary>
    public static bool IsNull(object value)
    {
        if (value == null)
        {
            return true;
        }

        if (value is DBNull)
        {
            return true;
        }

        return false;
    }

    protected virtual void OnSortChanged(SortChangedEventArgs e)
    {
        if (SortChanged != null)
        {
            SortChanged(this, e);
        }
    }

    internal ListSortDirection? SortDirection
    {
        get { return _lastSortDirection; }
    }

    internal ListColumn SortColumn
    {
        get { return _lastSortedListColumn; }
    }

    // Eventarg
    public class SortChangedEventArgs : EventArgs
    {
        /// <summary>
        /// True when another sort was queued and has already been scheduled to run.
        /// </summary>
        public bool HasPendingSort { get; private set; }
        public bool SortApplied { get; private set; }
        public ListColumn PreviousColumn { get; private set; }
        public ListColumn NewColumn { get; private set; }
        public SortChangedEventArgs(bool hasPending, bool sortingSucceeded, ListColumn previousListColumn, ListColumn currentListColumn)
        {
            HasPendingSort = hasPending;
            SortApplied = sortingSucceeded;
            PreviousColumn = previousListColumn;
            NewColumn = currentListColumn;
        }
    }

    /// <summary>
    /// One sort or clear request; Indices starts as the identity permutation and is permuted in
    /// place by the owner's sort routines.
    /// </summary>
    private class SortOperation
    {
        private ColumnSorter _listCollectionView;
        private ListColumn _targetListColumn;
        private ListSortDirection? _sortDirection;
        private System.Collections.Generic.List<int> _beforeMap;
        public event EventHandler<SortCompletedEventArgs> Completed;

        public ColumnSorter Owner
        {
            get { return _listCollectionView; }
        }

        public ListColumn Column
        {
            get { return _targetListColumn; }
        }

        public ListSortDirection? Direction
        {
            get { return _sortDirection; }
        }

        public System.Collections.Generic.List<int> Indices
        {
            get { return _beforeMap; }
        }

        public SortOperation(ColumnSorter listCollectionView, ListColumn targetListColumn, ListSortDirection? sortDirection)
        {
            this._listCollectionView = listCollectionView;
            this._targetListColumn = targetListColumn;
            this._sortDirection = sortDirection;
        }

        /// <summary>
        /// Relies on the owner's _requestProcess being this operation, because CompareRows and
        /// SwapRows read through it. On failure the owner's maps are left as they were and
        /// Completed reports false.
        /// </summary>
        public void Execute()
        {
            if (Owner != null)
            {
                var successed = true;
                if (Column != null && this._sortDirection != null)
                {
                    var unsortedToSortedMap = Owner.CreateSequentialMap(Owner.ItemCount);
                    this._beforeMap = unsortedToSortedMap;
                    if (Owner.ItemCount > 0)
                    {
                        if (Direction != null)
                        {
                            try
                            {
                                Owner.SortAllItems();
                            }
                            catch
                            {
                                successed = false;
                            }
                        }
                    }
                    if (successed)
                    {
                        // The permuted list becomes the display-to-source map; example [2,0,1]
                        // yields the inverse [1,2,0] in the loop below.
                        Owner._sortedToUnsortedMap = this._beforeMap;
                        // Only its length matters here; every entry is overwritten by the loop
                        // below to form the source-to-display map.
                        var sortedToUnsortedMap = Owner.CreateSequentialMap(Owner.ItemCount);
                        for (int i = 0; i < Owner.ItemCount; i++)
                        {
                            sortedToUnsortedMap[this._beforeMap[i]] = i;
                        }
                        Owner._unsortedToSortedMap = sortedToUnsortedMap;
                    }
                }
                else
                {
                    Owner._sortedToUnsortedMap = null;
                    Owner._unsortedToSortedMap = null;
                }
                OnCompleted(new SortCompletedEventArgs(successed));
            }
        }

        protected virtual void OnCompleted(SortCompletedEventArgs e)
        {
            if (Completed != null)
            {
                Completed(this, e);
            }
        }

        internal class SortCompletedEventArgs : EventArgs
        {
            public bool Succeeded { get; set; }
            public SortCompletedEventArgs(bool success)
            {
                Succeeded = success;
            }
        }
    }
}

/// <summary>
/// Compares two strings with the given culture, case-sensitively; any other pair goes to
/// Comparer&lt;object&gt;.Default, which relies on IComparable.
/// </summary>
internal class CultureAwareComparer : IComparer<object>
{
    private CultureInfo _culture;
    public CultureAwareComparer(CultureInfo culture)
    {
        _culture = culture;
    }

    public int Compare(object x, object y)
    {
        if (x is string && y is string && _culture != null)
        {
            // A new culture comparer is created on every call, including each comparison made
            // while sorting.
            return StringComparer.Create(_culture, false).Compare(x as string, y as string);
        }
        return Comparer<object>.Default.Compare(x, y);
    }
}
