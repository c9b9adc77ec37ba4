/*
 * Holds a date-and-time value split into seven segment objects, year through millisecond, and
 * keeps the composed nullable DateTime in step with them. Data flows both ways. SetValue and
 * SetDateTime push a DateTime into every segment, while UpdateValue reads the segments back,
 * builds a DateTime or null, and raises Changed when the result differs. AddDuration steps the
 * value within MinValue..MaxValue, clamping or wrapping at whole-second precision. Each segment
 * receives this instance in the constructor, and CreateSnapshot/RestoreSnapshot capture and
 * reapply segment values together with the range and base-time state.
 */
using System;
using System.Globalization;

internal class DateTimeInput : GrapeCity.Windows.Text.ISnapable
{
  /// <summary>
  /// Backing field for Changed, updated only through the lock-free add and remove accessors below.
  /// </summary>
  private EventHandler _changed;
  private YearSegment _year;
  private MonthSegment _month;
  private DaySegment _day;
  private HourSegment _hour;
  private MinuteSegment _minute;
  private SecondSegment _second;
  private MillisecondSegment _fraction;
  /// <summary>
  /// Null when the segments do not form a complete, valid date and time; see UpdateValue.
  /// </summary>
  private DateTime? _value = new DateTime?(DateTime.MinValue);
  private DateTime _maxValue = DateTime.MaxValue;
  private DateTime _minValue = DateTime.MinValue;
  /// <summary>
  /// True until BaseTime is set; ResetToNow and ResetTo set it back to true.
  /// </summary>
  private bool _usesCurrentTime = true;
  private DateTime _baseTime = DateTime.MinValue;
  public DateTimeInput()
  {
    // The base time is truncated to whole seconds, so its millisecond part is always zero.
    this._baseTime = DateTimeInput.TruncateToSecond(DateTime.Now);
    this._year = new YearSegment(this);
    this._month = new MonthSegment(this);
    this._day = new DaySegment(this);
    this._hour = new HourSegment(this);
    this._minute = new MinuteSegment(this);
    this._second = new SecondSegment(this);
    this._fraction = new MillisecondSegment(this);
    // Assigned directly rather than through SetValue, so no Changed event fires during
    // construction.
    this._value = new DateTime?(this.BaseTime);
  }

  public event EventHandler Changed
  {
    // Lock-free subscription: the combined delegate is swapped in with CompareExchange, and the
    // loop retries if another thread changed the field in between.
    add
    {
      EventHandler eventHandler = this._changed;
      EventHandler comparand;
      do
      {
        comparand = eventHandler;
        EventHandler updated = (EventHandler) Delegate.Combine((Delegate) comparand, (Delegate) value);
        eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._changed, updated, comparand);
      }
      while (eventHandler != comparand);
    }
    remove
    {
      EventHandler eventHandler = this._changed;
      EventHandler comparand;
      do
      {
        comparand = eventHandler;
        EventHandler updated = (EventHandler) Delegate.Remove((Delegate) comparand, (Delegate) value);
        eventHandler = System.Threading.Interlocked.CompareExchange<EventHandler>(ref this._changed, updated, comparand);
      }
      while (eventHandler != comparand);
    }
  }

  protected virtual void OnChanged(EventArgs e)
  {
    if (this._changed == null)
      return;
    this._changed((object) this, EventArgs.Empty);
  }

  public DateTime? Value
  {
    get
    {
      return this._value;
    }
  }

  public DateTime MaxValue
  {
    get
    {
      return this._maxValue;
    }
    set
    {
      // Rejects a maximum below the current minimum. To move the range wholly downwards, say from
      // 2000–2010 to 1990–1995, set MinValue first, since setting MaxValue to 1995 first throws.
      // Neither bound setter adjusts the current value.
      if (value < this.MinValue)
        throw new ArgumentOutOfRangeException(nameof (MaxValue), GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("ArgumentOutOfRangeException.InvalidLowBoundArgument", new object[3]
        {
          (object) nameof (MaxValue),
          (object) CalendarDefaults.FormatDate(value),
          (object) CalendarDefaults.FormatDate(this.MinValue)
        }));
      if (!(value != this._maxValue))
        return;
      this._maxValue = value;
    }
  }

  public DateTime MinValue
  {
    get
    {
      return this._minValue;
    }
    set
    {
      // Mirror check: a minimum above the current maximum throws, so raise MaxValue first when
      // moving the range upwards.
      if (value > this.MaxValue)
        throw new ArgumentOutOfRangeException(nameof (MinValue), GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("ArgumentOutOfRangeException.InvalidHighBoundArgument", new object[3]
        {
          (object) nameof (MinValue),
          (object) CalendarDefaults.FormatDate(value),
          (object) CalendarDefaults.FormatDate(this.MaxValue)
        }));
      if (!(value != this._minValue))
        return;
      this._minValue = value;
    }
  }

  /// <summary>
  /// Compares Year with the maximum's year, then every linked segment with that segment's own
  /// MaxValue. Segments that are not linked are ignored, so with no other segment linked this is
  /// true whenever the year matches.
  /// </summary>
  public bool IsAtMaximum
  {
    get
    {
      if (this.Year.Value != this.MaxValue.Year)
        return false;
      if (this.Month.IsLinked && this.Month.Value != this.Month.MaxValue)
        return false;
      if (this.Day.IsLinked && this.Day.Value != this.Day.MaxValue)
        return false;
      if (this.Hour.IsLinked && this.Hour.Value != this.Hour.MaxValue)
        return false;
      if (this.Minute.IsLinked && this.Minute.Value != this.Minute.MaxValue)
        return false;
      if (this.Second.IsLinked && this.Second.Value != this.Second.MaxValue)
        return false;
      return !this.Fraction.IsLinked || this.Fraction.Value == this.Fraction.MaxValue;
    }
  }

  /// <summary>
  /// Same test against the minimum's year and each linked segment's MinValue.
  /// </summary>
  public bool IsAtMinimum
  {
    get
    {
      if (this.Year.Value != this.MinValue.Year)
        return false;
      if (this.Month.IsLinked && this.Month.Value != this.Month.MinValue)
        return false;
      if (this.Day.IsLinked && this.Day.Value != this.Day.MinValue)
        return false;
      if (this.Hour.IsLinked && this.Hour.Value != this.Hour.MinValue)
        return false;
      if (this.Minute.IsLinked && this.Minute.Value != this.Minute.MinValue)
        return false;
      if (this.Second.IsLinked && this.Second.Value != this.Second.MinValue)
        return false;
      return !this.Fraction.IsLinked || this.Fraction.Value == this.Fraction.MinValue;
    }
  }

  public bool UsesCurrentTime
  {
    get
    {
      return this._usesCurrentTime;
    }
  }

  public DateTime BaseTime
  {
    get
    {
      return this._baseTime;
    }
    // Clears the current-time flag. When the value is null, each segment that is not linked is
    // given a null value; when a value exists, the segments are left alone.
    set
    {
      this._baseTime = value;
      this._usesCurrentTime = false;
      DateTime? current = this.Value;
      if (current.HasValue)
        return;
      if (!this.Year.IsLinked)
        this.Year.SetValue(new DateTime?());
      if (!this.Month.IsLinked)
        this.Month.SetValue(new DateTime?());
      if (!this.Day.IsLinked)
        this.Day.SetValue(new DateTime?());
      if (!this.Hour.IsLinked)
        this.Hour.SetValue(new DateTime?());
      if (!this.Minute.IsLinked)
        this.Minute.SetValue(new DateTime?());
      if (!this.Second.IsLinked)
        this.Second.SetValue(new DateTime?());
      if (this.Fraction.IsLinked)
        return;
      this.Fraction.SetValue(new DateTime?());
    }
  }

  public System.Globalization.Calendar Calendar
  {
    get
    {
      return CalendarDefaults.Calendar;
    }
  }

  /// <summary>
  /// True when at least one segment is linked; UpdateValue does nothing otherwise.
  /// </summary>
  public bool HasEmptyPart
  {
    get
    {
      return this.Year.IsLinked || this.Month.IsLinked || this.Day.IsLinked || this.Hour.IsLinked || this.Minute.IsLinked || this.Second.IsLinked || this.Fraction.IsLinked;
    }
  }

  /// <summary>
  /// Puts the segment's MinValue or MaxValue into every segment still equal to
  /// DateTimeSegment.Empty and leaves filled segments unchanged. Date segments use the two-argument
  /// Assign with false; time segments use the one-argument form.
  /// </summary>
  protected virtual void FillEmptyParts(bool toMinimum)
  {
    if (this.Year.Value == DateTimeSegment.Empty)
      this.Year.Assign(toMinimum ? this.Year.MinValue : this.Year.MaxValue, false);
    if (this.Month.Value == DateTimeSegment.Empty)
      this.Month.Assign(toMinimum ? this.Month.MinValue : this.Month.MaxValue, false);
    if (this.Day.Value == DateTimeSegment.Empty)
      this.Day.Assign(toMinimum ? this.Day.MinValue : this.Day.MaxValue, false);
    if (this.Hour.Value == DateTimeSegment.Empty)
      this.Hour.Assign(toMinimum ? this.Hour.MinValue : this.Hour.MaxValue);
    if (this.Minute.Value == DateTimeSegment.Empty)
      this.Minute.Assign(toMinimum ? this.Minute.MinValue : this.Minute.MaxValue);
    if (this.Second.Value == DateTimeSegment.Empty)
      this.Second.Assign(toMinimum ? this.Second.MinValue : this.Second.MaxValue);
    if (this.Fraction.Value != DateTimeSegment.Empty)
      return;
    this.Fraction.Assign(toMinimum ? this.Fraction.MinValue : this.Fraction.MaxValue);
  }

  /// <summary>
  /// Steps the value by duration while staying inside MinValue..MaxValue, comparing at whole-second
  /// precision. With wrap, stepping past an end jumps to the opposite end instead of stopping.
  /// </summary>
  public void AddDuration(TimeSpan duration, bool wrap)
  {
    if (!this.Value.HasValue)
    {
      // With no value, nothing is added; the empty parts are filled instead. A positive duration
      // fills them with minimums, a zero or negative one with maximums.
      this.FillEmptyParts(duration.Ticks > 0L);
    }
    else
    {
      // Wrap upwards: if the value already sits at or beyond the maximum second, it restarts at
      // MinValue. A zero duration also takes this branch at the maximum.
      if (duration.Ticks >= 0L && (!this.Value.HasValue || this.Value.HasValue & wrap && DateTimeInput.TruncateToSecond(this.Value.Value) >= DateTimeInput.TruncateToSecond(this.MaxValue)))
      {
        this.SetValue(new DateTime?(this.MinValue));
      }
      else
      {
        // Wrap downwards: at or below the minimum second with a zero or negative duration, the
        // value jumps to MaxValue.
        if (duration.Ticks <= 0L && (!this.Value.HasValue || this.Value.HasValue & wrap && DateTimeInput.TruncateToSecond(this.Value.Value) <= DateTimeInput.TruncateToSecond(this.MinValue)))
        {
          this.SetValue(new DateTime?(this.MaxValue));
          return;
        }
        try
        {
          // Example without wrap: with maximum 23:59:59 and value 23:59:50, adding 20 s gives
          // 00:00:10 the next day, which the check below clamps back to the maximum.
          this.SetValue(new DateTime?(this.Value.Value.Add(duration)));
          // The result is clamped into the range from both sides, since the starting value could
          // already lie outside it.
          if (duration.Ticks >= 0L)
          {
            if (DateTimeInput.TruncateToSecond(this.Value.Value) > DateTimeInput.TruncateToSecond(this.MaxValue))
            {
              this.SetValue(new DateTime?(this.MaxValue));
            }
            else
            {
              if (DateTimeInput.TruncateToSecond(this.Value.Value) >= DateTimeInput.TruncateToSecond(this.MinValue))
                return;
              this.SetValue(new DateTime?(this.MinValue));
            }
          }
          else
          {
            if (DateTimeInput.TruncateToSecond(this.Value.Value) >= DateTimeInput.TruncateToSecond(this.MinValue))
            {
              if (DateTimeInput.TruncateToSecond(this.Value.Value) <= DateTimeInput.TruncateToSecond(this.MaxValue))
                return;
              this.SetValue(new DateTime?(this.MaxValue));
            }
            else
              this.SetValue(new DateTime?(this.MinValue));
          }
        }
        catch (ArgumentOutOfRangeException)
        {
          // DateTime.Add throws when the sum would pass DateTime.MinValue or DateTime.MaxValue.
          // The value then goes to this instance's MaxValue for a positive duration, and to
          // MinValue otherwise.
          if (duration.Ticks > 0L)
            this.SetValue(new DateTime?(this.MaxValue));
          else
            this.SetValue(new DateTime?(this.MinValue));
        }
      }
    }
  }

  /// <summary>
  /// Rebuilds _value from the segments and raises Changed only if the result differs from the
  /// previous value.
  /// </summary>
  public void UpdateValue()
  {
    if (!this.HasEmptyPart)
      return;
    DateTime? previous = this._value;
    // Segment internal-change notifications go out before Day is clamped and the value rebuilt;
    // the ordinary change notifications follow in the finally block.
    this.RaiseInternalChanged(EventArgs.Empty);
    // A real day outside the Day segment's current MinValue..MaxValue is pulled to the nearer
    // bound; for example, day 31 becomes 30 when MaxValue is 30.
    if (!this.Day.IsLinked && this.Day.Value != DateTimeSegment.Invalid && this.Day.Value != DateTimeSegment.Empty)
    {
      if (this.Day.Value > this.Day.MaxValue)
        this.Day.Value = this.Day.MaxValue;
      if (this.Day.Value < this.Day.MinValue)
        this.Day.Value = this.Day.MinValue;
    }
    try
    {
      // Any segment still Empty or Invalid yields a null value.
      if (this.Year.Value == DateTimeSegment.Empty || this.Year.Value == DateTimeSegment.Invalid || (this.Month.Value == DateTimeSegment.Empty || this.Month.Value == DateTimeSegment.Invalid || this.Day.Value == DateTimeSegment.Empty) || (this.Day.Value == DateTimeSegment.Invalid || this.Hour.Value == DateTimeSegment.Empty || (this.Hour.Value == DateTimeSegment.Invalid || this.Minute.Value == DateTimeSegment.Empty) || (this.Minute.Value == DateTimeSegment.Invalid || this.Second.Value == DateTimeSegment.Empty || (this.Second.Value == DateTimeSegment.Invalid || this.Fraction.Value == DateTimeSegment.Empty))) || this.Fraction.Value == DateTimeSegment.Invalid)
      {
        this._value = new DateTime?();
      }
      else
      {
        // Fraction is passed as the millisecond argument.
        DateTime dateTime = new DateTime(this.Year.Value, this.Month.Value, this.Day.Value, this.Hour.Value, this.Minute.Value, this.Second.Value, this.Fraction.Value);
        // Adds back the previous value's sub-millisecond ticks (ticks % 10000, since one
        // millisecond is 10,000 ticks). A remainder of 1234 ticks, for example, survives
        // rebuilding from millisecond-precision segments.
        this._value = new DateTime?(this._value.HasValue ? dateTime.AddTicks(this._value.Value.Ticks % 10000L) : dateTime);
      }
    }
    catch (ArgumentOutOfRangeException)
    {
      // Combinations the DateTime constructor rejects, such as a day past the end of the month,
      // also give null.
      this._value = new DateTime?();
    }
    finally
    {
      // Runs even on failure, so the segments are always notified and Changed fires whenever the
      // value or its null-ness differs.
      this.RaiseChanged(EventArgs.Empty);
      DateTime? current = this._value;
      DateTime? old = previous;
      if (current.HasValue != old.HasValue || (current.HasValue & old.HasValue) && current.GetValueOrDefault() != old.GetValueOrDefault())
        this.OnChanged(EventArgs.Empty);
    }
  }

  private void RaiseInternalChanged(EventArgs e)
  {
    this.Year.RaiseInternalChanged(e);
    this.Month.RaiseInternalChanged(e);
    this.Day.RaiseInternalChanged(e);
    this.Hour.RaiseInternalChanged(e);
    this.Minute.RaiseInternalChanged(e);
    this.Second.RaiseInternalChanged(e);
    this.Fraction.RaiseInternalChanged(e);
  }

  private void RaiseChanged(EventArgs e)
  {
    this.Year.RaiseChanged(e);
    this.Month.RaiseChanged(e);
    this.Day.RaiseChanged(e);
    this.Hour.RaiseChanged(e);
    this.Minute.RaiseChanged(e);
    this.Second.RaiseChanged(e);
    this.Fraction.RaiseChanged(e);
  }

  public void SetDateTime(DateTime? value)
  {
    this.SetDateTime(value, true);
  }

  /// <summary>
  /// Pushes the value into the segments. If the value is at or past a bound, it then pulls year,
  /// month and day to that bound in cascade: month is checked only when the year was pulled, and
  /// day only when the month was. Example: with maximum 2020-06-15 and a July 2020 value whose
  /// month segment then holds 7, the year stays 2020, the month becomes 6, and day 1 is kept
  /// because it is below 15. Hours and smaller parts are not adjusted here.
  /// </summary>
  public void SetDateTime(DateTime? value, bool link)
  {
    this.SetPartsDateTime(value, link);
    if (value.HasValue)
    {
      if (DateTimeInput.TruncateToSecond(value.Value) >= DateTimeInput.TruncateToSecond(this.MaxValue))
      {
        if (this.Year.Value >= this.MaxValue.Year)
        {
          this.Year.Assign(this.MaxValue.Year, false);
          if (this.Month.Value >= this.MaxValue.Month)
          {
            this.Month.Assign(this.MaxValue.Month, false);
            if (this.Day.Value >= this.MaxValue.Day)
              this.Day.Assign(this.MaxValue.Day, false);
          }
        }
      }
      if (DateTimeInput.TruncateToSecond(value.Value) <= DateTimeInput.TruncateToSecond(this.MinValue))
      {
        if (this.Year.Value <= this.MinValue.Year)
        {
          this.Year.Assign(this.MinValue.Year, false);
          if (this.Month.Value <= this.MinValue.Month)
          {
            this.Month.Assign(this.MinValue.Month, false);
            if (this.Day.Value <= this.MinValue.Day)
              this.Day.Assign(this.MinValue.Day, false);
          }
        }
      }
    }
    // Recomputes _value from the adjusted segments, which also raises Changed when the value
    // differs.
    this.UpdateValue();
  }

  public void SetPartsDateTime(DateTime? value, bool link)
  {
    this.Year.AssignDate(value, link);
    this.Month.AssignDate(value, link);
    this.Day.AssignDate(value, link);
    this.Hour.AssignDate(value, link);
    this.Minute.AssignDate(value, link);
    this.Second.AssignDate(value, link);
    this.Fraction.AssignDate(value, link);
  }

  /// <summary>
  /// Unlike SetDateTime, stores the value directly with no range check and then pushes it into
  /// every segment. Changed fires only when the value or its null-ness actually changes.
  /// </summary>
  public void SetValue(DateTime? value)
  {
    DateTime? previous = this._value;
    this._value = value;
    this.SetPartsValue(value);
    DateTime? current = this._value;
    DateTime? old = previous;
    if (current.HasValue == old.HasValue && (!current.HasValue || current.GetValueOrDefault() == old.GetValueOrDefault()))
      return;
    this.OnChanged(EventArgs.Empty);
  }

  public void SetPartsValue(DateTime? value)
  {
    this.Year.SetValue(value);
    this.Month.SetValue(value);
    this.Day.SetValue(value);
    this.Hour.SetValue(value);
    this.Minute.SetValue(value);
    this.Second.SetValue(value);
    this.Fraction.SetValue(value);
  }

  /// <summary>
  /// Drops milliseconds and smaller ticks and keeps Kind; for example, 12:34:56.789 becomes
  /// 12:34:56. The range checks in AddDuration and SetDateTime rely on it.
  /// </summary>
  public static DateTime TruncateToSecond(DateTime value)
  {
    return new DateTime(value.Year, value.Month, value.Day, value.Hour, value.Minute, value.Second, value.Kind);
  }

  /// <summary>
  /// Both reset methods set the base time and mark it as current time. Unlike the BaseTime setter,
  /// they touch neither the segments nor the value.
  /// </summary>
  public void ResetToNow()
  {
    this._usesCurrentTime = true;
    this._baseTime = DateTimeInput.TruncateToSecond(DateTime.Now);
  }

  public void ResetTo(DateTime value)
  {
    this._usesCurrentTime = true;
    this._baseTime = DateTimeInput.TruncateToSecond(value);
  }

  /// <summary>
  /// Built from the year, month and day segments only. Any combination the DateTime constructor
  /// rejects gives null, because ArgumentOutOfRangeException derives from ArgumentException.
  /// </summary>
  public DateTime? DateOnly
  {
    get
    {
      try
      {
        return new DateTime?(new DateTime(this.Year.Value, this.Month.Value, this.Day.Value));
      }
      catch (ArgumentException)
      {
        return new DateTime?();
      }
    }
  }

  public YearSegment Year
  {
    get
    {
      return this._year;
    }
  }

  public MonthSegment Month
  {
    get
    {
      return this._month;
    }
  }

  public DaySegment Day
  {
    get
    {
      return this._day;
    }
  }

  public HourSegment Hour
  {
    get
    {
      return this._hour;
    }
  }

  public MinuteSegment Minute
  {
    get
    {
      return this._minute;
    }
  }

  public SecondSegment Second
  {
    get
    {
      return this._second;
    }
  }

  public MillisecondSegment Fraction
  {
    get
    {
      return this._fraction;
    }
  }

  public object CreateSnapshot()
  {
    return (object) new DateTimeInput.DateTimeSnapshot(this);
  }

  /// <summary>
  /// Anything other than a snapshot from CreateSnapshot is ignored. Fields and segment values are
  /// written directly, so no Changed event is raised.
  /// </summary>
  public void RestoreSnapshot(object state)
  {
    DateTimeInput.DateTimeSnapshot snapshot = state as DateTimeInput.DateTimeSnapshot;
    if (snapshot == null)
      return;
    this._value = snapshot.CurrentValue;
    this._minValue = snapshot._minValue;
    this._maxValue = snapshot._maxValue;
    this._baseTime = snapshot.BaseTime;
    this._usesCurrentTime = snapshot.UsesCurrentTime;
    // Segment values are set through their Value property rather than through AssignDate or
    // SetValue.
    this.Year.Value = snapshot.YearValue;
    this.Month.Value = snapshot.MonthValue;
    this.Day.Value = snapshot.DayValue;
    this.Hour.Value = snapshot.HourValue;
    this.Minute.Value = snapshot.MinuteValue;
    this.Second.Value = snapshot.SecondValue;
    this.Fraction.Value = snapshot.FractionValue;
  }

  /// <summary>
  /// Plain copy of every piece of state RestoreSnapshot writes back: the seven segment values, the
  /// composed value, the bounds, the base time and its flag.
  /// </summary>
  protected class DateTimeSnapshot
  {
    public int YearValue;
    public int MonthValue;
    public int DayValue;
    public int HourValue;
    public int MinuteValue;
    public int SecondValue;
    public int FractionValue;
    public DateTime? CurrentValue;
    public DateTime _minValue;
    public DateTime _maxValue;
    public DateTime BaseTime;
    public bool UsesCurrentTime;

    public DateTimeSnapshot(DateTimeInput input)
    {
      this.YearValue = input.Year.Value;
      this.MonthValue = input.Month.Value;
      this.DayValue = input.Day.Value;
      this.HourValue = input.Hour.Value;
      this.MinuteValue = input.Minute.Value;
      this.SecondValue = input.Second.Value;
      this.FractionValue = input.Fraction.Value;
      this.CurrentValue = input._value;
      this._minValue = input._minValue;
      this._maxValue = input._maxValue;
      this.BaseTime = input._baseTime;
      this.UsesCurrentTime = input._usesCurrentTime;
    }
  }
}
