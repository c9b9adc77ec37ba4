using System;

internal sealed class DaySegment : DateSegment
{
    /*
     * Month days 2000:
     * 
     * Month,   Days
     * --------------
     * January  31    
     * February 29
     * March    31
     * April    30
     * May      31
     * June     30
     * July     31
     * August   31
     * September30
     * October  31
     * November 30
     * December 31
     */
    private static readonly int ReferenceYear = 2000;

    /// <summary>
    /// Initializes a new instance of the DaySegment class.
    /// </summary>
    public DaySegment(DateTimeInput owner) : base(owner)
    {
    }

    /// <summary>
    /// Gets the maximum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMaximum
    {
        get
        {
            // With no usable month, the widest month length is used so any day 1..31 is accepted.
            if (this.Owner.Month.Value == DateTimeSegment.Empty || this.Owner.Month.Value == DateTimeSegment.Invalid)
            {
                return DateTime.MaxValue.Day;
            }

            if (this.Owner.Year.Value == DateTimeSegment.Empty || this.Owner.Year.Value == DateTimeSegment.Invalid)
            {
                // With no usable year, month lengths follow the reference year, e.g. February
                // gives 29.
                return this.Owner.Calendar.GetDaysInMonth(ReferenceYear, this.Owner.Month.Value);
            }

            return this.Owner.Calendar.GetDaysInMonth(this.Owner.Year.Value, this.Owner.Month.Value);
        }
    }

    /// <summary>
    /// Gets the minimum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMinimum
    {
        get
        {
            return DateTime.MinValue.Day;
        }
    }

    /// <summary>
    /// Gets the maximum value, correct rather than out of bounds.
    /// </summary>
    public override int MaxValue
    {
        get
        {
            // If the containing year or month is the min or the max we need to adjust accordingly.
            if (this.Owner.Year.Value == Owner.MaxValue.Year)
            {
                if (this.Owner.Month.Value == Owner.MaxValue.Month)
                {
                    return Owner.MaxValue.Day;
                }
            }

            return base.MaxValue;
        }
    }

    /// <summary>
    /// Gets the minimum value, correct rather than out of bounds.
    /// </summary>
    public override int MinValue
    {
        get
        {
            // If the containing year or month is the min or the max we need to adjust accordingly.
            if (this.Owner.Year.Value == Owner.MinValue.Year)
            {
                if (this.Owner.Month.Value == Owner.MinValue.Month)
                {
                    return Owner.MinValue.Day;
                }
            }

            return base.MinValue;
        }
    }
            
    /// <summary>
    /// Gets a months unit.
    /// </summary>
    public override DateTimeSegment Parent
    {
        get
        {
            return this.Owner.Month;
        }
    }

    /// <summary>
    /// Gets the calculated units for the specific date value.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <returns>The current calculated date.</returns>
    public override int ExtractValue(DateTime? date)
    {
        if (!date.HasValue)
        {
            return DateTimeSegment.Empty;
        }

        return date.Value.Day;
    }

    /// <summary>
    /// Gets the calculated units with the given positive or negative increment.
    /// </summary>
    /// <param name="date">The date.</param>
    /// <param name="amount">The amount in calculated units of the day to increment.</param>
    /// <returns>The updated day.</returns>
    public sealed override DateTime AddUnits(DateTime date, int amount)
    {
        return date.AddDays(amount);
    }

    /// <summary>
    /// Adds a difference in unit change.
    /// </summary>
    /// <param name="increment">The unit to increment.</param>
    /// <param name="wrap">Whether or not the calculated value should wrap around.</param>
    /// <returns>Whether or not the value was updated.</returns>
    internal override bool Shift(int increment, bool wrap)
    {
        // Owner-wide clamping needs the full chain day to month to year to carry.
        bool clampToOwner = this.CarriesToParent && this.Owner.Month.AcceptsCarry && this.Owner.Month.CarriesToParent && this.Owner.Year.AcceptsCarry;

        // Before doing the base method, we need to check for the majorized values.
        if (clampToOwner)
        {
            // Wrap to the minimum value for the date if the date is maximized.
            if (increment > 0)
            {
                if (this.Owner.Value.HasValue && this.Owner.IsAtMaximum)
                {
                    // Wrap the value to the minimum.
                    if (wrap)
                    {
                        this.Owner.SetDateTime(this.Owner.MinValue);
                    }

                    return false;
                }
            }

            // Wrap to the maximum value for the date if the date is minimized.
            if (increment < 0)
            {
                if (this.Owner.Value.HasValue && this.Owner.IsAtMinimum)
                {
                    // Wrap the value to the maximum.
                    if (wrap)
                    {
                        this.Owner.SetDateTime(this.Owner.MaxValue);
                    }

                    return false;
                }
            }
        }

        // We have to worry about wrapping the days over into the month and the year contained
        // in the date.
        DateTime? date = this.Owner.DateOnly;
        // With a date and a month accepting carry, days are moved with real calendar arithmetic so
        // month lengths and leap years come out right, e.g. 31 January plus 1 gives 1 February.
        if (date.HasValue && this.CarriesToParent && this.Owner.Month.AcceptsCarry)
        {
            try
            {
                // Get the new date value.
                DateTime shiftedDate = date.Value.AddDays(increment);

                if (clampToOwner)
                {
                    // Make sure in the valid ranges now.
                    if (shiftedDate < this.Owner.MinValue)
                    {
                        this.Owner.SetDateTime(this.Owner.MinValue);
                        return false;
                    }
                    else if (shiftedDate > Owner.MaxValue)
                    {
                        this.Owner.SetDateTime(this.Owner.MaxValue);
                        return false;
                    }
                }
                else
                {
                    // Make sure in the valid ranges now however. If it's not, punt to the base day update.
                    if (shiftedDate < this.Owner.MinValue)
                    {
                        return base.Shift(increment, wrap);
                    }
                    else if (shiftedDate > this.Owner.MaxValue)
                    {
                        return base.Shift(increment, wrap);
                    }
                }
                
                // Year is written only when it accepts carry, so a month carry alone may change
                // the month but keep the year.
                this.Value = shiftedDate.Day;
                if (this.Owner.Month.AcceptsCarry)
                {
                    this.Owner.Month.Value = shiftedDate.Month;
                    if (this.Owner.Year.AcceptsCarry)
                    {
                        this.Owner.Year.Value = shiftedDate.Year;
                    }
                }

                return true;
            }
            catch (System.ArgumentOutOfRangeException)
            {
                // If we are in a valid state, just clamp out values.
                if (clampToOwner)
                {
                    if (increment >= 0)
                    {
                        this.Owner.SetDateTime(this.Owner.MaxValue);
                        return false;
                    }

                    this.Owner.SetDateTime(this.Owner.MinValue);
                    return false;
                }
            }
        }

        return base.Shift(increment, wrap);
    }
}
