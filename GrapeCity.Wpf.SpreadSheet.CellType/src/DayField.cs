/*
 * Adapts the engine's day segment (Owner.Engine.Day) to an editable field. Values pass through
 * unchanged except that the segment's Empty and Invalid markers map to the field's own. Bounds
 * depend on the validate mode. In data-source mode under the Japanese era calendar, the range
 * shrinks to the owner's MinValue or MaxValue day when the engine's year and month equal that
 * limit's year and month. When the source segment changes, the day is re-read and, in data-source
 * mode, pulled into the segment's range before being written back.
 */
using System;
using System.ComponentModel;

internal class DayField : JapaneseEraCalendarAdapter
{
	public static int _TypeId = 30;

	public DayField(DateTimeSpinModel manager) : base(manager)
	{
		Attach();
	}

	public override int TypeId
	{
		get
		{
			return _TypeId;
		}
	}

	internal override DateTimeSegment Model
	{
		get { return Owner.Engine.Day; }
	}

	internal override CalendarHostBase ChainedEditor
	{
		get { return Owner.GetField(MonthField._TypeId); }
	}

	public override int GetMaxForMode(FieldKind mode)
	{
		switch (mode)
		{
			case FieldKind.DataSource:
				// Example: with MaxValue in some year-month and the engine showing that same year
				// and month, the maximum is MaxValue.Day. In any other month the segment's own
				// MaxValue applies.
				if (Owner.CalendarType == typeof(JapaneseEraCalendar))
				{
					if (Owner.MaxValue.Year == Owner.Engine.Year.Value && Owner.MaxValue.Month == Owner.Engine.Month.Value)
					{
						return Owner.MaxValue.Day;
					}
				}
				return Target.MaxValue;

			case FieldKind.Editing:
				return DateTime.MaxValue.Day;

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
				if (Owner.CalendarType == typeof(JapaneseEraCalendar))
				{
					if (Owner.MinValue.Year == Owner.Engine.Year.Value && Owner.MinValue.Month == Owner.Engine.Month.Value)
					{
						return Owner.MinValue.Day;
					}
				}
				return Target.MinValue;

			case FieldKind.Editing:
				return DateTime.MinValue.Day;

			case FieldKind.Entry:
				return MinimumYear;

			default:
				throw new InvalidEnumArgumentException("validateMode", (int)mode, typeof(FieldKind));
		}
	}

	internal override int ConvertFromModel(int recordValue)
	{
		// An Invalid segment keeps the field's current display value rather than clearing it.
		if (recordValue == DateTimeSegment.Invalid)
			return Value;

		if (recordValue == DateTimeSegment.Empty)
			return CalendarHostBase.Empty;

		return recordValue;
	}

	internal override int ConvertToModel(int displayValue)
	{
		if (displayValue == CalendarHostBase.Empty)
			return DateTimeSegment.Empty;

		if (displayValue == CalendarHostBase.Invalid)
			return DateTimeSegment.Invalid;

		return displayValue;
	}

	protected override void OnSourceChanged(object sender, System.EventArgs e)
	{
		int v = Target.Value;

		// An Invalid segment is replaced by the value rebuilt from the field through
		// ConvertToRecord, so the rebuilt day can still be clamped below.
		if (v == DateTimeSegment.Invalid)
		{
			v = ConvertToRecord();
		}

		if (this.ValidateMode == FieldKind.DataSource && v != DateTimeSegment.Empty && v != DateTimeSegment.Invalid)
		{
			if (v > Target.MaxValue)
			{
				v = Target.MaxValue;
			}
			else if (v < Target.MinValue)
			{
				v = Target.MinValue;
			}
		}

		// Writing back only when conversion or clamping changed the value leaves an unchanged
		// segment untouched.
		if (v != Target.Value)
		{
			Target.Assign(v, false);
		}
	}
}
