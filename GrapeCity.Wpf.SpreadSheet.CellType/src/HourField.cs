/*
 * Adapts the engine's hour segment to a field that shows 0–23, or 1–24 in twelve-hour mode with
 * midnight displayed as 24. Model 0 converts to 24 in that mode, and display values convert back
 * modulo 24. In twelve-hour mode the mode-dependent bounds shift up by one. The maximum and
 * minimum setters take their own path in twelve-hour mode under data-source or editing validation.
 * The twelve-hour flag is stored in snapshots so Restore brings it back.
 */
using System.ComponentModel;

internal class HourField : GregorianEraCalendarAdapter
{
	private bool _twelveHourMode;

	public static int _TypeId = 40;

	public HourField(DateTimeSpinModel manager) : base(manager)
	{
		Attach();
	}

	public override int TypeId
	{
		get { return _TypeId; }
	}

	internal override DateTimeSegment Model
	{
		get { return Owner.Engine.Hour; }
	}

	internal override CalendarHostBase ChainedEditor
	{
		get { return Owner.GetField(DayField._TypeId); }
	}

	public bool TwelveHourMode
	{
		get { return _twelveHourMode; }
		set
		{
			// ModifyBegin and ModifyEnd bracket the flag change, and nothing happens when the
			// value is unchanged.
			if (value != _twelveHourMode)
			{
				ModifyBegin();

				_twelveHourMode = value;

				ModifyEnd();
			}
		}
	}

	internal override int ConvertFromModel(int recordValue)
	{
		if (recordValue == DateTimeSegment.Invalid)
			return Value;

		if (recordValue == DateTimeSegment.Empty)
			return CalendarHostBase.Empty;

		// Midnight shows as 24 in twelve-hour mode: model 0 gives 24, while 13 stays 13.
		if (TwelveHourMode && recordValue == 0)
			return 24;
		else
			return recordValue;
	}

	internal override int ConvertToModel(int displayValue)
	{
		if (displayValue == CalendarHostBase.Empty)
			return DateTimeSegment.Empty;

		if (displayValue == CalendarHostBase.Invalid)
			return DateTimeSegment.Invalid;

		// Twelve-hour mode accepts 1–24 and the other mode accepts 0–23; anything else becomes
		// Invalid. The modulo then maps 24 back to 0.
		if (TwelveHourMode)
		{
			if (displayValue <= 0 || displayValue > 24)
				return DateTimeSegment.Invalid;
		}
		else
		{
			if (displayValue < 0 || displayValue >= 24)
				return DateTimeSegment.Invalid;
		}

		return displayValue % 24;
	}

	public override int GetMaxForMode(FieldKind mode)
	{
		switch (mode)
		{
			case FieldKind.DataSource:
				// In twelve-hour mode both bounds move up by one, so a 0–23 segment range becomes
				// 1–24.
				if (!TwelveHourMode)
					return Target.MaxValue;
				else
					return Target.MaxValue + 1;

			case FieldKind.Editing:
				if (!TwelveHourMode)
					return Target.AbsoluteMaximum;
				else
					return Target.AbsoluteMaximum + 1;

			case FieldKind.Entry:
				return MaximumYear;

			default:
				throw new InvalidEnumArgumentException("validateMode", (int)mode, typeof(FieldKind));
		}
	}

	public override int GetMinForMode(FieldKind mode)
	{
		switch (mode)
		{
			case FieldKind.DataSource:
				if (!TwelveHourMode)
					return Target.MinValue;
				else
					return Target.MinValue + 1;

			case FieldKind.Editing:
				if (!TwelveHourMode)
					return Target.AbsoluteMinimum;
				else
					return Target.AbsoluteMinimum + 1;

			case FieldKind.Entry:
				return MinimumYear;

			default:
				throw new InvalidEnumArgumentException("validateMode", (int)mode, typeof(FieldKind));
		}
	}

	public override void SetToMaximum(bool autoJump)
	{
		// In twelve-hour mode under data-source or editing validation, the field is set to
		// MaxValue - 1, for example 23 when MaxValue is 24. When TimeField exists, the value goes
		// through TimeField.RemoveAt and TimeField.Value is then used.
		if (this.TwelveHourMode)
		{
			if (ValidateMode == FieldKind.DataSource || ValidateMode == FieldKind.Editing)
			{
				if (TimeField != null)
				{
					TimeField.RemoveAt(MaxValue - 1);
					SetValue(TimeField.Value, autoJump);
				}
				else
				{
					SetValue(MaxValue - 1, autoJump);
				}
				return;
			}
		}

		base.SetToMaximum(autoJump);
	}

	public override void SetToMinimum(bool autoJump)
	{
		// The same twelve-hour case sets MaxValue, for example 24, which ConvertToModel maps to
		// hour 0.
		if (TwelveHourMode)
		{
			if (ValidateMode == FieldKind.DataSource || ValidateMode == FieldKind.Editing)
			{
				if (TimeField != null)
				{
					TimeField.RemoveAt(MaxValue);
					SetValue(TimeField.Value, autoJump);
				}
				else
				{
					SetValue(MaxValue, autoJump);
				}
				return;
			}
		}

		base.SetToMinimum(autoJump);
	}

	public override void ForceToMaximum(bool autoJump)
	{
		// Same mapping as SetToMaximum, but without going through TimeField.
		if (TwelveHourMode)
		{
			if (ValidateMode == FieldKind.DataSource || ValidateMode == FieldKind.Editing)
			{
				SetValue(MaxValue - 1, autoJump);
				return;
			}
		}
		base.ForceToMaximum(autoJump);
	}

	public override void ForceToMinimum(bool autoJump)
	{
		if (TwelveHourMode)
		{
			if (ValidateMode == FieldKind.DataSource || ValidateMode == FieldKind.Editing)
			{
				SetValue(MaxValue, autoJump);
				return;
			}
		}
		base.ForceToMinimum(autoJump);
	}

	/// <summary>
	/// The snapshot adds the twelve-hour flag to the base state. Restore applies it only to an
	/// HourState and assigns the field directly, outside ModifyBegin and ModifyEnd.
	/// </summary>
	public override object GetSnapshot()
	{
		return new HourState(this);
	}

	public override void Restore(object state)
	{
		base.Restore(state);
		HourState s = state as HourState;
		if (s != null)
		{
			_twelveHourMode = s.TwelveHourMode;
		}
	}

	/// <summary>
	/// Base field state plus the twelve-hour flag.
	/// </summary>
	private class HourState : CalendarHostBase.State
	{
		public bool TwelveHourMode;

		public HourState(HourField model)
			: base(model)
		{
			this.TwelveHourMode = model._twelveHourMode;
		}
	}
}
