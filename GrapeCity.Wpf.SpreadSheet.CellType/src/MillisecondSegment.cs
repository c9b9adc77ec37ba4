using System;

/// <summary>
/// Steps over 0..999 with the base modular arithmetic, e.g. 995 plus 10 gives 5 and a carry of 1
/// into the second when CarriesToParent is set. MaxValue and MinValue are not overridden, so this
/// unit is never narrowed by the owner's range.
/// </summary>
internal sealed class MillisecondSegment : TimeSegment
{

    /// <summary>
    /// Initializes a new instance of the MillisecondSegment class.
    /// </summary>
    public MillisecondSegment(DateTimeInput owner)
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
            return DateTime.MaxValue.Millisecond;
        }
    }

    /// <summary>
    /// Gets the minimum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMinimum
    {
        get
        {
            return DateTime.MinValue.Millisecond;
        }
    }

    /// <summary>
    /// Gets the seconds same or lower by the factor of magnitude.
    /// </summary>
    public override DateTimeSegment Parent
    {
        get
        {
            return this.Owner.Second;
        }
    }

    /// <summary>
    /// Gets the calculated units for the specific date value.
    /// </summary>
    /// <param name="date">The specific date.</param>
    /// <returns>The calculated millisecond for the specific date, in the calculated units.</returns>
    public override int ExtractValue(DateTime? date)
    {
        if (!date.HasValue)
        {
            return DateTimeSegment.Empty;
        }

        return date.Value.Millisecond;
    }

    /// <summary>
    /// Gets the calculated units with the given positive or negative increment.
    /// </summary>
    /// <param name="date">The specific date</param>
    /// <param name="amount">The specific time to increment, in the calculated units.</param>
    /// <returns>The updated date.</returns>
    public sealed override DateTime AddUnits(DateTime date, int amount)
    {
        return date.AddMilliseconds(amount);
    }

}
