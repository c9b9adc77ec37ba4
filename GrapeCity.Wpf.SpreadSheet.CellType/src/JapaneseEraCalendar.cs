/*
 * Implements a CalendarBase with Japanese era numbering over a
 * System.Globalization.GregorianCalendar. Methods taking a DateTime pass it straight to the
 * Gregorian calendar, except GetEra and GetYear, which go through GetEraInfo. Methods taking a
 * year and era first turn them into a Gregorian year with ToGregorianYear. The constructor sets
 * the supported date range that MinSupportedDateTime and MaxSupportedDateTime report, which the
 * fiscal subclass builds on.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using DayOfWeek = System.DayOfWeek;

/// <summary>
/// Japanese era calendar. Era boundaries come from EraArray, while day, month and leap arithmetic
/// run on Gregorian years converted through ToGregorianYear.
/// </summary>
internal class JapaneseEraCalendar : CalendarBase
{
    /// <summary>
    /// Shared instance built with the parameterless constructor, so it uses the default supported
    /// range.
    /// </summary>
    internal static JapaneseEraCalendar Default = new JapaneseEraCalendar();

    /// <summary>
    /// Each era ends one tick before the next begins, so the ranges are contiguous and never
    /// overlap. The two Id 0 entries cover dates before the first named era and after the last one.
    /// </summary>
    internal static readonly EraInfo[] EraArray = new EraInfo[7]
{
  new EraInfo(0, DateTime.MinValue, new DateTime(1868, 9, 8).AddTicks(-1L), "公元", "公", "A.D.", "A"),
  new EraInfo(1, new DateTime(1868, 9, 8), new DateTime(1912, 7, 30).AddTicks(-1L), "明治", "明", "Meiji", "M"),
  new EraInfo(2, new DateTime(1912, 7, 30), new DateTime(1926, 12, 25).AddTicks(-1L), "大正", "大", "Taisho", "T"),
  new EraInfo(3, new DateTime(1926, 12, 25), new DateTime(1989, 1, 8).AddTicks(-1L), "昭和", "昭", "Showa", "S"),
  new EraInfo(4, new DateTime(1989, 1, 8), new DateTime(2019, 5, 1).AddTicks(-1L), "平成", "平", "Heisei", "H"),
  new EraInfo(5, new DateTime(2019, 5, 1), new DateTime(2118, 1, 1).AddTicks(-1L), "令和", "令", "Reiwa", "R"),
  new EraInfo(0, new DateTime(2118, 1, 1), DateTime.MaxValue, "公元", "公", "A.D.", "A")
};
    private Calendar m_calendar;

    public JapaneseEraCalendar()
  : this((EraInfo[])null)
    {
    }

    /// <summary>
    /// Field initializers run before the constructor body, so these defaults stay in effect when
    /// the constructor receives null eras.
    /// </summary>
    private DateTime m_maxSupportedDateTime = new DateTime(2088, 1, 1).AddTicks(-1L);
    private DateTime m_minSupportedDateTime = new DateTime(1868, 9, 8);

    /// <summary>
    /// Only eras with a nonzero Id count toward the range. If none is given, latestEnd stays
    /// DateTime.MinValue and the maximum becomes DateTime.MaxValue; likewise the minimum becomes
    /// DateTime.MinValue. For EraArray the range would run from 1868-09-08 to one tick before
    /// 2118-01-01. The eras argument only sets this range; Eras still returns the static EraArray.
    /// </summary>
    internal JapaneseEraCalendar(EraInfo[] eras)
  : base(eras)
    {
        this.m_calendar = (Calendar)new System.Globalization.GregorianCalendar();
        if (eras == null)
            return;
        DateTime latestEnd = DateTime.MinValue;
        DateTime earliestStart = DateTime.MaxValue;
        foreach (EraInfo era in eras)
        {
            if (era.Id != 0)
            {
                if (era.StartDate < earliestStart)
                    earliestStart = era.StartDate;
                if (era.EndDate > latestEnd)
                    latestEnd = era.EndDate;
            }
        }
        this.m_maxSupportedDateTime = latestEnd == DateTime.MinValue ? DateTime.MaxValue : latestEnd;
        this.m_minSupportedDateTime = earliestStart == DateTime.MaxValue ? DateTime.MinValue : earliestStart;
    }

    internal override EraInfo[] Eras => JapaneseEraCalendar.EraArray;

    public Calendar GregorianCalendar => this.m_calendar;

    public override int TwoDigitYearMax
    {
        get => this.GregorianCalendar.TwoDigitYearMax;
        set => this.GregorianCalendar.TwoDigitYearMax = value;
    }

    internal virtual int QuarterLength => 3;

    [ComVisible(false)]
    public override DateTime MaxSupportedDateTime => this.m_maxSupportedDateTime;

    [ComVisible(false)]
    public override DateTime MinSupportedDateTime => this.m_minSupportedDateTime;

    public override DateTime AddMonths(DateTime time, int months) => this.GregorianCalendar.AddMonths(time, months);

    public override DateTime AddYears(DateTime time, int years) => this.GregorianCalendar.AddYears(time, years);

    public override int GetDayOfMonth(DateTime time) => this.GregorianCalendar.GetDayOfMonth(time);

    public override DayOfWeek GetDayOfWeek(DateTime time) => this.GregorianCalendar.GetDayOfWeek(time);

    public override int GetDayOfYear(DateTime time) => this.GregorianCalendar.GetDayOfYear(time);

    /// <summary>
    /// The era-relative year is converted to a Gregorian year with ToGregorianYear before the Gregorian
    /// lookup.
    /// </summary>
    public override int GetDaysInMonth(int year, int month, int era)
  => this.GregorianCalendar.GetDaysInMonth(this.ToGregorianYear(year, era), month);

    public override int GetDaysInYear(int year, int era) => this.GregorianCalendar.GetDaysInYear(this.ToGregorianYear(year, era));

    public override int GetEra(DateTime time)
    {
        EraInfo era = this.GetEraInfo(time);
        // Returns -1 when GetEraInfo finds no era.
        return era == null ? -1 : era.Id;
    }

    [ComVisible(false)]
    public override int GetLeapMonth(int year, int era) => this.GregorianCalendar.GetLeapMonth(this.ToGregorianYear(year, era));

    public override int GetMonth(DateTime time) => this.GregorianCalendar.GetMonth(time);

    public override int GetMonthsInYear(int year, int era) => this.GregorianCalendar.GetMonthsInYear(this.ToGregorianYear(year, era));

    [ComVisible(false)]
    public override int GetWeekOfYear(DateTime time, CalendarWeekRule rule, DayOfWeek firstDayOfWeek)
  => this.GregorianCalendar.GetWeekOfYear(time, rule, firstDayOfWeek);

    public override int GetYear(DateTime time)
    {
        EraInfo era = this.GetEraInfo(time);
        // Era years count from 1 in the era's start calendar year. A 2020 date in an era starting
        // 2019-05-01 gives 2020 - 2019 + 1 = 2. Id 0 eras and dates without an era give -1.
        return era != null && era.Id != 0 ? time.Year - era.StartDate.Year + 1 : -1;
    }

    public override bool IsLeapDay(int year, int month, int day, int era)
  => this.GregorianCalendar.IsLeapDay(this.ToGregorianYear(year, era), month, day);

    public override bool IsLeapMonth(int year, int month, int era) => this.GregorianCalendar.IsLeapMonth(this.ToGregorianYear(year, era), month);

    public override bool IsLeapYear(int year, int era) => this.GregorianCalendar.IsLeapYear(this.ToGregorianYear(year, era));

    public override DateTime ToDateTime(
      int year,
      int month,
      int day,
      int hour,
      int minute,
      int second,
      int millisecond,
      int era)
    {
        // The era has already been folded into the year, so the Gregorian overload without an era
        // is used.
        return this.GregorianCalendar.ToDateTime(this.ToGregorianYear(year, era), month, day, hour, minute, second, millisecond);
    }

    public int ToGregorianYear(int year, int era) => default!;
    public global::EraInfo GetEraInfo(global::System.DateTime time) => default!;
}
