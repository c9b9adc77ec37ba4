using System;

/// <summary>
/// Uses the base modular step over 0..59, with carry into the hour when CarriesToParent is set and
/// the hour accepts it. Its range does not depend on the owner bounds, since MaxValue and MinValue
/// are not overridden; any limit comes from the chain above.
/// </summary>
internal sealed class MinuteSegment : TimeSegment
{

    /// <summary>
    /// Initializes a new instance of the MinuteSegment class.
    /// </summary>
    public MinuteSegment(DateTimeInput owner)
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
            return DateTime.MaxValue.Minute;
        }
    }

    /// <summary>
    /// Gets the minimum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMinimum
    {
        get
        {
            return DateTime.MinValue.Minute;
        }
    }

    /// <summary>
    /// Gets the hours same or lower by the factor of magnitude.
    /// </summary>
    public override DateTimeSegment Parent
    {
        get
        {
            return this.Owner.Hour;
        }
    }

    /// <summary>
    /// Gets the calculated units for the specific date value.
    /// </summary>
    /// <param name="date">The specific date.</param>
    /// <returns>The calculated minute for the specific date, in the calculated units.</returns>
    public override int ExtractValue(DateTime? date)
    {
        if (!date.HasValue)
        {
            return DateTimeSegment.Empty;
        }

        return date.Value.Minute;
    }

    /// <summary>
    /// Gets the calculated units with the given positive or negative increment.
    /// </summary>
    /// <param name="date">The specific date</param>
    /// <param name="amount">The specific time to increment, in the calculated units.</param>
    /// <returns>The updated date.</returns>
    public sealed override DateTime AddUnits(DateTime date, int amount)
    {
        return date.AddMinutes(amount);
    }

}
