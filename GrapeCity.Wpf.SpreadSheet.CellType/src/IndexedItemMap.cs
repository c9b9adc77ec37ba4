/*
 * Holds a dictionary that keeps a list of values under each integer key, plus static date
 * arithmetic for calendar views at day, month, year-group or whole-range level. The CalendarMode
 * overloads convert through ConvertMode and forward to the CalendarLevel versions. AddValue and
 * AddNullableValue step a date by whole units and either clamp at the DateTime range or return
 * null. GetStartEndDate finds the span of the unit holding a date, and GetStartDate moves that
 * span's start to a given first month. CompareYearUnit uses GetStartDate to count units between
 * two dates.
 */
using System;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

/// <summary>
/// Maps an integer index to every value registered under it; a key keeps its list, possibly empty,
/// after its last value is removed.
/// </summary>
internal class IndexedItemMap<T>: System.Collections.Generic.Dictionary<int,System.Collections.Generic.List<T>>
{
  /// <summary>
  /// The first value for a key creates its list; later values, duplicates included, are appended.
  /// </summary>
  public void Add(int key, T value)
  {
    if (!ContainsKey(key))
    {
      var list = new System.Collections.Generic.List<T>();
      list.Add(value);
      base.Add(key, list);
    }
    else
    {
      this[key].Add(value);
    }
  }

  /// <summary>
  /// List.Remove drops only the first equal value and ignores a value not in the list; for a key
  /// never added, AssertHelper.Assert(false) is called in place of removal.
  /// </summary>
  public void Remove(int key, T value)
  {
    if (!ContainsKey(key))
    {
      AssertHelper.Assert(false);
    }
    else
    {
      this[key].Remove(value);
    }
  }

  /// <summary>
  /// Remove runs before Add, so when from equals to the value moves to the end of that key's list.
  /// </summary>
  public void Move(int from, int to, T value)
  {
    Remove(from, value);
    Add(to, value);
  }

  public void AddItem(int index, global::System.Windows.Controls.Control item) { }
}

internal static class CalendarDateHelper
{
  /// <summary>
  /// Month, Year and Decade map one to one between the two enums in both overloads; any other value
  /// throws NotSupportedException.
  /// </summary>
  public static CalendarLevel ConvertMode(CalendarMode mode)
  {
    switch (mode)
    {
      case CalendarMode.Month:
        return CalendarLevel.Month;
      case CalendarMode.Year:
        return CalendarLevel.Year;
      case CalendarMode.Decade:
        return CalendarLevel.Decade;
    }
    throw new NotSupportedException();
  }

  public static CalendarMode ConvertMode(CalendarLevel mode)
  {
    switch (mode)
    {
      case CalendarLevel.Decade:
        return CalendarMode.Decade;
      case CalendarLevel.Year:
        return CalendarMode.Year;
      case CalendarLevel.Month:
        return CalendarMode.Month;
      default:
        throw new NotSupportedException();
    }
  }

  internal static DateTime AddValue(DateTime origin, CalendarMode mode, int add)
  {
    return AddValue(origin, ConvertMode(mode), add);
  }

  /// <summary>
  /// Steps the date part of origin by add units of the level and clamps to DateTime.MinValue.Date
  /// or MaxValue.Date. Day mode compares add with the days left to each bound before calling
  /// AddDays, because AddDays throws past the range.
  /// </summary>
  internal static DateTime AddValue(DateTime origin, CalendarLevel mode, int add)
  {
    origin = origin.Date;

    if (mode == CalendarLevel.Day)
    {
      if (add > 0
        && add > (DateTime.MaxValue.Date - origin).Days) return DateTime.MaxValue.Date;
      if (add < 0
        && add < (DateTime.MinValue.Date - origin).Days) return DateTime.MinValue.Date;
      return origin.AddDays(add);
    }
    else if (mode == CalendarLevel.Month)
    {
      // Months are counted as year * 12 + month, so the valid span runs from 13 (January of year
      // 1) to 120000 (December 9999). For 9999-11-15 plus 2, ym is 119999, and 120001 exceeds the
      // limit, giving MaxValue.Date.
      int ym = origin.Year * 12 + origin.Month;
      if (add > 0 && add + ym > 10000 * 12) return DateTime.MaxValue.Date;
      if (add < 0 && add + ym < 1 * 12 + 1) return DateTime.MinValue.Date;
      return origin.AddMonths(add);
    }
    else if (mode == CalendarLevel.All)
    {
      if (add > 0) return DateTime.MaxValue.Date;
      if (add < 0) return DateTime.MinValue.Date;
      return origin;
    }
    else
    {
      int year = origin.Year;
      int value = 0;
      switch (mode)
      {
        // The step in years per level comes from this switch; Decade with add -3 moves 2024 to
        // 1994.
        case CalendarLevel.Century:
          value = 1000;
          break;
        case CalendarLevel.FiftyYears:
          value = 100;
          break;
        case CalendarLevel.Decade:
          value = 10;
          break;
        case CalendarLevel.Year:
          value = 1;
          break;
        default:
          throw new NotSupportedException();
      }

      year += value * add;

      if (year < 1) return DateTime.MinValue.Date;
      if (year > 9999) return DateTime.MaxValue.Date;

      // AddYears keeps month and day, and turns February 29 into February 28 when the target year
      // is not a leap year.
      return origin.AddYears(year - origin.Year);
    }
  }

  /// <summary>
  /// Same stepping rules as AddValue, except that a step leaving the DateTime range gives null
  /// instead of a bound.
  /// </summary>
  internal static DateTime? AddNullableValue(DateTime origin, CalendarLevel mode, int add)
  {
    origin = origin.Date;

    if (mode == CalendarLevel.Day)
    {
      if (add > 0
        && add > (DateTime.MaxValue.Date - origin).Days) return null;
      if (add < 0
        && add < (DateTime.MinValue.Date - origin).Days) return null;
      return origin.AddDays(add);
    }
    else if (mode == CalendarLevel.Month)
    {
      int ym = origin.Year * 12 + origin.Month;
      if (add > 0 && add + ym > 10000 * 12) return null;
      if (add < 0 && add + ym < 1 * 12 + 1) return null;
      return origin.AddMonths(add);
    }
    else if (mode == CalendarLevel.All)
    {
      if (add > 0) return null;
      if (add < 0) return null;
      return origin;
    }
    else
    {
      int year = origin.Year;
      int value = 0;
      switch (mode)
      {
        case CalendarLevel.Century:
          value = 1000;
          break;
        case CalendarLevel.FiftyYears:
          value = 100;
          break;
        case CalendarLevel.Decade:
          value = 10;
          break;
        case CalendarLevel.Year:
          value = 1;
          break;
        default:
          throw new NotSupportedException();
      }

      year += value * add;

      if (year < 1) return null;
      if (year > 9999) return null;

      return origin.AddYears(year - origin.Year);
    }
  }

  internal static int Compare(DateTime time1, DateTime time2, CalendarMode mode, int yearvalue)
  {
    return Compare(time1, time2, ConvertMode(mode), yearvalue);
  }

  /// <summary>
  /// Returns the signed number of units from time2 to time1, positive when time1 is later; only
  /// Decade, Year and Month are accepted.
  /// </summary>
  internal static int Compare(DateTime time1, DateTime time2, CalendarLevel mode, int yearvalue)
  {
    int result = 0;
    switch (mode)
    {
      case CalendarLevel.Decade:
        result = CompareYearUnit(time1, time2, CalendarLevel.Decade, yearvalue);
        break;
      case CalendarLevel.Year:
        result = CompareYearUnit(time1, time2, CalendarLevel.Year, yearvalue);
        break;
      case CalendarLevel.Month:
        // Difference of month indices: 2024-03 against 2023-12 is 24291 - 24288 = 3.
        result = (time1.Year * 12 + time1.Month - (time2.Year * 12 + time2.Month));
        break;
      default:
        throw new NotSupportedException();
    }
    return result;
  }

  /// <summary>
  /// Numbers each date's unit by integer division of its year. It then steps that number back by
  /// one when the date falls before its unit's start at month yearValue. With Year level and
  /// yearValue 4, 2024-02-10 counts as 2023 and 2024-05-01 as 2024, so the result is -1. Compare
  /// passes only Decade and Year.
  /// </summary>
  private static int CompareYearUnit(DateTime time1, DateTime time2, CalendarLevel mode, int yearValue)
  {
    int u1=0;
    int u2=0;

    switch (mode)
    {
      case CalendarLevel.Century:
        u1 = time1.Year / 1000;
        u2 = time2.Year / 1000;
        break;
      case CalendarLevel.FiftyYears:
        u1 = time1.Year / 100;
        u2 = time2.Year / 100;
        break;
      case CalendarLevel.Decade:
        u1 = time1.Year / 10;
        u2 = time2.Year / 10;
        break;
      case CalendarLevel.Year:
        u1 = time1.Year;
        u2 = time2.Year;
        break;
    }

    var r1 = GetStartDate(time1, mode, yearValue);
    var r2 = GetStartDate(time2, mode, yearValue);
    if (time1.CompareTo(r1) < 0)
    {
      u1--;
      // For years 1 to 9 the decade number is already 0, because that decade starts at year 1. A
      // date before its start month would step the number to -1, so it is held at 0.
      if (mode == CalendarLevel.Decade && u1 == -1)
      {
        u1 = 0;
      }
    }
    if (time2.CompareTo(r2) < 0)
    {
      u2--;
      if (mode == CalendarLevel.Decade && u2 == -1)
      {
        u2 = 0;
      }
    }

    return u1 - u2;
  }

  /// <summary>
  /// yearValue must be 1 to 12, because the DateTime constructor throws otherwise; for Decade, 2024
  /// and yearValue 4 this gives 2020-04-01.
  /// </summary>
  public static DateTime GetStartDate(DateTime time, CalendarLevel mode, int yearValue)
  {
    var d = GetStartEndDate(time, mode);
    var y = d.StartDate.Year;
    return new DateTime(y, yearValue, 1);
  }

  public static DateRange GetStartEndDate(DateTime time, CalendarLevel mode)
  {
    DateTime d1, d2;
    if (mode == CalendarLevel.Day)
    {
      d1 = time;
      d2 = time;
    }
    else if (mode == CalendarLevel.Month)
    {
      d1 = new DateTime(time.Year, time.Month, 1);
      d2 = new DateTime(time.Year, time.Month, DateTime.DaysInMonth(time.Year, time.Month));
    }
    else if (mode == CalendarLevel.All)
    {
      d1 = DateTime.MinValue;
      d2 = DateTime.MaxValue;
    }
    else
    {
      int year = time.Year;
      int value;
      switch (mode)
      {
        case CalendarLevel.Century:
          value = 1000;
          break;
        case CalendarLevel.FiftyYears:
          value = 100;
          break;
        case CalendarLevel.Decade:
          value = 10;
          break;
        case CalendarLevel.Year:
          value = 1;
          break;
        default:
          throw new NotSupportedException();
      }

      // Rounds the year down to a multiple of the step, so Decade for 2024 gives 2020 to 2029.
      // DateTime has no year 0, so a span starting at 0 starts at year 1 instead: Decade for year
      // 7 runs from 0001-01-01 to 0009-12-31.
      int a = year - (year % value);
      int b = a + value - 1;
      if (a == 0) a = 1;
      d1 = new DateTime(a, 1, 1);
      d2 = new DateTime(b, 12, 31);
    }

    return new DateRange(d1, d2);
  }

  /// <summary>
  /// Clamps d into the calendar's MinDate..MaxDate by date and returns false only when it had to
  /// move d.
  /// </summary>
  public static bool CheckDateInCalendar(GcDropDownCalendar dlg, ref DateTime d)
  {
    DateTime md = dlg.MaxDate.Date;
    DateTime nd = dlg.MinDate.Date;
    // ＭａｘＤａｔｅの範囲に入るように
    if (d < nd)
    {
      d = nd;
      return false;
    }
    else if (d > md)
    {
      d = md;
      return false;
    }
    return true;
  }

  /// <summary>
  /// When both ends lie outside the limits on the same side, both collapse to that limit and false
  /// is returned. Otherwise d1 is raised to MinDate and d2 lowered to MaxDate as needed, and true
  /// is returned even after such a change.
  /// </summary>
  public static bool CheckDateInCalendar(GcDropDownCalendar dlg, ref DateTime d1, ref DateTime d2)
  {
    DateTime md = dlg.MaxDate.Date;
    DateTime nd = dlg.MinDate.Date;
    // ＭａｘＤａｔｅの範囲に入るように
    if (d1 < nd && d2 < nd)
    {
      // 全部nd未満
      d1 = nd;
      d2 = nd;
      return false;
    }
    else if (d1 > md && d2 > md)
    {
      // 全部md超過
      d1 = md;
      d2 = md;
      return false;
    }
    else
    {
      if (d1 < nd) d1 = nd;
      if (d2 > md) d2 = md;
      return true;
    }
  }

  public static bool m_bea(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDropDownCalendar owner, ref global::System.DateTime day, ref global::System.DateTime end) => default!;
  public static int GetOffset(global::System.DateTime focusedDay, global::System.DateTime displayedDate, global::System.Windows.Controls.CalendarMode displayMode, int first) => default!;
  public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode GetShiftUnit(global::System.Windows.Controls.CalendarMode displayMode) => default!;
  public static global::System.DateTime AddOffset(global::System.DateTime focusedDay, global::System.Windows.Controls.CalendarMode displayMode, int arg2) => default!;
  public static bool ValidateDate(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDropDownCalendar arg0, ref global::System.DateTime today) => default!;
  public static void CoerceDate(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDropDownCalendar calendar, ref global::System.DateTime focusDate) { }
  public static global::System.DateTime GetPeriodStart(global::System.DateTime date, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarLevel level, int firstMonth) => default!;
  public static global::System.DateTime? m_bdv(global::System.DateTime date, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarLevel level, int arg2) => default!;
  public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode GetMode(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarLevel level) => default!;
  public static global::System.DateTime ShiftDate(object currentDate, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode shiftUnit, int index) => default!;
  public static int GetShiftCount(object focusAnchorDate, global::System.DateTime currentDate, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode displayMode, object focusedIndex) => default!;
  public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarLevel GetLevel(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode displayMode) => default!;
  public static global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode GetShiftUnit(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode displayMode) => default!;
  public static int GetOffset(global::System.DateTime focusedDay, global::System.DateTime displayedDate, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode displayMode, int first) => default!;
  public static global::System.DateTime AddOffset(global::System.DateTime focusedDay, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarMode displayMode, int arg2) => default!;
  public static global::System.DateTime AddOffset(global::System.DateTime focusedDay, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarLevel displayMode, int arg2) => default!;
  public static int GetOffset(global::System.DateTime focusedDay, global::System.DateTime displayedDate, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarLevel displayMode, int first) => default!;
  public static global::DateRange GetPeriodRange(global::System.DateTime date, global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarLevel level) => default!;
  public static bool m_bea(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.GcDropDownCalendar owner, ref global::System.DateTime day) => default!;
}
