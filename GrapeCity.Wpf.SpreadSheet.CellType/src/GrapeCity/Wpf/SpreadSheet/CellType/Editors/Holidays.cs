/*
 * Calendar rule objects derived from HolidayBase, each deciding through IsDefined whether a date
 * matches the rule and through TypeOfDay which DayType that date gets, with DayType.Normal for any
 * date that does not match. ForceHoliday and ForceWorkday match a span between two dates.
 * DayOfWeekHoliday matches month, week-of-month and weekday flag sets in every year, while
 * ForceDayOfWeekHoliday and ForceDayOfWeekWorkday also pin a year. WeeklyHoliday matches one
 * System.DayOfWeek within selected weeks. Each setter first compares with the stored value and
 * only on a real change validates (where a check exists), stores and calls OnPropertyChanged;
 * private ShouldSerialize methods let the System.ComponentModel naming convention skip default
 * values, and Clone returns a memberwise copy.
 */
using System;
using System.ComponentModel;
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// 强制设定的假日。
	/// </summary>
	[Serializable]
	public class ForceHoliday : HolidayBase
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public ForceHoliday()
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="dateTime">日期时间</param>
		public ForceHoliday(DateTime dateTime) : this(string.Empty, dateTime, dateTime)
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="name">名称</param>
		/// <param name="dateTime">日期时间</param>
		public ForceHoliday(string name, DateTime dateTime) : this(name, dateTime, dateTime)
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="startDate">指定假日的开始日期</param>
		/// <param name="endDate">指定假日的截止日期</param>
		public ForceHoliday(DateTime startDate, DateTime endDate) : this(string.Empty, startDate, endDate)
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="name">名称</param>
		/// <param name="startDate">指定假日的开始日期</param>
		/// <param name="endDate">指定假日的截止日期</param>
		public ForceHoliday(string name, DateTime startDate, DateTime endDate)
		{
			// Every shorter constructor ends up here, and the one-date overloads pass the same
			// date as both start and end. The name is stored as given, so a null name stays null.
			// No check orders startDate against endDate; how a reversed pair is treated rests on
			// CalendarDefaults.IsRangeDate.
			_name = name;
			_start = startDate;
			_end = endDate;
		}

		/// <summary>
		/// Stays at default(DateTime), which is DateTime.MinValue, when the parameterless
		/// constructor is used; ShouldSerializeStart treats that value as unset.
		/// </summary>
		private DateTime _start;
		/// <summary>
		/// 获取或设置指定假日的开始日期
		/// </summary>
		public DateTime Start
		{
			// DateTime inequality compares ticks only, so a value that differs only in Kind counts
			// as unchanged and triggers no change call. The new value is not compared with End.
			set
			{
				if(value != _start)
				{
					_start = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Start"));
				}
			}
			get
			{
				return _start;
			}
		}

		/// <summary>
		/// Found by name through the System.ComponentModel ShouldSerialize convention; it returns
		/// false for DateTime.MinValue, the value a parameterless instance starts with, so an unset
		/// Start is not persisted.
		/// </summary>
		private bool ShouldSerializeStart()
		{
			return Start != DateTime.MinValue;
		}

		private DateTime _end;
		/// <summary>
		/// 获取或设置指定假日的截止日期
		/// </summary>
		public DateTime End
		{
			// Same change test as Start; nothing here rejects an End earlier than Start.
			set
			{
				if(value != _end)
				{
					_end = value;
					OnPropertyChanged(new PropertyChangedEventArgs("End"));
				}
			}
			get
			{
				return _end;
			}
		}

		/// <summary>
		/// Same DateTime.MinValue rule as ShouldSerializeStart.
		/// </summary>
		private bool ShouldSerializeEnd()
		{
			return End != DateTime.MinValue;
		}

		/// <summary>
		/// 判断指定的日期是否为强制假日。
		/// </summary>
		/// <param name="dateTime">要判断的日期</param>
		/// <returns>true为强制假日；false不是强制假日。</returns>
		public override bool IsDefined(DateTime dateTime)
		{
			// .Date drops the time of day from the probe and from both bounds, so a Start of 18:00
			// and a probe at 09:00 on the same day compare as the same calendar day; whether the
			// bounds themselves count is decided by CalendarDefaults.IsRangeDate.
			return CalendarDefaults.IsRangeDate(dateTime.Date, _start.Date, _end.Date);
		}

		/// <summary>
		/// Starts empty, so a parameterless instance reports an empty name, while the other
		/// constructors may overwrite it with null.
		/// </summary>
		string _name = string.Empty;
		/// <summary>
		/// 假日名称
		/// </summary>
		public override string HolidayName
		{
			get
			{
				return _name;
			}
			set
			{
				// Ordinal comparison is case-sensitive and accepts null on either side: changing
				// "Day" to "day" counts as a change, null against null gives 0 and raises nothing,
				// and "" against null counts as a change.
				if(string.Compare(_name, value, StringComparison.Ordinal) != 0)
				{
					_name = value;
					OnPropertyChanged(new PropertyChangedEventArgs("HolidayName"));
				}
			}
		}

		/// <summary>
		/// IsNullOrEmpty treats null and the empty string alike, so neither is persisted.
		/// </summary>
		private bool ShouldSerializeHolidayName()
		{
			return ! string.IsNullOrEmpty(HolidayName);
		}

		/// <summary>
		/// 获取知该假日定义是否一定是当年的。
		/// </summary>
		public override bool IsYearly
		{
			get
			{
				// The span is tied to actual dates rather than repeating each year, and the
				// property reports false.
				return false;
			}
		}

		/// <summary>
		/// 获取指定日期的日子类型
		/// </summary>
		/// <param name="dateTime">指定的日期</param>
		/// <returns>指定日期的日子类型。</returns>
		public override DayType TypeOfDay(DateTime dateTime)
		{
			// Any date outside the span is Normal; every date inside it is ForcedHoliday.
			if(!IsDefined(dateTime))
				return DayType.Normal;
			return DayType.ForcedHoliday;
		}

		/// <summary>
		/// 获取该对象的复本。
		/// </summary>
		/// <returns>该对象的复本。</returns>
		public override object Clone()
		{
			// The fields declared here are a string reference and two DateTime values; strings are
			// immutable and DateTime is a value type, so later edits to either copy do not reach
			// the other.
			return this.MemberwiseClone();
		}


		/// <summary>
		/// Has an empty body, so the change calls made by this class's setters end here.
		/// </summary>
		internal void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs arg0) { }
	}

	/// <summary>
	/// 强制设定的工作日。
	/// </summary>
	[Serializable]
	public class ForceWorkday : HolidayBase
	{
		/// <summary>
		/// 构造函数
		/// </summary>
		public ForceWorkday()
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="dateTime">日期时间</param>
		public ForceWorkday(DateTime dateTime) : this(string.Empty, dateTime, dateTime)
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="name">名称</param>
		/// <param name="dateTime">日期时间</param>
		public ForceWorkday(string name, DateTime dateTime) : this(name, dateTime, dateTime)
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="startDate">指定工作日的开始日期</param>
		/// <param name="endDate">指定工作日的截止日期</param>
		public ForceWorkday(DateTime startDate, DateTime endDate) : this(string.Empty, startDate, endDate)
		{
		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="name">名称</param>
		/// <param name="startDate">指定工作日的开始日期</param>
		/// <param name="endDate">指定工作日的截止日期</param>
		public ForceWorkday(string name, DateTime startDate, DateTime endDate)
		{
			// Mirrors the ForceHoliday constructor: the one-date overloads arrive with start equal
			// to end, and the name is kept even when null.
			_name = name;
			_start = startDate;
			_end = endDate;
		}

		/// <summary>
		/// DateTime.MinValue after the parameterless constructor, the value ShouldSerializeStart
		/// skips.
		/// </summary>
		private DateTime _start;
		/// <summary>
		/// 获取或设置指定工作日的开始日期
		/// </summary>
		public DateTime Start
		{
			// Only a differing tick count counts as a change; End is not consulted.
			set
			{
				if(value != _start)
				{
					_start = value;
					OnPropertyChanged(new PropertyChangedEventArgs("Start"));
				}
			}
			get
			{
				return _start;
			}
		}

		/// <summary>
		/// Returns false for DateTime.MinValue so an unset Start is not written out.
		/// </summary>
		private bool ShouldSerializeStart()
		{
			return Start != DateTime.MinValue;
		}

		private DateTime _end;
		/// <summary>
		/// 获取或设置指定工作日的截止日期
		/// </summary>
		public DateTime End
		{
			set
			{
				if(value != _end)
				{
					_end = value;
					OnPropertyChanged(new PropertyChangedEventArgs("End"));
				}
			}
			get
			{
				return _end;
			}
		}

		private bool ShouldSerializeEnd()
		{
			return End != DateTime.MinValue;
		}

		/// <summary>
		/// 判断指定的日期是否为强制工作日。
		/// </summary>
		/// <param name="dateTime">要判断的日期</param>
		/// <returns>true为强制工作日；false不是强制工作日。</returns>
		public override bool IsDefined(DateTime dateTime)
		{
			// Same day-only span test as ForceHoliday.IsDefined; the two classes differ only in
			// the DayType that TypeOfDay returns.
			return CalendarDefaults.IsRangeDate(dateTime.Date, _start.Date, _end.Date);
		}

		string _name = string.Empty;
		/// <summary>
		/// 名称
		/// </summary>
		public override string HolidayName
		{
			get
			{
				return _name;
			}
			set
			{
				if(string.Compare(_name, value, StringComparison.Ordinal) != 0)
				{
					_name = value;
					OnPropertyChanged(new PropertyChangedEventArgs("HolidayName"));
				}
			}
		}

		private bool ShouldSerializeHolidayName()
		{
			return ! string.IsNullOrEmpty(HolidayName);
		}

		/// <summary>
		/// 获取知该假日定义是否一定是当年的。
		/// </summary>
		public override bool IsYearly
		{
			get
			{
				return false;
			}
		}

		/// <summary>
		/// 获取指定日期的日子类型
		/// </summary>
		/// <param name="dateTime">指定的日期</param>
		/// <returns>指定日期的日子类型。</returns>
		public override DayType TypeOfDay(DateTime dateTime)
		{
			// A match yields ForcedWorkday rather than ForcedHoliday; outside the span the day is
			// Normal.
			if(!IsDefined(dateTime))
				return DayType.Normal;
			return DayType.ForcedWorkday;
		}

		/// <summary>
		/// 获取该对象的复本。
		/// </summary>
		/// <returns>该对象的复本。</returns>
		public override object Clone()
		{
			// Only a string and two DateTime values are declared here, so the memberwise copy
			// shares nothing that can be changed in place.
			return this.MemberwiseClone();
		}

		internal void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs arg0) { }
	}

	/// <summary>
	/// 以月为周期，按一周或几周的形式定制的假日。
	/// </summary>
	[Serializable]
	public class DayOfWeekHoliday : HolidayBase
	{
		private string _name;
		/// <summary>
		/// _month, _weekdayOrder and _dayOfWeek are flag sets: IsDefined tests each with a bitwise
		/// AND, so several months, weeks or weekdays can be combined in one rule.
		/// </summary>
		private Months _month;
		private Weeks _weekdayOrder;
		private DayOfWeeks _dayOfWeek;

		/// <summary>
		/// 构造函数。
		/// </summary>
		public DayOfWeekHoliday() : this(Months.All, Weeks.All, DayOfWeeks.None)
		{
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="month">一年中的某个月份，指定周假日发生的月份。</param>
		/// <param name="weekInMonth">月份中的某一周，指定周假日发生的星期。</param>
		/// <param name="dayOfWeek">一周中的某天，指定周假日发生的日期。</param>
		public DayOfWeekHoliday(Months month, Weeks weekInMonth, DayOfWeeks dayOfWeek) : this(string.Empty, month, weekInMonth, dayOfWeek)
		{
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="name">假日的名称。</param>
		/// <param name="month">一年中的某个月份，指定周假日发生的月份。</param>
		/// <param name="weekInMonth">月份中的某一周，指定周假日发生的星期。</param>
		/// <param name="dayOfWeek">一周中的某天，指定周假日发生的日期。</param>
		public DayOfWeekHoliday(string name, Months month, Weeks weekInMonth, DayOfWeeks dayOfWeek)
		{
			// Each flag argument is checked with EnumHelper.IsEnumValid against the bounds 0–4095,
			// 0–63 and 0–127 respectively, and a rejected one throws InvalidEnumArgumentException
			// before any field is set.
			if(!EnumHelper.IsEnumValid(month, (int)month, 0, 4095))
			{
				throw new InvalidEnumArgumentException("month", (int)month, typeof(Months));
			}
			if(!EnumHelper.IsEnumValid(weekInMonth, (int)weekInMonth, 0, 63))
			{
				throw new InvalidEnumArgumentException("weekInMonth", (int)weekInMonth, typeof(Weeks));
			}
			if(!EnumHelper.IsEnumValid(dayOfWeek, (int)dayOfWeek, 0, 127))
			{
				throw new InvalidEnumArgumentException("dayOfWeek", (int)dayOfWeek, typeof(DayOfWeeks));
			}
			// The parameterless chain supplies string.Empty, Months.All, Weeks.All and
			// DayOfWeeks.None, so a default instance has an empty name rather than null.
			_name = name;
			_month = month;
			_weekdayOrder = weekInMonth;
			_dayOfWeek = dayOfWeek;
		}

		/// <summary>
		/// 获取或设置一年中的某个月份，指定周假日发生的月份。
		/// </summary>
		public Months Month
		{
			set
			{
				// Validation runs only when the value differs, so assigning the current value
				// never throws; a rejected value leaves _month as it was and makes no change call.
				if(_month != value)
				{
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 4095))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(Months));
					}
					
					_month = value;
					
					OnPropertyChanged(new PropertyChangedEventArgs("Month"));
				}
			}
			get
			{
				return _month;
			}
		}

		/// <summary>
		/// Months.All is what the parameterless constructor sets, so only a narrowed month set is
		/// persisted.
		/// </summary>
		bool ShouldSerializeMonth()
		{
			return this.Month != Months.All;
		}

		/// <summary>
		/// 获取或设置月份中的某一周，指定周假日发生的星期。
		/// </summary>
		public Weeks WeekInMonth
		{
			set
			{
				// Same order as Month: compare, validate against 0–63, store, then notify.
				if(_weekdayOrder != value)
				{
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 63))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(Weeks));
					}
					
					_weekdayOrder = value;

					OnPropertyChanged(new PropertyChangedEventArgs("WeekInMonth"));
				}
			}
			get
			{
				return _weekdayOrder;
			}
		}

		/// <summary>
		/// Weeks.All is the default from the parameterless constructor and is not persisted.
		/// </summary>
		bool ShouldSerializeWeekInMonth()
		{
			return this.WeekInMonth != Weeks.All;
		}

		/// <summary>
		/// 获取或设置月份中的某一周，指定周假日发生的日期；
		/// </summary>
		public DayOfWeeks DayOfWeek
		{
			set
			{
				// Validated against 0–127 only after the change test, so a rejected value leaves
				// _dayOfWeek untouched.
				if(_dayOfWeek != value)
				{
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 127))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(DayOfWeeks));
					}
					
					_dayOfWeek = value;

					OnPropertyChanged(new PropertyChangedEventArgs("DayOfWeek"));
				}
			}
			get
			{
				return _dayOfWeek;
			}
		}

		/// <summary>
		/// DayOfWeeks.None is the parameterless default, so only a chosen weekday set is persisted.
		/// </summary>
		bool ShouldSerializeDayOfWeek()
		{
			return this.DayOfWeek != DayOfWeeks.None;
		}


		/// <summary>
		/// 判断指定的日期是否为假日。
		/// </summary>
		/// <param name="dateTime">要判断的日期</param>
		/// <returns>true为假日；false不是假日。</returns>
		public override bool IsDefined(DateTime dateTime)
		{
			// Converts the probe's month and weekday to single flags and requires each to be
			// contained in the rule's sets; then Weeks.All matches any position, LastWeek matches
			// the final seven days of the month, and otherwise the date's ordinal week is computed
			// and tested.
			DateTime start, end;
			Weeks nowWeek = Weeks.FirstWeek;
			Months nowMonth = (Months)GetMonth(dateTime.Month);
			DayOfWeeks nowDay = (DayOfWeeks)GetDayOfWeek(dateTime.DayOfWeek);
			// start and end are the first and last day of the probe's month; DaysInMonth makes end
			// the 28th, 29th, 30th or 31st as that month and year require.
			start = new DateTime(dateTime.Year, dateTime.Month, 1);
			end = new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));
			// Containment test: true when the probe month's flag is among _month's flags, so a
			// rule covering several months matches a date in any of them.
			if((_month & nowMonth) == nowMonth)//month mached
			{
				if((_dayOfWeek & nowDay) == nowDay)//day mached
				{
					// Returns early only when every flag of Weeks.All is present in _weekdayOrder.
					if((_weekdayOrder & Weeks.All) == Weeks.All)
					{
						return true;
					}
					if((_weekdayOrder & Weeks.LastWeek) == Weeks.LastWeek)
					{
						int d;
						// d counts the days left to month end: in a 30-day month the 24th gives 6
						// and matches, while the 23rd gives 7 and falls through to the ordinal
						// test.
						d = end.DayOfYear - dateTime.DayOfYear;
						if(d < 7) //last week
							return true;
					}

					{
						int d;
						// Because start and the date share year and month, d is the day of month
						// minus one, and d / 7 + 1 maps days 1–7 to 1, 8–14 to 2, 15–21 to 3,
						// 22–28 to 4 and 29–31 to 5, i.e. which occurrence of that weekday the
						// date is. A Monday on the 10th gives 9 / 7 + 1 = 2, matching a SecondWeek
						// rule; the largest d, 30, gives 5, so every reachable result has a case.
						d = dateTime.DayOfYear - start.DayOfYear;
						switch(d / 7 + 1)
						{
							case 1:
								nowWeek = Weeks.FirstWeek;
								break;
							case 2:
								nowWeek = Weeks.SecondWeek;
								break;
							case 3:
								nowWeek = Weeks.ThirdWeek;
								break;
							case 4:
								nowWeek = Weeks.FourthWeek;
								break;
							case 5:
								nowWeek = Weeks.FifthWeek;
								break;
						}
						// Also reached when LastWeek is set but the date is not in the last seven
						// days, so a rule holding both LastWeek and an ordinal week matches on
						// either condition.
						if((_weekdayOrder & nowWeek) == nowWeek) //week mached
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 获取指定日期的日子类型
		/// </summary>
		/// <param name="dateTime">指定的日期</param>
		/// <returns>指定日期的日子类型。</returns>
		public override DayType TypeOfDay(DateTime dateTime)
		{
			// A match is reported as DayType.Holiday, unlike the forced variants, which report
			// forced types.
			if(IsDefined(dateTime))
				return DayType.Holiday;
			else
				return DayType.Normal;
		}

		/// <summary>
		/// 获取知该假日定义是否一定是当年的。
		/// </summary>
		public override bool IsYearly
		{
			get
			{
				// No year is stored, so the pattern applies in every year and this reports true.
				return true;
			}
		}

		/// <summary>
		/// 假日名称
		/// </summary>
		public override string HolidayName
		{
			get
			{
				return _name;
			}
			set
			{
				// Ordinal, case-sensitive change test; a null name compared with null makes no
				// change call.
				if(string.Compare(_name, value, StringComparison.Ordinal) != 0)
				{
					_name = value;
					OnPropertyChanged(new PropertyChangedEventArgs("HolidayName"));
				}
			}
		}

		bool ShouldSerializeHolidayName()
		{
			return ! string.IsNullOrEmpty(HolidayName);
		}

		/// <summary>
		/// 获取该对象的复本。
		/// </summary>
		/// <returns>该对象的复本。</returns>
		public override object Clone()
		{
			// All fields are a string and enum values, so the memberwise copy shares nothing that
			// can be changed in place.
			return this.MemberwiseClone();
		}

		Months GetMonth(int month)
		{
			// Maps a 1-based month number to its Months flag; DateTime.Month always lies in 1 to
			// 12, so calls from IsDefined never reach the default branch.
			switch(month)
			{
				case 1:
					return Months.January;
				case 2:
					return Months.February;
				case 3:
					return Months.March;
				case 4:
					return Months.April;
				case 5:
					return Months.May;
				case 6:
					return Months.June;
				case 7:
					return Months.July;
				case 8:
					return Months.August;
				case 9:
					return Months.September;
				case 10:
					return Months.October;
				case 11:
					return Months.November;
				case 12:
					return Months.December;
				default:
					throw new ArgumentOutOfRangeException("Month", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", "Month", month, 1, 12));
			}
		}

		DayOfWeeks GetDayOfWeek(System.DayOfWeek a)
		{
			// System.DayOfWeek is a plain enum whose Sunday is 0 and cannot be tested with AND, so
			// each day is translated to its DayOfWeeks flag before the containment test.
			switch(a)
			{
				case System.DayOfWeek.Sunday:
					return DayOfWeeks.Sunday;
				case System.DayOfWeek.Monday:
					return DayOfWeeks.Monday;
				case System.DayOfWeek.Tuesday:
					return DayOfWeeks.Tuesday;
				case System.DayOfWeek.Wednesday:
					return DayOfWeeks.Wednesday;
				case System.DayOfWeek.Thursday:
					return DayOfWeeks.Thursday;
				case System.DayOfWeek.Friday:
					return DayOfWeeks.Friday;
				case System.DayOfWeek.Saturday:
					return DayOfWeeks.Saturday;
				default:
					throw new InvalidEnumArgumentException("dayOfWeek", (int)a, typeof(DayOfWeeks));
			}
		}

		internal void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs arg0) { }
	}

	/// <summary>
	/// 以月为周期，按一周或几周的形式，非循环定制的强制假日。
	/// </summary>
	[Serializable]
	public class ForceDayOfWeekHoliday : HolidayBase
	{
		private string _name;
		/// <summary>
		/// _year pins the rule to one calendar year; the other three fields are flag sets tested as
		/// in DayOfWeekHoliday.
		/// </summary>
		private int _year;
		private Months _month;
		private Weeks _weekdayOrder;
		private DayOfWeeks _dayOfWeek;

		/// <summary>
		/// 构造函数。
		/// </summary>
		public ForceDayOfWeekHoliday() : this(DateTime.Now.Year, Months.All, Weeks.All, DayOfWeeks.None)
		{
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="year">年。</param>
		/// <param name="month">一年中的某个月份，指定周假日发生的月份。</param>
		/// <param name="weekInMonth">月份中的某一周，指定周假日发生的星期。</param>
		/// <param name="dayOfWeek">一周中的某天，指定周假日发生的日期。</param>
		public ForceDayOfWeekHoliday(int year, Months month, Weeks weekInMonth, DayOfWeeks dayOfWeek) : this(string.Empty, year, month, weekInMonth, dayOfWeek)
		{
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="name">假日的名称。</param>
		/// <param name="year">年。</param>
		/// <param name="month">一年中的某个月份，指定周假日发生的月份。</param>
		/// <param name="weekInMonth">月份中的某一周，指定周假日发生的星期。</param>
		/// <param name="dayOfWeek">一周中的某天，指定周假日发生的日期。</param>
		public ForceDayOfWeekHoliday(string name, int year, Months month, Weeks weekInMonth, DayOfWeeks dayOfWeek)
		{
			// year must lie within DateTime's own range, 1 to 9999, so dates of that year can
			// exist; this and the three flag checks all run before any field is written.
			if(year < DateTime.MinValue.Year || year > DateTime.MaxValue.Year)
			{
				throw new ArgumentOutOfRangeException("year", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", "year", year, DateTime.MinValue.Year, DateTime.MaxValue.Year));
			}
			if(!EnumHelper.IsEnumValid(month, (int)month, 0, 4095))
			{
				throw new InvalidEnumArgumentException("month", (int)month, typeof(Months));
			}
			if(!EnumHelper.IsEnumValid(weekInMonth, (int)weekInMonth, 0, 63))
			{
				throw new InvalidEnumArgumentException("weekInMonth", (int)weekInMonth, typeof(Weeks));
			}
			if(!EnumHelper.IsEnumValid(dayOfWeek, (int)dayOfWeek, 0, 127))
			{
				throw new InvalidEnumArgumentException("dayOfWeek", (int)dayOfWeek, typeof(DayOfWeeks));
			}
			// The parameterless chain passes DateTime.Now.Year, so a default instance depends on
			// the clock at the moment it is created.
			_name = name;
			_year = year;
			_month = month;
			_weekdayOrder = weekInMonth;
			_dayOfWeek = dayOfWeek;
		}

		/// <summary>
		/// 年。
		/// </summary>
		public int Year
		{
			set
			{
				if(_year != value)
				{
					// Checked only on a change, with the same 1 to 9999 bounds as the constructor;
					// unlike Month, WeekInMonth and DayOfWeek, Year has no ShouldSerialize
					// companion.
					if(value < DateTime.MinValue.Year || value > DateTime.MaxValue.Year)
					{
						throw new ArgumentOutOfRangeException("Year", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", "Year", value, DateTime.MinValue.Year, DateTime.MaxValue.Year));
					}
					_year = value;

					OnPropertyChanged(new PropertyChangedEventArgs("Year"));
				}
			}
			get
			{
				return _year;
			}
		}

		/// <summary>
		/// 获取或设置一年中的某个月份，指定周假日发生的月份。
		/// </summary>
		public Months Month
		{
			set
			{
				if(_month != value)
				{
					// A rejected flag value throws before _month is touched.
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 4095))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(Months));
					}
					
					_month = value;

					OnPropertyChanged(new PropertyChangedEventArgs("Month"));
				}
			}
			get
			{
				return _month;
			}
		}

		bool ShouldSerializeMonth()
		{
			return this.Month != Months.All;
		}

		/// <summary>
		/// 获取或设置月份中的某一周，指定周假日发生的星期。
		/// </summary>
		public Weeks WeekInMonth
		{
			set
			{
				if(_weekdayOrder != value)
				{
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 63))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(Weeks));
					}
					
					_weekdayOrder = value;

					OnPropertyChanged(new PropertyChangedEventArgs("WeekInMonth"));
				}
			}
			get
			{
				return _weekdayOrder;
			}
		}

		bool ShouldSerializeWeekInMonth()
		{
			return this.WeekInMonth != Weeks.All;
		}

		/// <summary>
		/// 获取或设置月份中的某一周，指定周假日发生的日期；
		/// </summary>
		public DayOfWeeks DayOfWeek
		{
			set
			{
				if(_dayOfWeek != value)
				{
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 127))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(DayOfWeeks));
					}
					
					_dayOfWeek = value;

					OnPropertyChanged(new PropertyChangedEventArgs("DayOfWeek"));
				}
			}
			get
			{
				return _dayOfWeek;
			}
		}

		bool ShouldSerializeDayOfWeek()
		{
			return this.DayOfWeek != DayOfWeeks.None;
		}


		/// <summary>
		/// 判断指定的日期是否为假日。
		/// </summary>
		/// <param name="dateTime">要判断的日期</param>
		/// <returns>true为假日；false不是假日。</returns>
		public override bool IsDefined(DateTime dateTime)
		{
			DateTime start, end;
			Weeks nowWeek = Weeks.FirstWeek;
			Months nowMonth = (Months)GetMonth(dateTime.Month);
			DayOfWeeks nowDay = (DayOfWeeks)GetDayOfWeek(dateTime.DayOfWeek);
			start = new DateTime(dateTime.Year, dateTime.Month, 1);
			end = new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));
			// Same pattern test as DayOfWeekHoliday.IsDefined, but a date from any other year
			// fails at once, so a rule for one year never matches the same weekday a year later.
			if(_year == dateTime.Year && (_month & nowMonth) == nowMonth)//month mached
			{
				if((_dayOfWeek & nowDay) == nowDay)//day mached
				{
					if((_weekdayOrder & Weeks.All) == Weeks.All)
					{
						return true;
					}
					if((_weekdayOrder & Weeks.LastWeek) == Weeks.LastWeek)
					{
						int d;
						// In a 31-day month the 25th leaves 6 days and counts as last week; the
						// 24th leaves 7 and does not.
						d = end.DayOfYear - dateTime.DayOfYear;
						if(d < 7) //last week
							return true;
					}

					{
						int d;
						// Day of month minus one; the 29th gives 28 / 7 + 1 = 5, FifthWeek.
						d = dateTime.DayOfYear - start.DayOfYear;
						switch(d / 7 + 1)
						{
							case 1:
								nowWeek = Weeks.FirstWeek;
								break;
							case 2:
								nowWeek = Weeks.SecondWeek;
								break;
							case 3:
								nowWeek = Weeks.ThirdWeek;
								break;
							case 4:
								nowWeek = Weeks.FourthWeek;
								break;
							case 5:
								nowWeek = Weeks.FifthWeek;
								break;
						}
						if((_weekdayOrder & nowWeek) == nowWeek) //week mached
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 获取指定日期的日子类型
		/// </summary>
		/// <param name="dateTime">指定的日期</param>
		/// <returns>指定日期的日子类型。</returns>
		public override DayType TypeOfDay(DateTime dateTime)
		{
			// A match is reported as ForcedHoliday, otherwise Normal.
			if(IsDefined(dateTime))
				return DayType.ForcedHoliday;
			else
				return DayType.Normal;
		}

		/// <summary>
		/// 获取知该假日定义是否一定是当年的。
		/// </summary>
		public override bool IsYearly
		{
			get
			{
				// Tied to _year, so the rule does not repeat and reports false.
				return false;
			}
		}

		/// <summary>
		/// 假日名称
		/// </summary>
		public override string HolidayName
		{
			get
			{
				return _name;
			}
			set
			{
				if(string.Compare(_name, value, StringComparison.Ordinal) != 0)
				{
					_name = value;
					OnPropertyChanged(new PropertyChangedEventArgs("HolidayName"));
				}
			}
		}

		bool ShouldSerializeHolidayName()
		{
			return ! string.IsNullOrEmpty(HolidayName);
		}

		/// <summary>
		/// 获取该对象的复本。
		/// </summary>
		/// <returns>该对象的复本。</returns>
		public override object Clone()
		{
			// The int year and flag values are copied by value along with the name reference.
			return this.MemberwiseClone();
		}

		Months GetMonth(int month)
		{
			// Same month-to-flag mapping as DayOfWeekHoliday.GetMonth, kept as a private member of
			// this class.
			switch(month)
			{
				case 1:
					return Months.January;
				case 2:
					return Months.February;
				case 3:
					return Months.March;
				case 4:
					return Months.April;
				case 5:
					return Months.May;
				case 6:
					return Months.June;
				case 7:
					return Months.July;
				case 8:
					return Months.August;
				case 9:
					return Months.September;
				case 10:
					return Months.October;
				case 11:
					return Months.November;
				case 12:
					return Months.December;
				default:
					throw new ArgumentOutOfRangeException("Month", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", "Month", month, 1, 12));
			}
		}

		DayOfWeeks GetDayOfWeek(System.DayOfWeek a)
		{
			// Translates System.DayOfWeek into the matching DayOfWeeks flag for the AND test in
			// IsDefined.
			switch(a)
			{
				case System.DayOfWeek.Sunday:
					return DayOfWeeks.Sunday;
				case System.DayOfWeek.Monday:
					return DayOfWeeks.Monday;
				case System.DayOfWeek.Tuesday:
					return DayOfWeeks.Tuesday;
				case System.DayOfWeek.Wednesday:
					return DayOfWeeks.Wednesday;
				case System.DayOfWeek.Thursday:
					return DayOfWeeks.Thursday;
				case System.DayOfWeek.Friday:
					return DayOfWeeks.Friday;
				case System.DayOfWeek.Saturday:
					return DayOfWeeks.Saturday;
				default:
					throw new InvalidEnumArgumentException("dayOfWeek", (int)a, typeof(DayOfWeeks));
			}
		}

		internal void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs arg0) { }
	}

	/// <summary>
	/// 以月为周期，按一周或几周的形式，非循环定制的强制工作日。
	/// </summary>
	[Serializable]
	public class ForceDayOfWeekWorkday : HolidayBase
	{
		private string _name;
		/// <summary>
		/// Pins the workday pattern to one year; month, week and weekday are flag sets.
		/// </summary>
		private int _year;
		private Months _month;
		private Weeks _weekdayOrder;
		private DayOfWeeks _dayOfWeek;

		/// <summary>
		/// 构造函数。
		/// </summary>
		public ForceDayOfWeekWorkday() : this(DateTime.Now.Year, Months.All, Weeks.All, DayOfWeeks.None)
		{
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="year">年。</param>
		/// <param name="month">一年中的某个月份，指定周工作日发生的月份。</param>
		/// <param name="weekInMonth">月份中的某一周，指定周工作日发生的星期。</param>
		/// <param name="dayOfWeek">一周中的某天，指定周工作日发生的日期。</param>
		public ForceDayOfWeekWorkday(int year, Months month, Weeks weekInMonth, DayOfWeeks dayOfWeek) : this(string.Empty, year, month, weekInMonth, dayOfWeek)
		{
		}

		/// <summary>
		/// 构造函数。
		/// </summary>
		/// <param name="name">工作日的名称。</param>
		/// <param name="year">年。</param>
		/// <param name="month">一年中的某个月份，指定周工作日发生的月份。</param>
		/// <param name="weekInMonth">月份中的某一周，指定周工作日发生的星期。</param>
		/// <param name="dayOfWeek">一周中的某天，指定周工作日发生的日期。</param>
		public ForceDayOfWeekWorkday(string name, int year, Months month, Weeks weekInMonth, DayOfWeeks dayOfWeek)
		{
			// Year bounds come from DateTime.MinValue.Year and DateTime.MaxValue.Year, 1 and 9999;
			// every argument is checked before assignment.
			if(year < DateTime.MinValue.Year || year > DateTime.MaxValue.Year)
			{
				throw new ArgumentOutOfRangeException("year", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", "year", year, DateTime.MinValue.Year, DateTime.MaxValue.Year));
			}
			if(!EnumHelper.IsEnumValid(month, (int)month, 0, 4095))
			{
				throw new InvalidEnumArgumentException("month", (int)month, typeof(Months));
			}
			if(!EnumHelper.IsEnumValid(weekInMonth, (int)weekInMonth, 0, 63))
			{
				throw new InvalidEnumArgumentException("weekInMonth", (int)weekInMonth, typeof(Weeks));
			}
			if(!EnumHelper.IsEnumValid(dayOfWeek, (int)dayOfWeek, 0, 127))
			{
				throw new InvalidEnumArgumentException("dayOfWeek", (int)dayOfWeek, typeof(DayOfWeeks));
			}
			// The parameterless chain supplies the current year from DateTime.Now, an empty name
			// and the All/None defaults.
			_name = name;
			_year = year;
			_month = month;
			_weekdayOrder = weekInMonth;
			_dayOfWeek = dayOfWeek;
		}

		/// <summary>
		/// 年。
		/// </summary>
		public int Year
		{
			set
			{
				if(_year != value)
				{
					// Out-of-range years throw ArgumentOutOfRangeException and leave _year
					// unchanged.
					if(value < DateTime.MinValue.Year || value > DateTime.MaxValue.Year)
					{
						throw new ArgumentOutOfRangeException("Year", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", "Year", value, DateTime.MinValue.Year, DateTime.MaxValue.Year));
					}
					_year = value;

					OnPropertyChanged(new PropertyChangedEventArgs("Year"));
				}
			}
			get
			{
				return _year;
			}
		}

		/// <summary>
		/// 获取或设置一年中的某个月份，指定周工作日发生的月份。
		/// </summary>
		public Months Month
		{
			set
			{
				if(_month != value)
				{
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 4095))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(Months));
					}
					
					_month = value;

					OnPropertyChanged(new PropertyChangedEventArgs("Month"));
				}
			}
			get
			{
				return _month;
			}
		}

		bool ShouldSerializeMonth()
		{
			return this.Month != Months.All;
		}

		/// <summary>
		/// 获取或设置月份中的某一周，指定周工作日发生的星期。
		/// </summary>
		public Weeks WeekInMonth
		{
			set
			{
				if(_weekdayOrder != value)
				{
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 63))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(Weeks));
					}
					
					_weekdayOrder = value;

					OnPropertyChanged(new PropertyChangedEventArgs("WeekInMonth"));
				}
			}
			get
			{
				return _weekdayOrder;
			}
		}

		bool ShouldSerializeWeekInMonth()
		{
			return this.WeekInMonth != Weeks.All;
		}

		/// <summary>
		/// 获取或设置月份中的某一周，指定周工作日发生的日期；
		/// </summary>
		public DayOfWeeks DayOfWeek
		{
			set
			{
				if(_dayOfWeek != value)
				{
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 127))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(DayOfWeeks));
					}
					
					_dayOfWeek = value;

					OnPropertyChanged(new PropertyChangedEventArgs("DayOfWeek"));
				}
			}
			get
			{
				return _dayOfWeek;
			}
		}

		bool ShouldSerializeDayOfWeek()
		{
			return this.DayOfWeek != DayOfWeeks.None;
		}


		/// <summary>
		/// 判断指定的日期是否为工作日。
		/// </summary>
		/// <param name="dateTime">要判断的日期</param>
		/// <returns>true为工作日；false不是工作日。</returns>
		public override bool IsDefined(DateTime dateTime)
		{
			DateTime start, end;
			Weeks nowWeek = Weeks.FirstWeek;
			Months nowMonth = (Months)GetMonth(dateTime.Month);
			DayOfWeeks nowDay = (DayOfWeeks)GetDayOfWeek(dateTime.DayOfWeek);
			start = new DateTime(dateTime.Year, dateTime.Month, 1);
			end = new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month));
			// Identical matching to ForceDayOfWeekHoliday; only the DayType produced by TypeOfDay
			// differs.
			if(_year == dateTime.Year && (_month & nowMonth) == nowMonth)//month mached
			{
				if((_dayOfWeek & nowDay) == nowDay)//day mached
				{
					if((_weekdayOrder & Weeks.All) == Weeks.All)
					{
						return true;
					}
					if((_weekdayOrder & Weeks.LastWeek) == Weeks.LastWeek)
					{
						int d;
						d = end.DayOfYear - dateTime.DayOfYear;
						// Fewer than seven days to month end counts as last week, for example the
						// 22nd to 28th of a 28-day month.
						if(d < 7) //last week
							return true;
					}

					{
						int d;
						// A Friday on the 15th gives 14 / 7 + 1 = 3, ThirdWeek.
						d = dateTime.DayOfYear - start.DayOfYear;
						switch(d / 7 + 1)
						{
							case 1:
								nowWeek = Weeks.FirstWeek;
								break;
							case 2:
								nowWeek = Weeks.SecondWeek;
								break;
							case 3:
								nowWeek = Weeks.ThirdWeek;
								break;
							case 4:
								nowWeek = Weeks.FourthWeek;
								break;
							case 5:
								nowWeek = Weeks.FifthWeek;
								break;
						}
						if((_weekdayOrder & nowWeek) == nowWeek) //week mached
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		/// <summary>
		/// 获取指定日期的日子类型
		/// </summary>
		/// <param name="dateTime">指定的日期</param>
		/// <returns>指定日期的日子类型。</returns>
		public override DayType TypeOfDay(DateTime dateTime)
		{
			// A match is reported as ForcedWorkday, otherwise Normal.
			if(IsDefined(dateTime))
				return DayType.ForcedWorkday;
			else
				return DayType.Normal;
		}

		/// <summary>
		/// 获取知该假日定义是否一定是当年的。
		/// </summary>
		public override bool IsYearly
		{
			get
			{
				// Bound to a single year, so false.
				return false;
			}
		}

		/// <summary>
		/// 假日名称
		/// </summary>
		public override string HolidayName
		{
			get
			{
				return _name;
			}
			set
			{
				if(string.Compare(_name, value, StringComparison.Ordinal) != 0)
				{
					_name = value;
					OnPropertyChanged(new PropertyChangedEventArgs("HolidayName"));
				}
			}
		}

		bool ShouldSerializeHolidayName()
		{
			return ! string.IsNullOrEmpty(HolidayName);
		}

		/// <summary>
		/// 获取该对象的复本。
		/// </summary>
		/// <returns>该对象的复本。</returns>
		public override object Clone()
		{
			// Value fields and one string reference are copied; nothing mutable is shared.
			return this.MemberwiseClone();
		}

		Months GetMonth(int month)
		{
			// Same month-to-flag mapping as the other two pattern classes.
			switch(month)
			{
				case 1:
					return Months.January;
				case 2:
					return Months.February;
				case 3:
					return Months.March;
				case 4:
					return Months.April;
				case 5:
					return Months.May;
				case 6:
					return Months.June;
				case 7:
					return Months.July;
				case 8:
					return Months.August;
				case 9:
					return Months.September;
				case 10:
					return Months.October;
				case 11:
					return Months.November;
				case 12:
					return Months.December;
				default:
					throw new ArgumentOutOfRangeException("Month", SR.GetString("ArgumentOutOfRangeException.InvalidBoundArgument", "Month", month, 1, 12));
			}
		}

		DayOfWeeks GetDayOfWeek(System.DayOfWeek a)
		{
			// Same weekday-to-flag mapping as the other two pattern classes.
			switch(a)
			{
				case System.DayOfWeek.Sunday:
					return DayOfWeeks.Sunday;
				case System.DayOfWeek.Monday:
					return DayOfWeeks.Monday;
				case System.DayOfWeek.Tuesday:
					return DayOfWeeks.Tuesday;
				case System.DayOfWeek.Wednesday:
					return DayOfWeeks.Wednesday;
				case System.DayOfWeek.Thursday:
					return DayOfWeeks.Thursday;
				case System.DayOfWeek.Friday:
					return DayOfWeeks.Friday;
				case System.DayOfWeek.Saturday:
					return DayOfWeeks.Saturday;
				default:
					throw new InvalidEnumArgumentException("dayOfWeek", (int)a, typeof(DayOfWeeks));
			}
		}

		internal void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs arg0) { }
	}

	/// <summary>
	/// 周间休息日对象
	/// </summary>
	public class WeeklyHoliday : HolidayBase
	{
		/// <summary>
		/// 创建 <see cref="WeeklyHoliday" /> 的新实例
		/// </summary>
		public WeeklyHoliday()
		{
		}

		/// <summary>
		/// Property names passed to OnPropertyChanged by three of the setters; HolidayName still
		/// passes its name as a literal.
		/// </summary>
		private const string PROPERTY_WEEK_IN_MONTH = "WeekInMonth";
		private const string PROPERTY_HOLIDAY_OVERRIDE_POLICY = "HolidayOverridePolicy";
		private const string PROPERTY_DAY_OF_WEEK = "DayOfWeek";

		/// <summary>
		/// Starts empty so a new instance reports an empty name; ShouldSerializeHolidayName skips
		/// it.
		/// </summary>
		private string _name = string.Empty;
		/// <summary>
		/// 假日名称
		/// </summary>
		public override string HolidayName
		{
			get
			{
				return _name;
			}
			set
			{
				if(string.Compare(_name, value, StringComparison.Ordinal) != 0)
				{
					_name = value;
					OnPropertyChanged(new PropertyChangedEventArgs("HolidayName"));
				}
			}
		}

		private bool ShouldSerializeHolidayName()
		{
			return ! string.IsNullOrEmpty(HolidayName);
		}

		/// <summary>
		/// Defaults to Weeks.All, the same value ShouldSerializeWeekInMonth treats as default.
		/// </summary>
		private Weeks _weekInMonth = Weeks.All;
		/// <summary>
		/// 获取或设置月份中的某一周，指定假日发生的星期。
		/// </summary>
		public Weeks WeekInMonth
		{
			set
			{
				if(value != _weekInMonth)
				{
					// The bounds 0 to 63 admit any combination of the six single-bit values 1, 2,
					// 4, 8, 16 and 32 that IsDefined tests.
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 63))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(Weeks));
					}

					_weekInMonth = value;
					OnPropertyChanged(new PropertyChangedEventArgs(PROPERTY_WEEK_IN_MONTH));
				}
			}
			get
			{
				return _weekInMonth;
			}
		}

		bool ShouldSerializeWeekInMonth()
		{
			return this.WeekInMonth != Weeks.All;
		}

		/// <summary>
		/// Stored, validated and persisted here; neither IsDefined nor TypeOfDay in this class
		/// reads it.
		/// </summary>
		private HolidayOverridePolicy _holidayOverridePolicy;
		/// <summary>
		/// 获取或设置由假日重叠指定的策略。
		/// </summary>
		public HolidayOverridePolicy HolidayOverridePolicy
		{
			set
			{
				if(value != _holidayOverridePolicy)
				{
					// Checked with EnumHelper.IsDefined against declared members rather than a
					// numeric range.
					if(!EnumHelper.IsDefined(typeof(HolidayOverridePolicy), value))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(HolidayOverridePolicy));
					}
					
					_holidayOverridePolicy = value;
					OnPropertyChanged(new PropertyChangedEventArgs(PROPERTY_HOLIDAY_OVERRIDE_POLICY));
				}
			}
			get
			{
				return _holidayOverridePolicy;
			}
		}

		bool ShouldSerializeHolidayOverridePolicy()
		{
			// FromParent is treated as the default and not persisted.
			return this.HolidayOverridePolicy != HolidayOverridePolicy.FromParent;
		}

		/// <summary>
		/// Starts at System.DayOfWeek.Sunday, the enum's zero value, which ShouldSerializeDayOfWeek
		/// treats as the default.
		/// </summary>
		private System.DayOfWeek _dayOfWeek;
		/// <summary>
		/// 获取或设置月份中的某一周，指定假日发生的日期。
		/// </summary>
		public System.DayOfWeek DayOfWeek
		{
			set
			{
				if(value != _dayOfWeek)
				{
					// System.DayOfWeek runs from Sunday 0 to Saturday 6, so these bounds admit
					// exactly the seven days, and only one weekday can be held.
					if(!EnumHelper.IsEnumValid(value, (int)value, 0, 6))
					{
						throw new InvalidEnumArgumentException("value", (int)value, typeof(System.DayOfWeek));
					}
					
					_dayOfWeek = value;
					OnPropertyChanged(new PropertyChangedEventArgs(PROPERTY_DAY_OF_WEEK));
				}
			}
			get
			{
				return _dayOfWeek;
			}
		}

		bool ShouldSerializeDayOfWeek()
		{
			return this.DayOfWeek != System.DayOfWeek.Sunday;
		}

		/// <summary>
		/// 判断指定的日期是否为假日
		/// </summary>
		/// <param name="dateTime">日期</param>
		/// <returns>true表示放假 否则为false</returns>
		public override bool IsDefined(DateTime dateTime)
		{
			// Plain equality with a single weekday, unlike the flag containment tests of the
			// pattern classes.
			if(dateTime.DayOfWeek == this.DayOfWeek)
			{
				int weekInMonth = GetWeekInMonth(dateTime);

                // Week n is tested as bit 1 << (n - 1): week 1 gives 1, week 3 gives 4, and the
                // last-week result 6 gives 32. Because 1 << 0 is already 1, both branches of the
                // conditional yield the same mask for week 1.
                return ((int)this.WeekInMonth & (weekInMonth == 1 ? 1 : (1 << (weekInMonth - 1)))) != 0;
			}

			return false;
		}

		/// <summary>
		/// 获取指定日期的日子类型
		/// </summary>
		/// <param name="dateTime">指定的日期</param>
		/// <returns>指定日期的日子类型。</returns>
		public override DayType TypeOfDay(DateTime dateTime)
		{
			// A match is reported as WeeklyHoliday, otherwise Normal.
			if(IsDefined(dateTime))
				return DayType.WeeklyHoliday;
			else
				return DayType.Normal;
		}

		/// <summary>
		/// 获取知该假日定义是否一定是当年的。
		/// </summary>
		public override bool IsYearly
		{
			get
			{
				// No year is stored, so the rule repeats every year and reports true.
				return true;
			}
		}

		/// <summary>
		/// 获取该对象的复本。
		/// </summary>
		/// <returns>该对象的复本。</returns>
		public override object Clone()
		{
			// Copies the name reference and the enum values; nothing mutable is shared.
			return this.MemberwiseClone();
		}

		int GetWeekInMonth(DateTime dateTime)
		{
			// Returns the ordinal week as (currDay - startDay) / 7 + 1, or 6 for the final seven
			// days when WeekInMonth includes LastWeek; the result feeds the bit shift in
			// IsDefined.
			long startDay = CalendarDefaults.Day(new DateTime(dateTime.Year, dateTime.Month, 1));
			// endDay is seven before the month's last day, so currDay > endDay holds for the last
			// seven days: with day numbers one apart per calendar day, a 31-day month gives the
			// 25th through the 31st.
			long endDay = CalendarDefaults.Day(new DateTime(dateTime.Year, dateTime.Month, DateTime.DaysInMonth(dateTime.Year, dateTime.Month))) - 7;
			long currDay = CalendarDefaults.Day(dateTime);
			// Depends on the current WeekInMonth setting and runs before the ordinal formula: when
			// LastWeek is included, a late date gets 6 and is tested only against bit 32, not its
			// ordinal week, whereas DayOfWeekHoliday tries both.
			if((this.WeekInMonth & Weeks.LastWeek) != 0 && currDay > endDay)
			{
				return 6;
			}
			// The long difference is cast to int before the integer division; the 15th gives 14 /
			// 7 + 1 = 3.
			return (int)(currDay - startDay) / 7 + 1;
		}

		internal void OnPropertyChanged(global::System.ComponentModel.PropertyChangedEventArgs arg0) { }
	}
}
