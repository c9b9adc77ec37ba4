/*
 * Supplies the day and month names, AM/PM designators and separators that a date-time editor shows
 * for a calendar. Each one comes from an override set through an internal setter, or, when none is
 * set, from a DateTimeFormatInfo. The base class reads that DateTimeFormatInfo lazily from
 * Culture, and Culture defaults to the current thread's culture on first read. The Gregorian
 * subclass uses a fresh culture-independent format info instead, and the Japanese subclass uses
 * ja-JP with a JapaneseCalendar. Era names and numbers come from the CalendarBase given to the
 * constructor.
 */
using System;
using System.Globalization;
using System.Threading;

#region CalendarFormatInfo

internal class CalendarFormatInfo
{
    #region Fields
    /// <summary>
    /// Override arrays; null means the matching DateTimeFormat array is returned instead. Once set,
    /// the day arrays hold at least seven entries and the month arrays at least twelve.
    /// </summary>
    private string[] _dayNames;
    private string[] _shortestDayNames;
    private string[] _abbreviatedDayNames;
    private string[] _monthNames;
    private string[] _monthGenitiveNames;
    private string[] _abbreviatedMonthGenitiveNames;
    /// <summary>
    /// Override strings; only null counts as unset, so an empty string assigned here is returned as
    /// is.
    /// </summary>
    private string _aMDesignator;
    private string _pMDesignator;
    private string _dateSeparator;
    private string _timeSeparator;
    /// <summary>
    /// These keep their enum defaults, Sunday and CalendarWeekRule.FirstDay, until DateTimeFormat
    /// is first read. That first read overwrites both with the format info's values, including any
    /// values assigned earlier.
    /// </summary>
    private DayOfWeek _firstDayOfWeek;
    private CalendarWeekRule _calendarWeekRule;
    private CalendarBase _calendar;
    private CultureInfo _culture;
    private DateTimeFormatInfo _dtFormatInfo;
    #endregion Fields

    #region Constructors

    /// <summary>
    /// The calendar is required, and a null argument throws ArgumentNullException here rather than
    /// reaching the lazy default in Calendar.
    /// </summary>
    public CalendarFormatInfo(CalendarBase calendar)
    {
        if (calendar == null)
        {
            throw new ArgumentNullException("calendar");
        }
        _calendar = calendar;
    }
    #endregion Constructors

    #region Properties

    /// <summary>
    /// Builds a new array on every read, with one entry per era in the calendar's own order, filled
    /// from each era's AbbreviatedName.
    /// </summary>
    public string[] EraEnglishNames
    {
        get
        {
            string[] eras = new string[this.Calendar.Eras.Length];
            for (int i = 0; i < this.Calendar.Eras.Length; i++)
            {
                eras[i] = this.Calendar.Eras[i].AbbreviatedName;
            }

            return eras;
        }
    }

    /// <summary>
    /// Each era's ShortName turned into a string, one entry per era, in the same order as EraNames.
    /// </summary>
    public string[] EraCodes
    {
        get
        {
            string[] eras = new string[this.Calendar.Eras.Length];
            for (int i = 0; i < this.Calendar.Eras.Length; i++)
            {
                eras[i] = this.Calendar.Eras[i].ShortName.ToString();
            }

            return eras;
        }
    }

    public string[] EraNames
    {
        get
        {
            string[] eras = new string[this.Calendar.Eras.Length];
            for (int i = 0; i < this.Calendar.Eras.Length; i++)
            {
                eras[i] = this.Calendar.Eras[i].EraName;
            }

            return eras;
        }
    }

    /// <summary>
    /// One entry per era, filled from each era's EnglishName; a new array is built on each read.
    /// </summary>
    public string[] EraAbbreviations
    {
        get
        {
            string[] eras = new string[this.Calendar.Eras.Length];
            for (int i = 0; i < this.Calendar.Eras.Length; i++)
            {
                eras[i] = this.Calendar.Eras[i].EnglishName;
            }

            return eras;
        }
    }

    /// <summary>
    /// Returns the override when set, otherwise the format info's names, and that read triggers the
    /// lazy load. The setter throws ArgumentNullException both for null and for an array shorter
    /// than seven, since it is indexed by DayOfWeek.
    /// </summary>
    public string[] DayNames
    {
        get
        {
            if (_dayNames == null)
            {
                return DateTimeFormat.DayNames;
            }
            else
            {
                return _dayNames;
            }
        }
        internal set
        {
            if (value == null || value.Length < 7)
            {
                throw new System.ArgumentNullException("value");
            }
            _dayNames = value;
        }
    }

    public string[] ShortestDayNames
    {
        get
        {
            if (_shortestDayNames == null)
            {
                return DateTimeFormat.ShortestDayNames;
            }
            else
            {
                return _shortestDayNames;
            }
        }
        internal set
        {
            if (value == null || value.Length < 7)
            {
                throw new System.ArgumentNullException("value");
            }
            _shortestDayNames = value;
        }
    }

    public string[] AbbreviatedDayNames
    {
        get
        {
            if (_abbreviatedDayNames == null)
            {
                return DateTimeFormat.AbbreviatedDayNames;
            }
            else
            {
                return _abbreviatedDayNames;
            }
        }
        internal set
        {
            if (value == null || value.Length < 7)
            {
                throw new System.ArgumentNullException("value");
            }
            _abbreviatedDayNames = value;
        }
    }

    /// <summary>
    /// The setter requires at least twelve entries, and a null or shorter array throws
    /// ArgumentNullException. When unset, the format info's MonthNames are returned.
    /// </summary>
    public string[] MonthNames
    {
        get
        {
            if (_monthNames == null)
            {
                return DateTimeFormat.MonthNames;
            }
            else
            {
                return _monthNames;
            }
        }
        internal set
        {
            if (value == null || value.Length < 12)
            {
                throw new System.ArgumentNullException("value");
            }
            _monthNames = value;
        }
    }

    public string[] MonthGenitiveNames
    {
        get
        {
            if (_monthGenitiveNames == null)
            {
                return DateTimeFormat.MonthGenitiveNames;
            }
            else
            {
                return _monthGenitiveNames;
            }
        }
        internal set
        {
            if (value == null || value.Length < 12)
            {
                throw new System.ArgumentNullException("value");
            }
            _monthGenitiveNames = value;
        }
    }

    public string[] AbbreviatedMonthGenitiveNames
    {
        get
        {
            if (_abbreviatedMonthGenitiveNames == null)
            {
                return DateTimeFormat.AbbreviatedMonthGenitiveNames;
            }
            else
            {
                return _abbreviatedMonthGenitiveNames;
            }
        }
        internal set
        {
            if (value == null || value.Length < 12)
            {
                throw new System.ArgumentNullException("value");
            }
            _abbreviatedMonthGenitiveNames = value;
        }
    }

    /// <summary>
    /// A null override falls back to the format info's AMDesignator; assigning null later restores
    /// that fallback.
    /// </summary>
    public string AmDesignator
    {
        get
        {
            if (_aMDesignator == null)
            {
                return DateTimeFormat.AMDesignator;
            }
            else
            {
                return _aMDesignator;
            }
        }
        internal set
        {
            _aMDesignator = value;
        }
    }

    public string PmDesignator
    {
        get
        {
            if (_pMDesignator == null)
            {
                return DateTimeFormat.PMDesignator;
            }
            else
            {
                return _pMDesignator;
            }
        }

        internal set
        {
            _pMDesignator = value;
        }
    }

    public string DateSeparator
    {
        get
        {
            if (_dateSeparator == null)
            {
                return DateTimeFormat.DateSeparator;
            }
            else
            {
                return _dateSeparator;
            }
        }
        internal set
        {
            _dateSeparator = value;
        }
    }

    public string TimeSeparator
    {
        get
        {
            if (_timeSeparator == null)
            {
                return DateTimeFormat.TimeSeparator;
            }
            else
            {
                return _timeSeparator;
            }
        }
        internal set
        {
            _timeSeparator = value;
        }
    }

    /// <summary>
    /// Read directly from the field, so it reflects the culture only after DateTimeFormat has been
    /// read at least once.
    /// </summary>
    public DayOfWeek FirstDayOfWeek
    {
        get
        {
            return _firstDayOfWeek;
        }
        internal set
        {
            _firstDayOfWeek = value;
        }
    }

    public CalendarWeekRule CalendarWeekRule
    {
        get
        {
            return _calendarWeekRule;
        }
        internal set
        {
            _calendarWeekRule = value;
        }
    }

    /// <summary>
    /// Virtual so subclasses can expose it with a narrower type. When the field is null, a
    /// GregorianEraCalendar is created once and cached.
    /// </summary>
    public virtual CalendarBase Calendar
    {
        get
        {
            if (_calendar == null)
            {
                _calendar = new GregorianEraCalendar();
            }

            return _calendar;
        }
    }

    /// <summary>
    /// Captures the thread's current culture on first read and keeps it, so later changes to the
    /// thread culture are not seen. Setting a culture after DateTimeFormat has been read leaves the
    /// cached format info unchanged.
    /// </summary>
    public virtual CultureInfo Culture
    {
        get
        {
            if (_culture == null)
            {
                _culture = Thread.CurrentThread.CurrentCulture;
            }

            return _culture;
        }
        set
        {
            _culture = value;
        }
    }

    /// <summary>
    /// Loads the format info once from Culture and, in the same step, copies its week rule and
    /// first day of week into the backing fields.
    /// </summary>
    internal virtual DateTimeFormatInfo DateTimeFormat
    {
        get
        {
            if (_dtFormatInfo == null)
            {
                _dtFormatInfo = Culture.DateTimeFormat;
                this._calendarWeekRule = _dtFormatInfo.CalendarWeekRule;
                this._firstDayOfWeek = _dtFormatInfo.FirstDayOfWeek;
            }

            return _dtFormatInfo;
        }
    }
    #endregion Properties

    #region Methods

    /// <summary>
    /// Compares eraName with each era's EraName, ignoring case under the invariant culture, and
    /// returns the first match's Id. Returns -1 when no era matches; null or empty input throws
    /// ArgumentNullException.
    /// </summary>
    public int GetEraNumber(string eraName)
    {
        if (string.IsNullOrEmpty(eraName))
        {
            throw new System.ArgumentNullException("eraName");
        }

        foreach (var era in Calendar.Eras)
        {
            if (era.EraName.Equals(eraName, System.StringComparison.InvariantCultureIgnoreCase))
            {
                return era.Id;
            }
        }

        return -1;
    }

    /// <summary>
    /// Looks the era up by index through the calendar; a null result is reported as
    /// ArgumentOutOfRangeException.
    /// </summary>
    public string GetEraName(int eraIndex)
    {
        var era = Calendar.GetEraFromIndex(eraIndex);
        if (era != null)
        {
            return era.EraName;
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Same lookup as GetEraName, returning the era's AbbreviatedName.
    /// </summary>
    public string GetEraEnglishName(int eraIndex)
    {
        var era = Calendar.GetEraFromIndex(eraIndex);
        if (era != null)
        {
            return era.AbbreviatedName;
        }
        else
        {
            throw new ArgumentOutOfRangeException();
        }
    }

    /// <summary>
    /// Indexes by the enum's numeric value, with Sunday as 0, so DayOfWeek.Monday reads entry 1.
    /// </summary>
    public string GetDayName(DayOfWeek dayOfWeek)
    {
        return this.DayNames[(int)dayOfWeek];
    }

    public string GetAbbreviatedDayName(DayOfWeek dayOfWeek)
    {
        return this.AbbreviatedDayNames[(int)dayOfWeek];
    }

    public string GetShortestDayName(DayOfWeek dayOfWeek)
    {
        return this.ShortestDayNames[(int)dayOfWeek];
    }

    /// <summary>
    /// The month is used directly as an array index, so 0 selects the first month. An index outside
    /// the array throws IndexOutOfRangeException.
    /// </summary>
    public string GetMonthName(int month)
    {
        return this.MonthNames[month];
    }

    /// <summary>
    /// Reads AbbreviatedMonthGenitiveNames with the same zero-based index as GetMonthName.
    /// </summary>
    public string GetAbbreviatedMonthName(int month)
    {
        return this.AbbreviatedMonthGenitiveNames[month];
    }
    #endregion Methods
}

#endregion CalendarFormatInfo

#region GregorianFormatInfo

/// <summary>
/// Pairs a GregorianEraCalendar with a culture-independent format info, so Culture is never
/// consulted for names here.
/// </summary>
internal class GregorianFormatInfo : CalendarFormatInfo
{
    #region Fields
    /// <summary>
    /// Separate from the base class's private cache; the override below fills only this field.
    /// </summary>
    private DateTimeFormatInfo _dtFormatInfo;
    #endregion Fields

    #region Constructors
    public GregorianFormatInfo()
        : this(new GregorianEraCalendar())
    {
    }

    public GregorianFormatInfo(GregorianEraCalendar calendar)
        : base(calendar)
    {
    }
    #endregion Constructors

    #region Properties
    public new GregorianEraCalendar Calendar
    {
        get
        {
            return base.Calendar as GregorianEraCalendar;
        }
    }

    /// <summary>
    /// Creates a culture-independent DateTimeFormatInfo on first read. Its week rule and first day
    /// of week are copied through the internal setters, since the base fields are private.
    /// </summary>
    internal override DateTimeFormatInfo DateTimeFormat
    {
        get
        {
            if (_dtFormatInfo == null)
            {
                _dtFormatInfo = new DateTimeFormatInfo();
                this.CalendarWeekRule = _dtFormatInfo.CalendarWeekRule;
                this.FirstDayOfWeek = _dtFormatInfo.FirstDayOfWeek;
            }

            return _dtFormatInfo;
        }
    }
    #endregion Properties
}

#endregion GregorianFormatInfo

#region JapaneseFormatInfo

/// <summary>
/// Pairs a JapaneseEraCalendar with names and designators from the ja-JP culture.
/// </summary>
internal class JapaneseFormatInfo : CalendarFormatInfo
{
    #region Fields
    private DateTimeFormatInfo _dtFormatInfo;
    #endregion Fields

    #region Constructors
    public JapaneseFormatInfo()
        : this(new JapaneseEraCalendar())
    {
    }

    public JapaneseFormatInfo(JapaneseEraCalendar calendar)
        : base(calendar)
    {
    }
    #endregion Constructors

    #region Properties
    public new JapaneseEraCalendar Calendar
    {
        get
        {
            return base.Calendar as JapaneseEraCalendar;
        }
    }

    /// <summary>
    /// Built once from a new ja-JP CultureInfo, whose DateTimeFormat is writable because the
    /// culture was constructed here. That allows its Calendar to be replaced by JapaneseCalendar
    /// before the week settings are copied.
    /// </summary>
    internal override DateTimeFormatInfo DateTimeFormat
    {
        get
        {
            if (_dtFormatInfo == null)
            {
                var ci = new CultureInfo("ja-JP");
                if (ci != null)
                {
                    _dtFormatInfo = ci.DateTimeFormat;
                    _dtFormatInfo.Calendar = new JapaneseCalendar();
                    this.CalendarWeekRule = _dtFormatInfo.CalendarWeekRule;
                    this.FirstDayOfWeek = _dtFormatInfo.FirstDayOfWeek;
                }
            }

            return _dtFormatInfo;
        }
    }
    #endregion Properties
}

#endregion JapaneseFormatInfo
