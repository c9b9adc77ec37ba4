/*
 * Builds header text for a year or month calendar view from a year, month and pattern, using the
 * same run, escape and style rules as MonthHeaderStr. The calendar mode and isMonthEditor choose
 * which letters count as fields. Any other letter, even y, M, g or e, is kept as literal text.
 * GetText parses the pattern on each call and concatenates the rendered items in order, reading
 * era data and month names from CalendarDefaults.Current.
 */
using System;
using System.Collections;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Windows.InputMan.Internal
{
  [Serializable]
  internal class YearHeaderStr
  {
    enum YearItemType : int
    {
      Literal,
      Era,
      EraYear,
      Year,
      Month,
    }

    /// <summary>
    /// Splits a run of one letter into items of at most 4 y or M, 3 g or 2 e; for example, 7 M
    /// gives Month(4) then Month(3).
    /// </summary>
    static object[] CreateHeaderItems(char c, int length)
    {
      ArrayList items = new ArrayList();
      switch (c)
      {
        case 'y':
          for (int i = 0; i < length / 4; i++)
            items.Add(new YearHeaderItem(YearItemType.Year, 4));
          int r = length % 4;
          if (r > 0) items.Add(new YearHeaderItem(YearItemType.Year, r));
          break;
        case 'M':
          for (int j = 0; j < length / 4; j++)
            items.Add(new YearHeaderItem(YearItemType.Month, 4));
          int r1 = length % 4;
          if (r1 > 0) items.Add(new YearHeaderItem(YearItemType.Month, r1));
          break;
        case 'g':
          for (int k = 0; k < length / 3; k++)
            items.Add(new YearHeaderItem(YearItemType.Era, 3));
          int r2 = length % 3;
          if (r2 > 0) items.Add(new YearHeaderItem(YearItemType.Era, r2));
          break;
        case 'e':
          for (int k = 0; k < length / 2; k++)
            items.Add(new YearHeaderItem(YearItemType.EraYear, 2));
          int r3 = length % 2;
          if (r3 > 0) items.Add(new YearHeaderItem(YearItemType.EraYear, r3));
          break;
      }
      return items.ToArray();
    }

    #region YearHeaderItem class
    private class YearHeaderItem
    {
      YearItemType _type;
      string _text;
      int _length;

      public YearHeaderItem(YearItemType type, string text, int length)
      {
        _type = type;
        _text = text;
        _length = length;
      }

      public YearHeaderItem(YearItemType type, string text)
        : this(type, text, text.Length)
      { }

      public YearHeaderItem(YearItemType type, int length)
        : this(type, "", length)
      { }

      public YearItemType Type { get { return _type; } }
      public string Text { get { return _text; } }
      public int Length { get { return _length; } }
    }
    #endregion //YearHeaderItem class

    /// <summary>
    /// Month mode recognizes every field letter. Otherwise a month editor recognizes only M, and a
    /// year editor only y, g and e. Each set includes the backslash, so escaping works in every
    /// mode.
    /// </summary>
    static char[] _monthDayKeywords= { 'y', 'M', 'g', 'e', '\\' };
    static char[] _yearKeywords = { 'y', 'g', 'e', '\\' };
    static char[] _monthKeywords = { 'M', '\\' };
    /// <summary>
    /// Single pass with a pending run and pending literal text, but membership in the chosen
    /// keyword set decides what counts as a field. In year-editor mode yyyy/MM yields Year(4) and
    /// Literal "/MM", so 2024 renders as "2024/MM". In Month mode the same pattern yields Year(4),
    /// Literal "/", Month(2).
    /// </summary>
    static ArrayList CreateHeaderItems(string format, CalendarMode mode, bool isMonthEditor)
    {
      ArrayList list= new ArrayList();
      if (string.IsNullOrEmpty(format)) return list;

      char[] keywords;
      if (mode == CalendarMode.Month)
        keywords = _monthDayKeywords;
      else
        keywords = isMonthEditor ? _monthKeywords : _yearKeywords;

      char end = '\0';
      char c;
      int length;
      bool isEscape = false;
      string text = "";

      length = 0;
      for (int i = 0; i < format.Length; i++)
      {
        c = format[i];
        if (isEscape)
        {
          isEscape = false;
          text = text + c;
          continue;
        }

        if (length > 0 && (end != c))
        {
          list.AddRange(CreateHeaderItems(end, length));
          length = 0;
        }
        else if (length == 0 && text.Length > 0 && c.ToString().IndexOfAny(keywords) != -1)
        {
          list.Add(new YearHeaderItem(YearItemType.Literal, text));
          text = "";
        }

        if (c.ToString().IndexOfAny(keywords) == -1)
        {
          text += c;
          continue;
        }

        switch (c)
        {
          case 'M':
          case 'y':
          case 'e':
          case 'g':
            if (length == 0) end = c;
            length++;
            continue;
          case '\\':
            isEscape = true;
            continue;
          default:
            text += c;
            continue;
        }
      }

      if (length > 0)
      {
        list.AddRange(CreateHeaderItems(end, length));
      }
      else if (text.Length > 0)
      {
        list.Add(new YearHeaderItem(YearItemType.Literal, text));
      }

      return list;
    }

    /// <summary>
    /// Year outside 1..9999 or month outside 1..12 sets isOutRange. Era items then print nothing,
    /// and era years fall back to the plain year. Otherwise the era and era year come from the
    /// month's last day.
    /// </summary>
    public static string GetText(int year, int month, string format, CalendarMode mode, bool isMonthEditor)
    {
      ArrayList items= CreateHeaderItems(format, mode, isMonthEditor);
      if (items == null || items.Count == 0) return string.Empty;

      bool isOutRange = false;
      DateTime dateTime = DateTime.Today;
      if (year < 1 || year > 9999 || month < 1 || month > 12)
      {
        isOutRange = true;
      }
      else
      {
        dateTime = new DateTime(year, month, DateTime.DaysInMonth(year, month));
      }

      string ret = "";

      if (items.Count > 0)
      {
        YearHeaderItem item;
        var culture = CalendarDefaults.Current;
        var era = culture.Calendar.GetEra(dateTime);
        for (int i = 0; i < items.Count; i++)
        {
          item = (YearHeaderItem)items[i];
          switch (item.Type)
          {
            case YearItemType.Era:
              // Prints nothing when out of range, when no era is found or when the calendar year
              // is negative; g, gg and ggg give the short, abbreviated and full name.
              if (isOutRange || era == null || culture.Calendar.GetYear(dateTime) < 0) break;
              if (item.Length == 1)
                ret += era.ShortName;
              else if (item.Length == 2)
                ret += era.AbbreviatedName;
              else
                ret += era.EraName;
              break;
            case YearItemType.EraYear:
              if (!isOutRange && era != null && culture.Calendar.GetYear(dateTime) >= 0)
              {
                // Era year padded to the run length: e for era year 6 gives "6", ee gives "06".
                ret += string.Format("{0:d" + item.Length.ToString() + "}", culture.Calendar.GetYear(dateTime));
              }
              else
              {
                if (item.Length == 1)
                  ret += year.ToString();
                else
                  ret += string.Format("{0:d4}", year);
              }
              break;
            case YearItemType.Month:
              // M and MM print the number padded to the run length, MMM the genitive abbreviated
              // name and MMMM the full name, both at index month - 1.
              if (item.Length <= 2)
                ret += string.Format("{0:d" + item.Length.ToString() + "}", month);
              else if (item.Length == 3)
                ret += culture.AbbreviatedMonthGenitiveNames[month - 1];
              else
                ret += culture.MonthNames[month - 1];
              break;
            case YearItemType.Year:
              // y and yy keep the last two digits (2005 gives "5" or "05"), yyy gives the unpadded
              // year and yyyy pads it to four digits.
              if (item.Length <= 2)
                ret += string.Format("{0:d" + item.Length.ToString() + "}", year % 100);
              else if (item.Length == 3)
                ret += year.ToString();
              else
                ret += string.Format("{0:d" + item.Length.ToString() + "}", year);
              break;
            default:
              ret += item.Text;
              break;
          }
        }
      }

      return ret;
    }
  }
}
