/*
 * Field editors for the hour, minute, second and millisecond parts of a DateTimeSpinModel. Each is
 * bound to one segment of the model's engine and maps between displayed values and the engine's
 * Empty and Invalid sentinels. Their TypeIds of 42, 50, 60 and 70 fix their order in the model's
 * sorted field list. Each names a chained editor: millisecond to second, second to minute, minute
 * to an HourField or HourSpinField, and hour to PeriodField. The hour editor shows a value reduced
 * modulo 12 and combines it with the PeriodField's value to form the model hour.
 */
using System.ComponentModel;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

#region Hour

internal class HourSpinField : GregorianEraCalendarAdapter
{
    /// <summary>
    /// In the default Hour0As12 mode, model hour 0 or 12 displays as 12 and valid input is 1 to 12.
    /// In the other mode, valid input is 0 to 11.
    /// </summary>
    private Hour12Mode _hour12Mode = Hour12Mode.Hour0As12;

    #region Constructors

    public HourSpinField(DateTimeSpinModel owner)
        : base(owner)
    {
        if (HourValue != null)
        {
            // When the PeriodField is only flagged isAutoContains, the bounds are set to accept
            // carries and not pass them to a parent. Reset then loads the initial value.
            if (HourValue.isAutoContains && Bounds != null)
            {
                Bounds.AcceptsCarry = true;
                Bounds.CarriesToParent = false;
            }
            Reset();
        }
    }

    #endregion

    #region Dispose

    /// <summary>
    /// After the base disposal, a PeriodField flagged isAutoContains is disposed and nothing else
    /// changes. With an unflagged PeriodField, the bounds are set to refuse carries and pass them
    /// to the parent.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);

        if (disposing && Owner != null)
        {
            CalendarHostBase period = Owner.GetField(PeriodField._TypeId);
            if (period != null)
            {
                if (period.isAutoContains)
                {
                    period.Dispose();
                    return;
                }

                if (Bounds != null)
                {
                    Bounds.AcceptsCarry = false;
                    Bounds.CarriesToParent = true;
                }
            }
        }
    }

    #endregion

    #region Properties
    public override int TypeId => _TypeId;
    internal override DateTimeSegment Model => Owner.Engine.Hour;
    /// <summary>
    /// Looked up fresh on every read, so it is null when no PeriodField is registered.
    /// </summary>
    internal override CalendarHostBase ChainedEditor => Owner.GetField(PeriodField._TypeId);

    // default value is Hour0As12
    public Hour12Mode Hour12Setting
    {
        get
        {
            return _hour12Mode;
        }
        set
        {
            if (value != _hour12Mode)
            {
                BeginChange();
                _hour12Mode = value;
                EndChange();
            }
        }
    }

    /// <summary>
    /// Returns the owner's registered PeriodField. When none exists, it builds a new one flagged
    /// isAutoContains on every such read, and this getter does not add it to the owner.
    /// </summary>
    private PeriodField HourValue
    {
        get
        {
            CalendarHostBase branch = Owner.GetField(PeriodField._TypeId);
            if (branch == null)
            {
                branch = new PeriodField(Owner);
                branch.isAutoContains = true;
            }

            return branch as PeriodField;
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// With a PeriodField flagged isAutoContains, moves go through TryStep instead of the base
    /// move.
    /// </summary>
    internal override bool MoveModel(int value, bool isKeyDown)
    {
        if (HourValue.isAutoContains)
        {
            return TryStep(value, isKeyDown);
        }
        return base.MoveModel(value, isKeyDown);
    }

    /// <summary>
    /// Maps the 24-hour model value to the display: 13 gives 1, and 0 or 12 gives 12 in Hour0As12
    /// but 0 otherwise. An invalid model value keeps the current display, and an empty one becomes
    /// Empty.
    /// </summary>
    internal override int ConvertFromModel(int ch)
    {
        if (ch == DateTimeSegment.Invalid)
        {
            return Value;
        }
        if (ch == DateTimeSegment.Empty)
        {
            return CalendarHostBase.Empty;
        }
        ch %= 12;
        if (ch == 0 && Hour12Setting == Hour12Mode.Hour0As12)
        {
            return 12;
        }
        return ch;
    }

    /// <summary>
    /// Combines PeriodField and display as period * 12 + hour % 12, so period 1 with 12 gives 12
    /// and period 1 with 3 gives 15. Both empty yields Empty. Either empty or invalid alone yields
    /// Invalid, as does a display outside 1-12 in Hour0As12 or outside 0-11 otherwise.
    /// </summary>
    internal override int ConvertToModel(int ch)
    {
        var hourValue = HourValue;
        if (hourValue.Value == CalendarHostBase.Empty && ch == CalendarHostBase.Empty)
        {
            return DateTimeSegment.Empty;
        }

        if (hourValue.Value == CalendarHostBase.Invalid ||
            hourValue.Value == CalendarHostBase.Empty ||
            ch == CalendarHostBase.Invalid ||
            ch == CalendarHostBase.Empty)
        {
            return DateTimeSegment.Invalid;
        }

        if (Hour12Setting == Hour12Mode.Hour0As12)
        {
            if (ch <= 0 || ch > 12)
            {
                return DateTimeSegment.Invalid;
            }
        }
        else if (ch < 0 || ch >= 12)
        {
            return DateTimeSegment.Invalid;
        }

        return hourValue.Value * 12 + (ch % 12);
    }

    /// <summary>
    /// Hour0As12 raises the lowest display value by one because 0 is shown as 12; for example, a
    /// bound minimum of 0 becomes 1.
    /// </summary>
    public override int GetMinForMode(FieldKind validateMode)
    {
        switch (validateMode)
        {
            case FieldKind.UseCurrentValue:
                if (Hour12Setting != Hour12Mode.Hour0As12)
                {
                    return Bounds.MinValue;
                }
                else
                {
                    return Bounds.MinValue + 1;
                }
            case FieldKind.IgnoreBoundStep:
                if (Hour12Setting != Hour12Mode.Hour0As12)
                {
                    return Bounds.AbsoluteMinimum;
                }
                else
                {
                    return Bounds.AbsoluteMinimum + 1;
                }
            case FieldKind.IgnoreCurrentValue:
                return LowBound;
            default:
                throw new InvalidEnumArgumentException(
                    "validateMode", (int)validateMode, typeof(FieldKind));
        }
    }

    /// <summary>
    /// Reduces the 24-hour maximum modulo 12 and, in Hour0As12, adds one. For example, a bound
    /// maximum of 23 gives 11, or 12 in Hour0As12.
    /// </summary>
    public override int GetMaxForMode(FieldKind validateMode)
    {
        switch (validateMode)
        {
            case FieldKind.UseCurrentValue:
                if (Hour12Setting != Hour12Mode.Hour0As12)
                {
                    return Bounds.MaxValue % 12;
                }
                else
                {
                    return (Bounds.MaxValue % 12) + 1;
                }
            case FieldKind.IgnoreBoundStep:
                if (Hour12Setting != Hour12Mode.Hour0As12)
                {
                    return Bounds.AbsoluteMaximum % 12;
                }
                else
                {
                    return (Bounds.AbsoluteMaximum % 12) + 1;
                }
            case FieldKind.IgnoreCurrentValue:
                return FixedValue;
            default:
                throw new InvalidEnumArgumentException(
                    "validateMode", (int)validateMode, typeof(FieldKind));
        }
    }

    /// <summary>
    /// In Hour0As12 under the two bound-following modes, the last hour of a period is MaxValue - 1,
    /// because MaxValue stands for hour 0. When Units exists, it receives the value first and
    /// Assign uses whatever Units then holds.
    /// </summary>
    public override void SetToMaximum(bool isKeyDown)
    {
        if (Hour12Setting == Hour12Mode.Hour0As12)
        {
            if (ValidateMode == FieldKind.UseCurrentValue
                || ValidateMode == FieldKind.IgnoreBoundStep)
            {
                if (Units != null)
                {
                    Units.SetValue(MaxValue - 1);
                    Assign(Units.Value, isKeyDown);
                }
                else
                {
                    Assign(MaxValue - 1, isKeyDown);
                }
                return;
            }
        }

        base.SetToMaximum(isKeyDown);
    }

    /// <summary>
    /// In Hour0As12 the lowest hour is MaxValue itself, the 12 that stands for hour 0; other modes
    /// use the base behaviour.
    /// </summary>
    public override void SetToMinimum(bool isKeyDown)
    {
        if (Hour12Setting == Hour12Mode.Hour0As12)
        {
            if (ValidateMode == FieldKind.UseCurrentValue
                || ValidateMode == FieldKind.IgnoreBoundStep)
            {
                if (Units != null)
                {
                    Units.SetValue(MaxValue);
                    Assign(Units.Value, isKeyDown);
                }
                else
                {
                    Assign(MaxValue, isKeyDown);
                }
                return;
            }
        }

        base.SetToMinimum(isKeyDown);
    }

    /// <summary>
    /// Same targets as SetToMaximum, but assigned directly without going through Units.
    /// </summary>
    public override void ForceToMaximum(bool isKeyDown)
    {
        if (Hour12Setting == Hour12Mode.Hour0As12)
        {
            if (ValidateMode == FieldKind.UseCurrentValue
                || ValidateMode == FieldKind.IgnoreBoundStep)
            {
                Assign(MaxValue - 1, isKeyDown);
                return;
            }
        }

        base.ForceToMaximum(isKeyDown);
    }

    public override void ForceToMinimum(bool isKeyDown)
    {
        if (Hour12Setting == Hour12Mode.Hour0As12)
        {
            if (ValidateMode == FieldKind.UseCurrentValue
                || ValidateMode == FieldKind.IgnoreBoundStep)
            {
                Assign(MaxValue, isKeyDown);
                return;
            }
        }

        base.ForceToMinimum(isKeyDown);
    }

    public override object GetSnapshot()
    {
        return new HourSnapshot(this);
    }

    /// <summary>
    /// Restores the base state first, then writes the mode straight to the field, so no change
    /// bracket runs.
    /// </summary>
    public override void Restore(object snap)
    {
        base.Restore(snap);
        HourSnapshot s = snap as HourSnapshot;
        if (s != null)
        {
            _hour12Mode = s.Hour12Setting;
        }
    }

    #endregion Methods

    #region Snap

    /// <summary>
    /// Key in the model's sorted field list; 42 places the hour before minute (50), second (60) and
    /// millisecond (70).
    /// </summary>
    public static int _TypeId = 42;

    /// <summary>
    /// Extends the base field state with the hour mode, so a restore brings the mode back too.
    /// </summary>
    private class HourSnapshot : CalendarHostBase.State
    {
        public Hour12Mode Hour12Setting = Hour12Mode.Hour0As12;

        public HourSnapshot(HourSpinField item)
            : base(item)
        {
            this.Hour12Setting = item._hour12Mode;
        }
    }

    #endregion Snap

}

#endregion Hour

#region MinuteSpinField

internal class MinuteSpinField : GregorianEraCalendarAdapter
{
    #region Constructors
    public MinuteSpinField(DateTimeSpinModel owner)
        : base(owner)
    {
        Reset();
    }

    #endregion
    #region Properties

    public override int TypeId => _TypeId;
    internal override DateTimeSegment Model => Owner.Engine.Minute;

    /// <summary>
    /// Prefers a registered HourField and otherwise falls back to HourSpinField, which may also be
    /// absent and give null.
    /// </summary>
    internal override CalendarHostBase ChainedEditor
    {
        get
        {
            if (Owner.GetField(HourField._TypeId) != null)
            {
                return Owner.GetField(HourField._TypeId);
            }
            return Owner.GetField(HourSpinField._TypeId);
        }
    }
    #endregion

    #region Methods

    /// <summary>
    /// Minutes need no scaling. Only the sentinels are mapped, and an invalid model value keeps the
    /// current display.
    /// </summary>
    internal override int ConvertFromModel(int ch)
    {
        if (ch == DateTimeSegment.Invalid)
        {
            return Value;
        }
        if (ch == DateTimeSegment.Empty)
        {
            return CalendarHostBase.Empty;
        }
        return ch;
    }

    /// <summary>
    /// Maps the field's Empty and Invalid markers to the segment's own markers. Any other value
    /// passes through unchanged, with no range check here.
    /// </summary>
    internal override int ConvertToModel(int ch)
    {
        if (ch == CalendarHostBase.Empty)
        {
            return DateTimeSegment.Empty;
        }
        if (ch == CalendarHostBase.Invalid)
        {
            return DateTimeSegment.Invalid;
        }
        return ch;
    }

    public static int _TypeId = 50;

    #endregion Methods
}

#endregion MinuteSpinField

#region SecondSpinField

internal class SecondSpinField : GregorianEraCalendarAdapter
{
    #region Constructors

    public SecondSpinField(DateTimeSpinModel owner)
        : base(owner)
    {
        Reset();
    }

    #endregion
    #region Properties

    public override int TypeId => _TypeId;
    internal override DateTimeSegment Model => Owner.Engine.Second;
    internal override CalendarHostBase ChainedEditor => Owner.GetField(MinuteSpinField._TypeId);
    #endregion

    #region Methods

    /// <summary>
    /// Same mapping as for minutes: sentinels are translated and an invalid model value keeps the
    /// current display.
    /// </summary>
    internal override int ConvertFromModel(int ch)
    {
        if (ch == DateTimeSegment.Invalid)
        {
            return Value;
        }
        if (ch == DateTimeSegment.Empty)
        {
            return CalendarHostBase.Empty;
        }
        return ch;
    }

    /// <summary>
    /// Sentinels are translated; other values pass through unchecked.
    /// </summary>
    internal override int ConvertToModel(int ch)
    {
        if (ch == CalendarHostBase.Empty)
        {
            return DateTimeSegment.Empty;
        }
        if (ch == CalendarHostBase.Invalid)
        {
            return DateTimeSegment.Invalid;
        }
        return ch;
    }

    #endregion Methods

    public static int _TypeId = 60;
}

#endregion SecondSpinField

#region MillisecondSpinField

internal class MillisecondSpinField : GregorianEraCalendarAdapter
{
    #region Constructors

    public MillisecondSpinField(DateTimeSpinModel owner)
        : base(owner)
    {
        Reset();
    }

    #endregion
    #region Properties

    public override int TypeId => _TypeId;
    internal override DateTimeSegment Model => Owner.Engine.Fraction;
    internal override CalendarHostBase ChainedEditor => Owner.GetField(SecondSpinField._TypeId);

    /// <summary>
    /// Caps the field at 999, the largest millisecond count within one second.
    /// </summary>
    public override int UpperLimitValue => 999;

    #endregion

    #region Methods

    /// <summary>
    /// Values pass through except the sentinels, and an invalid model value keeps the current
    /// display.
    /// </summary>
    internal override int ConvertFromModel(int ch)
    {
        if (ch == DateTimeSegment.Invalid)
        {
            return Value;
        }
        if (ch == DateTimeSegment.Empty)
        {
            return CalendarHostBase.Empty;
        }
        return ch;
    }

    /// <summary>
    /// Sentinels are translated; other values reach the segment unchanged.
    /// </summary>
    internal override int ConvertToModel(int ch)
    {
        if (ch == CalendarHostBase.Empty)
        {
            return DateTimeSegment.Empty;
        }
        if (ch == CalendarHostBase.Invalid)
        {
            return DateTimeSegment.Invalid;
        }
        return ch;
    }
    #endregion Methods

    public static int _TypeId = 70;
}

#endregion MillisecondSpinField
