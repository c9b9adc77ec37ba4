/*
 * Edits the Japanese era as a field over the engine's Gregorian year segment. The era shown is
 * resolved from year, month and day, and writing it back combines it with the paired year-of-era
 * field into a Gregorian year. Construction switches the owner to the Japanese era calendar and
 * its supported range, and ensures a YearField partner exists, creating one marked auto-created if
 * none is registered. Dispose restores the Gregorian settings and then either disposes an
 * auto-created year partner or resets the segment's carry flags. Both fields share the year
 * segment, so the carry flags depend on which side was auto-created.
 */
using System;
using System.Collections.Generic;

internal class EraField : JapaneseEraCalendarAdapter
{
	/// <summary>
	/// Era id bounds read from the calendar in the constructor. GetMaxForMode and GetMinForMode
	/// return them for every mode.
	/// </summary>
	private int _minEra;
	private int _maxEra = int.MaxValue;

	public static int _TypeId = 10;

	public EraField(DateTimeSpinModel manager) : base(manager)
	{
		manager.CalendarType = typeof(JapaneseEraCalendar);
		manager.MaxValue = CalendarDefaults.JapaneseCalendar.MaxSupportedDateTime;
		manager.MinValue = CalendarDefaults.JapaneseCalendar.MinSupportedDateTime;

		_maxEra = CalendarDefaults.JapaneseCalendar.GetMaxEra();
		_minEra = CalendarDefaults.JapaneseCalendar.GetMinEra();

		// PairedYearField also constructs a YearField when none is registered, so this check
		// brings the partner into being as well as testing for it.
		if (PairedYearField != null)
		{
			if (PairedYearField.IsAutoCreated && Target != null)
			{
				// With an auto-created year partner the year segment refuses carries and passes
				// them to its parent. Dispose sets the reverse pair when a user-created year field
				// remains.
				Target.AcceptsCarry = false;
				Target.CarriesToParent = true;
			}

			Attach();
		}
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && Owner != null)
		{
			Owner.CalendarType = typeof(GregorianEraCalendar);
			Owner.MaxValue = CalendarDefaults.GregorianCalendar.MaxSupportedDateTime;
			Owner.MinValue = CalendarDefaults.GregorianCalendar.MinSupportedDateTime;
		}

		base.Dispose(disposing);

		if (disposing && Owner != null)
		{
			CalendarHostBase otherSection = Owner.GetField(YearField._TypeId);
			if (otherSection != null)
			{
				// An auto-created year field is disposed along with this one. A user-created one
				// is kept, and the segment is set to accept carries again.
				if (otherSection.IsAutoCreated)
				{
					otherSection.Dispose();
				}
				else if (Target != null)
				{
					Target.AcceptsCarry = true;
					Target.CarriesToParent = false;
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
		get { return null; }
	}

	private YearField PairedYearField
	{
		get
		{
			CalendarHostBase yearSection = Owner.GetField(YearField._TypeId);
			if (yearSection == null)
			{
				yearSection = new YearField(Owner);
				yearSection.IsAutoCreated = true;
			}
			return yearSection as YearField;
		}
	}

	public override int ComputedValue
	{
		// The era of the owner's current date, as reported by the Japanese calendar.
		get { return CalendarDefaults.JapaneseCalendar.GetEra(Owner.CurrentDate); }
	}

	public override void SetValue(int value, bool autoJump)
	{
		// BeginChange and EndChange bracket the whole update, and EndChange receives autoJump.
		Owner.BeginChange();

		if (value != this.Value)
		{
			// An era id outside the bounds clears the field instead of being rejected. For
			// example, with bounds 1..5, SetValue(9) leaves the field Empty.
			if (value > this.MaxValue || value < this.MinValue)
			{
				this.Value = CalendarHostBase.Empty;
			}
			else
			{
				this.Value = value;
			}

			// In data-source mode the date is rebuilt and clamped to the era's dates. In other
			// modes the year is rebuilt from era plus year-of-era through ConvertToRecord, without
			// clamping.
			if (this.ValidateMode == FieldKind.DataSource)
			{
				ClampToEra(this.Value);
			}
			else
			{
				Target.Assign(ConvertToRecord(), false);
			}
		}

		Owner.EndChange(autoJump);
	}

	/// <summary>
	/// Rebuilds the engine's year from the era and the paired year-of-era. When that year falls at
	/// or beyond an edge of the era, the month and day are pulled inside the era's start or end
	/// date.
	/// </summary>
	internal virtual void ClampToEra(int era)
	{
		DateTimeInput engine = Owner.Engine;
		int yearOfEra = PairedYearField.Value;
		EraInfo eraInfo = CalendarDefaults.JapaneseCalendar.GetEraInfo(era);

		if (eraInfo == null)
		{
			// An unknown era gives an Empty year if the year-of-era is also empty, and Invalid
			// otherwise.
			engine.Year.Assign(yearOfEra == CalendarHostBase.Empty ? DateTimeSegment.Empty : DateTimeSegment.Invalid);
			return;
		}

		if (yearOfEra == CalendarHostBase.Empty || yearOfEra == CalendarHostBase.Invalid)
		{
			engine.Year.Assign(DateTimeSegment.Invalid);
			return;
		}

		DateTime start = eraInfo.StartDate;
		DateTime end = eraInfo.EndDate;
		// Year-of-era 1 is the era's start year. For example, an era starting in 1989 with
		// year-of-era 3 gives 1991.
		int year = start.Year + yearOfEra - 1;

		// At or before the start year, including year-of-era 0 or less, the year is pinned to the
		// start year. A month on or before the start month is raised to it, and then the day
		// likewise; Empty parts are left alone. Example: an era starting 8 Jan 1989 turns
		// 1989-01-03 into 1989-01-08.
		if (year <= start.Year)
		{
			year = start.Year;
			engine.Year.Assign(year, false);

			if (engine.Month.Value != DateTimeSegment.Empty && engine.Month.Value <= start.Month)
			{
				engine.Month.Assign(start.Month, false);

				if (engine.Day.Value != DateTimeSegment.Empty && engine.Day.Value < start.Day)
				{
					engine.Day.Assign(start.Day, false);
				}
			}
		}
		else if (year >= end.Year)
		{
			// At or past the end year the date is pinned the same way to the era's end. Example:
			// an era ending 7 Jan 1989 turns 1989-05-20 into 1989-01-07.
			year = end.Year;
			engine.Year.Assign(year, false);

			if (engine.Month.Value != DateTimeSegment.Empty && engine.Month.Value >= end.Month)
			{
				engine.Month.Assign(end.Month, false);

				if (engine.Day.Value != DateTimeSegment.Empty && engine.Day.Value > end.Day)
				{
					engine.Day.Assign(end.Day, false);
				}
			}
		}

		// The year is written once more with the one-argument Assign. Years strictly inside the
		// era skip both branches and reach only this call.
		engine.Year.Assign(year);
	}

	protected override bool IsValidValue(int value)
	{
		// Zero is accepted in addition to Empty and in-range era ids.
		return value == CalendarHostBase.Empty || value == 0 || (value >= MinValue && value <= MaxValue);
	}

	internal override int ConvertFromModel(int recordValue)
	{
		if (recordValue == DateTimeSegment.Empty)
			return CalendarHostBase.Empty;

		if (recordValue == DateTimeSegment.Invalid)
			return Value;

		try
		{
			// While the owner's EraResolving flag is set, the current era is passed as Empty, so
			// the era is chosen from the date alone.
			if (Owner.SuspendState[ChangeFlag.EraResolving])
			{
				return ResolveEra(recordValue, EraSettings.Owner.Month.Value, EraSettings.Owner.Day.Value, CalendarHostBase.Empty, ValidateMode);
			}
			return ResolveEra(recordValue, EraSettings.Owner.Month.Value, EraSettings.Owner.Day.Value, Value, ValidateMode);
		}
		catch (ArgumentOutOfRangeException)
		{
			// A calendar lookup out of range clears the era instead of propagating the exception.
			return CalendarHostBase.Empty;
		}
	}

	/// <summary>
	/// Chooses an era id for a Gregorian year, optionally narrowed by month and day. It first
	/// collects candidate eras and then prefers the current era among them.
	/// </summary>
	internal int ResolveEra(int year, int month, int day, int currentEra, FieldKind mode)
	{
		if (year == CalendarHostBase.Empty || year == CalendarHostBase.Invalid)
			return currentEra;

		List<EraInfo> candidates = new List<EraInfo>();

		foreach (EraInfo era in CalendarDefaults.JapaneseCalendar.Eras)
		{
			// Eras lying wholly outside the calendar's supported range are never candidates.
			if (era.EndDate < CalendarDefaults.JapaneseCalendar.MinSupportedDateTime || era.StartDate > CalendarDefaults.JapaneseCalendar.MaxSupportedDateTime)
				continue;

			// The date test runs in data-source mode or when no era is chosen. The year must fall
			// in the era's span, and month and day are checked only in the era's edge years; an
			// Empty or Invalid month or day matches anything. Example: for an era starting
			// 1989-01-08, 1989-01-05 is excluded.
			if ((mode == FieldKind.DataSource || currentEra == CalendarHostBase.Empty) && era.StartDate.Year <= year && era.EndDate.Year >= year)
			{
				if (month == CalendarHostBase.Empty || month == CalendarHostBase.Invalid)
				{
					candidates.Add(era);
					continue;
				}

				if (era.StartDate.Year == year && era.StartDate.Month > month)
					continue;

				if (era.EndDate.Year == year && era.EndDate.Month < month)
					continue;

				if (day == CalendarHostBase.Empty || day == CalendarHostBase.Invalid)
				{
					candidates.Add(era);
					continue;
				}

				if (era.StartDate.Year == year && era.StartDate.Month == month && era.StartDate.Day > day)
					continue;

				if (era.EndDate.Year == year && era.EndDate.Month == month && era.EndDate.Day < day)
					continue;

				candidates.Add(era);
			}

			// Editing and Entry modes also accept any era whose start year plus the year-offset
			// range covers the year, with Entry allowing one year earlier. An era can be added
			// twice when both tests pass.
			if (mode == FieldKind.Editing)
			{
				if (era.StartDate.Year + YearField.MinYearOffset <= year && era.StartDate.Year + YearField.MaxYearOffset >= year)
					candidates.Add(era);
			}
			else if (mode == FieldKind.Entry)
			{
				if (era.StartDate.Year + YearField.MinYearOffset - 1 <= year && era.StartDate.Year + YearField.MaxYearOffset >= year)
					candidates.Add(era);
			}
		}

		// No candidate keeps the current era, and a single candidate wins outright.
		if (candidates.Count <= 0)
			return currentEra;

		if (candidates.Count == 1)
			return candidates[0].Id;

		// With no current era, the first candidate whose year span contains the year wins.
		// Otherwise the current era is kept if it is among the candidates. Failing both, the first
		// candidate is used.
		foreach (EraInfo era in candidates)
		{
			if (currentEra == CalendarHostBase.Empty)
			{
				if (era.StartDate.Year <= year && era.EndDate.Year >= year)
					return era.Id;

				continue;
			}

			if (currentEra == era.Id)
				return currentEra;
		}

		return candidates[0].Id;
	}

	/// <summary>
	/// Both parts empty gives an Empty year, and any other missing or invalid part gives Invalid.
	/// Otherwise the calendar converts year-of-era and era to a Gregorian year, and an out-of-range
	/// conversion also yields Invalid.
	/// </summary>
	internal override int ConvertToModel(int displayValue)
	{
		YearField yearSection = PairedYearField;

		if (yearSection.Value == CalendarHostBase.Empty && displayValue == CalendarHostBase.Empty)
			return DateTimeSegment.Empty;

		if (yearSection.Value == CalendarHostBase.Invalid || yearSection.Value == CalendarHostBase.Empty || displayValue == CalendarHostBase.Invalid || displayValue == CalendarHostBase.Empty)
			return DateTimeSegment.Invalid;

		try
		{
			return CalendarDefaults.JapaneseCalendar.ToGregorianYear(yearSection.Value, displayValue, false);
		}
		catch (ArgumentOutOfRangeException)
		{
			return DateTimeSegment.Invalid;
		}
	}

	public override int GetMaxForMode(FieldKind mode)
	{
		return _maxEra;
	}

	public override int GetMinForMode(FieldKind mode)
	{
		return _minEra;
	}

	internal override bool MoveCyclic(int value, bool checkBound)
	{
		// The era always moves by exactly one, whatever the size of the increment.
		value = value > 0 ? 1 : -1;

		// At the owner's limit the move is refused, and with checkBound the owner steps forward at
		// the maximum or backward at the minimum. Passing the era-id bounds calls StepBackward on
		// overflow and StepForward on underflow, and also returns false.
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

	public override void Step(int value, bool autoJump)
	{
		base.Step(value > 0 ? 1 : -1, autoJump);
	}

	/// <summary>
	/// With a date set and the owner at a limit, checkBound wraps the engine to the opposite limit
	/// and the move reports false. Passing the era-id bounds instead sets the engine to the nearer
	/// limit and reports true.
	/// </summary>
	internal override bool MoveModel(int value, bool checkBound)
	{
		DateTimeInput engine = Owner.Engine;

		if (value > 0 && engine.Value.HasValue && Owner.IsAtMaximum)
		{
			if (checkBound)
			{
				engine.SetDateTime(engine.MinValue);
			}
			return false;
		}

		if (value < 0 && engine.Value.HasValue && Owner.IsAtMinimum)
		{
			if (checkBound)
			{
				engine.SetDateTime(engine.MaxValue);
			}
			return false;
		}

		long newValue = this.Value + value;
		if (newValue > this.MaxValue)
		{
			engine.SetDateTime(engine.MaxValue);
			return true;
		}
		else if (newValue < this.MinValue)
		{
			engine.SetDateTime(engine.MinValue);
			return true;
		}

		this.SetValue((int)newValue);
		return true;
	}
}
