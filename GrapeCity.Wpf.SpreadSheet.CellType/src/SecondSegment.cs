using System;

/// <summary>
/// Steps over 0..59 with the base modular arithmetic; a carry goes to the minute only when
/// CarriesToParent is set and the minute accepts it, is linked and holds a real value. MaxValue and
/// MinValue are not overridden, so no owner bound narrows this unit.
/// </summary>
internal sealed class SecondSegment : TimeSegment
{

    /// <summary>
    /// Initializes a new instance of the SecondSegment class.
    /// </summary>
    public SecondSegment(DateTimeInput owner)
        : base(owner)
    {
    }

    /// <summary>
    /// Gets the maximum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMaximum
    {
        get
        {
            return DateTime.MaxValue.Second;
        }
    }

    /// <summary>
    /// Gets the minimum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMinimum
    {
        get
        {
            return DateTime.MinValue.Second;
        }
    }

    /// <summary>
    /// Gets the minutes same or lower by the factor of magnitude.
    /// </summary>
    public override DateTimeSegment Parent
    {
        get
        {
            return this.Owner.Minute;
        }
    }

    /// <summary>
    /// Gets the calculated units for the specific date value.
    /// </summary>
    /// <param name="date">The specific date</param>
    /// <returns>The calculated second for the specific date, in the calculated units.</returns>
    public override int ExtractValue(DateTime? date)
    {
        if (!date.HasValue)
        {
            return DateTimeSegment.Empty;
        }

        return date.Value.Second;
    }

    /// <summary>
    /// Gets the calculated units with the given positive or negative increment.
    /// </summary>
    /// <param name="date">The specific date</param>
    /// <param name="amount">The specific time to increment, in the calculated units.</param>
    /// <returns>The updated date.</returns>
    public sealed override DateTime AddUnits(DateTime date, int amount)
    {
        return date.AddSeconds(amount);
    }

}
