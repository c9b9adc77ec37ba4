/*
 * Holds the display state of one calendar day for data binding: its date, today, trailing,
 * selection, highlight and blackout flags, and how the day counts as a holiday or workday. It can
 * also track a holiday setting and a holiday object, relaying changes to their names as its own
 * HolidaySettingName and HolidayName notifications. Every settable property raises PropertyChanged
 * only when its value changes. A change to Date also announces the Text and IsToday values derived
 * from it.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    using System;
    using System.ComponentModel;
    using System.Globalization;

    public class DayInfo : INotifyPropertyChanged
    {
        /// <summary>
        /// Notification names; HOLIDAYSETTINGNAME and HOLIDAYNAME are also used to filter the
        /// change events relayed from the tracked holiday setting and holiday.
        /// </summary>
        private const string DATE = "Date";
        private const string TEXT = "Text";
        private const string ISTODAY = "IsToday";
        private const string ISTRAILING = "IsTrailing";
        private const string ISSELECTED = "IsSelected";
        private const string ISHIGHLIGHTED = "IsHighlighted";
        private const string ISBLACKEDOUT = "IsBlackedOut";
        private const string ISFORCEWORKDAY = "IsForceWorkday";
        private const string ISHOLIDAY = "IsHoliday";
        private const string ISOVERRIDEHOLIDAY = "IsOverrideHoliday";
        private const string ISWEEKLYHOLIDAY = "IsWeeklyHoliday";
        private const string HOLIDAYSETTING = "HolidaySetting";
        private const string HOLIDAY = "Holiday";
        private const string HOLIDAYSETTINGNAME = "HolidaySettingName";
        private const string HOLIDAYNAME = "HolidayName";

        private DateTime _date;
        private bool _isTrailing = false;
        private bool _isSelected;
        private bool _isBlackedOut;
        private bool _isForceWorkday;
        private bool _isHoliday;
        private bool _isOverrideHoliday;
        private bool _isWeeklyHoliday;
        private HolidaySetting _holidaySetting;
        private IHoliday _holiday;

        private PropertyChangedEventHandler _propertyChanged;

        internal DayInfo(DateTime date)
        {
            this._date = date;
        }

        internal DayInfo(DateTime date, bool isSelected) : this(date)
        {
            this._isSelected = isSelected;
        }

        /// <summary>
        /// The constructors chain, each adding one more field; fields are set directly, so
        /// construction raises no notifications.
        /// </summary>
        internal DayInfo(DateTime date, bool isSelected, bool isTrailing) : this(date, isSelected)
        {
            this._isTrailing = isTrailing;
        }

        internal DayInfo(DateTime date, bool isSelected, bool isTrailing, bool isBlackedOut) : this(date, isSelected, isTrailing)
        {
            this._isBlackedOut = isBlackedOut;
        }

        /// <summary>
        /// Chains to the three-argument constructor and sets the blackout flag itself. The day type
        /// maps onto the flags as follows. ForcedHoliday, Holiday and OverriddenHoliday all set
        /// IsHoliday, and OverriddenHoliday also sets IsOverrideHoliday. ForcedWorkday sets only
        /// IsForceWorkday. WeeklyHoliday sets only IsWeeklyHoliday and leaves IsHoliday false. Any
        /// other type leaves all of these flags false.
        /// </summary>
        internal DayInfo(DateTime date, bool isSelected, bool isTrailing, bool isBlackedOut, DayType type) : this(date, isSelected, isTrailing)
        {
            this._isBlackedOut = isBlackedOut;
            this._isForceWorkday = type == DayType.ForcedWorkday;
            this._isHoliday = (((type == DayType.ForcedHoliday) || (type == DayType.Holiday)) || (type == DayType.OverriddenHoliday));
            this._isOverrideHoliday = type == DayType.OverriddenHoliday;
            this._isWeeklyHoliday = type == DayType.WeeklyHoliday;
        }

        public DateTime Date
        {
            get => this._date;
            internal set
            {
                // Text and IsToday are computed from the date, so they are announced too;
                // otherwise bound day numbers and today markers would keep showing the old date.
                if (value != this._date)
                {
                    this._date = value;
                    OnPropertyChanged(DATE);
                    OnPropertyChanged(TEXT);
                    OnPropertyChanged(ISTODAY);
                }
            }
        }

        internal HolidaySetting SelectedHolidaySetting
        {
            get => this._holidaySetting;
            set
            {
                // The old setting is unsubscribed before the new one is subscribed. This way only
                // the current setting's name changes reach this day's listeners, and a replaced
                // setting stops calling back into it.
                if (value != this._holidaySetting)
                {
                    if (this._holidaySetting != null)
                    {
                        // A freshly created delegate removes the earlier one because delegates to
                        // the same instance method compare equal.
                        this._holidaySetting.PropertyChanged -= new PropertyChangedEventHandler(this.HolidaySettingPropertyChanged);
                    }
                    if (value != null)
                    {
                        value.PropertyChanged += new PropertyChangedEventHandler(this.HolidaySettingPropertyChanged);
                    }
                    this._holidaySetting = value;
                    OnPropertyChanged(nameof(SelectedHolidaySetting));
                    OnPropertyChanged(HOLIDAYSETTINGNAME);
                }
            }
        }

        private void HolidaySettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // CompareOrdinal is an exact, case-sensitive match; a null property name compares
            // unequal, so a general change notification from the setting is not relayed.
            if (string.CompareOrdinal(e.PropertyName, HOLIDAYSETTINGNAME) == 0)
            {
                OnPropertyChanged(HOLIDAYSETTINGNAME);
            }
        }

        internal IHoliday CurrentHoliday
        {
            get => this._holiday;
            set
            {
                if (value != this._holiday)
                {
                    // Only HolidayBase instances are subscribed to; another IHoliday
                    // implementation is stored and reported, but changes to its name are not
                    // relayed.
                    HolidayBase holidayBase = this._holiday as HolidayBase;
                    if (holidayBase != null)
                    {
                        holidayBase.PropertyChanged -= new PropertyChangedEventHandler(this.HolidayPropertyChanged);
                    }
                    holidayBase = value as HolidayBase;
                    if (holidayBase != null)
                    {
                        holidayBase.PropertyChanged += new PropertyChangedEventHandler(this.HolidayPropertyChanged);
                    }
                    this._holiday = value;
                    OnPropertyChanged(nameof(CurrentHoliday));
                    // HolidayName reads through the holiday, so replacing the holiday also changes
                    // the name.
                    OnPropertyChanged(HOLIDAYNAME);
                }
            }
        }

        private void HolidayPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.CompareOrdinal(e.PropertyName, HOLIDAYNAME) == 0)
            {
                OnPropertyChanged(HOLIDAYNAME);
            }
        }

        public string HolidayName
        {
            get
            {
                // Returns null when no holiday is assigned; HolidaySettingName below does the same
                // for the setting.
                if (this.CurrentHoliday != null)
                {
                    return this.CurrentHoliday.HolidayName;
                }
                return null;
            }
        }

        public string HolidaySettingName
        {
            get
            {
                if (this.SelectedHolidaySetting != null)
                {
                    return this.SelectedHolidaySetting.HolidaySettingName;
                }
                return null;
            }
        }

        public bool IsBlackedOut
        {
            get => this._isBlackedOut;
            internal set
            {
                if (this._isBlackedOut != value)
                {
                    this._isBlackedOut = value;
                    OnPropertyChanged(ISBLACKEDOUT);
                }
            }
        }

        public bool IsForceWorkday
        {
            get => this._isForceWorkday;
            internal set
            {
                if (value != this._isForceWorkday)
                {
                    this._isForceWorkday = value;
                    OnPropertyChanged(ISFORCEWORKDAY);
                }
            }
        }

        public bool IsHoliday
        {
            get => this._isHoliday;
            internal set
            {
                if (value != this._isHoliday)
                {
                    this._isHoliday = value;
                    OnPropertyChanged(ISHOLIDAY);
                }
            }
        }

        public bool IsOverrideHoliday
        {
            get => this._isOverrideHoliday;
            internal set
            {
                if (value != this._isOverrideHoliday)
                {
                    this._isOverrideHoliday = value;
                    OnPropertyChanged(ISOVERRIDEHOLIDAY);
                }
            }
        }

        public bool IsWeeklyHoliday
        {
            get => this._isWeeklyHoliday;
            internal set
            {
                if (value != this._isWeeklyHoliday)
                {
                    this._isWeeklyHoliday = value;
                    OnPropertyChanged(ISWEEKLYHOLIDAY);
                }
            }
        }

        /// <summary>
        /// Evaluated against DateTime.Today on each read; a notification for it is raised only when
        /// Date changes.
        /// </summary>
        public bool IsToday => (this.Date == DateTime.Today);

        public bool IsTrailing
        {
            get => this._isTrailing;
            internal set
            {
                if (this._isTrailing != value)
                {
                    this._isTrailing = value;
                    OnPropertyChanged(ISTRAILING);
                }
            }
        }

        public bool IsSelected
        {
            get => this._isSelected;
            internal set
            {
                if (value != this._isSelected)
                {
                    this._isSelected = value;
                    OnPropertyChanged(ISSELECTED);
                }
            }
        }

        public string Text
        {
            get
            {
                string text = null;
                try
                {
                    // The "%d" format yields the day of month with no leading zero, for example 7
                    // for the seventh. The current culture is used only when the date lies within
                    // its calendar's supported range. Outside that range the invariant culture
                    // formats the date instead, so a culture whose calendar starts later still
                    // shows a day number.
                    text = (this._date <= CultureInfo.CurrentCulture.Calendar.MaxSupportedDateTime) && (this._date >= CultureInfo.CurrentCulture.Calendar.MinSupportedDateTime) ? this._date.ToString("%d", CultureInfo.CurrentCulture) : this._date.ToString("%d", CultureInfo.InvariantCulture);
                }
                catch (ArgumentOutOfRangeException)
                {
                    // If formatting with the current culture throws ArgumentOutOfRangeException
                    // anyway, the invariant culture is used as the fallback.
                    return this._date.ToString("%d", CultureInfo.InvariantCulture);
                }
                return text;
            }
        }

        bool _isHighlighted;
        public bool IsHighlighted
        {
            get => _isHighlighted;
            internal set
            {
                if (value != _isHighlighted)
                {
                    _isHighlighted = value;
                    // Uses nameof, which gives the same "IsHighlighted" name that the other
                    // properties take from constants.
                    OnPropertyChanged(nameof(IsHighlighted));
                }
            }
        }

        /// <summary>
        /// Invokes subscribers synchronously with this instance as sender; with no subscribers
        /// nothing is raised.
        /// </summary>
        private void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (this._propertyChanged != null)
            {
                this._propertyChanged(this, e);
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Explicit implementation: subscribers attach through the INotifyPropertyChanged
        /// interface, as WPF binding does.
        /// </summary>
        event PropertyChangedEventHandler INotifyPropertyChanged.PropertyChanged
        {
            add
            {
                _propertyChanged += value;
            }
            remove
            {
                _propertyChanged -= value;
            }
        }
    }
}
