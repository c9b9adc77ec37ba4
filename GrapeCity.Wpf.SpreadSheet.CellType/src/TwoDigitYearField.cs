/*
 * Edits the engine's Gregorian year either as four digits or as two digits resolved against a
 * TwoDigitYearMax window. Construction switches the owner to the Gregorian calendar and range, and
 * stores the calendar's year limits for the engine's base time. In two-digit mode the owner's
 * MinValue and MaxValue become the 100-year window ending at TwoDigitYearMax. Changing DigitType
 * or TwoDigitYearMax recomputes them between ModifyBegin and ModifyEnd, and Dispose restores the
 * full range. Snapshots keep the digit type, window and year limits.
 */
using System;
using System.ComponentModel;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class TwoDigitYearField : JapaneseEraCalendarAdapter
{
	/// <summary>
	/// _maxYear and _minYear are replaced in the constructor by limits for the engine's base time
	/// and serve as data-source bounds.
	/// </summary>
	private YearDigitType _digitType;
	private int _maxYear = System.DateTime.MaxValue.Year;
	private int _minYear = System.DateTime.MinValue.Year;
	private int _twoDigitYearMax = CalendarDefaults.GregorianCalendar.TwoDigitYearMax;

	public static int _TypeId = 12;

	public TwoDigitYearField(DateTimeSpinModel manager) : base(manager)
	{
		manager.CalendarType = typeof(GregorianEraCalendar);
		manager.MaxValue = CalendarDefaults.GregorianCalendar.MaxSupportedDateTime;
		manager.MinValue = CalendarDefaults.GregorianCalendar.MinSupportedDateTime;

		_maxYear = CalendarDefaults.GregorianCalendar.GetMaxYear(manager.Engine.BaseTime);
		_minYear = CalendarDefaults.GregorianCalendar.GetMinYear(manager.Engine.BaseTime);

		Attach();
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && Owner != null && _digitType == YearDigitType.TwoDigitYear)
		{
			Owner.MaxValue = CalendarDefaults.GregorianCalendar.MaxSupportedDateTime;
			Owner.MinValue = CalendarDefaults.GregorianCalendar.MinSupportedDateTime;
		}

		base.Dispose(disposing);
	}

	public override int TypeId
	{
		get { return _TypeId; }
	}

	public YearDigitType DigitType
	{
		get { return _digitType; }
		set
		{
			if (value != _digitType)
			{
				ModifyBegin();

				_digitType = value;

				if (_digitType == YearDigitType.FourDigitYear)
				{
					Owner.MaxValue = CalendarDefaults.GregorianCalendar.MaxSupportedDateTime;
					Owner.MinValue = CalendarDefaults.GregorianCalendar.MinSupportedDateTime;
				}
				else
				{
					// Example: TwoDigitYearMax 2029 gives a window from 1930-01-01 to the last
					// tick of 2029. A value of 9999 keeps DateTime.MaxValue as the maximum, and 99
					// keeps DateTime.MinValue as the minimum.
					Owner.MaxValue = TwoDigitYearMax < 9999 ? new System.DateTime(TwoDigitYearMax + 1, 1, 1).AddTicks(-1) : System.DateTime.MaxValue;
					Owner.MinValue = TwoDigitYearMax >= 100 ? new System.DateTime(TwoDigitYearMax - 99, 1, 1) : System.DateTime.MinValue;
				}

				ModifyEnd();
			}
		}
	}

	public int TwoDigitYearMax
	{
		get { return _twoDigitYearMax; }
		set
		{
			// Only 99 through 9999 are accepted; anything else throws before any state changes.
			if (value < 99 || value > 9999)
			{
				throw new ArgumentOutOfRangeException("TwoDigitYearMax", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", "TwoDigitYearMax", value.ToString(), 99, 9999));
			}

			if (value != _twoDigitYearMax)
			{
				ModifyBegin();

				_twoDigitYearMax = value;

				if (DigitType == YearDigitType.TwoDigitYear)
				{
					// The owner range is reset to the full Gregorian range and then narrowed to
					// the new window.
					Owner.MaxValue = CalendarDefaults.GregorianCalendar.MaxSupportedDateTime;
					Owner.MinValue = CalendarDefaults.GregorianCalendar.MinSupportedDateTime;
					Owner.MaxValue = TwoDigitYearMax < 9999 ? new System.DateTime(TwoDigitYearMax + 1, 1, 1).AddTicks(-1) : System.DateTime.MaxValue;
					Owner.MinValue = TwoDigitYearMax >= 100 ? new System.DateTime(TwoDigitYearMax - 99, 1, 1) : System.DateTime.MinValue;
				}

				ModifyEnd();
			}
		}
	}

	public override int UpperLimitValue
	{
		// Every digit type except FourDigitYear is limited to 99.
		get { return DigitType != YearDigitType.FourDigitYear ? 99 : 9999; }
	}

	internal override DateTimeSegment Model
	{
		get { return Owner.Engine.Year; }
	}

	internal override CalendarHostBase ChainedEditor
	{
		get { return null; }
	}

	internal override int ConvertFromModel(int recordValue)
	{
		if (recordValue == DateTimeSegment.Invalid)
			return Value;

		if (recordValue == DateTimeSegment.Empty)
			return CalendarHostBase.Empty;

		// Display drops the century unless four-digit, so 2024 shows 24.
		if (DigitType != YearDigitType.FourDigitYear)
			return recordValue % 100;
		else
			return recordValue;
	}

	internal override int ConvertToModel(int displayValue)
	{
		if (displayValue == CalendarHostBase.Empty)
			return DateTimeSegment.Empty;

		if (displayValue == CalendarHostBase.Invalid)
			return DateTimeSegment.Invalid;

		// Only TwoDigitYear expands through the calendar's ToFourDigitYear with the window. Other
		// digit types pass the number through unchanged.
		if (DigitType == YearDigitType.TwoDigitYear)
			return CalendarDefaults.GregorianCalendar.ToFourDigitYear(displayValue, TwoDigitYearMax);
		else
			return displayValue;
	}

	public override int GetMaxForMode(FieldKind mode)
	{
		switch (mode)
		{
			case FieldKind.DataSource:
				// In two-digit mode the maximum is the last two digits of the limit, so 9999 gives
				// 99, and the minimum below is 0 for every mode.
				if (DigitType != YearDigitType.TwoDigitYear)
					return _maxYear;
				else
					return _maxYear % 100;

			case FieldKind.Editing:
				if (DigitType != YearDigitType.TwoDigitYear)
					return Target.AbsoluteMaximum;
				else
					return Target.AbsoluteMaximum % 100;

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
				if (DigitType != YearDigitType.TwoDigitYear)
					return _minYear;
				else
					return 0;

			case FieldKind.Editing:
				if (DigitType != YearDigitType.TwoDigitYear)
					return Target.AbsoluteMinimum;
				else
					return 0;

			case FieldKind.Entry:
				if (DigitType != YearDigitType.TwoDigitYear)
					return MinimumYear;
				else
					return 0;

			default:
				throw new InvalidEnumArgumentException("validateMode", (int)mode, typeof(FieldKind));
		}
	}

	internal override bool MoveCyclic(int value, bool checkBound)
	{
		// At the owner's limit the move is refused, and the owner is stepped only when checkBound
		// is set. Overflow past the bounds steps the owner backward, and underflow steps it
		// forward.
		if (value > 0 && Owner.IsAtMaximum)
		{
			if (checkBound)
			{
				Owner.StepForward(true);
			}
			return false;
		}
		else if (value < 0 && Owner.IsAtMinimum)
		{
			if (checkBound)
			{
				Owner.StepBackward(true);
			}
			return false;
		}

		long newValue = this.Value + value;
		if (newValue > this.MaxValue)
		{
			Owner.StepBackward(true);
			return false;
		}
		else if (newValue < this.MinValue)
		{
			Owner.StepForward(true);
			return false;
		}
		else
		{
			this.SetValue((int)newValue);
			return true;
		}
	}

	public override object GetSnapshot()
	{
		return new YearState(this);
	}

	/// <summary>
	/// Fields are restored directly, without recomputing the owner's MinValue and MaxValue.
	/// </summary>
	public override void Restore(object state)
	{
		base.Restore(state);
		YearState s = state as YearState;
		if (s != null)
		{
			_maxYear = s.MaxYear;
			_minYear = s.MinYear;
			_digitType = s.DigitType;
			_twoDigitYearMax = s.TwoDigitYearMax;
		}
	}

	private class YearState : CalendarHostBase.State
	{
		public int MaxYear;
		public int MinYear;
		public YearDigitType DigitType;
		public int TwoDigitYearMax;

		public YearState(TwoDigitYearField model) : base(model)
		{
			this.MaxYear = model._maxYear;
			this.MinYear = model._minYear;
			this.DigitType = model._digitType;
			this.TwoDigitYearMax = model._twoDigitYearMax;
		}
	}
}
