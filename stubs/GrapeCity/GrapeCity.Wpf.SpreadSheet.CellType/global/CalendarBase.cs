// Stand-in for CalendarBase (class), a type of the maker's input-control library that no part of GrapeCity.Wpf.SpreadSheet.CellType holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
public class CalendarBase
{
    internal CalendarBase(global::EraInfo[] eras) { }
    internal virtual global::EraInfo[] Eras { get; set; }
    public global::IEraFromIndex GetEraFromIndex(int eraIndex) => default!;
    public virtual int TwoDigitYearMax { get; set; }
    public virtual global::System.DateTime AddMonths(global::System.DateTime time, int months) => default!;
    public virtual global::System.DateTime AddYears(global::System.DateTime time, int years) => default!;
    public virtual int GetDayOfMonth(global::System.DateTime time) => default!;
    public virtual global::System.DayOfWeek GetDayOfWeek(global::System.DateTime time) => default!;
    public virtual int GetDayOfYear(global::System.DateTime time) => default!;
    public virtual int GetDaysInMonth(int year, int month, int era) => default!;
    public virtual int GetDaysInYear(int year, int era) => default!;
    public virtual int GetEra(global::System.DateTime time) => default!;
    public virtual int GetMonth(global::System.DateTime time) => default!;
    public virtual int GetMonthsInYear(int year, int era) => default!;
    public virtual int GetYear(global::System.DateTime time) => default!;
    public virtual bool IsLeapDay(int year, int month, int day, int era) => default!;
    public virtual bool IsLeapMonth(int year, int month, int era) => default!;
    public virtual bool IsLeapYear(int year, int era) => default!;
    public virtual global::System.DateTime ToDateTime(int year, int month, int day, int hour, int minute, int second, int millisecond, int era) => default!;
    public virtual global::System.DateTime MaxSupportedDateTime { get; set; }
    public virtual global::System.DateTime MinSupportedDateTime { get; set; }
    public virtual int GetLeapMonth(int year, int era) => default!;
    public virtual int GetWeekOfYear(global::System.DateTime time, global::System.Globalization.CalendarWeekRule rule, global::System.DayOfWeek firstDayOfWeek) => default!;
    public CalendarBase() { }
}
