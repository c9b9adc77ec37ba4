/*
 * Presents the .NET GregorianCalendar as a CalendarBase with a single era. Each override passes
 * its arguments unchanged to the System.Globalization.GregorianCalendar held in m_calendar. Era
 * numbers therefore reach that calendar as given, and only the era values it accepts work.
 */
using System;
using System.Globalization;

internal class GregorianEraCalendar : CalendarBase
{
    /// <summary>
    /// Shared instance. TwoDigitYearMax writes through to the wrapped calendar, so setting it on
    /// Default changes it for every caller that uses Default.
    /// </summary>
    internal static GregorianEraCalendar Default = new GregorianEraCalendar();

    /// <summary>
    /// One era with Id 1 covers DateTime.MinValue to DateTime.MaxValue, so every date falls in it.
    /// </summary>
    internal static readonly EraInfo[] EraArray = new EraInfo[1]
{
  new EraInfo(1, DateTime.MinValue, DateTime.MaxValue, "公元", "公", "A.D.", "A")
};
    /// <summary>
    /// Created once in the constructor and exposed as GregorianCalendar; each override delegates to
    /// it.
    /// </summary>
    private Calendar m_calendar;

    public GregorianEraCalendar() => this.m_calendar = (Calendar)new System.Globalization.GregorianCalendar();

    internal override EraInfo[] Eras => GregorianEraCalendar.EraArray;

    public Calendar GregorianCalendar => this.m_calendar;

    public override int TwoDigitYearMax
    {
        get => this.GregorianCalendar.TwoDigitYearMax;
        set => this.GregorianCalendar.TwoDigitYearMax = value;
    }

    public override DateTime AddMonths(DateTime time, int months) => this.GregorianCalendar.AddMonths(time, months);

    public override DateTime AddYears(DateTime time, int years) => this.GregorianCalendar.AddYears(time, years);

    public override int GetDayOfMonth(DateTime time) => this.GregorianCalendar.GetDayOfMonth(time);

    public override DayOfWeek GetDayOfWeek(DateTime time) => this.GregorianCalendar.GetDayOfWeek(time);

    public override int GetDayOfYear(DateTime time) => this.GregorianCalendar.GetDayOfYear(time);

    public override int GetDaysInMonth(int year, int month, int era) => this.GregorianCalendar.GetDaysInMonth(year, month, era);

    public override int GetDaysInYear(int year, int era) => this.GregorianCalendar.GetDaysInYear(year, era);

    /// <summary>
    /// Returns the era number of the wrapped .NET calendar, not an Id looked up in EraArray.
    /// </summary>
    public override int GetEra(DateTime time) => this.GregorianCalendar.GetEra(time);

    public override int GetMonth(DateTime time) => this.GregorianCalendar.GetMonth(time);

    public override int GetMonthsInYear(int year, int era) => this.GregorianCalendar.GetMonthsInYear(year, era);

    public override int GetYear(DateTime time) => this.GregorianCalendar.GetYear(time);

    public override bool IsLeapDay(int year, int month, int day, int era) => this.GregorianCalendar.IsLeapDay(year, month, day, era);

    public override bool IsLeapMonth(int year, int month, int era) => this.GregorianCalendar.IsLeapMonth(year, month, era);

    public override bool IsLeapYear(int year, int era) => this.GregorianCalendar.IsLeapYear(year, era);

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
        return this.GregorianCalendar.ToDateTime(year, month, day, hour, minute, second, millisecond, era);
    }
}
