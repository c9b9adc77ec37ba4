using System;

internal sealed class HourSegment : TimeSegment
{

    /// <summary>
    /// Initializes a new instance of the HourSegment class.
    /// </summary>
    public HourSegment(DateTimeInput owner) : base(owner)
    {
    }

    /// <summary>
    /// Gets the maximum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMaximum
    {
        get
        {
            return DateTime.MaxValue.Hour;
        }
    }

    /// <summary>
    /// Gets the minimum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMinimum
    {
        get
        {
            return DateTime.MinValue.Hour;
        }
    }

    /// <summary>
    /// Gets the containing day unit.
    /// </summary>
    public override DateTimeSegment Parent
    {
        get
        {
            return this.Owner.Day;
        }
    }
    
    /// <summary>
    /// Gets the calculated units for the specific date value.
    /// </summary>
    /// <param name="date">The specific date</param>
    /// <returns>The calculated hour for the specific date, in the calculated units.</returns>
    public override int ExtractValue(DateTime? date)
    {
        if (!date.HasValue)
        {
            return DateTimeSegment.Empty;
        }

        return date.Value.Hour;
    }

    /// <summary>
    /// Gets the calculated units with the given positive or negative increment.
    /// </summary>
    /// <param name="date">The specific date</param>
    /// <param name="amount">The specific time to increment, in the calculated units.</param>
    /// <returns>The updated date.</returns>
    public sealed override DateTime AddUnits(DateTime date, int amount)
    {
        return date.AddHours(amount);
    }

    /// <summary>
    /// Adds a difference in unit change.
    /// </summary>
    /// <param name="increment">The unit to increment.</param>
    /// <param name="wrap">Whether or not the calculated value should wrap around.</param>
    /// <returns>Whether or not the value was updated.</returns>
    internal override bool Shift(int increment, bool wrap)
    {
        // Without carry to the day, the hour wraps within its current 12-hour half: the full 0..23
        // wrap is computed, then only its position within 12 is kept. Example: 11 plus 1 gives 12,
        // kept as 0 in the morning half; 23 plus 1 gives 0, kept as 12.
        if (!this.CarriesToParent)
        {
            // Calculate the unit wrapping number.
            long newValue = this.Value;
            int maximum = this.AbsoluteMaximum;
            int minimum = this.AbsoluteMinimum;

            // Calculate the wrap number.
            if (increment < 0)
            {
                newValue = checked(((newValue - maximum + increment) % (maximum - minimum + 1)) + maximum);
            }
            else
            {
                newValue = checked(((newValue - minimum + increment) % (maximum - minimum + 1)) + minimum);
            }

            // Reset the superseded values.
            newValue = ((this.Value / 12) * 12) + (newValue % 12);
            this.Value = (int)newValue;

            return true;
        }

        return base.Shift(increment, wrap);
    }

}
