/*
 * Edits the year within a Japanese era, paired with an EraField. The shown value is the Gregorian
 * year minus the era's start year plus one, and writing combines it with the era into a Gregorian
 * year. Construction ensures an era field exists, auto-creating one if none is registered, and
 * sets the year segment's carry flags. Dispose either disposes an auto-created era field or flips
 * the flags back for a user-created one. In data-source mode, setting a value has the era field
 * clamp the whole date to the era's dates.
 */
using System;

internal class YearField : JapaneseEraCalendarAdapter
{
	public static int _TypeId = 11;

	public static int MinYearOffset = 0;
	/// <summary>
	/// The maximum offset is 10 to the power CalendarDefaults.YearDigitCount, minus 1, for example
	/// 99 for two digits. These offsets are this field's limits and widen EraField.ResolveEra
	/// candidates.
	/// </summary>
	public static int MaxYearOffset = (int)(Math.Pow(10, CalendarDefaults.YearDigitCount) - 1);

	public YearField(DateTimeSpinModel manager) : base(manager)
	{
		if (PairedEraField != null)
		{
			if (PairedEraField.IsAutoCreated && Target != null)
			{
				// With an auto-created era partner the year segment accepts carries itself. This
				// is the reverse of what EraField sets when its year partner was auto-created.
				Target.AcceptsCarry = true;
				Target.CarriesToParent = false;
			}

			Attach();
		}
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);

		if (disposing && Owner != null)
		{
			CalendarHostBase otherSection = Owner.GetField(EraField._TypeId);
			if (otherSection != null)
			{
				if (otherSection.IsAutoCreated)
				{
					otherSection.Dispose();
				}
				else if (Target != null)
				{
					Target.AcceptsCarry = false;
					Target.CarriesToParent = true;
				}
			}
		}
	}

	public override int TypeId
	{
		get { return _TypeId; }
	}

	internal override DateTimeSegment Model
	{
		get { return Owner.Engine.Year; }
	}

	internal override CalendarHostBase ChainedEditor
	{
		get { return Owner.GetField(EraField._TypeId); }
	}

	private EraField PairedEraField
	{
		get
		{
			CalendarHostBase eraSection = Owner.GetField(EraField._TypeId);
			if (eraSection == null)
			{
				eraSection = new EraField(Owner);
				eraSection.IsAutoCreated = true;
			}
			return eraSection as EraField;
		}
	}

	public override int ComputedValue
	{
		get { return CalendarDefaults.JapaneseCalendar.GetYear(Owner.CurrentDate); }
	}

	public override int UpperLimitValue
	{
		get { return MaxYearOffset; }
	}

	public override int LowerLimitValue
	{
		get { return MinYearOffset; }
	}

	internal override bool MoveModel(int increment, bool checkBound)
	{
		// With an auto-created era the year steps like a plain field; otherwise base model
		// movement applies.
		if (PairedEraField.IsAutoCreated)
		{
			return TryStep(increment, checkBound);
		}
		else
		{
			return base.MoveModel(increment, checkBound);
		}
	}

	public override void SetValue(int value, bool autoJump)
	{
		Owner.BeginChange();

		if (value != this.Value)
		{
			// A value that fails IsValidValue becomes Invalid, whereas EraField clears an
			// out-of-range era to Empty.
			this.Value = IsValidValue(value) ? value : CalendarHostBase.Invalid;

			if (this.ValidateMode == FieldKind.DataSource)
			{
				// Data-source mode hands the era's current value to ClampToEra, which rebuilds the
				// year, month and day.
				PairedEraField.ClampToEra(PairedEraField.Value);
			}
			else
			{
				Target.Assign(ConvertToRecord(), false);
			}
		}

		Owner.EndChange(autoJump);
	}

	internal override int ConvertFromModel(int recordValue)
	{
		if (recordValue == DateTimeSegment.Empty)
			return CalendarHostBase.Empty;

		if (recordValue == DateTimeSegment.Invalid)
			return Value;

		EraField era = PairedEraField;
		// Without a usable era the current display value is kept.
		if (era.Value == CalendarHostBase.Empty || era.Value == CalendarHostBase.Invalid)
		{
			return Value;
		}

		try
		{
			EraInfo eraInfo = CalendarDefaults.JapaneseCalendar.GetEraInfo(era.Value);
			if (eraInfo != null)
			{
				// Example: for an era starting in 2019, model year 2021 shows 3.
				return recordValue - eraInfo.StartDate.Year + 1;
			}
			else
			{
				return CalendarHostBase.Empty;
			}
		}
		catch (ArgumentOutOfRangeException)
		{
			return CalendarHostBase.Empty;
		}
	}

	internal override int ConvertToModel(int displayValue)
	{
		EraField eraSection = PairedEraField;

		if (eraSection.Value == CalendarHostBase.Empty && displayValue == CalendarHostBase.Empty)
			return DateTimeSegment.Empty;

		if (eraSection.Value == CalendarHostBase.Invalid || eraSection.Value == CalendarHostBase.Empty || displayValue == CalendarHostBase.Invalid || displayValue == CalendarHostBase.Empty)
			return DateTimeSegment.Invalid;

		try
		{
			// Year-of-era goes first and era second, the same argument order
			// EraField.ConvertToModel uses.
			return CalendarDefaults.JapaneseCalendar.ToGregorianYear(displayValue, eraSection.Value, false);
		}
		catch (ArgumentOutOfRangeException)
		{
			return DateTimeSegment.Invalid;
		}
	}

	public override int GetMaxForMode(FieldKind mode)
	{
		// Outside data-source mode the maximum is MaximumYear. In data-source mode it is the era's
		// last year-of-era, falling back to MaximumYear when the era is missing or out of range.
		if (mode != FieldKind.DataSource)
		{
			return MaximumYear;
		}

		try
		{
			EraField era = PairedEraField;

			if (era.Value == CalendarHostBase.Empty || era.Value == CalendarHostBase.Invalid)
			{
				return MaximumYear;
			}
			else
			{
				return CalendarDefaults.JapaneseCalendar.GetMaxYearOfEra(era.Value);
			}
		}
		catch (ArgumentOutOfRangeException)
		{
			return MaximumYear;
		}
	}

	public override int GetMinForMode(FieldKind mode)
	{
		// Data-source mode uses the era's first year-of-era, falling back to the absolute minimum.
		// Editing uses the absolute minimum, and every other mode uses MinimumYear.
		switch (mode)
		{
			case FieldKind.DataSource:
				try
				{
					EraField era = PairedEraField;

					if (era.Value == CalendarHostBase.Empty || era.Value == CalendarHostBase.Invalid)
					{
						return Target.AbsoluteMinimum;
					}
					else
					{
						return CalendarDefaults.JapaneseCalendar.GetMinYearOfEra(era.Value);
					}
				}
				catch (ArgumentOutOfRangeException)
				{
					return Target.AbsoluteMinimum;
				}

			case FieldKind.Editing:
				return Target.AbsoluteMinimum;

			default:
				return MinimumYear;
		}
	}
}
