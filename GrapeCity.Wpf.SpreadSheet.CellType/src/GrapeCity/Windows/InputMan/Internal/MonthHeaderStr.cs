/*
 * Turns a year, month and pattern into header text for a month. The pattern is first split into
 * items: runs of y, M, g or e become field items whose length picks a style, a backslash makes the
 * next character literal, and every other character is gathered into literal items. GetText builds
 * this item list anew on each call and appends each item's rendering in order. Era data and month
 * names are read from CalendarDefaults.Current.
 */
using System;
using System.Collections;
using System.Text;

namespace GrapeCity.Windows.InputMan.Internal
{
  [Serializable]
  internal class MonthHeaderStr
  {
    [Serializable]
    enum ItemType : int
    {
      Literal,
      Era,
      EraYear,
      Year,
      Month,
    }

    /// <summary>
    /// Splits a run of one letter into items, since a single item takes at most 4 y or M, 3 g or 2
    /// e. For example, a run of 6 y becomes Year(4) then Year(2), and 5 g becomes Era(3) then
    /// Era(2). Any other letter yields an empty array.
    /// </summary>
    static object[] CreateHeaderItems(char c, int length)
    {
      ArrayList items= new ArrayList();
      switch (c)
      {
      case 'y':
        for(int i=0;i<length/4;i++)
          items.Add(new HeaderItem(ItemType.Year, 4));
        int r = length % 4;
        if (r > 0) items.Add(new HeaderItem(ItemType.Year, r));
        break;
      case 'M':
        for(int i=0;i<length/4;i++)
          items.Add(new HeaderItem(ItemType.Month, 4));
        int r1 = length % 4;
        if (r1 > 0) items.Add(new HeaderItem(ItemType.Month, r1));
        break;
      case 'g':
        for(int i=0;i<length/3;i++)
          items.Add(new HeaderItem(ItemType.Era, 3));
        int r2 = length % 3;
        if (r2 > 0) items.Add(new HeaderItem(ItemType.Era, r2));
        break;
      case 'e':
        for(int i=0;i<length/2;i++)
          items.Add(new HeaderItem(ItemType.EraYear, 2));
        int r3 = length % 2;
        if (r3 > 0) items.Add(new HeaderItem(ItemType.EraYear, r3));
        break;
      }
      return items.ToArray();
    }

    #region HeaderItem class
    [Serializable]
    private class HeaderItem
    {
      ItemType _type;
      string _text;
      int _length;

      public HeaderItem(ItemType type, string text, int length)
      {
        _type = type;
        _text = text;
        _length = length;
      }

      public HeaderItem(ItemType type, string text)
        : this(type, text, text.Length)
      { }

      public HeaderItem(ItemType type, int length) 
        : this(type, "", length)
      { }

      public ItemType Type { get { return _type; } }
      public string Text { get { return _text; } }
      public int Length { get { return _length; } }
    }
    #endregion //HeaderItem class

    static char[] _keywords = { 'y', 'M', 'g', 'e', '\\' };
    /// <summary>
    /// Scans the pattern once, keeping a pending run (its letter in end, its count in length) and
    /// pending literal text. A run is flushed when a different character arrives. Text is flushed
    /// only when a field letter or backslash comes while no run is pending, so runs and literals
    /// alternate in the result. For yyyy/MM the result is Year(4), Literal "/", Month(2). Null or
    /// empty input gives an empty list.
    /// </summary>
    static ArrayList CreateHeaderItems(string format)
    {
      ArrayList list= new ArrayList();
      if( string.IsNullOrEmpty(format)) return list;

      char end='\0';
      char c;
      int length;
      bool isEscape=false;
      string text="";

      length=0;
      for (int i=0;i<format.Length;i++)
      {
        c = format[i];
        // The character after a backslash always joins the literal text, even a field letter, so a
        // backslash followed by y adds a plain y.
        if( isEscape)
        {
          isEscape=false;
          text=text+c;
          continue;
        }

        if( length>0 && (end != c ) )
        {
          list.AddRange(CreateHeaderItems(end,length));
          length=0;
        }
        else if( length==0 && text.Length>0 && c.ToString().IndexOfAny(_keywords)!=-1)
        {
          list.Add(new HeaderItem(ItemType.Literal,text));
          text="";
        }

        switch (c)
        {
          case 'M':
          case 'e':
          case 'g':
          case 'y':
            if(length==0) end=c;
            length++;
            continue;
          case '\\':
            isEscape=true;
            continue;
          default:
            text += c;
            continue;
        }
      }

      if( length>0)
      {
        list.AddRange(CreateHeaderItems(end,length));
      }
      else if( text.Length>0)
      {
        list.Add(new HeaderItem(ItemType.Literal,text));
      }

      return list;
    }

    /// <summary>
    /// Year outside 1..9999 or month outside 1..12 sets isOutRange. Era items then print nothing,
    /// and era years fall back to the plain year. Otherwise the era and era year are taken at the
    /// month's last day, so the era in force at month end is used.
    /// </summary>
    public static string GetText(int year, int month, string format)
    {
      ArrayList items= CreateHeaderItems(format);
      if( items==null || items.Count==0) return string.Empty;

      StringBuilder sb = new StringBuilder();
      bool isOutRange=false;
      DateTime dateTime = DateTime.Today;
      if( year<1 || year>9999 || month<1 || month>12)
      {
        isOutRange = true;
      }
      else
      {
        dateTime = new DateTime(year,month,DateTime.DaysInMonth(year,month));
      }

      if(items.Count>0)
      {
        HeaderItem item;
        var culture = CalendarDefaults.Current;
        var era = culture.Calendar.GetEra(dateTime);
        for(int i=0;i<items.Count;i++)
        {
          item = (HeaderItem)items[i];
          switch (item.Type)
          {
          case ItemType.Era:
            if (isOutRange || era == null || culture.Calendar.GetYear(dateTime) < 0) break;
            if (item.Length == 1)
              sb.Append(era.ShortName);
            else if (item.Length == 2)
              sb.Append(era.AbbreviatedName);
            else
              sb.Append(era.EraName);
            break;
          case ItemType.EraYear:
            if (!isOutRange && era != null && culture.Calendar.GetYear(dateTime) >= 0)
            {
              // Pads the era year to the run length, so e for era year 6 gives "6" and ee gives
              // "06"; without an era, e prints the year unpadded and ee pads it to four digits.
              sb.AppendFormat("{0:d" + item.Length.ToString() + "}", culture.Calendar.GetYear(dateTime));
            }
            else
            {
              if (item.Length == 1)
                sb.Append(year.ToString());
              else
                sb.AppendFormat("{0:d4}", year);
            }
            break;
          case ItemType.Month:
            if (item.Length <= 2)
              sb.AppendFormat("{0:d" + item.Length.ToString() + "}", month);
            else if (item.Length == 3)
              sb.Append(culture.AbbreviatedMonthGenitiveNames[month - 1]);
            else
              sb.Append(culture.MonthNames[month - 1]);
            break;
          case ItemType.Year:
            // y and yy keep the last two digits (2005 gives "5" or "05"), yyy prints the whole
            // year unpadded and yyyy pads it to four digits, so 987 becomes "0987".
            if (item.Length <= 2)
              sb.AppendFormat("{0:d" + item.Length.ToString() + "}", year % 100);
            else if (item.Length == 3)
              sb.Append(year.ToString());
            else
              sb.AppendFormat("{0:d" + item.Length.ToString() + "}", year);
            break;
          default:
            sb.Append(item.Text);
            break;
          }
        }
      }

      return sb.ToString();
    }
  }
}
