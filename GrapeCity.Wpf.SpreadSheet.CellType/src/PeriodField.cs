/*
 * Edits the AM/PM half of the engine's hour segment as 0 or 1, paired with an HourSpinField that
 * supplies the hour within the half. The display value is the hour divided by 12, and the model
 * hour is rebuilt as hour plus 12 times the period. Construction creates an auto-created hour
 * field when none is registered and sets the segment's carry flags. Dispose either disposes that
 * auto-created partner or resets the flags for a user-created one.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class PeriodField : GregorianEraCalendarAdapter
{
	public static int _TypeId = 41;

	public PeriodField(DateTimeSpinModel manager) : base(manager)
	{
		if (PairedHourField != null)
		{
			if (PairedHourField.IsAutoCreated && Target != null)
			{
				Target.AcceptsCarry = false;
				Target.CarriesToParent = true;
			}

			Attach();
		}
	}

	protected override void Dispose(bool disposing)
	{
		base.Dispose(disposing);

		if (disposing && Owner != null)
		{
			CalendarHostBase otherSection = Owner.GetField(HourSpinField._TypeId);
			if (otherSection != null)
			{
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
		get { return Owner.Engine.Hour; }
	}

	internal override CalendarHostBase ChainedEditor
	{
		get { return Owner.GetField(DayField._TypeId); }
	}

	private HourSpinField PairedHourField
	{
		get
		{
			CalendarHostBase hourSection = Owner.GetField(HourSpinField._TypeId);
			if (hourSection == null)
			{
				hourSection = new HourSpinField(Owner);
				hourSection.IsAutoCreated = true;
			}
			return hourSection as HourSpinField;
		}
	}

	internal override bool MoveModel(int increment, bool checkBound)
	{
		// With an empty or invalid segment, or outside data-source mode, the period steps like a
		// plain field. Otherwise the segment moves by 12 hours per step, for example from 9 to 21.
		if (Target.Value == DateTimeSegment.Empty || Target.Value == DateTimeSegment.Invalid || ValidateMode != FieldKind.DataSource)
		{
			TryStep(increment, checkBound);
		}
		else
		{
			Target.Add(increment * 12, checkBound);
		}
		return true;
	}

	internal override int ConvertFromModel(int recordValue)
	{
		if (recordValue == DateTimeSegment.Invalid)
			return Value;

		if (recordValue == DateTimeSegment.Empty)
			return CalendarHostBase.Empty;

		// Example: model hour 15 shows 1, and 9 shows 0.
		return recordValue / 12;
	}

	internal override int ConvertToModel(int displayValue)
	{
		HourSpinField hourSection = PairedHourField;

		if (hourSection.Value == CalendarHostBase.Empty && displayValue == CalendarHostBase.Empty)
			return DateTimeSegment.Empty;

		if (hourSection.Value == CalendarHostBase.Invalid || hourSection.Value == CalendarHostBase.Empty || displayValue == CalendarHostBase.Invalid || displayValue == CalendarHostBase.Empty)
			return DateTimeSegment.Invalid;

		int hour = hourSection.Value;
		// Under Hour0As12 a shown 12 counts as 0, so period 0 gives hour 0 and period 1 gives 12.
		// Otherwise hour 5 with period 1 gives 17.
		if (hourSection.Hour12Setting == Hour12Mode.Hour0As12 && hourSection.Value == 12)
		{
			hour = 0;
		}

		return hour + 12 * displayValue;
	}

	public override int GetMaxForMode(FieldKind mode)
	{
		// Period bounds are fixed at 0 and 1 for every mode.
		return 1;
	}

	public override int GetMinForMode(FieldKind mode)
	{
		return 0;
	}

	public override void Step(int value, bool autoJump)
	{
		// The period always moves by one, whatever the size of the increment.
		base.Step(value > 0 ? 1 : -1, autoJump);
	}
}
