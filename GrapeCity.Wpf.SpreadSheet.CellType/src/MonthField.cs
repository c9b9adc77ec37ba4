/*
 * Adapts the engine's month segment to a field, passing numbers through except for the Empty and
 * Invalid markers. Patterns other than Number take the segment's absolute range as bounds. In
 * data-source validation under the Japanese era calendar, a month limit applies when the engine's
 * year equals the year of the owner's MinValue or MaxValue. A source change re-reads, clamps and
 * writes back the month in the same way DayField does for days.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

internal class MonthField : JapaneseEraCalendarAdapter
{
	private MonthPattern _Pattern = MonthPattern.Number;

	public static int _TypeId = 20;

	public MonthField(DateTimeSpinModel manager, MonthPattern pattern) : base(manager)
	{
		this._Pattern = pattern;

		Attach();
	}

	public MonthPattern Pattern
	{
		get { return _Pattern; }
		set
		{
			if (_Pattern != value)
			{
				ModifyBegin();

				_Pattern = value;

				ModifyEnd();
			}
		}
	}

	public override int TypeId
	{
		get { return _TypeId; }
	}

	internal override DateTimeSegment Model
	{
		get { return Owner.Engine.Month; }
	}

	internal override CalendarHostBase ChainedEditor
	{
		get
		{
			// Chains to the two-digit year field when one is registered, and to the year field
			// otherwise.
			if (Owner.GetField(TwoDigitYearField._TypeId) != null)
			{
				return Owner.GetField(TwoDigitYearField._TypeId);
			}
			else
			{
				return Owner.GetField(YearField._TypeId);
			}
		}
	}

	internal override int ConvertFromModel(int recordValue)
	{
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

	public override int GetMaxForMode(FieldKind mode)
	{
		if (this.ValidateMode == FieldKind.DataSource && Owner.CalendarType == typeof(JapaneseEraCalendar))
		{
			// Example: with MaxValue in March of year Y and the engine at year Y, the maximum is
			// 3. Other years fall through to the checks below.
			if (Owner.MaxValue.Year == Owner.Engine.Year.Value)
			{
				return Owner.MaxValue.Month;
			}
		}

		// Patterns other than Number take their bounds from the month's absolute range instead of
		// the range for the validate mode.
		if (this.Pattern != MonthPattern.Number)
		{
			return Target.AbsoluteMaximum;
		}

		return base.GetMaximum(mode);
	}

	public override int GetMinForMode(FieldKind mode)
	{
		if (this.ValidateMode == FieldKind.DataSource && Owner.CalendarType == typeof(JapaneseEraCalendar))
		{
			if (Owner.MinValue.Year == Owner.Engine.Year.Value)
			{
				return Owner.MinValue.Month;
			}
		}

		if (this.Pattern != MonthPattern.Number)
		{
			return Target.AbsoluteMinimum;
		}

		return base.GetMinimum(mode);
	}

	protected override void OnSourceChanged(object sender, System.EventArgs e)
	{
		int value = Target.Value;
		// An Invalid segment is replaced by the rebuilt value, clamped in data-source mode, and
		// written back only when it changed.
		if (value == DateTimeSegment.Invalid)
		{
			value = ConvertToRecord();
		}

		if (this.ValidateMode == FieldKind.DataSource && value != DateTimeSegment.Empty && value != DateTimeSegment.Invalid)
		{
			if (value > Target.MaxValue)
			{
				value = Target.MaxValue;
			}
			else if (value < Target.MinValue)
			{
				value = Target.MinValue;
			}
		}

		if (value != Target.Value)
		{
			Target.Assign(value, false);
		}
	}

	public global::INumericRange Formatter { get; set; }
}
