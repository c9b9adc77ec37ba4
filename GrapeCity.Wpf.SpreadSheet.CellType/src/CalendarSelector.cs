/*
 * Turns clicks and drags on a drop-down calendar into date selections, following the selection
 * mode and two key flags read from KeyState.m_ayk. SelectDate writes straight into the linked
 * DateSelection, bracketed by m_baf and m_bag. The Apply* methods work on a pending copy held in
 * SelectedRanges instead. ApplyClickDate or ApplyClickRange reads the key flags and copies the
 * committed selection into the pending list. ApplyDragDate or ApplyDragRange then reuses those
 * flags and _isDeselecting to rebuild it. SyncSelection writes the pending list back into
 * Selection, and ResetHighlights throws it away.
 */
using System;
using System.Threading;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class CalendarSelector
{
    /// <summary>
    /// Set by ApplyClickDate and ApplyClickPeriod from the first flag of KeyState.m_ayk, and read
    /// again by later drag calls; it keeps its value until the next click.
    /// </summary>
    private bool _toggleKeyDown;
    /// <summary>
    /// Second flag of KeyState.m_ayk; when set, a click extends from AnchorDate instead of moving
    /// the anchor.
    /// </summary>
    private bool _extendKeyDown;
    /// <summary>
    /// Created lazily by SelectedRanges, so every access goes through that getter, which also hooks
    /// the change event.
    /// </summary>
    private NotifyingDateRangeList _selectedRanges;
    private CalendarSelectionMode _selectionMode;
    private DateSelection _selection;
    private GcDropDownCalendar _calendar;
    /// <summary>
    /// Visible start and end dates; they stay at DateTime.MinValue when the two-date constructor is
    /// used.
    /// </summary>
    private DateTime _rangeStart;
    private DateTime _rangeEnd;
    /// <summary>
    /// AnchorDate is the fixed end of an extended selection, and CurrentDate is the end that
    /// follows the pointer.
    /// </summary>
    private DateTime _anchorDate;
    private DateTime _currentDate;
    /// <summary>
    /// Set when a toggle click lands on something already selected, so later drags remove the span
    /// instead of adding it; SyncSelection and ResetHighlights clear it.
    /// </summary>
    private bool _isDeselecting;
    private EventHandler _rangesChanged;
    /// <summary>
    /// Every date is cut to its Date part. The calendar comes from linkedSelectedValues.p_t, so the
    /// selection must already be linked to a calendar. The selection mode keeps its enum default
    /// unless the six-argument overload is used.
    /// </summary>
    public CalendarSelector(DateTime current, DateTime dateTime, DateSelection linkedSelectedValues)
    {
        this._currentDate = current.Date;
        this._anchorDate = dateTime.Date;
        this._selection = linkedSelectedValues;
        this._calendar = linkedSelectedValues.p_t;
    }
    public CalendarSelector(DateTime current, DateTime dateTime, DateTime visibleStartDate, DateTime visibleEndDate, DateSelection linkedSelectedValues)
      : this(current, dateTime, linkedSelectedValues)
    {
        this._rangeStart = visibleStartDate.Date;
        this._rangeEnd = visibleEndDate.Date;
    }
    public CalendarSelector(DateTime current, DateTime dateTime, DateTime visibleStartDate, DateTime visibleEndDate, DateSelection linkedSelectedValues, CalendarSelectionMode selectionMode)
      : this(current, dateTime, visibleStartDate, visibleEndDate, linkedSelectedValues)
    {
        this._selectionMode = selectionMode;
    }
    public DateSelection Selection
    {
        get
        {
            return this._selection;
        }
    }
    public DateTime RangeStart
    {
        get
        {
            return this._rangeStart;
        }
        set
        {
            // Comparing only the date part makes setting another time on the same day a no-op with
            // no notification.
            if (this._rangeStart.CompareTo(value.Date) == 0)
                return;
            this._rangeStart = value.Date;
            this.OnVisibleRangeChanged();
        }
    }
    public DateTime RangeEnd
    {
        get
        {
            return this._rangeEnd;
        }
        set
        {
            if (this._rangeEnd.CompareTo(value.Date) == 0)
                return;
            this._rangeEnd = value.Date;
            this.OnVisibleRangeChanged();
        }
    }
    public GcDropDownCalendar Calendar
    {
        get
        {
            return this._calendar;
        }
    }
    internal DateTime AnchorDate
    {
        get
        {
            return this._anchorDate;
        }
        set
        {
            this._anchorDate = value.Date;
        }
    }
    public DateTime CurrentDate
    {
        get
        {
            return this._currentDate;
        }
        set
        {
            this._currentDate = value.Date;
        }
    }
    /// <summary>
    /// Finds the period of the calendar button that Calendar.m_dcj returns for AnchorDate. If there
    /// is no such button or it has no CalendarInfo, it falls back to a one-day range on the anchor.
    /// </summary>
    public DateRange CurrentRange
    {
        get
        {
            CalendarButton calendarButton = this.Calendar.m_dcj(this.AnchorDate);
            if (calendarButton != null && calendarButton.CalendarInfo != null)
                return new DateRange(calendarButton.CalendarInfo.StartDate, calendarButton.CalendarInfo.EndDate);
            return new DateRange(this.AnchorDate, this.AnchorDate);
        }
    }
    public CalendarSelectionMode SelectionMode
    {
        get
        {
            return this._selectionMode;
        }
        // Changing the mode clears the committed selection through ClearSelection; setting the
        // same mode leaves the selection untouched.
        set
        {
            if (this._selectionMode == value)
                return;
            this._selectionMode = value;
            this.ClearSelection();
        }
    }
    public NotifyingDateRangeList SelectedRanges
    {
        get
        {
            if (this._selectedRanges == null)
            {
                this._selectedRanges = new NotifyingDateRangeList();
                // Subscribing here means every change to the pending list raises this class's
                // RangesChanged.
                this._selectedRanges.RangesChanged += new EventHandler(this.OnSelectedRangesChanged);
            }
            return this._selectedRanges;
        }
    }
    /// <summary>
    /// In Day mode the single date is used. In other modes the date grows to the period of its
    /// calendar button, or stays a one-day range if there is none, and is passed to SelectPeriod.
    /// </summary>
    public void SelectDate(CalendarMode calendarMode, DateTime dateTime)
    {
        DateTime date = dateTime.Date;
        if (calendarMode == CalendarMode.Day)
        {
            this.SelectSingleDate(date);
        }
        else
        {
            CalendarButton calendarButton = this.Calendar.m_dcj(date);
            DateRange range = new DateRange(date, date);
            if (calendarButton != null && calendarButton.CalendarInfo != null)
                range = new DateRange(calendarButton.CalendarInfo.StartDate, calendarButton.CalendarInfo.EndDate);
            this.SelectPeriod(range);
        }
    }
    /// <summary>
    /// Orders the anchor and the clicked date into an earlier and a later end. With anchor Mar 10
    /// and a click on Mar 4, the extended period is Mar 4–10 and the anchor stays Mar 10.
    /// </summary>
    private void SelectSingleDate(DateTime date)
    {
        DateTime dateTime = this.AnchorDate;
        DateTime item = date;
        if (dateTime > item)
        {
            item = this.AnchorDate;
            dateTime = date;
        }
        // When p_bai is true nothing changes, not even the anchor or current date.
        if (this.Selection.p_bai)
            return;
        this.Selection.m_baf();
        bool shiftKeyDown;
        bool controlKeyDown;
        KeyState.m_ayk(out shiftKeyDown, out controlKeyDown);
        switch (this.SelectionMode)
        {
            case CalendarSelectionMode.SingleDate:
                this.Selection.Clear();
                this.Selection.Add(date);
                this.AnchorDate = date;
                this.CurrentDate = date;
                break;
            case CalendarSelectionMode.SingleRange:
                // Without the second key flag the click replaces the selection and moves the
                // anchor. With it, only CurrentDate moves and the selection becomes the ordered
                // span.
                if (!controlKeyDown)
                {
                    this.Selection.Clear();
                    this.Selection.Add(date);
                    this.AnchorDate = date;
                    this.CurrentDate = date;
                    break;
                }
                this.CurrentDate = date;
                this.Selection.Clear();
                this.Selection.AddPeriod(dateTime, item);
                break;
            case CalendarSelectionMode.MultipleRange:
                if (!controlKeyDown)
                {
                    this.Selection.Clear();
                    this.Selection.Add(date);
                    this.AnchorDate = date;
                    this.CurrentDate = date;
                    break;
                }
                this.CurrentDate = date;
                this.Selection.Clear();
                this.Selection.AddPeriod(dateTime, item);
                break;
            case CalendarSelectionMode.None:
                // No selection is made; only the anchor and the current date follow the click.
                this.CurrentDate = this.AnchorDate = date;
                break;
        }
        this.Selection.m_bag();
    }
    /// <summary>
    /// Works like SelectSingleDate but on whole periods. An extended selection runs from
    /// first.FirstDate to second.LastDate as ordered by GetOrderedRanges. In SingleDate mode only
    /// the range's first date is selected.
    /// </summary>
    private void SelectPeriod(DateRange range)
    {
        DateRange first;
        DateRange second;
        this.GetOrderedRanges(range, out first, out second);
        if (this.Selection.p_bai)
            return;
        this.Selection.m_baf();
        bool shiftKeyDown;
        bool controlKeyDown;
        KeyState.m_ayk(out shiftKeyDown, out controlKeyDown);
        switch (this.SelectionMode)
        {
            case CalendarSelectionMode.SingleDate:
                this.Selection.Clear();
                this.Selection.Add(range.FirstDate);
                this.AnchorDate = range.FirstDate;
                this.CurrentDate = range.FirstDate;
                break;
            case CalendarSelectionMode.SingleRange:
                if (!controlKeyDown)
                {
                    this.Selection.Clear();
                    this.Selection.AddPeriod(range.FirstDate, range.LastDate);
                    this.AnchorDate = range.FirstDate;
                    this.CurrentDate = range.FirstDate;
                    break;
                }
                this.CurrentDate = range.FirstDate;
                this.Selection.Clear();
                this.Selection.AddPeriod(first.FirstDate, second.LastDate);
                break;
            case CalendarSelectionMode.MultipleRange:
                if (!controlKeyDown)
                {
                    this.Selection.Clear();
                    this.Selection.AddPeriod(range.FirstDate, range.LastDate);
                    this.AnchorDate = range.FirstDate;
                    this.CurrentDate = range.FirstDate;
                    break;
                }
                this.CurrentDate = range.FirstDate;
                this.Selection.Clear();
                this.Selection.AddPeriod(first.FirstDate, second.LastDate);
                break;
            case CalendarSelectionMode.None:
                this.CurrentDate = this.AnchorDate = range.FirstDate;
                break;
        }
        this.Selection.m_bag();
    }
    /// <summary>
    /// Orders the clicked period against CurrentRange, the anchor's period. When
    /// rng.m_azs(CurrentRange) is true, both outputs become rng. Otherwise the earlier one comes
    /// first. Example: anchor period Jan 1–31 and click Mar 1–31 gives Jan then Mar, so the span is
    /// Jan 1–Mar 31; a click on the previous Nov gives Nov then Jan. A comparison of 0 without
    /// m_azs keeps CurrentRange first.
    /// </summary>
    private void GetOrderedRanges(DateRange rng, out DateRange first, out DateRange second)
    {
        bool clickedAfter = false;
        bool clickedBefore = false;
        bool overlap = false;
        if (rng.m_azs(this.CurrentRange))
            overlap = true;
        int comparison = rng.CompareTo(this.CurrentRange);
        if (comparison < 0 && !overlap)
            clickedBefore = true;
        else if (comparison > 0 && !overlap)
            clickedAfter = true;
        first = this.CurrentRange;
        second = rng;
        if (overlap)
            first = second;
        if (clickedAfter)
            return;
        if (clickedBefore)
        {
            first = rng;
            second = this.CurrentRange;
        }
    }
    /// <summary>
    /// Only moves CurrentDate; the anchor and the selection are left as they are.
    /// </summary>
    protected virtual void ResetToToday()
    {
        this.CurrentDate = DateTime.Today;
    }
    internal void ApplyClickDate(DateTime date)
    {
        // The flags are stored in fields because later ApplyDragDate and ApplyDragPeriod calls
        // read them without querying KeyState again.
        KeyState.m_ayk(out this._toggleKeyDown, out this._extendKeyDown);
        // Seeds the pending list with the committed selection, so toggle clicks add to or remove
        // from what is already chosen.
        this.CaptureSelection();
        DateTime s1 = this.AnchorDate;
        DateTime dateTime = date;
        if (s1 > dateTime)
        {
            dateTime = this.AnchorDate;
            s1 = date;
        }
        this.Calendar.m_eji();
        switch (this.SelectionMode)
        {
            case CalendarSelectionMode.SingleDate:
                // Clearing after the capture leaves at most the clicked date in the list. A toggle
                // click on an already selected date leaves it empty and marks a deselection, yet
                // the anchor still moves.
                this.SelectedRanges.Clear();
                if (this._toggleKeyDown)
                {
                    if (!this.IsDateSelected(date))
                    {
                        this.SelectedRanges.Add(date);
                    }
                    else
                    {
                        this._isDeselecting = true;
                    }
                }
                else
                {
                    this.SelectedRanges.Add(date);
                }
                this.AnchorDate = date;
                this.CurrentDate = date;
                break;
            case CalendarSelectionMode.SingleRange:
                if (!this._extendKeyDown)
                {
                    this.AnchorDate = date;
                    this.CurrentDate = date;
                    this.SelectedRanges.Clear();
                    this.SelectedRanges.Add(date);
                    break;
                }
                this.CurrentDate = date;
                this.SelectedRanges.Clear();
                this.SelectedRanges.AddPeriod(s1, dateTime);
                break;
            // With no modifier the click replaces everything. A toggle click adds the date, or
            // removes it if it is already selected. An extend click spans from the anchor to the
            // date, added to the captured ranges when toggle is also down. Example: captured Mar
            // 1–2, anchor Mar 5, toggle and extend click on Mar 8 gives Mar 1–2 and Mar 5–8.
            case CalendarSelectionMode.MultipleRange:
                if (!this._extendKeyDown)
                {
                    if (!this._toggleKeyDown)
                    {
                        this.SelectedRanges.Clear();
                        this.SelectedRanges.Add(date);
                    }
                    else if (!this.IsDateSelected(date))
                    {
                        this.SelectedRanges.Add(date);
                    }
                    else
                    {
                        this._isDeselecting = true;
                        this.SelectedRanges.Remove(date);
                    }
                    this.AnchorDate = date;
                    this.CurrentDate = date;
                    break;
                }
                this.CurrentDate = date;
                if (!this._toggleKeyDown)
                    this.SelectedRanges.Clear();
                this.SelectedRanges.AddPeriod(s1, dateTime);
                break;
            case CalendarSelectionMode.None:
                this.CurrentDate = date;
                break;
        }
    }
    /// <summary>
    /// Swaps reversed ends before building the range, so start Mar 9 and end Mar 2 becomes Mar 2–9.
    /// </summary>
    internal void ApplyClickRange(DateTime startDate, DateTime endDate)
    {
        DateTime dateTime = endDate;
        if (startDate.CompareTo(endDate) > 0)
        {
            endDate = startDate;
            startDate = dateTime;
        }
        DateRange rng = new DateRange(startDate, endDate);
        this.ApplyClickPeriod(rng);
    }
    /// <summary>
    /// Period version of ApplyClickDate. The extend span comes from GetOrderedRanges, and a toggle
    /// deselection removes the whole clicked period.
    /// </summary>
    private void ApplyClickPeriod(DateRange rng)
    {
        KeyState.m_ayk(out this._toggleKeyDown, out this._extendKeyDown);
        this.CaptureSelection();
        DateRange first;
        DateRange second;
        this.GetOrderedRanges(rng, out first, out second);
        this.Calendar.m_eji();
        switch (this.SelectionMode)
        {
            case CalendarSelectionMode.SingleDate:
                this.SelectedRanges.Clear();
                if (this._toggleKeyDown)
                {
                    if (!this.IsRangeSelected(rng.FirstDate, rng.LastDate))
                    {
                        this.SelectedRanges.Add(rng.FirstDate);
                    }
                    else
                    {
                        this._isDeselecting = true;
                    }
                }
                else
                {
                    this.SelectedRanges.Add(rng.FirstDate);
                }
                this.AnchorDate = rng.FirstDate;
                this.CurrentDate = rng.FirstDate;
                break;
            case CalendarSelectionMode.SingleRange:
                if (!this._extendKeyDown)
                {
                    this.AnchorDate = rng.FirstDate;
                    this.CurrentDate = rng.FirstDate;
                    this.SelectedRanges.Clear();
                    this.SelectedRanges.AddPeriod(rng.FirstDate, rng.LastDate);
                    break;
                }
                this.CurrentDate = rng.FirstDate;
                this.SelectedRanges.Clear();
                this.SelectedRanges.AddPeriod(first.FirstDate, second.LastDate);
                break;
            case CalendarSelectionMode.MultipleRange:
                if (!this._extendKeyDown)
                {
                    if (!this._toggleKeyDown)
                    {
                        this.SelectedRanges.Clear();
                        this.SelectedRanges.AddPeriod(rng.FirstDate, rng.LastDate);
                    }
                    else if (!this.IsRangeSelected(rng.FirstDate, rng.LastDate))
                    {
                        this.SelectedRanges.AddPeriod(rng.FirstDate, rng.LastDate);
                    }
                    else
                    {
                        this._isDeselecting = true;
                        this.SelectedRanges.RemovePeriod(rng.FirstDate, rng.LastDate);
                    }
                    this.AnchorDate = rng.FirstDate;
                    this.CurrentDate = rng.FirstDate;
                    break;
                }
                this.CurrentDate = rng.FirstDate;
                if (!this._toggleKeyDown)
                    this.SelectedRanges.Clear();
                this.SelectedRanges.AddPeriod(first.FirstDate, second.LastDate);
                break;
            case CalendarSelectionMode.None:
                this.CurrentDate = rng.FirstDate;
                break;
        }
    }
    /// <summary>
    /// Depends on the key flags, _isDeselecting and the anchor left by the last click; it neither
    /// reads the keys nor captures the selection again. Each call rebuilds the pending list from
    /// scratch, so the span follows the pointer. Example: anchor Mar 5 dragged to Mar 2 gives Mar
    /// 2–5 with CurrentDate Mar 2. The None mode has no case here, so nothing changes.
    /// </summary>
    internal void ApplyDragDate(DateTime date)
    {
        DateTime s1 = this.AnchorDate;
        DateTime dateTime = date;
        if (s1 > dateTime)
        {
            dateTime = this.AnchorDate;
            s1 = date;
        }
        switch (this.SelectionMode)
        {
            case CalendarSelectionMode.SingleDate:
                // In SingleDate mode the anchor moves with the drag, so only the date under the
                // pointer stays selected.
                this.SelectedRanges.Clear();
                this.SelectedRanges.Add(date);
                this.AnchorDate = date;
                this.CurrentDate = date;
                break;
            case CalendarSelectionMode.SingleRange:
                this.CurrentDate = date;
                this.SelectedRanges.Clear();
                this.SelectedRanges.AddPeriod(s1, dateTime);
                break;
            case CalendarSelectionMode.MultipleRange:
                this.CurrentDate = date;
                this.SelectedRanges.Clear();
                // With toggle down, the committed selection is restored first, then the span is
                // removed or added depending on whether the click started a deselection.
                if (this._toggleKeyDown)
                {
                    this.SelectedRanges.AddCollection((DateRangeCollection)this.Selection);
                    if (this._isDeselecting)
                    {
                        this.SelectedRanges.RemovePeriod(s1, dateTime);
                        break;
                    }
                }
                this.SelectedRanges.AddPeriod(s1, dateTime);
                break;
        }
    }
    internal void ApplyDragRange(DateTime startDate, DateTime endDate)
    {
        DateTime dateTime = endDate;
        if (startDate.CompareTo(endDate) > 0)
        {
            endDate = startDate;
            startDate = dateTime;
        }
        DateRange rng = new DateRange(startDate, endDate);
        this.ApplyDragPeriod(rng);
    }
    /// <summary>
    /// Period version of ApplyDragDate; the span runs from first.FirstDate to second.LastDate as
    /// GetOrderedRanges orders it against the anchor's period.
    /// </summary>
    private void ApplyDragPeriod(DateRange rng)
    {
        DateRange first;
        DateRange second;
        this.GetOrderedRanges(rng, out first, out second);
        switch (this.SelectionMode)
        {
            case CalendarSelectionMode.SingleDate:
                this.SelectedRanges.Clear();
                this.SelectedRanges.Add(rng.FirstDate);
                this.AnchorDate = rng.FirstDate;
                this.CurrentDate = rng.FirstDate;
                break;
            case CalendarSelectionMode.SingleRange:
                this.CurrentDate = rng.FirstDate;
                this.SelectedRanges.Clear();
                this.SelectedRanges.AddPeriod(first.FirstDate, second.LastDate);
                break;
            case CalendarSelectionMode.MultipleRange:
                this.CurrentDate = rng.FirstDate;
                this.SelectedRanges.Clear();
                if (this._toggleKeyDown)
                {
                    this.SelectedRanges.AddCollection((DateRangeCollection)this.Selection);
                    if (this._isDeselecting)
                    {
                        this.SelectedRanges.RemovePeriod(first.FirstDate, second.LastDate);
                        break;
                    }
                }
                this.SelectedRanges.AddPeriod(first.FirstDate, second.LastDate);
                break;
        }
    }
    internal void RefreshSelection()
    {
        this.SyncSelection();
    }
    /// <summary>
    /// Replaces the pending list with a copy of the committed selection; both steps raise the
    /// pending list's change notifications.
    /// </summary>
    internal void CaptureSelection()
    {
        this.SelectedRanges.Clear();
        this.SelectedRanges.AddCollection((DateRangeCollection)this.Selection);
    }
    /// <summary>
    /// Commits the pending list into Selection, unless p_bai is true, in which case the pending
    /// changes are dropped. Either way the list is emptied, the deselect flag is reset and
    /// Calendar.m_ejj runs.
    /// </summary>
    internal void SyncSelection()
    {
        if (!this.Selection.p_bai)
        {
            this.Selection.m_baf();
            this.Selection.Clear();
            this.Selection.AddCollection((DateRangeCollection)this.SelectedRanges);
            this.Selection.m_bag();
        }
        this._isDeselecting = false;
        this.SelectedRanges.Clear();
        this.Calendar.m_ejj();
    }
    /// <summary>
    /// Throws away the pending list without touching Selection.
    /// </summary>
    internal void ResetHighlights()
    {
        this.SelectedRanges.Clear();
        this.Calendar.m_ejj();
        this._isDeselecting = false;
    }
    private void ClearSelection()
    {
        // If Clear throws, m_bah runs and the exception is rethrown, so m_bag is skipped.
        try
        {
            this.Selection.m_baf();
            this.Selection.Clear();
        }
        catch
        {
            this.Selection.m_bah();
            throw;
        }
        this.Selection.m_bag();
    }
    private void OnVisibleRangeChanged()
    {
        this.Selection.m_bf();
    }
    /// <summary>
    /// Forwards the pending list's notification with the list as sender, replacing its arguments
    /// with EventArgs.Empty.
    /// </summary>
    private void OnSelectedRangesChanged(object sender, EventArgs e)
    {
        if (this._rangesChanged == null)
            return;
        this._rangesChanged(sender, EventArgs.Empty);
    }
    /// <summary>
    /// A null result from ContainsRange counts as selected; only an explicit false returns false.
    /// </summary>
    internal bool IsRangeSelected(DateTime startDate, DateTime endDate)
    {
        bool? contained = this.Selection.ContainsRange(startDate, endDate);
        return !contained.HasValue || contained.Value;
    }
    internal bool IsDateSelected(DateTime dateTime)
    {
        return this.Selection.Contains(dateTime);
    }
    /// <summary>
    /// Checks the pending list, not the committed Selection, so it reflects an unfinished click or
    /// drag.
    /// </summary>
    public bool ContainsDateInRanges(DateTime date)
    {
        return this.SelectedRanges.Contains(date);
    }
    public bool ContainsRangeInRanges(DateTime startDate, DateTime endDate)
    {
        bool? contained = this.SelectedRanges.ContainsRange(startDate, endDate);
        return !contained.HasValue || contained.Value;
    }
    /// <summary>
    /// The add and remove loops read the delegate, build the combined or reduced delegate, and swap
    /// it in with CompareExchange. If another thread changed the field in between, they retry with
    /// the newer value, so no subscription is lost.
    /// </summary>
    public event EventHandler RangesChanged
    {
        add
        {
            EventHandler eventHandler = this._rangesChanged;
            EventHandler previous;
            do
            {
                previous = eventHandler;
                EventHandler updated = (EventHandler)Delegate.Combine((Delegate)previous, (Delegate)value);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this._rangesChanged, updated, previous);
            }
            while (eventHandler != previous);
        }
        remove
        {
            EventHandler eventHandler = this._rangesChanged;
            EventHandler previous;
            do
            {
                previous = eventHandler;
                EventHandler updated = (EventHandler)Delegate.Remove((Delegate)previous, (Delegate)value);
                eventHandler = Interlocked.CompareExchange<EventHandler>(ref this._rangesChanged, updated, previous);
            }
            while (eventHandler != previous);
        }
    }
}
