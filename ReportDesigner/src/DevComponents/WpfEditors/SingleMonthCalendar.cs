using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using DevComponents.WpfEditors.Primitives;
using System.Windows.Markup;
using System.Globalization;

namespace DevComponents.WpfEditors
{
    /// <summary>
    /// Represents calendar that displays single month.
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    public class SingleMonthCalendar : Control
    {
        #region Private variables
        /// <summary>
        /// These fields are set by the owning calendar through the internal properties below. They
        /// hide leading or following days independently of TrailingDaysVisible, and both have to
        /// allow a side for its days to show.
        /// </summary>
        internal bool _TrailingDaysBeforeVisible = true;
        internal bool _TrailingDaysAfterVisible = true;
        private MonthCalendarWeekLabel[] _WeekLabels = null;
        private MonthCalendarDayNameLabel[] _DayNameLabels = null;
        private MonthCalendarDayLabel[] _DayLabels = null;
        #endregion

        #region FirstDayOfWeekProperty
        /// <summary>
        /// Identifies the FirstDayOfWeek dependency property.
        /// </summary>
        public static readonly DependencyProperty FirstDayOfWeekProperty =
                DependencyProperty.Register("FirstDayOfWeek", typeof(DayOfWeek),
                typeof(SingleMonthCalendar), new UIPropertyMetadata(DayOfWeek.Sunday, new PropertyChangedCallback(OnFirstDayOfWeekChanged)));

        private static void OnFirstDayOfWeekChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnFirstDayOfWeekChanged((DayOfWeek)e.OldValue, (DayOfWeek)e.NewValue);
        }
        /// <summary>
        /// Called when value of FirstDayOfWeek property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnFirstDayOfWeekChanged(DayOfWeek oldValue, DayOfWeek newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets the first day of week to be displayed on the calendar.
        /// </summary>
        [System.ComponentModel.Description("Indicates first day of week displayed on the calendar."), System.ComponentModel.DefaultValue(DayOfWeek.Sunday)]
        public DayOfWeek FirstDayOfWeek
        {
            get { return (DayOfWeek)GetValue(FirstDayOfWeekProperty); }
            set { SetValue(FirstDayOfWeekProperty, value); }
        }
        #endregion

        #region TwoLetterDayNameProperty
        /// <summary>
        /// Identifies the TwoLetterDayName dependency property.
        /// </summary>
        public static readonly DependencyProperty TwoLetterDayNameProperty =
                DependencyProperty.Register("TwoLetterDayName", typeof(bool), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(true, new PropertyChangedCallback(OnTwoLetterDayNameChanged)));

        private static void OnTwoLetterDayNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnTwoLetterDayNameChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        /// <summary>
        /// Called when value of TwoLetterDayName property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnTwoLetterDayNameChanged(bool oldValue, bool newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets whether control uses the two letter day names.
        /// </summary>
        [System.ComponentModel.Description("Indicates whether control uses the two letter day names."), System.ComponentModel.DefaultValue(true)]
        public bool TwoLetterDayName
        {
            get { return (bool)GetValue(TwoLetterDayNameProperty); }
            set { SetValue(TwoLetterDayNameProperty, value); }
        }
        #endregion

        #region ShowTodayMarkerProperty
        /// <summary>
        /// Identifies the ShowTodayMarker dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowTodayMarkerProperty =
                DependencyProperty.Register("ShowTodayMarker", typeof(bool), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(true, new PropertyChangedCallback(OnShowTodayMarkerChanged)));

        private static void OnShowTodayMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnShowTodayMarkerChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        /// <summary>
        /// Called when value of ShowTodayMarker property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnShowTodayMarkerChanged(bool oldValue, bool newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets whether today marker that indicates TodayDate is visible on the calendar.
        /// </summary>
        [System.ComponentModel.Description("Indicates whether today marker that indicates TodayDate is visible on the calendar."), System.ComponentModel.DefaultValue(true)]
        public bool ShowTodayMarker
        {
            get { return (bool)GetValue(ShowTodayMarkerProperty); }
            set { SetValue(ShowTodayMarkerProperty, value); }
        }
        #endregion

        #region ShowWeekNumbersProperty
        /// <summary>
        /// Identifies the ShowWeekNumbers dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowWeekNumbersProperty =
                DependencyProperty.Register("ShowWeekNumbers", typeof(bool), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(false, new PropertyChangedCallback(OnShowWeekNumbersChanged)));

        private static void OnShowWeekNumbersChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnShowWeekNumbersChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        /// <summary>
        /// Called when value of ShowWeekNumbers property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnShowWeekNumbersChanged(bool oldValue, bool newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets whether week of year is visible.
        /// </summary>
        [System.ComponentModel.Description("Indicates whether week of year is visible."), System.ComponentModel.DefaultValue(false)]
        public bool ShowWeekNumbers
        {
            get { return (bool)GetValue(ShowWeekNumbersProperty); }
            set { SetValue(ShowWeekNumbersProperty, value); }
        }
        #endregion

        #region WeekendDaysSelectableProperty
        /// <summary>
        /// Identifies the WeekendDaysSelectable dependency property.
        /// </summary>
        public static readonly DependencyProperty WeekendDaysSelectableProperty =
                DependencyProperty.Register("WeekendDaysSelectable", typeof(bool), typeof(SingleMonthCalendar), 
                new UIPropertyMetadata(true, new PropertyChangedCallback(OnWeekendDaysSelectableChanged)));
        
        private static void OnWeekendDaysSelectableChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnWeekendDaysSelectableChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        /// <summary>
        /// Called when value of WeekendDaysSelectable property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnWeekendDaysSelectableChanged(bool oldValue, bool newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets whether weekend days can be selected.
        /// </summary>
        [System.ComponentModel.Description("Indicates whether weekend days can be selected."), System.ComponentModel.DefaultValue(true)]
        public bool WeekendDaysSelectable
        {
            get { return (bool)GetValue(WeekendDaysSelectableProperty); }
            set { SetValue(WeekendDaysSelectableProperty, value); }
        }
        #endregion

        #region SelectedDateProperty
        /// <summary>
        /// Identifies the SelectedDate dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty =
                DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(SingleMonthCalendar), new UIPropertyMetadata(null, 
                new PropertyChangedCallback(OnSelectedDateChanged), new CoerceValueCallback(OnCoerceSelectedDate)));

        private static object OnCoerceSelectedDate(DependencyObject o, object value)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return value;
            return ctrl.OnCoerceSelectedDate((DateTime?)value);
        }
        /// <summary>
        /// Called before the SelectedDate is set to allow you to coerce the value of the property. For example if value as out of allowed range
        /// you could adjust the value.
        /// </summary>
        /// <param name="value">Value to coerce.</param>
        /// <returns>Coerced value.</returns>
        protected virtual DateTime? OnCoerceSelectedDate(DateTime? value)
        {
            // The time part is stripped so that a selected date always sits at midnight. IsSameDay
            // compares by year, month and day anyway, but the stored value and the change
            // notifications stay date-only.
            if(value != null)
                value = new DateTime(value.Value.Year, value.Value.Month, value.Value.Day);
            return value;
        }
        private static void OnSelectedDateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnSelectedDateChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue);
        }
        /// <summary>
        /// Called when value of SelectedDate property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnSelectedDateChanged(DateTime? oldValue, DateTime? newValue)
        {
            // When the template has not been applied yet, _DayLabels is null and only the events
            // are raised. OnApplyTemplate later lays out the grid and marks the selected day.
            if (newValue == null)
            {
                if (_DayLabels != null)
                {
                    // Clear selection
                    foreach (MonthCalendarDayLabel day in _DayLabels)
                    {
                        day.IsChecked = false;
                    }
                }
            }
            else
            {
                if (_DayLabels != null)
                {
                    DateTime d = newValue.Value;
                    foreach (MonthCalendarDayLabel day in _DayLabels)
                    {
                        day.IsChecked = IsSameDay(day.Date, d);
                    }
                }
            }
            // The selection events are raised only after the labels reflect the new value.
            // Handlers therefore see a consistent display.
            OnSelectedDateChanged();
        }

        /// <summary>
        /// Gets or sets the selected date.
        /// </summary>
        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }
        #endregion

        #region WeekOfYearRuleProperty
        /// <summary>
        /// Identifies the WeekOfYearRule dependency property.
        /// </summary>
        public static readonly DependencyProperty WeekOfYearRuleProperty =
                DependencyProperty.Register("WeekOfYearRule", typeof(CalendarWeekRule), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(CalendarWeekRule.FirstDay, new PropertyChangedCallback(OnWeekOfYearRuleChanged)));

        private static void OnWeekOfYearRuleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnWeekOfYearRuleChanged((CalendarWeekRule)e.OldValue, (CalendarWeekRule)e.NewValue);
        }
        /// <summary>
        /// Called when value of WeekOfYearRule property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnWeekOfYearRuleChanged(CalendarWeekRule oldValue, CalendarWeekRule newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets the rule that is used to interpret the first week of the year for week of year calculation.
        /// </summary>
        [System.ComponentModel.Description("Indicates rule used to determine first week of the year for week of year display on calendar."), System.ComponentModel.DefaultValue(CalendarWeekRule.FirstDay)]
        public CalendarWeekRule WeekOfYearRule
        {
            get { return (CalendarWeekRule)GetValue(WeekOfYearRuleProperty); }
            set { SetValue(WeekOfYearRuleProperty, value); }
        }
        #endregion

        #region TrailingDaysVisibleProperty
        /// <summary>
        /// Identifies the TrailingDaysVisible dependency property.
        /// </summary>
        public static readonly DependencyProperty TrailingDaysVisibleProperty =
                DependencyProperty.Register("TrailingDaysVisible", typeof(bool), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(true, new PropertyChangedCallback(OnTrailingDaysVisibleChanged)));

        private static void OnTrailingDaysVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnTrailingDaysVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        /// <summary>
        /// Called when value of TrailingDaysVisible property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnTrailingDaysVisibleChanged(bool oldValue, bool newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets whether leading and trailing days are visible.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool TrailingDaysVisible
        {
            get { return (bool)GetValue(TrailingDaysVisibleProperty); }
            set { SetValue(TrailingDaysVisibleProperty, value); }
        }
        #endregion

        #region DayNamesProperty
        /// <summary>
        /// Identifies the DayNames dependency property.
        /// </summary>
        public static readonly DependencyProperty DayNamesProperty =
                DependencyProperty.Register("DayNames", typeof(string[]), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnDayNamesChanged), new CoerceValueCallback(OnCoerceDayNames)));

        private static object OnCoerceDayNames(DependencyObject o, object value)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return value;
            return ctrl.OnCoerceDayNames((string[])value);
        }
        private static void OnDayNamesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnDayNamesChanged((string[])e.OldValue, (string[])e.NewValue);
        }
        /// <summary>
        /// Called before the DayNames is set to allow you to coerce the value of the property. For example if value as out of allowed range
        /// you could adjust the value.
        /// </summary>
        /// <param name="value">Value to coerce.</param>
        /// <returns>Coerced value.</returns>
        protected virtual string[] OnCoerceDayNames(string[] value)
        {
            // Null means the culture's day names are used. Any other array must have exactly one
            // entry per weekday, because SetDisplayMonth indexes it by DayOfWeek from 0 to 6.
            if (value != null && value.Length != 7)
            {
                throw new ArgumentException("DayNames must have exactly 7 items in collection.");
            }
            return value;
        }
        /// <summary>
        /// Called when value of DayNames property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnDayNamesChanged(string[] oldValue, string[] newValue)
        {
        }
        /// <summary>
        /// Gets or sets array of 7 items that represent the custom days names on the calendar's header. First
        /// item in the array is a first day of the week.
        /// </summary>
        [DefaultValue(null), System.ComponentModel.DescriptionAttribute("Indicates array of custom names for days displayed on calendar header."), System.ComponentModel.LocalizableAttribute(true)]
        public string[] DayNames
        {
            get { return (string[])GetValue(DayNamesProperty); }
            set { SetValue(DayNamesProperty, value); }
        }
        #endregion

        #region TodayDateProperty
        /// <summary>
        /// Identifies the TodayDate dependency property.
        /// </summary>
        public static readonly DependencyProperty TodayDateProperty =
                DependencyProperty.Register("TodayDate", typeof(DateTime?), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnTodayDateChanged)));

        private static void OnTodayDateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnTodayDateChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue);
        }
        /// <summary>
        /// Called when value of TodayDate property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnTodayDateChanged(DateTime? oldValue, DateTime? newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets the date that is treated as today's date.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime? TodayDate
        {
            get { return (DateTime?)GetValue(TodayDateProperty); }
            set { SetValue(TodayDateProperty, value); }
        }
        #endregion

        #region MinDateProperty
        /// <summary>
        /// Identifies the MinDate dependency property.
        /// </summary>
        public static readonly DependencyProperty MinDateProperty =
                DependencyProperty.Register("MinDate", typeof(DateTime), typeof(SingleMonthCalendar), new UIPropertyMetadata(DateTime.MinValue,
                new PropertyChangedCallback(OnMinDateChanged)));

        private static void OnMinDateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnMinDateChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }
        /// <summary>
        /// Called when value of MinDate property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnMinDateChanged(DateTime oldValue, DateTime newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets the minimum date and time that can be selected in the control.
        /// </summary>
        [System.ComponentModel.Description("Indicates minimum date and time that can be selected in the control.")]
        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }
        #endregion

        #region MaxDateProperty
        /// <summary>
        /// Identifies the MaxDate dependency property.
        /// </summary>
        public static readonly DependencyProperty MaxDateProperty =
                DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(SingleMonthCalendar), new UIPropertyMetadata(DateTime.MaxValue,
                new PropertyChangedCallback(OnMaxDateChanged)));

        private static void OnMaxDateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnMaxDateChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }
        /// <summary>
        /// Called when value of MaxDate property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnMaxDateChanged(DateTime oldValue, DateTime newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets the maximum date and time that can be selected in the control.
        /// </summary>
        [System.ComponentModel.Description("Indicates maximum date and time that can be selected in the control.")]
        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }
        #endregion

        #region TrailingDayStyleProperty
        /// <summary>
        /// Identifies the TrailingDayStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty TrailingDayStyleProperty =
                DependencyProperty.Register("TrailingDayStyle", typeof(Style), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnTrailingDayStyleChanged)));

        private static void OnTrailingDayStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnTrailingDayStyleChanged((Style)e.OldValue, (Style)e.NewValue);
        }
        /// <summary>
        /// Called when value of TrailingDayStyle property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnTrailingDayStyleChanged(Style oldValue, Style newValue)
        {
            // Only labels that are currently flagged trailing are restyled. Labels of the
            // displayed month keep DayStyle.
            if (_DayLabels == null) return;
            Style s = newValue;
            foreach (MonthCalendarDayLabel day in _DayLabels)
            {
                if (day.IsTrailing)
                    day.Style = s;
            }
        }
        /// <summary>
        /// Gets or sets the day label style used for trailing dates.
        /// </summary>
        [DefaultValue(null)]
        public Style TrailingDayStyle
        {
            get { return (Style)GetValue(TrailingDayStyleProperty); }
            set { SetValue(TrailingDayStyleProperty, value); }
        }
        #endregion

        #region DayNameLabelStyleProperty
        /// <summary>
        /// Identifies the DayNameLabelStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty DayNameLabelStyleProperty =
                DependencyProperty.Register("DayNameLabelStyle", typeof(Style), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnDayNameLabelStyleChanged)));

        private static void OnDayNameLabelStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnDayNameLabelStyleChanged((Style)e.OldValue, (Style)e.NewValue);
        }
        /// <summary>
        /// Called when value of DayNameLabelStyle property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnDayNameLabelStyleChanged(Style oldValue, Style newValue)
        {
            Style s = newValue;
            if (_DayNameLabels == null) return;
            foreach (MonthCalendarDayNameLabel day in _DayNameLabels)
            {
                day.Style = s;
            }
        }
        /// <summary>
        /// Gets or sets day name label style.
        /// </summary>
        [DefaultValue(null)]
        public Style DayNameLabelStyle
        {
            get { return (Style)GetValue(DayNameLabelStyleProperty); }
            set { SetValue(DayNameLabelStyleProperty, value); }
        }
        #endregion

        #region WeekLabelStyleProperty
        /// <summary>
        /// Identifies the WeekLabelStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty WeekLabelStyleProperty =
                DependencyProperty.Register("WeekLabelStyle", typeof(Style), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnWeekLabelStyleChanged)));

        private static void OnWeekLabelStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnWeekLabelStyleChanged((Style)e.OldValue, (Style)e.NewValue);
        }
        /// <summary>
        /// Called when value of WeekLabelStyle property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnWeekLabelStyleChanged(Style oldValue, Style newValue)
        {
            Style s = newValue;
            if (_WeekLabels == null) return;
            foreach (MonthCalendarWeekLabel week in _WeekLabels)
            {
                week.Style = s;
            }
        }
        /// <summary>
        /// Gets or sets week of year label style.
        /// </summary>
        [DefaultValue(null)]
        public Style WeekLabelStyle
        {
            get { return (Style)GetValue(WeekLabelStyleProperty); }
            set { SetValue(WeekLabelStyleProperty, value); }
        }
        #endregion

        #region DayStyleProperty
        /// <summary>
        /// Identifies the DayStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty DayStyleProperty =
                DependencyProperty.Register("DayStyle", typeof(Style), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnDayStyleChanged)));

        private static void OnDayStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnDayStyleChanged((Style)e.OldValue, (Style)e.NewValue);
        }
        /// <summary>
        /// Called when value of DayStyle property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnDayStyleChanged(Style oldValue, Style newValue)
        {
            Style s = newValue;
            if (_DayLabels == null) return;
            foreach (MonthCalendarDayLabel day in _DayLabels)
            {
                if (!day.IsTrailing)
                    day.Style = s;
            }
        }
        /// <summary>
        /// Gets or sets days labels style.
        /// </summary>
        [DefaultValue(null)]
        public Style DayStyle
        {
            get { return (Style)GetValue(DayStyleProperty); }
            set { SetValue(DayStyleProperty, value); }
        }
        #endregion

        #region MultiSelectProperty
        /// <summary>
        /// Identifies the MultiSelect dependency property.
        /// </summary>
        public static readonly DependencyProperty MultiSelectProperty =
            DependencyProperty.Register("MultiSelect", typeof(bool), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets whether multiple days can be selected by clicking on each one. If disabled value specified by SelectedDate property is entire result of the user selection.
        /// </summary>
        [DefaultValue(false), System.ComponentModel.Description("Indicates whether multiple days can be selected by clicking each day.")]
        public bool MultiSelect
        {
            get { return (bool)GetValue(MultiSelectProperty); }
            set { SetValue(MultiSelectProperty, value); }
        }
        #endregion

        #region DisplayMonthProperty
        /// <summary>
        /// Identifies the DisplayMonth dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayMonthProperty =
                DependencyProperty.Register("DisplayMonth", typeof(DateTime), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(DateTime.Today, new PropertyChangedCallback(OnDisplayMonthChanged), new CoerceValueCallback(OnCoerceDisplayMonth)));

        private static object OnCoerceDisplayMonth(DependencyObject o, object value)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return value;
            return ctrl.OnCoerceDisplayMonth((DateTime)value);
        }
        /// <summary>
        /// Called before the DisplayMonth is set to allow you to coerce the value of the property. For example if value as out of allowed range
        /// you could adjust the value.
        /// </summary>
        /// <param name="value">Value to coerce.</param>
        /// <returns>Coerced value.</returns>
        protected virtual DateTime OnCoerceDisplayMonth(DateTime value)
        {
            // 1 Jan of year 1 equals default(DateTime), which is what an unset DateTime gives. It
            // is replaced by today.
            if (value.Year == 1 && value.Month == 1 && value.Day == 1)
                value = DateTime.Today;
            else
            {
                // Moving one day back from DateTime.MinValue throws, so the lowest date is
                // rejected and replaced by today. The result of AddDays is discarded, because the
                // call is only a range check.
                try
                {
                    value.AddDays(-1);
                }
                catch
                {
                    value = DateTime.Today;
                }
            }
            return value;
        }
        private static void OnDisplayMonthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnDisplayMonthChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }
        /// <summary>
        /// Called when value of DisplayMonth property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnDisplayMonthChanged(DateTime oldValue, DateTime newValue)
        {
            UpdateCalendarDisplay();
        }
        /// <summary>
        /// Gets or sets the displayed month.
        /// </summary>
        public DateTime DisplayMonth
        {
            get { return (DateTime)GetValue(DisplayMonthProperty); }
            set { SetValue(DisplayMonthProperty, value); }
        }
        #endregion

        #region DisplayMonthName
        /// <summary>
        /// Identifies the DisplayMonthName dependency property key
        /// </summary>
        private static readonly DependencyPropertyKey DisplayMonthNamePropertyKey =
            DependencyProperty.RegisterReadOnly("DisplayMonthName", typeof(string), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(""));
        /// <summary>
        /// Identifies the DisplayMonthName dependency property.
        /// </summary>
        public static readonly DependencyProperty DisplayMonthNameProperty = DisplayMonthNamePropertyKey.DependencyProperty;
        /// <summary>
        /// Gets displayed month name as text.
        /// </summary>
        public string DisplayMonthName
        {
            get { return (string)GetValue(DisplayMonthNameProperty); }
            internal set { SetValue(DisplayMonthNamePropertyKey, value); }
        }
        #endregion

        #region MonthNamesProperty
        /// <summary>
        /// Identifies the MonthNames dependency property.
        /// </summary>
        public static readonly DependencyProperty MonthNamesProperty =
                DependencyProperty.Register("MonthNames", typeof(string[]), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(null, new PropertyChangedCallback(OnMonthNamesChanged), new CoerceValueCallback(OnCoerceMonthNames)));

        private static object OnCoerceMonthNames(DependencyObject o, object value)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return value;
            return ctrl.OnCoerceMonthNames((string[])value);
        }
        private static void OnMonthNamesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SingleMonthCalendar ctrl = o as SingleMonthCalendar;
            if (ctrl == null) return;
            ctrl.OnMonthNamesChanged((string[])e.OldValue, (string[])e.NewValue);
        }
        /// <summary>
        /// Called before the MonthNames is set to allow you to coerce the value of the property. For example if value as out of allowed range
        /// you could adjust the value.
        /// </summary>
        /// <param name="value">Value to coerce.</param>
        /// <returns>Coerced value.</returns>
        protected virtual string[] OnCoerceMonthNames(string[] value)
        {
            if (value != null && value.Length != 12)
            {
                throw new ArgumentException("MonthNames property must have 12 members");
            }
            return value;
        }
        /// <summary>
        /// Called when value of MonthNames property has changed
        /// </summary>
        /// <param name="oldValue">Old value</param>
        /// <param name="newValue">New value</param>
        protected virtual void OnMonthNamesChanged(string[] oldValue, string[] newValue)
        {
            // Clearing MonthNames does not update the label. The culture name returns at the next
            // full redraw.
            if (newValue == null)
                return;
            UpdateMonthLabel();
        }
        /// <summary>
        /// Gets or sets the custom month names.
        /// </summary>
        public string[] MonthNames
        {
            get { return (string[])GetValue(MonthNamesProperty); }
            set { SetValue(MonthNamesProperty, value); }
        }
        #endregion

        #region PreviousMonthButtonVisibility
        /// <summary>
        /// Identifies the PreviousMonthButtonVisibility dependency property.
        /// </summary>
        public static readonly DependencyProperty PreviousMonthButtonVisibilityProperty =
            DependencyProperty.Register("PreviousMonthButtonVisibility", typeof(Visibility), typeof(SingleMonthCalendar),
                new UIPropertyMetadata((Visibility)Visibility.Visible));

        /// <summary>
        /// Gets or sets the visibility of the previous month button
        /// </summary>
        public Visibility PreviousMonthButtonVisibility
        {
            get { return (Visibility)GetValue(PreviousMonthButtonVisibilityProperty); }
            set { SetValue(PreviousMonthButtonVisibilityProperty, value); }
        }
        #endregion

        #region NextMonthButtonVisibility
        /// <summary>
        /// Identifies the NextMonthButtonVisibilityProperty dependency property.
        /// </summary>
        public static readonly DependencyProperty NextMonthButtonVisibilityProperty =
            DependencyProperty.Register("NextMonthButtonVisibility", typeof(Visibility), typeof(SingleMonthCalendar),
                new UIPropertyMetadata((Visibility)Visibility.Visible));

        /// <summary>
        /// Gets or sets visibility of the next month button.
        /// </summary>
        public Visibility NextMonthButtonVisibility
        {
            get { return (Visibility)GetValue(NextMonthButtonVisibilityProperty); }
            set { SetValue(NextMonthButtonVisibilityProperty, value); }
        }
        #endregion

        #region AutoNavigate
        /// <summary>
        /// Identifies the AutoNavigate dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoNavigateProperty =
            DependencyProperty.Register("AutoNavigate", typeof(bool), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(true));
        /// <summary>
        /// Gets or sets whether previous/next month display is handled automatically.
        /// </summary>
        public bool AutoNavigate
        {
            get { return (bool)GetValue(AutoNavigateProperty); }
            set { SetValue(AutoNavigateProperty, value); }
        }
        #endregion

        #region AnimationEnabled
        /// <summary>
        /// Identifies the AnimationEnabled dependency property.
        /// </summary>
        public static readonly DependencyProperty AnimationEnabledProperty =
            DependencyProperty.Register("AnimationEnabled", typeof(bool), typeof(SingleMonthCalendar), new UIPropertyMetadata(true));
        /// <summary>
        /// Gets or sets whether previous/next month display change is animated.
        /// </summary>
        public bool AnimationEnabled
        {
            get { return (bool)GetValue(AnimationEnabledProperty); }
            set { SetValue(AnimationEnabledProperty, value); }
        }
        #endregion

        #region AutoSelect
        /// <summary>
        /// Identifies the AutoSelect dependency property.
        /// </summary>
        public static readonly DependencyProperty AutoSelectProperty =
            DependencyProperty.Register("AutoSelect", typeof(bool), typeof(SingleMonthCalendar), new UIPropertyMetadata(true));

        /// <summary>
        /// Gets or sets whether selection of the day is automatically made when day is clicked.
        /// </summary>
        [System.ComponentModel.DefaultValue(true)]
        public bool AutoSelect
        {
            get { return (bool)GetValue(AutoSelectProperty); }
            set { SetValue(AutoSelectProperty, value); }
        }
        #endregion

        static SingleMonthCalendar()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SingleMonthCalendar), new FrameworkPropertyMetadata(typeof(SingleMonthCalendar)));
            // Class handlers see Checked and Click events from every day label and button in the
            // template, so they are filtered by the original source.
            EventManager.RegisterClassHandler(typeof(SingleMonthCalendar), ToggleButton.CheckedEvent, new RoutedEventHandler(OnDayChecked));
            EventManager.RegisterClassHandler(typeof(SingleMonthCalendar), ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
        }

        #region SelectedDateChanged
        /// <summary>
        /// Sent after selected date is changed.
        /// </summary>
        public event RoutedEventHandler SelectedDateChanged
        {
            add { AddHandler(SelectedDateChangedEvent, value); }
            remove { RemoveHandler(SelectedDateChangedEvent, value); }
        }
        
        /// <summary>
        /// Sent after SelectedDateChanged property is changed.
        /// </summary>
        public static readonly RoutedEvent SelectedDateChangedEvent =
            EventManager.RegisterRoutedEvent("SelectedDateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(SingleMonthCalendar));
        
        /// <summary>
        /// Sent before selected date change is announced.
        /// </summary>
        public event RoutedEventHandler PreviewSelectedDateChanged
        {
            add { AddHandler(PreviewSelectedDateChangedEvent, value); }
            remove { RemoveHandler(PreviewSelectedDateChangedEvent, value); }
        }

        /// <summary>
        /// Sent before SelectedDateChanged property is changed.
        /// </summary>
        public static readonly RoutedEvent PreviewSelectedDateChangedEvent =
            EventManager.RegisterRoutedEvent("PreviewSelectedDateChanged", RoutingStrategy.Tunnel, typeof(RoutedEventHandler),
            typeof(SingleMonthCalendar));

        /// <summary>
        /// Raises SelectedDateChanged event after SelectedDate is modified.
        /// </summary>
        protected virtual void OnSelectedDateChanged()
        {
            // The tunnelling preview event is raised first. A handler that marks it handled
            // suppresses SelectedDateChanged, but the property has already changed by then.
            RoutedEventArgs e=new RoutedEventArgs(PreviewSelectedDateChangedEvent);
            this.RaiseEvent(e);
            if(e.Handled) return;
            this.RaiseEvent(new RoutedEventArgs(SelectedDateChangedEvent));
        }
        #endregion
        #region DayNameLabels
        internal MonthCalendarDayLabel[] DayLabels
        {
            get { return _DayLabels; }
        }
        #endregion

        #region GetDay
        /// <summary>
        /// Returns day label displaying specified day.
        /// </summary>
        /// <param name="date">Day to search for.</param>
        /// <returns>Instance of the MonthCalendarDayLabel or null if not found.</returns>
        public MonthCalendarDayLabel GetDay(DateTime date)
        {
            if (_DayLabels == null) return null;
            foreach (MonthCalendarDayLabel day in _DayLabels)
            {
                if (day.Date.Year == date.Year && day.Date.Month == date.Month && day.Date.Day == date.Day)
                    return day;
            }
            return null;
        }
        #endregion

        #region OwnerMonthCalendar
        /// <summary>
        /// Identifies the OwnerMonthCalendar dependency property.
        /// </summary>
        public static readonly DependencyProperty OwnerMonthCalendarProperty =
            DependencyProperty.Register("OwnerMonthCalendar", typeof(MonthCalendar), typeof(SingleMonthCalendar),
                new UIPropertyMetadata(null));

        /// <summary>
        /// Gets or sets the owner MonthCalendar control.
        /// </summary>
        [Browsable(false),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public MonthCalendar OwnerMonthCalendar
        {
            get { return (MonthCalendar)GetValue(OwnerMonthCalendarProperty); }
            set { SetValue(OwnerMonthCalendarProperty, value); }
        }
        #endregion

        #region Internal Implementation
        private static void OnDayChecked(object sender, RoutedEventArgs e)
        {
            ((SingleMonthCalendar)sender).OnDayChecked(e);
        }
        private void OnDayChecked(RoutedEventArgs e)
        {
            // Clicking a day updates SelectedDate only in single-select mode with AutoSelect on.
            // Otherwise checking a day leaves the selection to other code.
            if (MultiSelect || !AutoSelect)
                return;
            MonthCalendarDayLabel day = e.OriginalSource as MonthCalendarDayLabel;
            // A CheckedEvent from some other ToggleButton in the template clears the selection.
            if (day == null)
                SelectedDate = null;
            else
                SelectedDate = day.Date;
        }
        private static void OnButtonClick(object sender, RoutedEventArgs e)
        {
            ((SingleMonthCalendar)sender).OnButtonClick(e);
        }
        private void OnButtonClick(RoutedEventArgs e)
        {
            // Navigation buttons are found by their template name. When AutoNavigate is off, the
            // click keeps bubbling unhandled, so outer code can handle it.
            if (AutoNavigate == false) return;
            Button b = e.OriginalSource as Button;
            if (b == null) return;
            if (b.Name == "ButtonPreviousMonth")
            {
                e.Handled = true;
                this.PreviousMonth();
            }
            else if (b.Name == "ButtonNextMonth")
            {
                e.Handled = true;
                this.NextMonth();
            }
        }

        #region PreviousMonth
        /// <summary>
        /// Displays previous month on the control.
        /// </summary>
        public void PreviousMonth()
        {
            // The transition is started before DisplayMonth changes, so it captures the old month.
            // It is animated after the grid has been rebuilt. Navigation during a running
            // animation still changes the month, just without the effect.
            StateAnimationControl effect = this.GetTemplateChild("StateAnimation") as StateAnimationControl;
            bool animated = false;
            if (effect != null && effect.IsAnimating == false && this.AnimationEnabled)
            {
                effect.AnimationType = eStateAnimationType.ScrollFromLeftToRight;
                effect.StartStateTransition();
                animated = true;
            }
                // AddMonths clamps the day, for example 31 Mar minus one month gives 29 Feb or 28
                // Feb. Only the month and year are used for the layout.
                DisplayMonth = DisplayMonth.AddMonths(-1);
            if (animated)
            {
                effect.AnimateStateTransition();
            }
        }
        #endregion

        #region NextMonth
        /// <summary>
        /// Displays next month on the control.
        /// </summary>
        public void NextMonth()
        {
            StateAnimationControl effect = this.GetTemplateChild("StateAnimation") as StateAnimationControl;
            bool animated = false;
            if (effect != null && effect.IsAnimating == false && this.AnimationEnabled)
            {
                effect.AnimationType = eStateAnimationType.ScrollFromRightToLeft;
                effect.StartStateTransition();
                animated = true;
            }
                DisplayMonth = DisplayMonth.AddMonths(1);
            if (animated)
            {
                effect.AnimateStateTransition();
            }
        }
        #endregion

        #region OnApplyTemplate
        /// <summary>
        /// Apply tempale changes.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The template parts must be named WeekNumber1 to WeekNumber6, DayName1 to DayName7
            // and Day1 to Day42. Any part that is missing or of another type becomes a null entry.
            _WeekLabels = new MonthCalendarWeekLabel[6];
            for (int i = 1; i < 7; i++)
            {
                _WeekLabels[i - 1] = this.GetTemplateChild("WeekNumber" + i.ToString()) as MonthCalendarWeekLabel;
            }

            _DayNameLabels = new MonthCalendarDayNameLabel[7];
            for (int i = 1; i < 8; i++)
            {
                _DayNameLabels[i - 1] = this.GetTemplateChild("DayName" + i.ToString()) as MonthCalendarDayNameLabel;
            }

            _DayLabels = new MonthCalendarDayLabel[42];
            for (int i = 1; i < 43; i++)
            {
                _DayLabels[i - 1] = this.GetTemplateChild("Day" + i.ToString()) as MonthCalendarDayLabel;
            }

            // The grid is laid out before base.OnApplyTemplate, because property changes made
            // before the template is applied skip the redraw while _DayLabels is null.
            this.UpdateCalendarDisplay();

            base.OnApplyTemplate();
        }
        #endregion

        #region UpdateCalendarDisplay
        /// <summary>
        /// Updates calendar display
        /// </summary>
        public void UpdateCalendarDisplay()
        {
            // Redraw requests made before initialization or before the template exists are
            // ignored. OnApplyTemplate does the first full layout.
            if (!this.IsInitialized || _DayLabels == null) return;
            var d = DisplayMonth;
            SetDisplayMonth(d.Month, d.Year);
        }
        #endregion

        #region IsSameDay
        private bool IsSameDay(DateTime day1, DateTime? day2)
        {
            return day2.HasValue && IsSameDay(day1, day2.Value);
        }

        private bool IsSameDay(DateTime day1, DateTime day2)
        {
            return day1.Year == day2.Year &&
                   day1.Month == day2.Month &&
                   day1.Day == day2.Day;
        }
        #endregion

        #region SetCalendarDisplay
        /// <summary>
        /// Lays out the 7x6 grid for the given month: day names, leading days of the previous
        /// month, the month itself, then following days until all 42 labels are filled. It assumes
        /// OnApplyTemplate found every named template part, because a missing part leaves a null
        /// entry that is dereferenced here.
        /// </summary>
        private void SetDisplayMonth(int month, int year)
        {
            DateTime firstDay = new DateTime(year, month, 1);
            string[] dayNames = EditorsSettings.GetActiveCulture().DateTimeFormat.AbbreviatedDayNames;
            string[] twoLetter = EditorsSettings.GetActiveCulture().DateTimeFormat.ShortestDayNames;
            if (this.DayNames != null)
                dayNames = this.DayNames;

            int start = (int)this.FirstDayOfWeek;
            int index = start;
            Style dayNameStyle = null;
            if (this.DayNameLabelStyle != null)
                dayNameStyle = this.DayNameLabelStyle;
            for (int i = 0; i < 7; i++)
            {
                MonthCalendarDayNameLabel dayName = _DayNameLabels[i];
                // Two-letter mode always takes the culture's shortest names, and custom DayNames
                // apply only to the full-name mode. The index wraps from 6 to 0, for example
                // starting at Wednesday (3) gives 3,4,5,6,0,1,2.
                dayName.Content = (this.TwoLetterDayName ? GetTwoLetterDayName(twoLetter[index]) : dayNames[index]);
                dayName.Visibility = Visibility.Visible;
                dayName.Style = dayNameStyle;
                index++;
                if (index > 6) index = 0;
            }

            Style trailingStyle = null;
            if (this.TrailingDayStyle != null)
                trailingStyle = this.TrailingDayStyle;

            bool[] monthMarkers = GetMonthlyMarkers();
            bool[] annualMarkers = GetAnnualMarkers(month);
            bool[] markedDays = GetMarkedDays(month, year);

            Style monthlyStyle = GetMonthlyMarkerStyle();
            Style annualyStyle = GetAnnualMarkerStyle();
            Style markedDaysStyle = GetMarkedDaysStyle();

            // DateTime.MinValue serves as the "no today marker" sentinel. A TodayDate equal to
            // MinValue is therefore treated as hidden as well.
            DateTime today = this.ShowTodayMarker ? (this.TodayDate == null ? DateTime.Today : this.TodayDate.Value) : DateTime.MinValue;
            bool hasToday = (today != DateTime.MinValue);

            // Offset is the number of leading cells before the 1st. For example, with
            // FirstDayOfWeek = Monday (1) and a month starting on Sunday (0), the offset is 0 - 1
            // = -1, which wraps to 6. That gives six leading days from the previous month.
            int offset = (int)firstDay.DayOfWeek - start;
            if (offset < 0)
                offset = 7 + offset;
            int labelIndex = 0;

            if (offset > 0)
            {
                DateTime d1 = firstDay;
                // Going back from the first displayed month of year 1 would throw. In that case d1
                // stays on the 1st, so the leading cells repeat forward from the 1st instead of
                // failing.
                try
                {
                    d1 = d1.AddDays(-offset);
                }
                catch { }

                for (int i = labelIndex; i < (labelIndex + offset); i++)
                {
                    MonthCalendarDayLabel day1 = _DayLabels[i];
                    day1.Date = d1;
                    day1.Visibility = Visibility.Visible;
                    ResetDayLabel(day1);
                    if (hasToday && IsSameDay(today, d1))
                        day1.IsToday = true;

                    if (!this.WeekendDaysSelectable && MonthCalendarDayLabel.IsWeekend(d1))
                    {
                        day1.Selectable = false;
                    }

                    day1.IsEnabled = CanSelect(d1);

                    if (this.TrailingDaysVisible && this.TrailingDaysBeforeVisible)
                    {
                        day1.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        day1.Visibility = Visibility.Collapsed;
                    }

                    day1.IsTrailing = true;

                    // Monthly markers are indexed by day number only, so a leading day can match a
                    // monthly marker. Annual markers and specific dates are matched only within
                    // the displayed month, which a leading day never is.
                    if (monthMarkers[d1.Day - 1])
                    {
                        ApplyMonthlyMarker(day1, monthlyStyle);
                    }
                    if (month == d1.Month && annualMarkers[d1.Day - 1])
                    {
                        ApplyAnnualMarker(day1, annualyStyle);
                    }
                    if (month == d1.Month && year == d1.Year && markedDays[d1.Day - 1])
                    {
                        ApplyDayMarker(day1, markedDaysStyle);
                    }

                    // The trailing style is applied last, so it replaces any marker style set
                    // above. For days of the month itself, a marker style replaces DayStyle
                    // instead.
                    if (trailingStyle != null)
                    {
                        day1.Style = trailingStyle;
                    }

                    d1 = d1.AddDays(1);
                }

                labelIndex += offset;
            }

            Style weekLabelStyle = null;
            if (this.WeekLabelStyle != null)
                weekLabelStyle = this.WeekLabelStyle;
            Style dayStyle = null;
            if (this.DayStyle != null)
                dayStyle = this.DayStyle;

            int weekIndex = 0;
            // dayInWeek is the column of the 1st within the week row. It starts at the offset, and
            // when it reaches 6 it marks the end of a row, where the week-number label for that
            // row is filled.
            int dayInWeek = labelIndex % 7;
            // The loop always fills up to cell 42. After the last day of the month it keeps going
            // into the next month, and those days are flagged as trailing.
            for (int i = labelIndex; i < 42; i++)
            {
                MonthCalendarDayLabel day = _DayLabels[i];
                day.Date = firstDay;
                ResetDayLabel(day);
                if (hasToday && IsSameDay(today, firstDay))
                    day.IsToday = true;

                if (!this.WeekendDaysSelectable && MonthCalendarDayLabel.IsWeekend(firstDay))
                {
                    day.Selectable = false;
                }

                day.IsEnabled = CanSelect(firstDay);

                day.Visibility = Visibility.Visible;
                if (firstDay.Month != month)
                {
                    if (trailingStyle != null)
                        day.Style = trailingStyle;
                    day.IsTrailing = true;
                    if (this.TrailingDaysVisible && this.TrailingDaysAfterVisible)
                    {
                        day.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        day.Visibility = Visibility.Collapsed;
                    }
                }
                else
                {
                    // DayStyle is assigned even when it is null, which clears any style left on
                    // the label from a previous layout.
                    day.Style = dayStyle;
                    day.IsTrailing = false;
                    // The check state is restored from SelectedDate only for days of the displayed
                    // month. A trailing day never shows as checked, even when it equals
                    // SelectedDate.
                    if (IsSameDay(day.Date, this.SelectedDate))
                    {
                        day.IsChecked = true;
                    }
                }

                if (monthMarkers[firstDay.Day - 1])
                {
                    ApplyMonthlyMarker(day, monthlyStyle);
                }
                if (month == firstDay.Month && annualMarkers[firstDay.Day - 1])
                {
                    ApplyAnnualMarker(day, annualyStyle);
                }
                // Unlike the leading-day branch, this test does not compare the year. It relies on
                // firstDay being in the displayed month, and markedDays was already filtered by
                // year.
                if (month == firstDay.Month && markedDays[firstDay.Day - 1])
                {
                    ApplyDayMarker(day, markedDaysStyle);
                }

                if (dayInWeek == 6)
                {
                    if (this.ShowWeekNumbers)
                    {
                        MonthCalendarWeekLabel week = _WeekLabels[weekIndex];
                        // The week number is taken from the last cell of the row and uses the
                        // active culture's calendar, together with WeekOfYearRule and
                        // FirstDayOfWeek.
                        week.Content = EditorsSettings.GetActiveCulture().Calendar.GetWeekOfYear(firstDay, this.WeekOfYearRule, this.FirstDayOfWeek).ToString();
                        week.Visibility = Visibility.Visible;
                        if (firstDay.Month != month)
                        {
                            // Going back dayInWeek days (6 here) reaches the first cell of the
                            // row. If that cell is also outside the month, the whole row is
                            // trailing and its number is shown only when TrailingDaysVisible is
                            // set.
                            if (firstDay.AddDays(-dayInWeek).Month != month)
                            {
                                week.Visibility = (this.TrailingDaysVisible ? Visibility.Visible : Visibility.Hidden);
                            }
                            else
                                week.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            week.Visibility = Visibility.Visible;
                        }

                        ApplyWeekOfYearMarker(week, weekLabelStyle);
                    }
                    else
                        _WeekLabels[weekIndex].Visibility = Visibility.Hidden;
                    weekIndex++;
                    // This is set to -1 so that the increment at the bottom of the loop starts the
                    // next row at column 0.
                    dayInWeek = -1;
                }

                try
                {
                    // Past DateTime.MaxValue, AddDays throws. Breaking here leaves the remaining
                    // labels showing whatever they held from the previous layout.
                    firstDay = firstDay.AddDays(1);
                }
                catch (System.ArgumentOutOfRangeException)
                {
                    // That all what we want
                    break;
                }

                dayInWeek++;
            }

            UpdateMonthLabel();
        }

        private Style GetMarkedDaysStyle()
        {
            MonthCalendar mc = GetParentMonthCalendar();
            if (mc != null)
                return mc.MarkedDatesStyle;
            return null;
        }

        private Style GetAnnualMarkerStyle()
        {
            MonthCalendar mc = GetParentMonthCalendar();
            if (mc != null)
                return mc.AnnuallyMarkedDatesStyle;
            return null;
        }

        private MonthCalendar GetParentMonthCalendar()
        {
            return this.OwnerMonthCalendar;
        }

        private Style GetMonthlyMarkerStyle()
        {
            MonthCalendar mc = GetParentMonthCalendar();
            if (mc != null)
                return mc.MonthlyMarkedDatesStyle;
            return null;
        }

        /// <summary>
        /// Clears the per-day state left from a previous month before it is reapplied. Without
        /// this, check, today, enabled, selectable and style values would carry over into the cells
        /// of the new month.
        /// </summary>
        private void ResetDayLabel(MonthCalendarDayLabel day)
        {
            day.ClearValue(MonthCalendarDayLabel.StyleProperty);
            day.ClearValue(MonthCalendarDayLabel.SelectableProperty);
            day.ClearValue(MonthCalendarDayLabel.IsCheckedProperty);
            day.ClearValue(MonthCalendarDayLabel.IsEnabledProperty);
            day.ClearValue(MonthCalendarDayLabel.IsTodayProperty);
            day.IsTrailing = false;
        }

        private void ApplyWeekOfYearMarker(MonthCalendarWeekLabel week, Style style)
        {
            week.Style = style;
        }

        /// <summary>
        /// The comparison uses the full DateTime, so a MinDate with a time part disables the day it
        /// falls on. For example, MinDate 5 Mar 10:00 disables 5 Mar, because 5 Mar at 00:00 is
        /// earlier than MinDate.
        /// </summary>
        private bool CanSelect(DateTime d)
        {
            if (d > this.MaxDate)
                return false;
            if (d < this.MinDate)
                return false;
            return true;
        }

        private void ApplyDayMarker(MonthCalendarDayLabel day, Style style)
        {
            day.Style = style;
        }

        private void ApplyAnnualMarker(MonthCalendarDayLabel day, Style style)
        {
            day.Style = style;
        }

        private void ApplyMonthlyMarker(MonthCalendarDayLabel day, Style style)
        {
            day.Style = style;
        }

        /// <summary>
        /// Cuts a name down to its first two characters. ShortestDayNames can hold longer names
        /// depending on the culture.
        /// </summary>
        private string GetTwoLetterDayName(string s)
        {
            if (s.Length <= 2)
                return s;
            else
                return s.Substring(0, 2);
        }

        /// <summary>
        /// Returns 31 flags indexed by day of month minus one. Only the Day part of each
        /// MonthlyMarkedDates entry is used, so its month and year are ignored.
        /// </summary>
        private bool[] GetMonthlyMarkers()
        {
            bool[] markers = new bool[31];
            MonthCalendar mc = GetParentMonthCalendar();
            if (mc != null && mc.MonthlyMarkedDates != null)
            {
                foreach (DateTime date in mc.MonthlyMarkedDates)
                    markers[date.Day - 1] = true;
            }
            return markers;
        }

        /// <summary>
        /// Only entries whose month matches are flagged, and their year is ignored.
        /// </summary>
        private bool[] GetAnnualMarkers(int month)
        {
            bool[] markers = new bool[31];
            MonthCalendar mc = GetParentMonthCalendar();
            if (mc != null && mc.AnnuallyMarkedDates != null)
            {
                foreach (DateTime date in mc.AnnuallyMarkedDates)
                {
                    if (date.Month == month)
                        markers[date.Day - 1] = true;
                }
            }
            return markers;
        }

        /// <summary>
        /// Both month and year must match, so these flags apply only to the exact displayed month.
        /// </summary>
        private bool[] GetMarkedDays(int month, int year)
        {
            bool[] markers = new bool[31];
            MonthCalendar mc = GetParentMonthCalendar();
            if (mc != null && mc.MarkedDates != null)
            {
                foreach (DateTime date in mc.MarkedDates)
                {
                    if (date.Month == month && date.Year == year)
                        markers[date.Day - 1] = true;
                }
            }
            return markers;
        }
        #endregion

        #region TrailingDaysBeforeVisible
        /// <summary>
        /// Setting the same value again does not redraw. A change redraws the grid right away.
        /// </summary>
        internal bool TrailingDaysBeforeVisible
        {
            get { return _TrailingDaysBeforeVisible; }
            set
            {
                if (_TrailingDaysBeforeVisible == value) return;
                _TrailingDaysBeforeVisible = value;
                this.UpdateCalendarDisplay();
            }
        }
        #endregion
        #region TrailingDaysAfterVisible
        internal bool TrailingDaysAfterVisible
        {
            get { return _TrailingDaysAfterVisible; }
            set
            {
                if (_TrailingDaysAfterVisible == value) return;
                _TrailingDaysAfterVisible = value;
                this.UpdateCalendarDisplay();
            }
        }
        #endregion
        #region UpdateMonthLabel
        private void UpdateMonthLabel()
        {
            // MonthNames is indexed from 0 while months run from 1 to 12. The coercion guarantees
            // that a non-null array has 12 items.
            string monthName = (this.MonthNames == null ? EditorsSettings.GetActiveCulture().DateTimeFormat.GetMonthName(this.DisplayMonth.Month) : this.MonthNames[this.DisplayMonth.Month - 1]);
            this.DisplayMonthName = monthName + " " + this.DisplayMonth.Year.ToString();
        }
        #endregion

        /// <summary>
        /// Sets the SelectedMonth label checked state for the range specified.
        /// </summary>
        /// <param name="start">DateTime to start at.</param>
        /// <param name="end">DateTime to end at.</param>
        internal void SelectRange(DateTime start, DateTime end)
        {
            if (_DayLabels == null) return;
            foreach (MonthCalendarDayLabel day in _DayLabels)
            {
                if (day.Date >= start && day.Date <= end)
                    day.IsChecked = true;
                else
                    day.IsChecked = false;
            }
        }

        #endregion
    }
}
