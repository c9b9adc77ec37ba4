using System;

internal sealed class MonthSegment : DateSegment
{

    /// <summary>
    /// Initializes a new instance of the MonthSegment class.
    /// </summary>
    public MonthSegment(DateTimeInput owner) : base(owner)
    {
    }

    /// <summary>
    /// Gets the maximum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMaximum
    {
        get
        {
            return DateTime.MaxValue.Month;
        }
    }

    /// <summary>
    /// Gets the minimum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMinimum
    {
        get
        {
            return DateTime.MinValue.Month;
        }
    }

    /// <summary>
    /// Gets the maximum value, correct rather than out of bounds.
    /// </summary>
    public override int MaxValue
    {
        get
        {
            // If the containing year is the min or the max we need to adjust accordingly.
            if (this.Owner.Year.Value == Owner.MaxValue.Year)
            {
                return this.Owner.MaxValue.Month;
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
            // If the containing year is the min or the max we need to adjust accordingly.
            if (this.Owner.Year.Value == Owner.MinValue.Year)
            {
                return this.Owner.MinValue.Month;
            }

            return base.MinValue;
        }
    }

    /// <summary>
    /// Gets the containing year unit.
    /// </summary>
    public override DateTimeSegment Parent
    {
        get
        {
            return this.Owner.Year;
        }
    }

    /// <summary>
    /// Gets the calculated units for the specific date value.
    /// </summary>
    /// <param name="date">The specific date if any.</param>
    /// <returns>The current calculated units of the date given.</returns>
    public override int ExtractValue(DateTime? date)
    {
        if (!date.HasValue)
        {
            return DateTimeSegment.Empty;
        }

        return date.Value.Month;
    }

    /// <summary>
    /// Gets the calculated units with the given positive or negative increment.
    /// </summary>
    /// <param name="date">The specific date if any.</param>
    /// <param name="amount">The amount in calculated units to increment the month value by.</param>
    /// <returns>The updated calculated value of the month.</returns>
    public sealed override DateTime AddUnits(DateTime date, int amount)
    {
        return date.AddMonths(amount);
    }

    /// <summary>
    /// Adds a difference in unit change.
    /// </summary>
    /// <param name="increment">The unit to increment.</param>
    /// <param name="wrap">Whether or not the calculated value should wrap around.</param>
    /// <returns>Whether or not the value was updated.</returns>
    internal override bool Shift(int increment, bool wrap)
    {
        // Owner-wide clamping applies only when the month carries into a year that accepts it;
        // otherwise the month wraps on its own 1..12.
        bool clampToOwner = this.CarriesToParent && this.Owner.Year.AcceptsCarry;

        // Before doing the base method, we need to check for the majorized value.
        if (clampToOwner)
        {
            // Wrap to the minimum value for the date if the date is maximized.
            if (increment > 0)
            {
                // Checked before any arithmetic so a date already at a bound wraps or stops as a
                // whole instead of wrapping just the month.
                if (this.Owner.Value.HasValue && this.Owner.IsAtMaximum)
                {
                    // Wrap the value to the minimum and return.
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
                    // Wrap the value to the maximum and return.
                    if (wrap)
                    {
                        this.Owner.SetDateTime(this.Owner.MaxValue);
                    }

                    return false;
                }
            }
        }

        // Calculate the unit wrapping number.
        int carry = 0;

        // Same wrap arithmetic as the base, repeated here so bound overruns can set the whole
        // owner date rather than clamp the month.
        long newValue = this.Value;
        int maximum = this.AbsoluteMaximum;
        int minimum = this.AbsoluteMinimum;

        // Calculate the wrap number.
        if (increment < 0)
        {
            carry = checked((int)((newValue - maximum + increment) / (maximum - minimum + 1)));
            newValue = checked(((newValue - maximum + increment) % (maximum - minimum + 1)) + maximum);
        }
        else
        {
            carry = checked((int)((newValue - minimum + increment) / (maximum - minimum + 1)));
            newValue = checked(((newValue - minimum + increment) % (maximum - minimum + 1)) + minimum);
        }

        // If the wrap number is not 0 then we need to recalc the wrap number for the highest units.
        if (carry != 0 && this.CarriesToParent)
        {
            if (this.Parent != null)
            {
                // Make sure the parent unit is set.
                if (this.Parent.AcceptsCarry && this.Parent.Value != DateTimeSegment.Empty && this.Parent.Value != DateTimeSegment.Invalid && this.Parent.IsLinked)
                {
                    // Updated the value for the larger unit.                     
                    bool shifted = this.Parent.Shift(carry, wrap);
                    if (!shifted)
                    {
                        return shifted;
                    }
                }
            }
        }

        // Set the new value.
        if (newValue > this.MaxValue)
        {
            // With clamping, passing the boundary month sets the full owner date to its bound and
            // reports no update; without it only the month is clamped.
            if (clampToOwner)
            {
                this.Owner.SetDateTime(this.Owner.MaxValue);
                return false;
            }

            newValue = this.MaxValue;
        }
        else if (newValue < this.MinValue)
        {
            if (clampToOwner)
            {
                this.Owner.SetDateTime(this.Owner.MinValue);
                return false;
            }

            newValue = this.MinValue;
        }

        this.Value = (int)newValue;

        return true;
    }

}
