/*
 * Stores a set of calendar days as a list of date ranges and exposes them as a flat list of single
 * days through the generic and non-generic list interfaces. Each public mutator truncates its
 * inputs to the Date part, edits the range list through a protected virtual hook, then calls
 * Normalize, which sorts the ranges and merges any that intersect. Positional access treats the
 * ranges as laid end to end: index 0 is the first range's start day, and each range adds its Count
 * of days. Removal splits any partly covered range into the pieces left on either side of the
 * removed span.
 */
#nullable disable

using System;
using System.Collections;
using System.Collections.Generic;

internal class DateRangeCollection : IList, ICollection, IEnumerable, IList<DateTime>, ICollection<DateTime>, IEnumerable<DateTime>
{
    /// <summary>
    /// Step used to walk the days of a range and to cut a range one day before or after a removed
    /// span.
    /// </summary>
    internal static readonly TimeSpan OneDay = new TimeSpan(1, 0, 0, 0);

    /// <summary>
    /// Backing ranges; public mutators sort and merge them after each change, but Ranges hands out
    /// this list itself, so ranges added through it skip Normalize until the next mutator runs.
    /// </summary>
    private List<DateRange> rangeList;

    internal DateRangeCollection()
    {
      this.rangeList = new List<DateRange>();
    }

    public List<DateRange> Ranges
    {
      get
      {
        return this.rangeList;
      }
    }

    /// <summary>
    /// Returns the days held by earlier ranges plus the offset from the start of the first range
    /// holding the day; e.g. ranges of days 1–3 and 10–12 with item day 11 give 3 + 1 = 4. Returns
    /// -1 when no range holds it.
    /// </summary>
    public int IndexOf(DateTime item)
    {
      item = item.Date;
      int index = 0;
      for (int i = 0; i < this.Ranges.Count; i++)
      {
        if (this.Ranges[i].Contains(item))
          return index + (int) (item - this.Ranges[i].DateStart).TotalDays;
        index += this.Ranges[i].Count;
      }
      return -1;
    }

    public void Insert(int index, DateTime item)
    {
      this.Add(item);
    }

    public void RemoveAt(int index)
    {
      // Looks up the day at the position first, so an index past the end throws from the indexer
      // before anything is removed.
      this.Remove(this[index]);
    }

    public DateTime this[int index]
    {
      get
      {
        if (index < 0)
          throw new ArgumentOutOfRangeException(nameof (index));
        // Subtracts each range's day count from index until a range is long enough; e.g. two
        // ranges of 3 days and index 4 land in the second range at offset 1.
        for (int i = 0; i < this.Ranges.Count; i++)
        {
          if (this.Ranges[i].Count > index)
            return this.Ranges[i].DateStart + TimeSpan.FromDays((double) index);
          index -= this.Ranges[i].Count;
        }
        throw new ArgumentOutOfRangeException(nameof (index));
      }
      set
      {
        this.SetAt(index, value);
      }
    }

    public void AddCollection(DateRangeCollection collection)
    {
      if (collection == null)
        throw new ArgumentNullException(nameof (collection));
      // Copies each range as a new DateRange, then merges only once at the end.
      this.AddItems(collection);
      this.Normalize();
    }

    protected virtual void AddItems(DateRangeCollection collection)
    {
      for (int index = 0; index < collection.Ranges.Count; ++index)
        this.Ranges.Add(new DateRange(collection.Ranges[index].DateStart, collection.Ranges[index].DateEnd));
    }

    public void Add(DateTime date)
    {
      date = date.Date;
      // A single day is stored as a range whose start and end are the same day.
      this.AppendRange(date, date);
      this.Normalize();
    }

    public void AddPeriod(DateTime dateStart, DateTime dateEnd)
    {
      dateStart = dateStart.Date;
      dateEnd = dateEnd.Date;
      this.AppendRange(dateStart, dateEnd);
      this.Normalize();
    }

    /// <summary>
    /// Appends without sorting; every caller runs Normalize afterwards.
    /// </summary>
    protected virtual void AppendRange(DateTime dateStart, DateTime dateEnd)
    {
      this.Ranges.Add(new DateRange(dateStart, dateEnd));
    }

    internal void RemoveCollection(DateRangeCollection collection)
    {
      if (collection == null)
        throw new ArgumentNullException(nameof (collection));
      for (int index = 0; index < collection.Ranges.Count; ++index)
        this.RemoveRange(collection.Ranges[index].DateStart, collection.Ranges[index].DateEnd);
      this.Normalize();
    }

    public bool Remove(DateTime date)
    {
      date = date.Date;
      bool removed = this.RemoveRange(date, date);
      this.Normalize();
      return removed;
    }

    public bool RemovePeriod(DateTime dateStart, DateTime dateEnd)
    {
      dateStart = dateStart.Date;
      dateEnd = dateEnd.Date;
      bool removed = this.RemoveRange(dateStart, dateEnd);
      this.Normalize();
      return removed;
    }

    /// <summary>
    /// Walks backward so RemoveAt does not shift ranges not yet visited. The parts left outside the
    /// span are gathered in a separate collection and appended after the loop, so they are never
    /// tested against the span again. Returns true when any range intersected the span.
    /// </summary>
    protected virtual bool RemoveRange(DateTime dateStart, DateTime dateEnd)
    {
      DateRange span = new DateRange(dateStart, dateEnd);
      DateRangeCollection collection = new DateRangeCollection();
      bool removed = false;
      for (int index = this.Ranges.Count - 1; index >= 0; --index)
      {
        if (this.Ranges[index].IsIntersectsWith(span))
        {
          removed = true;
          DateRange existing = this.Ranges[index];
          this.Ranges.RemoveAt(index);
          if (!span.Contains(existing))
          {
            // A range wider than the span on both sides keeps a head and a tail, e.g. days 1–10
            // minus 4–6 leave 1–3 and 7–10; otherwise a range starting inside the span keeps only
            // its tail and one starting before keeps only its head.
            if (existing.DateStart < span.DateStart && existing.DateEnd > span.DateEnd)
            {
              collection.AddPeriod(existing.DateStart, span.DateStart - DateRangeCollection.OneDay);
              collection.AddPeriod(span.DateEnd + DateRangeCollection.OneDay, existing.DateEnd);
            }
            else if (existing.DateStart >= span.DateStart)
              collection.AddPeriod(span.DateEnd + DateRangeCollection.OneDay, existing.DateEnd);
            else
              collection.AddPeriod(existing.DateStart, span.DateStart - DateRangeCollection.OneDay);
          }
        }
      }
      for (int index = 0; index < collection.Ranges.Count; ++index)
        this.Ranges.Add(new DateRange(collection.Ranges[index].DateStart, collection.Ranges[index].DateEnd));
      return removed;
    }

    public void SetAt(int index, DateTime date)
    {
      this.ReplaceAt(index, date);
      this.Normalize();
    }

    protected virtual void ReplaceAt(int index, DateTime date)
    {
      // The day at index is read before any range changes, then cut out the same way RemoveRange
      // does; SetAt merges after the new day is added.
      DateRange removed = new DateRange(this[index], this[index]);
      DateRangeCollection collection = new DateRangeCollection();
      for (int rangeIndex = this.Ranges.Count - 1; rangeIndex >= 0; --rangeIndex)
      {
        if (this.Ranges[rangeIndex].IsIntersectsWith(removed))
        {
          DateRange existing = this.Ranges[rangeIndex];
          this.Ranges.RemoveAt(rangeIndex);
          if (!removed.Contains(existing))
          {
            if (existing.DateStart < removed.DateStart && existing.DateEnd > removed.DateEnd)
            {
              collection.AddPeriod(existing.DateStart, removed.DateStart - DateRangeCollection.OneDay);
              collection.AddPeriod(removed.DateEnd + DateRangeCollection.OneDay, existing.DateEnd);
            }
            else if (existing.DateStart >= removed.DateStart)
              collection.AddPeriod(removed.DateEnd + DateRangeCollection.OneDay, existing.DateEnd);
            else
              collection.AddPeriod(existing.DateStart, removed.DateStart - DateRangeCollection.OneDay);
          }
        }
      }
      for (int pieceIndex = 0; pieceIndex < collection.Ranges.Count; ++pieceIndex)
        this.Ranges.Add(new DateRange(collection.Ranges[pieceIndex].DateStart, collection.Ranges[pieceIndex].DateEnd));
      // Appended last; the Normalize call in SetAt sorts it into place and merges it with any
      // range it intersects.
      this.Ranges.Add(new DateRange(date.Date, date.Date));
    }

    public void Clear()
    {
      this.ClearItems();
    }

    protected virtual void ClearItems()
    {
      this.Ranges.Clear();
    }

    public bool Contains(DateTime date)
    {
      date = date.Date;
      for (int index = 0; index < this.Ranges.Count; ++index)
      {
        if (this.Ranges[index].Contains(date))
          return true;
      }
      return false;
    }

    /// <summary>
    /// Three-valued: false when no range intersects the period, true when the first intersecting
    /// range holds all of it, null when that range holds only part of it.
    /// </summary>
    public bool? ContainsRange(DateTime dateStart, DateTime dateEnd)
    {
      dateStart = dateStart.Date;
      dateEnd = dateEnd.Date;
      for (int index = 0; index < this.Ranges.Count; ++index)
      {
        DateRange dateTimeRange = new DateRange(dateStart, dateEnd);
        if (this.Ranges[index].IsIntersectsWith(dateTimeRange))
          return this.Ranges[index].Contains(dateTimeRange) ? new bool?(true) : new bool?();
      }
      return new bool?(false);
    }

    public int Count
    {
      get
      {
        // Recomputed on every call by summing the day counts of all ranges.
        int count = 0;
        for (int index = 0; index < this.Ranges.Count; ++index)
          count += this.Ranges[index].Count;
        return count;
      }
    }

    public bool IsReadOnly
    {
      get
      {
        return false;
      }
    }

    public void CopyTo(DateTime[] array, int index)
    {
      if (array == null)
        throw new ArgumentNullException(nameof (array));
      if (index < 0 || index > array.Length)
        throw new ArgumentOutOfRangeException(nameof (index));
      // Checks that every day fits from index onward before writing any of them.
      if (array.Length - index < this.Count)
        throw new ArgumentException(GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("ICollection.InsufficientSpace"));
      foreach (DateTime dateTime in this)
      {
        array[index] = dateTime;
        ++index;
      }
    }

    public IEnumerator<DateTime> GetEnumerator()
    {
      // Yields each range's start day, then steps one day at a time up to DateEnd, so a one-day
      // range yields once; days come out in list order, which is sorted after Normalize.
      for (int i = 0; i < this.Ranges.Count; ++i)
      {
        DateTime current = this.Ranges[i].DateStart;
        yield return current;
        while (current < this.Ranges[i].DateEnd)
        {
          current += DateRangeCollection.OneDay;
          yield return current;
        }
      }
    }

    int IList.Add(object value)
    {
      if (value == null)
        throw new ArgumentNullException(nameof (value));
      this.Add((DateTime) value);
      // Reports the position the day holds after Normalize has merged it, not the end of the list.
      return this.IndexOf((DateTime) value);
    }

    void IList.Clear()
    {
      this.Clear();
    }

    bool IList.Contains(object value)
    {
      if (value == null)
        throw new ArgumentNullException(nameof (value));
      return this.Contains((DateTime) value);
    }

    int IList.IndexOf(object value)
    {
      // A null value reports not found here, while the other IList members throw on null.
      if (value == null)
        return -1;
      return this.IndexOf((DateTime) value);
    }

    void IList.Insert(int index, object value)
    {
      if (value == null)
        throw new ArgumentNullException(nameof (value));
      this.Insert(index, (DateTime) value);
    }

    bool IList.IsFixedSize
    {
      get
      {
        return false;
      }
    }

    bool IList.IsReadOnly
    {
      get
      {
        return this.IsReadOnly;
      }
    }

    void IList.Remove(object value)
    {
      if (value == null)
        throw new ArgumentNullException(nameof (value));
      this.Remove((DateTime) value);
    }

    void IList.RemoveAt(int index)
    {
      this.RemoveAt(index);
    }

    object IList.this[int index]
    {
      get
      {
        return (object) this[index];
      }
      set
      {
        if (value == null)
          throw new ArgumentNullException(nameof (value));
        this[index] = (DateTime) value;
      }
    }

    int ICollection.Count
    {
      get
      {
        return this.Count;
      }
    }

    bool ICollection.IsSynchronized
    {
      get
      {
        return false;
      }
    }

    object ICollection.SyncRoot
    {
      get
      {
        // Shares the lock object of the backing List.
        return ((ICollection) this.Ranges).SyncRoot;
      }
    }

    /// <summary>
    /// Accepts only a one-dimensional, zero-based array with room for every day, then copies the
    /// enumerated days through a temporary List&lt;DateTime&gt;.
    /// </summary>
    void ICollection.CopyTo(Array array, int index)
    {
      if (array == null)
        throw new ArgumentNullException(nameof (array));
      if (array.Rank != 1)
        throw new ArgumentException();
      if (array.GetLowerBound(0) != 0)
        throw new ArgumentException();
      if (index < 0 || index > array.Length)
        throw new ArgumentOutOfRangeException(nameof (index));
      if (array.Length - index < this.Count)
        throw new ArgumentException(GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("ICollectio.InsufficientSpace"));
      ((ICollection) new List<DateTime>((IEnumerable<DateTime>) this)).CopyTo(array, index);
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return (IEnumerator) this.GetEnumerator();
    }

    /// <summary>
    /// Walks from the end and folds each range into its predecessor when the two intersect, keeping
    /// the earlier start and the later end; going backward lets a merged range be compared again
    /// with the one before it. E.g. if sorting leaves 1–5, 3–8, 7–9, then 7–9 joins 3–8 as 3–9,
    /// which joins 1–5 as 1–9.
    /// </summary>
    internal void Normalize()
    {
      this.Ranges.Sort();
      for (int index = this.Ranges.Count - 1; index >= 1; --index)
      {
        if (this.Ranges[index].IsIntersectsWith(this.Ranges[index - 1]))
        {
          DateRange later = this.Ranges[index];
          DateRange earlier = this.Ranges[index - 1];
          this.Ranges.RemoveAt(index);
          DateTime min = ((later.DateStart < earlier.DateStart) ? later.DateStart : earlier.DateStart);
          DateTime max = ((later.DateEnd > earlier.DateEnd) ? later.DateEnd : earlier.DateEnd);
          this.Ranges[index - 1] = new DateRange(min, max);
        }
      }
    }

    /// <summary>
    /// Builds a new list holding this instance's DateRange elements, so normalizing the copy leaves
    /// this instance's list order untouched.
    /// </summary>
    internal DateRangeCollection Clone()
    {
      DateRangeCollection dateIntCollection = new DateRangeCollection();
      dateIntCollection.rangeList = new List<DateRange>((IEnumerable<DateRange>) this.Ranges);
      dateIntCollection.Normalize();
      return dateIntCollection;
    }

    public bool HasItems
    {
      get
      {
        // Checks the range list directly instead of summing day counts through Count.
        return this.Ranges.Count > 0;
      }
    }
}
