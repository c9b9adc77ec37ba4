using System;
using System.Collections.Generic;

/// <summary>
/// Represents one unit of a date and time value that can be edited on its own.
/// </summary>
internal abstract class DateTimeSegment
{

    private EventHandler internalChanged;
    private EventHandler changed;
    private readonly DateTimeInput owner;

    private bool isLinked;
    private bool acceptsCarry;
    private bool carriesToParent;

    /// <summary>
    /// The time unit that contains the calculated unit.
    /// </summary>
    public abstract DateTimeSegment Parent
    {
        get;
    }

    /// <summary>
    /// Gets the maximum value, answered in the calculated units.
    /// </summary>
    public abstract int AbsoluteMaximum
    {
        get;
    }

    /// <summary>
    /// Gets the minimum value, answered in the calculated units.
    /// </summary>
    public abstract int AbsoluteMinimum
    {
        get;
    }

    /// <summary>
    /// Gets the calculated units for the specific date value.
    /// </summary>
    /// <param name="date">The DateTime.</param>
    /// <returns>the calculated value, may vary based on inputs.</returns>
    public abstract int ExtractValue(DateTime? date);

    /// <summary>
    /// Gets the calculated unit for the specific positive or negative increment.
    /// We return DateTime so that if the month is incremented into one that does not have the required number of days, we can change the month to one that contains the required number of days.
    /// </summary>
    /// <param name="date">The DateTime.</param>
    /// <param name="amount">The units to increment.</param>
    /// <returns>The calculated DateTime.</returns>
    public abstract DateTime AddUnits(DateTime date, int amount);

    /// <summary>
    /// Sentinel stored in Value when there is no date; it is negative so it never collides with a
    /// real unit value, all of which are zero or more.
    /// </summary>
    public static readonly int Empty = -1;

    /// <summary>
    /// Sentinel stored in Value when an assigned number falls outside
    /// AbsoluteMinimum..AbsoluteMaximum.
    /// </summary>
    public static readonly int Invalid = -2;

    /// <summary>
    /// Private value stored by this instance.
    /// </summary>
    private int currentValue = DateTimeSegment.Empty;

    /// <summary>
    /// Initializes a new instance of the DateTimeSegment class.
    /// </summary>
    public DateTimeSegment(DateTimeInput owner)
    {
        if (owner == null)
        {
            throw new ArgumentNullException("owner");
        }

        this.owner = owner;
        // The constructor reads CurrentPartValue and MaxValue, which are virtual and reach Owner,
        // so subclass overrides run before the subclass constructor body; they must depend only on
        // the owner.
        this.currentValue = Math.Min(this.CurrentPartValue, this.MaxValue);
    }

    private event EventHandler InternalChanged
    {
        add
        {
            // Lock-free add: retry until no other thread replaced the delegate between the read
            // and the compare-exchange.
            EventHandler current = internalChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref internalChanged, combined, previous);
            }
            while (current != previous);
        }

        remove
        {
            EventHandler current = internalChanged;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref internalChanged, remaining, previous);
            }
            while (current != previous);
        }
    }

    /// <summary>
    /// Occurs when the value stored by this object changes.
    /// </summary>
    public event EventHandler Linked
    {
        add
        {
            InternalChanged += value;

            // If the value has changed, we need to synch with the underlying model.
            if (!this.isLinked && this.internalChanged != null)
            {
                this.isLinked = true;
                this.Value = ExtractValue(Owner.Value);
            }
        }

        remove
        {
            InternalChanged -= value;

            // If we remove the last, we have to update the value.
            if (this.isLinked && this.internalChanged == null)
            {
                this.isLinked = false;
                if (this.Value == DateTimeSegment.Empty || this.Value == DateTimeSegment.Invalid)
                {
                    this.Value = Math.Min(this.CurrentPartValue, this.MaxValue);
                }
            }
        }
    }

    internal void RaiseInternalChanged(EventArgs e)
    {
        if (this.internalChanged != null)
        {
            this.internalChanged(this, e);
        }
    }

    /// <summary>
    /// Occurs when the value is changing.
    /// </summary>
    public event EventHandler Changed
    {
        add
        {
            EventHandler current = this.changed;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler combined = (EventHandler)Delegate.Combine(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref this.changed, combined, previous);
            }
            while (current != previous);
        }

        remove
        {
            EventHandler current = this.changed;
            EventHandler previous;
            do
            {
                previous = current;
                EventHandler remaining = (EventHandler)Delegate.Remove(previous, value);
                current = System.Threading.Interlocked.CompareExchange(ref this.changed, remaining, previous);
            }
            while (current != previous);
        }
    }

    internal void RaiseChanged(EventArgs e)
    {
        if (this.changed != null)
        {
            this.changed(this, e);
        }
    }

    /// <summary>
    /// Gets a reference to the instance that owns this object.
    /// </summary>
    internal DateTimeInput Owner
    {
        get
        {
            return this.owner;
        }
    }

    /// <summary>
    /// Gets or sets the value of this unit.
    /// </summary>
    public virtual int Value
    {
        get
        {
            return this.currentValue;
        }

        set
        {
            // Plain store with no notification; callers broadcast through Owner.UpdateValue when
            // needed.
            if (value != this.currentValue)
            {
                this.currentValue = value;
            }
        }
    }

    /// <summary>
    /// Gets the value of this unit taken from the owner's base time.
    /// </summary>
    public virtual int CurrentPartValue
    {
        get
        {
            return this.ExtractValue(Owner.BaseTime);
        }
    }

    /// <summary>
    /// Gets the maximum value for the property.
    /// </summary>
    public virtual int MaxValue
    {
        get
        {
            return this.AbsoluteMaximum;
        }
    }

    /// <summary>
    /// Gets the minimum value for the property.
    /// </summary>
    public virtual int MinValue
    {
        get
        {
            return this.AbsoluteMinimum;
        }
    }

    /// <summary>
    /// Gets a value indicating whether or not this instace is synced with a underlying value in the cell.
    /// </summary>
    public bool IsLinked
    {
        get
        {
            return this.isLinked;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether or not this unit takes the carry
    /// of the smaller time unit it contains.
    /// </summary>
    public bool AcceptsCarry
    {
        get
        {
            return this.acceptsCarry;
        }

        set
        {
            this.acceptsCarry = value;
        }
    }

    /// <summary>
    /// Gets or sets a value indicating whether or not this unit passes its carry
    /// on to the larger time unit that contains it.
    /// </summary>
    public bool CarriesToParent
    {
        get
        {
            return this.carriesToParent;
        }

        set
        {
            this.carriesToParent = value;
        }
    }

    /// <summary>
    /// Set the value of the unit and broadcast the change.
    /// </summary>
    /// <param name="value">The new value of the unit.</param>
    public void Assign(int value)
    {
        Assign(value, true);
    }

    /// <summary>
    /// Set the value of the unit, specifing whether or not this should cause broadcast messages for refresh of everything.
    /// </summary>
    /// <param name="value">The new value of the unit.</param>
    /// <param name="broadcast">Whether or not to cause a broadcast message.</param>
    public void Assign(int value, bool broadcast)
    {
        // An out-of-range number is not clamped; it becomes Invalid so the owner can see that the
        // typed value was rejected.
        if (!IsValidValue(value))
        {
            Value = Invalid;
        }
        else
        {
            Value = value;
        }

        if (broadcast)
        {
            Owner.UpdateValue();
        }
    }

    /// <summary>
    /// Tests if an integer range
    /// </summary>
    /// <param name="value">The newly assigned integer</param>
    /// <returns>true if the integer within range</returns>
    public bool IsValidValue(int value)
    {
        // Checks only the absolute unit range, not the owner's MinValue/MaxValue, so a year
        // outside the owner's range still counts as valid here.
        return value == Empty || value == Invalid || (value >= AbsoluteMinimum && value <= AbsoluteMaximum);
    }

    /// <summary>
    /// Set the value of the unit without causing this this to broadcast anything.
    /// </summary>
    /// <param name="date">The date the new value of the unit is taken from.</param>
    /// <param name="overwrite">Whether or not to assign the value even if either value is empty or invalid.</param>
    public void AssignDate(DateTime? date, bool overwrite)
    {
        // Unlinked units ignore the date entirely.
        if (this.IsLinked)
        {
            int extracted = ExtractValue(date);
            if (overwrite)
            {
                this.Value = extracted;
            }
            else
            {
                // Without overwrite, a unit that is Empty or Invalid keeps that state, and an
                // empty date never clears a filled unit.
                if (this.Value != Empty && this.Value != Invalid && extracted != Empty && extracted != Invalid)
                {
                    this.Value = extracted;
                }
            }
        }
    }

    /// <summary>
    /// Sets the value of the unit from the given date.
    /// </summary>
    /// <param name="date">The date the new value of the unit is taken from.</param>
    public void SetValue(DateTime? date)
    {
        int extracted = this.ExtractValue(date);
        if (extracted == Empty || extracted == Invalid)
        {
            // An unlinked unit falls back to the base time part instead of becoming Empty; a
            // linked unit takes Empty or Invalid as is.
            if (!this.IsLinked)
            {
                this.Value = Math.Min(CurrentPartValue, MaxValue);
                return;
            }
        }

        this.Value = extracted;
    }

    /// <summary>
    /// Adds a difference in unit change.
    /// </summary>
    /// <param name="increment">the increment to adjust</param>
    /// <param name="wrap">whether or not to wrap</param>
    public void Add(int increment, bool wrap)
    {
        this.Shift(increment, wrap);
        this.Owner.UpdateValue();
    }

    /// <summary>
    /// Adds a difference in unit change.
    /// </summary>
    /// <param name="increment">The unit to increment.</param>
    /// <param name="wrap">Whether or not the calculated value should wrap around.</param>
    /// <returns>Whether or not the value was updated.</returns>
    internal virtual bool Shift(int increment, bool wrap)
    {
        // Calculate the unit wrapping number.
        int carry = 0;

        // Held as long so the sums below cannot overflow before the checked conversions.
        long newValue = this.Value;
        int maximum = this.AbsoluteMaximum;
        int minimum = this.AbsoluteMinimum;

        // Calculate the wrap number.
        if (increment < 0)
        {
            // Going down, offset from the maximum so the quotient is zero or negative. Example for
            // minutes 0..59 at 5 with increment -10: (5-59-10)=-64, carry -64/60=-1, value
            // -64%60+59=55.
            carry = checked((int)((newValue - maximum + increment) / (maximum - minimum + 1)));
            newValue = checked(((newValue - maximum + increment) % (maximum - minimum + 1)) + maximum);
        }
        else
        {
            // Going up, offset from the minimum. Example for minutes at 55 with increment 10:
            // (55-0+10)=65, carry 1, value 65%60+0=5.
            carry = checked((int)((newValue - minimum + increment) / (maximum - minimum + 1)));
            newValue = checked(((newValue - minimum + increment) % (maximum - minimum + 1)) + minimum);
        }

        // If the wrap number is not 0 then we need to recalc the wrap number for the highest units.
        if (carry != 0 && this.CarriesToParent)
        {
            if (this.Parent != null)
            {
                // Make sure the parent unit is set.
                if (this.Parent.AcceptsCarry && this.Parent.Value != Empty && this.Parent.Value != Invalid && this.Parent.IsLinked)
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
            newValue = this.MaxValue;
        }
        else if (newValue < this.MinValue)
        {
            newValue = this.MinValue;
        }

        this.Value = (int)newValue;

        return true;
    }


    public int cpthe { get; set; }
    public bool p_abo { get; set; }
    public bool p_abn { get; set; }
}
