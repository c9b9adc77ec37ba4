using System;

/// <summary>
/// Top of the unit chain: it has no parent, so carries stop here and range limits are enforced on
/// the whole owner date.
/// </summary>
internal sealed class YearSegment : DateSegment
{

    /// <summary>
    /// Initializes a new instance of the YearSegment class.
    /// </summary>
    public YearSegment(DateTimeInput owner)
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
            return DateTime.MaxValue.Year;
        }
    }

    /// <summary>
    /// Gets the minimum value, answered in the calculated units.
    /// </summary>
    public override int AbsoluteMinimum
    {
        get
        {
            return DateTime.MinValue.Year;
        }
    }

    /// <summary>
    /// Gets the maximum value, correct rather than out of bounds.
    /// </summary>
    public override int MaxValue
    {
        get
        {
            return this.Owner.MaxValue.Year;
        }
    }

    /// <summary>
    /// Gets the minimum value, correct rather than out of bounds.
    /// </summary>
    public override int MinValue
    {
        get
        {
            return this.Owner.MinValue.Year;
        }
    }

    /// <summary>
    /// Gets the containing unit; years have none.
    /// </summary>
    public override DateTimeSegment Parent
    {
        get
        {
            return null;
        }
    }

    /// <summary>
    /// Gets the year of the given date.
    /// </summary>
    public override int ExtractValue(DateTime? date)
    {
        if (!date.HasValue)
        {
            return DateTimeSegment.Empty;
        }

        return date.Value.Year;
    }

    /// <summary>
    /// Gets the calculated units with the given positive or negative increment.
    /// </summary>
    public sealed override DateTime AddUnits(DateTime date, int amount)
    {
        return date.AddYears(amount);
    }

    /// <summary>
    /// Adds a difference in unit change.
    /// </summary>
    /// <param name="increment">The unit to increment.</param>
    /// <param name="wrap">Whether or not the calculated value should wrap around.</param>
    /// <returns>Whether or not the value was updated.</returns>
    internal override bool Shift(int increment, bool wrap)
    {
        // An unlinked year reports success without moving, so a child carry into it is absorbed.
        if (!this.IsLinked)
        {
            return true;
        }

        if (increment > 0)
        {
            // At the owner's maximum, stepping up either wraps the whole date to the owner's
            // minimum or leaves it; both return false so children do not change.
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

        // Years never wrap by modulus; leaving the owner's year range sets the whole date to the
        // nearest bound and returns false.
        long newValue = this.Value;
        newValue += increment;

        if (newValue > this.MaxValue)
        {
            this.Owner.SetDateTime(this.Owner.MaxValue);
            return false;
        }
        else if (newValue < this.MinValue)
        {
            this.Owner.SetDateTime(this.Owner.MinValue);
            return false;
        }

        this.Value = (int)newValue;

        return true;
    }

}
