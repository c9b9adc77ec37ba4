/*
 * A WPF control that shows a grid of SingleMonthCalendar children for consecutive months and keeps
 * their settings, displayed months and selection in step with its own dependency properties. Most
 * property-changed callbacks copy the new value to every child in _Calendars, and
 * CreateSingleMonthCalendar copies the current values into children built later. OnApplyTemplate
 * finds the template grid, UpdateCalendarDimension sizes _Calendars and places the children, and
 * UpdateCalendarDisplay then gives each child its month, counting from DisplayMonth. Selection
 * flows up from a child's SelectedDateChanged event into SelectedDate and back down to the
 * children, while MultiSelect mode keeps a SelectionStart/SelectionEnd range driven by mouse press
 * and drag. Month navigation and the Today and Clear buttons go through a class-level Click
 * handler that matches buttons by name.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Collections.Specialized;
using System.Windows.Input;
using DevComponents.WpfEditors.Primitives;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Resources;
using System.Globalization;
using System.Windows.Threading;
using System.Runtime.CompilerServices;

namespace DevComponents.WpfEditors
{
    /// <summary>
    /// SelectedDateChanged is the default event offered by designers, and DesignTimeVisible(false)
    /// keeps the control out of design-time toolboxes.
    /// </summary>
    [DesignTimeVisibleAttribute(false), DefaultEventAttribute("SelectedDateChanged")]
    public class MonthCalendar : Control
    {
        #region Private Variables

        /// <summary>
        /// The template's CalendarGrid panel that hosts the child calendars. It stays null until
        /// OnApplyTemplate finds it, and UpdateCalendarDimension does nothing while it is null.
        /// </summary>
        Grid _Grid;

        #endregion

        #region Dynamic Properties

        /// <summary>
        /// The marked-date collections are watched rather than copied. Assigning a new collection
        /// moves the CollectionChanged handler to it, and any later edit to the current collection
        /// redraws every child.
        /// </summary>
        public static readonly DependencyProperty MonthlyMarkedDatesProperty = DependencyProperty.Register("MonthlyMarkedDates", typeof(System.Collections.ObjectModel.ObservableCollection<DateTime>), typeof(MonthCalendar),
                new UIPropertyMetadata(null,OnMonthlyMarkedDatesChanged));
        private static void OnMonthlyMarkedDatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;
            
            p.OnMonthlyMarkedDatesChanged((System.Collections.ObjectModel.ObservableCollection<System.DateTime>)e.OldValue, (System.Collections.ObjectModel.ObservableCollection<System.DateTime>)e.NewValue);
        }
        protected virtual void OnMonthlyMarkedDatesChanged(ObservableCollection<DateTime> oldValue, ObservableCollection<DateTime> newValue)
        {
            // The old collection is unhooked first, so edits to a collection that is no longer
            // assigned stop redrawing this control. The new one is hooked before the redraw so
            // that its later edits are caught.
            if (oldValue != null)
                oldValue.CollectionChanged -= MonthlyMarkedDatesCollectionChanged;
            if (newValue != null)
                newValue.CollectionChanged += MonthlyMarkedDatesCollectionChanged;
            // The collection is not handed to the children here. UpdateDisplay only asks each
            // existing child to redraw.
            UpdateDisplay();
        }
        void MonthlyMarkedDatesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Every kind of change, including Reset, leads to a full redraw of all children. No
            // work is done per item.
            UpdateDisplay();
        }
        /// <summary>
        /// Indicates array of DateTime objects that determine which monthly days to mark using Colors.MonthlyMarker settings. 
        /// </summary>
        [System.ComponentModel.DefaultValue(null), Localizable(true), Description("Indicates array of DateTime objects that determine which monthly days to mark using Colors.MonthlyMarker settings. ")]
        public System.Collections.ObjectModel.ObservableCollection<DateTime> MonthlyMarkedDates
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<DateTime>)GetValue(MonthlyMarkedDatesProperty); }
            set { SetValue(MonthlyMarkedDatesProperty, value); }
        }

        public static readonly DependencyProperty AnnuallyMarkedDatesProperty = DependencyProperty.Register("AnnuallyMarkedDates", typeof(System.Collections.ObjectModel.ObservableCollection<DateTime>), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnAnnuallyMarkedDatesChanged));
        private static void OnAnnuallyMarkedDatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnAnnuallyMarkedDatesChanged((System.Collections.ObjectModel.ObservableCollection<System.DateTime>)e.OldValue, (System.Collections.ObjectModel.ObservableCollection<System.DateTime>)e.NewValue);
        }
        /// <summary>
        /// Same subscribe, unsubscribe and redraw pattern as the monthly list, here for the annual
        /// list.
        /// </summary>
        protected virtual void OnAnnuallyMarkedDatesChanged(ObservableCollection<DateTime> oldValue, ObservableCollection<DateTime> newValue)
        {
            if (oldValue != null)
                oldValue.CollectionChanged -= AnnuallyMarkedDatesCollectionChanged;
            if (newValue != null)
                newValue.CollectionChanged += AnnuallyMarkedDatesCollectionChanged;
            UpdateDisplay(); 
        }
        void AnnuallyMarkedDatesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateDisplay();
        }
        /// <summary>
        /// Indicates array of DateTime objects that determines which annual days are marked using Colors.AnnualMarker settings.
        /// </summary>
        [System.ComponentModel.DefaultValue(null), Localizable(true), Description("Indicates array of DateTime objects that determines which annual days are marked using Colors.AnnualMarker settings.")]
        public System.Collections.ObjectModel.ObservableCollection<DateTime> AnnuallyMarkedDates
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<DateTime>)GetValue(AnnuallyMarkedDatesProperty); }
            set { SetValue(AnnuallyMarkedDatesProperty, value); }
        }

        public static readonly DependencyProperty MarkedDatesProperty = DependencyProperty.Register("MarkedDates", typeof(System.Collections.ObjectModel.ObservableCollection<DateTime>), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnMarkedDatesChanged));
        private static void OnMarkedDatesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnMarkedDatesChanged((System.Collections.ObjectModel.ObservableCollection<System.DateTime>)e.OldValue, (System.Collections.ObjectModel.ObservableCollection<System.DateTime>)e.NewValue);
        }
        /// <summary>
        /// Same pattern again, for the list of one-off marked dates.
        /// </summary>
        protected virtual void OnMarkedDatesChanged(ObservableCollection<DateTime> oldValue, ObservableCollection<DateTime> newValue)
        {
            if (oldValue != null)
                oldValue.CollectionChanged -= MarkedDatesCollectionChanged;
            if (newValue != null)
                newValue.CollectionChanged += MarkedDatesCollectionChanged;
            UpdateDisplay();
        }
        void MarkedDatesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateDisplay();
        }
        /// <summary>
        /// Indicates array of DateTime objects that determines which nonrecurring dates are marked using Colors.DayMarker settings.
        /// </summary>
        [System.ComponentModel.DefaultValue(null), Localizable(true), Description("Indicates array of DateTime objects that determines which nonrecurring dates are marked using Colors.DayMarker settings.")]
        public System.Collections.ObjectModel.ObservableCollection<DateTime> MarkedDates
        {
            get { return (System.Collections.ObjectModel.ObservableCollection<DateTime>)GetValue(MarkedDatesProperty); }
            set { SetValue(MarkedDatesProperty, value); }
        }

        public static readonly DependencyProperty AnnuallyMarkedDatesStyleProperty = DependencyProperty.Register("AnnuallyMarkedDatesStyle", typeof(Style), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnAnnuallyMarkedDatesStyleChanged));
        private static void OnAnnuallyMarkedDatesStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnAnnuallyMarkedDatesStyleChanged((object)e.OldValue, (object)e.NewValue);
        }
        /// <summary>
        /// A change of marker style goes through UpdateCalendarDisplay(false, false). That
        /// reassigns each child's month without animation instead of only redrawing.
        /// </summary>
        protected virtual void OnAnnuallyMarkedDatesStyleChanged(object oldValue, object newValue)
        {
            UpdateCalendarDisplay(false, false);
        }
        [DefaultValue(null)]
        public Style AnnuallyMarkedDatesStyle
        {
            get { return (Style)GetValue(AnnuallyMarkedDatesStyleProperty); }
            set { SetValue(AnnuallyMarkedDatesStyleProperty, value); }
        }

        public static readonly DependencyProperty MonthlyMarkedDatesStyleProperty = DependencyProperty.Register("MonthlyMarkedDatesStyle", typeof(Style), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnMonthlyMarkedDatesStyleChanged));
        private static void OnMonthlyMarkedDatesStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnMonthlyMarkedDatesStyleChanged((object)e.OldValue, (object)e.NewValue);
        }
        protected virtual void OnMonthlyMarkedDatesStyleChanged(object oldValue, object newValue)
        {
            UpdateCalendarDisplay(false, false);
        }
        [DefaultValue(null)]
        public Style MonthlyMarkedDatesStyle
        {
            get { return (Style)GetValue(MonthlyMarkedDatesStyleProperty); }
            set { SetValue(MonthlyMarkedDatesStyleProperty, value); }
        }

        public static readonly DependencyProperty MarkedDatesStyleProperty = DependencyProperty.Register("MarkedDatesStyle", typeof(Style), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnMarkedDatesStyleChanged));
        private static void OnMarkedDatesStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnMarkedDatesStyleChanged((object)e.OldValue, (object)e.NewValue);
        }
        protected virtual void OnMarkedDatesStyleChanged(object oldValue, object newValue)
        {
            UpdateCalendarDisplay(false, false);
        }
        [DefaultValue(null)]
        public Style MarkedDatesStyle
        {
            get { return (Style)GetValue(MarkedDatesStyleProperty); }
            set { SetValue(MarkedDatesStyleProperty, value); }
        }

        public static readonly DependencyProperty CalendarDimensionsProperty = DependencyProperty.Register("CalendarDimensions", typeof(Size), typeof(MonthCalendar),
                new UIPropertyMetadata(new Size(1, 1), OnCalendarDimensionsChanged, OnCoerceCalendarDimensions));

        private static object OnCoerceCalendarDimensions(DependencyObject o, object value)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return value;

            return p.OnCoerceCalendarDimensions((Size)value);
        }
        private static void OnCalendarDimensionsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnCalendarDimensionsChanged((Size)e.OldValue, (Size)e.NewValue);
        }
        /// <summary>
        /// Fractional sizes round up and values below 1 become 1, so ordinary input gives whole
        /// numbers of at least 1 for Width*Height. For example, 2.3 x 0 is coerced to 3 x 1, which
        /// means three calendars in one row.
        /// </summary>
        protected virtual Size OnCoerceCalendarDimensions(Size value)
        {
            value.Width = Math.Max(1, Math.Ceiling(value.Width));
            value.Height = Math.Max(1, Math.Ceiling(value.Height));
            return value;
        }
        protected virtual void OnCalendarDimensionsChanged(Size oldValue, Size newValue)
        {
           // The rebuild only happens once the template grid exists. Before that,
           // UpdateCalendarDimension returns at once and OnApplyTemplate builds the layout later.
           UpdateCalendarDimension();
        }
        /// <summary>
        /// Indicates number of columns and rows of months displayed on control.
        /// </summary>
        [Description("Indicates number of columns and rows of months displayed on control.")]
        public Size CalendarDimensions
        {
            get { return (Size)GetValue(CalendarDimensionsProperty); }
            set { SetValue(CalendarDimensionsProperty, value); }
        }

        public static readonly DependencyProperty NavigationVisibilityProperty = DependencyProperty.Register("NavigationVisibility", typeof(Visibility), typeof(MonthCalendar),
                new UIPropertyMetadata(Visibility.Visible));
        [DefaultValue(Visibility.Visible)]
        public Visibility NavigationVisibility
        {
            get { return (Visibility)GetValue(NavigationVisibilityProperty); }
            set { SetValue(NavigationVisibilityProperty, value); }
        }

        /// <summary>
        /// The default is DateTime.Today, read once when this static metadata is created. It is not
        /// read again for each instance.
        /// </summary>
        public static readonly DependencyProperty DisplayMonthProperty = DependencyProperty.Register("DisplayMonth", typeof(DateTime), typeof(MonthCalendar),
                new UIPropertyMetadata(DateTime.Today, OnDisplayMonthChanged, OnCoerceDisplayMonth));
        private static object OnCoerceDisplayMonth(DependencyObject o, object value)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return value;

            return p.OnCoerceDisplayMonth((DateTime)value);
        }
        protected virtual DateTime OnCoerceDisplayMonth(DateTime value)
        {
            // A new DateTime is built only when the day is not already 1, which also drops the
            // time of day. A value already on the 1st keeps any time it carries; for example, the
            // 15th is stored as the 1st of the same month.
            if(value.Day!=1)
                value=new DateTime(value.Year,value.Month,1);
            return value;
        }
        private static void OnDisplayMonthChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnDisplayMonthChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }

        protected virtual void OnDisplayMonthChanged(DateTime oldValue, DateTime newValue)
        {
            // The first argument sets the animation direction: it pushes forward when the new
            // month is later. The second argument asks for animation only when the year or month
            // actually differ.
            UpdateCalendarDisplay(newValue > oldValue, (newValue.Year != oldValue.Year || !(newValue.Month == oldValue.Month)));
        }
        
        public DateTime DisplayMonth
        {
            get { return (DateTime)GetValue(DisplayMonthProperty); }
            set { SetValue(DisplayMonthProperty, value); }
        }

        /// <summary>
        /// This has no change callback. UpdateCalendarDimension reads it the next time it lays out
        /// the children, and GetAnimationEnabled reads it on each display update.
        /// </summary>
        public static readonly DependencyProperty AnimationEnabledProperty = DependencyProperty.Register("AnimationEnabled", typeof(bool), typeof(MonthCalendar),
                new UIPropertyMetadata(true));
        public bool AnimationEnabled
        {
            get { return (bool)GetValue(AnimationEnabledProperty); }
            set { SetValue(AnimationEnabledProperty, value); }
        }

        public static readonly DependencyProperty MinDateProperty = DependencyProperty.Register("MinDate", typeof(DateTime), typeof(MonthCalendar),
                new UIPropertyMetadata(DateTime.MinValue, OnMinDateChanged));
        private static void OnMinDateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnMinDateChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }
        protected virtual void OnMinDateChanged(DateTime oldValue, DateTime newValue)
        {
            // Pass-through pattern used by most callbacks below: the new value is copied to every
            // existing child, and children created later get the current value from
            // CreateSingleMonthCalendar. While _Calendars is still empty, before the template is
            // applied, the loop does nothing.
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.MinDate = newValue;
            }
            // Running coercion again clamps an existing SelectedDate into the new range.
            // OnCoerceSelectedDate reads MinDate and MaxDate, which already hold the new value
            // here.
            CoerceValue(SelectedDateProperty);
        }
        /// <summary>
        /// Indicates minimum date and time that can be selected in the control.
        /// </summary>
        [Description("Indicates minimum date and time that can be selected in the control.")]
        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        public static readonly DependencyProperty MaxDateProperty = DependencyProperty.Register("MaxDate", typeof(DateTime), typeof(MonthCalendar),
                new UIPropertyMetadata(DateTime.MaxValue, OnMaxDateChanged));
        private static void OnMaxDateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnMaxDateChanged((DateTime)e.OldValue, (DateTime)e.NewValue);
        }
        protected virtual void OnMaxDateChanged(DateTime oldValue, DateTime newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.MaxDate = newValue;
            }
            // The same re-clamp as for MinDate, this time against the new upper bound.
            CoerceValue(SelectedDateProperty);
        }
        /// <summary>
        /// Indicates maximum date and time that can be selected in the control.
        /// </summary>
        [Description("Indicates maximum date and time that can be selected in the control.")]
        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register("SelectedDate", typeof(DateTime?), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnSelectedDateChanged, OnCoerceSelectedDate));
        private static object OnCoerceSelectedDate(DependencyObject o, object value)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return value;

            return p.OnCoerceSelectedDate((DateTime?)value);
        }
        private static void OnSelectedDateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnSelectedDateChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue);
        }

        protected virtual DateTime? OnCoerceSelectedDate(DateTime? value)
        {
            // Comparisons with a null nullable are false, so null passes both tests and stays
            // null. A value above MaxDate becomes MaxDate and one below MinDate becomes MinDate;
            // only after that is the time of day removed.
            if (value > MaxDate)
                value = MaxDate;
            else if (value < MinDate)
                value = MinDate;
            if (value.HasValue)
            {
                var d = value.Value;
                // Keeps only the year, month and day. A value clamped to a MaxDate that carries a
                // time therefore ends up at midnight of that day.
                value = new DateTime(d.Year, d.Month, d.Day);
            }

            return value;
        }
        protected virtual void OnSelectedDateChanged(DateTime? oldValue, DateTime? newValue)
        {
            // In MultiSelect mode the single date becomes a one-day range, and the SelectionStart
            // and SelectionEnd callbacks repaint the children. Otherwise each child is given the
            // date directly.
            if (MultiSelect)
            {
                SelectionStart = newValue;
                SelectionEnd = newValue;
            }
            else
            {
                foreach (SingleMonthCalendar month in _Calendars)
                {
                    month.SelectedDate = newValue;
                }
            }
            // The events are raised in both modes, after the property has already taken its new
            // value.
            OnSelectedDateChanged();
        }
        /// <summary>
        /// Gets or sets selected date.
        /// </summary>
        public DateTime? SelectedDate
        {
            get { return (DateTime?)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        /// <summary>
        /// When this is false, OnButtonClick ignores every named template button, including Today
        /// and Clear, not only the month arrows.
        /// </summary>
        public static readonly DependencyProperty AutoNavigateProperty = DependencyProperty.Register("AutoNavigate", typeof(bool), typeof(MonthCalendar),
                new UIPropertyMetadata(true));
        public bool AutoNavigate
        {
            get { return (bool)GetValue(AutoNavigateProperty); }
            set { SetValue(AutoNavigateProperty, value); }
        }

        public static readonly DependencyProperty DayNameLabelStyleProperty = DependencyProperty.Register("DayNameLabelStyle", typeof(Style), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnDayNameLabelStyleChanged));
        private static void OnDayNameLabelStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnDayNameLabelStyleChanged((Style)e.OldValue, (Style)e.NewValue);
        }
        protected virtual void OnDayNameLabelStyleChanged(Style oldValue, Style newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.DayNameLabelStyle = newValue;
            }
        }
        [DefaultValue(null)]
        public Style DayNameLabelStyle
        {
            get { return (Style)GetValue(DayNameLabelStyleProperty); }
            set { SetValue(DayNameLabelStyleProperty, value); }
        }

        public static readonly DependencyProperty DayNamesProperty = DependencyProperty.Register("DayNames", typeof(string[]), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnDayNamesChanged, OnCoerceDayNames));
        private static object OnCoerceDayNames(DependencyObject o, object value)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return value;

            return p.OnCoerceDayNames((string[])value);
        }
        private static void OnDayNamesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnDayNamesChanged((string[])e.OldValue, (string[])e.NewValue);
        }
        protected virtual string[] OnCoerceDayNames(string[] value)
        {
            // Null is allowed and passes through unchanged. Any other length throws from the
            // setter, so an array of the wrong size is never stored.
            if (value != null && value.Length != 7)
                throw new ArgumentException("DayNames must have exactly 7 items in collection.");
            return value;
        }
        protected virtual void OnDayNamesChanged(string[] oldValue, string[] newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.DayNames = newValue;
            }
        }
        /// <summary>
        /// Indicates array of custom names for days displayed on calendar header.
        /// </summary>
        [DefaultValue(null), Description("Indicates array of custom names for days displayed on calendar header."), Localizable(true)]
        public string[] DayNames
        {
            get { return (string[])GetValue(DayNamesProperty); }
            set { SetValue(DayNamesProperty, value); }
        }

        public static readonly DependencyProperty DayStyleProperty = DependencyProperty.Register("DayStyle", typeof(Style), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnDayStyleChanged));
        private static void OnDayStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;
            p.OnDayStyleChanged((Style)e.OldValue, (Style)e.NewValue);
        }
        protected virtual void OnDayStyleChanged(Style oldValue, Style newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.DayStyle = newValue;
            }
        }
        [DefaultValue(null)]
        public Style DayStyle
        {
            get { return (Style)GetValue(DayStyleProperty); }
            set { SetValue(DayStyleProperty, value); }
        }

        public static readonly DependencyProperty FirstDayOfWeekProperty = DependencyProperty.Register("FirstDayOfWeek", typeof(DayOfWeek), typeof(MonthCalendar),
                new UIPropertyMetadata(DayOfWeek.Sunday, OnFirstDayOfWeekChanged));
        private static void OnFirstDayOfWeekChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;
            
            p.OnFirstDayOfWeekChanged((DayOfWeek)e.OldValue, (DayOfWeek)e.NewValue);
        }
        protected virtual void OnFirstDayOfWeekChanged(DayOfWeek oldValue, DayOfWeek newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.FirstDayOfWeek = newValue;
            }
        }
        /// <summary>
        /// Indicates first day of week displayed on the calendar.
        /// </summary>
        [DefaultValue(DayOfWeek.Sunday), Description("Indicates first day of week displayed on the calendar.")]
        public DayOfWeek FirstDayOfWeek
        {
            get { return (DayOfWeek)GetValue(FirstDayOfWeekProperty); }
            set { SetValue(FirstDayOfWeekProperty, value); }
        }

        public static readonly DependencyProperty MonthNamesProperty = DependencyProperty.Register("MonthNames", typeof(string[]), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnMonthNamesChanged, OnCoerceMonthNames));
        private static object OnCoerceMonthNames(DependencyObject o, object value)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return value;

            return p.OnCoerceMonthNames((string[])value);
        }
        private static void OnMonthNamesChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnMonthNamesChanged((string[])e.OldValue, (string[])e.NewValue);
        }
        protected virtual string[] OnCoerceMonthNames(string[] value)
        {
            // The same rule as DayNames, but with 12 entries. Null is accepted.
            if (value != null && value.Length != 12)
                throw new ArgumentException("MonthNames property must have 12 members");
            return value;
        }
        protected virtual void OnMonthNamesChanged(string[] oldValue, string[] newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.MonthNames = newValue;
            }

        }
        public string[] MonthNames
        {
            get { return (string[])GetValue(MonthNamesProperty); }
            set { SetValue(MonthNamesProperty, value); }
        }

        public static readonly DependencyProperty MultiSelectProperty = DependencyProperty.Register("MultiSelect", typeof(bool), typeof(MonthCalendar),
                new UIPropertyMetadata(false, OnMultiSelectChanged, OnCoerceMultiSelect));
        private static object OnCoerceMultiSelect(DependencyObject o, object value)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return value;

            return p.OnCoerceMultiSelect((bool)value);
        }
        private static void OnMultiSelectChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnMultiSelectChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        protected virtual bool OnCoerceMultiSelect(bool value)
        {
            return value;
        }
        protected virtual void OnMultiSelectChanged(bool oldValue, bool newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                // Each child's AutoSelect is the opposite of MultiSelect. In MultiSelect mode the
                // range is driven by this control's preview mouse handlers instead.
                month.AutoSelect = !newValue;
            }
        }
        /// <summary>
        /// Indicates whether multiple days can be selected by clicking each day.
        /// </summary>
        [DefaultValue(false), Description("Indicates whether multiple days can be selected by clicking each day.")]
        public bool MultiSelect
        {
            get { return (bool)GetValue(MultiSelectProperty); }
            set { SetValue(MultiSelectProperty, value); }
        }

        public static readonly DependencyProperty ShowTodayMarkerProperty = DependencyProperty.Register("ShowTodayMarker", typeof(bool), typeof(MonthCalendar),
                new UIPropertyMetadata(true, OnShowTodayMarkerChanged));
        private static void OnShowTodayMarkerChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnShowTodayMarkerChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        protected virtual void OnShowTodayMarkerChanged(bool oldValue, bool newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.ShowTodayMarker = newValue;
            }
        }
        /// <summary>
        /// Indicates whether today marker that indicates TodayDate is visible on the calendar.
        /// </summary>
        [DefaultValue(true), Description("Indicates whether today marker that indicates TodayDate is visible on the calendar.")]
        public bool ShowTodayMarker
        {
            get { return (bool)GetValue(ShowTodayMarkerProperty); }
            set { SetValue(ShowTodayMarkerProperty, value); }
        }

        public static readonly DependencyProperty ShowWeekNumbersProperty = DependencyProperty.Register("ShowWeekNumbers", typeof(bool), typeof(MonthCalendar),
           new UIPropertyMetadata(false, OnShowWeekNumbersChanged));
        private static void OnShowWeekNumbersChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnShowWeekNumbersChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        protected virtual void OnShowWeekNumbersChanged(bool oldValue, bool newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.ShowWeekNumbers = newValue;
            }
        }
        /// <summary>
        /// Indicates whether week of year is visible.
        /// </summary>
        [DefaultValue(false), Description("Indicates whether week of year is visible.")]
        public bool ShowWeekNumbers
        {
            get { return (bool)GetValue(ShowWeekNumbersProperty); }
            set { SetValue(ShowWeekNumbersProperty, value); }
        }

        public static readonly DependencyProperty TodayDateProperty = DependencyProperty.Register("TodayDate", typeof(DateTime?), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnTodayDateChanged));
        private static void OnTodayDateChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnTodayDateChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue);
        }
        protected virtual void OnTodayDateChanged(DateTime? oldValue, DateTime? newValue)
        {
             foreach (SingleMonthCalendar month in _Calendars)
             {
                 month.TodayDate=newValue;
             }
        }
        /// <summary>
        /// Indicates today date that is marked with today marker.
        /// </summary>
        [Browsable(false), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public DateTime? TodayDate
        {
            get { return (DateTime?)GetValue(TodayDateProperty); }
            set { SetValue(TodayDateProperty, value); }
        }

        public static readonly DependencyProperty TrailingDayStyleProperty = DependencyProperty.Register("TrailingDayStyle", typeof(Style), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnTrailingDayStyleChanged));
        private static void OnTrailingDayStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnTrailingDayStyleChanged((Style)e.OldValue, (Style)e.NewValue);
        }
        protected virtual void OnTrailingDayStyleChanged(Style oldValue, Style newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.TrailingDayStyle = newValue;
            }
        }
        [DefaultValue(null)]
        public Style TrailingDayStyle
        {
            get { return (Style)GetValue(TrailingDayStyleProperty); }
            set { SetValue(TrailingDayStyleProperty, value); }
        }

        public static readonly DependencyProperty TrailingDaysVisibleProperty = DependencyProperty.Register("TrailingDaysVisible", typeof(bool), typeof(MonthCalendar),
               new UIPropertyMetadata(true, OnTrailingDaysVisibleChanged));
        private static void OnTrailingDaysVisibleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnTrailingDaysVisibleChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        protected virtual void OnTrailingDaysVisibleChanged(bool oldValue, bool newValue)
        {
            // Uses the computed value, not newValue. Trailing days show only when exactly one
            // month is displayed, so turning the property on in a multi-month layout still sends
            // false to the children.
            bool trailingVisible = GetTrailingDaysVisible();
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.TrailingDaysVisible = trailingVisible;
            }
        }
        [DefaultValue(true)]
        public bool TrailingDaysVisible
        {
            get { return (bool)GetValue(TrailingDaysVisibleProperty); }
            set { SetValue(TrailingDaysVisibleProperty, value); }
        }

        public static readonly DependencyProperty TwoLetterDayNameProperty = DependencyProperty.Register("TwoLetterDayName", typeof(bool), typeof(MonthCalendar),
                new UIPropertyMetadata(true, OnTwoLetterDayNameChanged));
        private static void OnTwoLetterDayNameChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnTwoLetterDayNameChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        protected virtual void OnTwoLetterDayNameChanged(bool oldValue, bool newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.TwoLetterDayName = newValue;
            }
        }
        /// <summary>
        /// Indicates whether control uses the two letter day names.
        /// </summary>
        [DefaultValue(true), Description("Indicates whether control uses the two letter day names.")]
        public bool TwoLetterDayName
        {
            get { return (bool)GetValue(TwoLetterDayNameProperty); }
            set { SetValue(TwoLetterDayNameProperty, value); }
        }

        public static readonly DependencyProperty WeekendDaysSelectableProperty = DependencyProperty.Register("WeekendDaysSelectable", typeof(bool), typeof(MonthCalendar),
                new UIPropertyMetadata(true, OnWeekendDaysSelectableChanged));
        private static void OnWeekendDaysSelectableChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnWeekendDaysSelectableChanged((bool)e.OldValue, (bool)e.NewValue);
        }
        protected virtual void OnWeekendDaysSelectableChanged(bool oldValue, bool newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.WeekendDaysSelectable = newValue;
            }
        }
        /// <summary>
        /// Indicates whether weekend days can be selected.
        /// </summary>
        [DefaultValue(true), Description("Indicates whether weekend days can be selected.")]
        public bool WeekendDaysSelectable
        {
            get { return (bool)GetValue(WeekendDaysSelectableProperty); }
            set { SetValue(WeekendDaysSelectableProperty, value); }
        }

        public static readonly DependencyProperty WeekLabelStyleProperty = DependencyProperty.Register("WeekLabelStyle", typeof(Style), typeof(MonthCalendar),
                new UIPropertyMetadata(null, OnWeekLabelStyleChanged));
        private static void OnWeekLabelStyleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnWeekLabelStyleChanged((Style)e.OldValue, (Style)e.NewValue);
        }
        protected virtual void OnWeekLabelStyleChanged(Style oldValue, Style newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.WeekLabelStyle = newValue;
            }
        }
        [DefaultValue(null)]
        public Style WeekLabelStyle
        {
            get { return (Style)GetValue(WeekLabelStyleProperty); }
            set { SetValue(WeekLabelStyleProperty, value); }
        }

        public static readonly DependencyProperty WeekOfYearRuleProperty = DependencyProperty.Register("WeekOfYearRule", typeof(CalendarWeekRule), typeof(MonthCalendar),
                new UIPropertyMetadata(CalendarWeekRule.FirstDay, OnWeekOfYearRuleChanged));
        private static void OnWeekOfYearRuleChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;
            
            p.OnWeekOfYearRuleChanged((CalendarWeekRule)e.OldValue, (CalendarWeekRule)e.NewValue);
        }
        protected virtual void OnWeekOfYearRuleChanged(CalendarWeekRule oldValue, CalendarWeekRule newValue)
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.WeekOfYearRule = newValue;
            }
        }
        /// <summary>
        /// Indicates rule used to determine first week of the year for week of year display on calendar.
        /// </summary>
        [DefaultValue(CalendarWeekRule.FirstDay), Description("Indicates rule used to determine first week of the year for week of year display on calendar.")]
        public CalendarWeekRule WeekOfYearRule
        {
            get { return (CalendarWeekRule)GetValue(WeekOfYearRuleProperty); }
            set { SetValue(WeekOfYearRuleProperty, value); }
        }

        #region Events

        /// <summary>
        /// Occurs when SelectedDate property value changes.
        /// </summary>
        public event RoutedEventHandler SelectedDateChanged
        {
            add { AddHandler(SelectedDateChangedEvent, value); }
            remove { RemoveHandler(SelectedDateChangedEvent, value); }
        }

        /// <summary>
        /// Occurs before SelectedDate property value changes.
        /// </summary>
        public event RoutedEventHandler PreviewSelectedDateChanged
        {
            add { AddHandler(PreviewSelectedDateChangedEvent, value); }
            remove { RemoveHandler(PreviewSelectedDateChangedEvent, value); }
        }
        /// <summary>
        /// The tunnelling preview event runs first. A handler that marks it Handled stops the
        /// bubbling SelectedDateChanged event, but the property has already changed by then and
        /// stays changed.
        /// </summary>
        protected virtual void OnSelectedDateChanged()
        {
            RoutedEventArgs args = new RoutedEventArgs(PreviewSelectedDateChangedEvent);
            RaiseEvent(args);
            if (args.Handled)
                return;
            RaiseEvent(new RoutedEventArgs(SelectedDateChangedEvent));
        }
        #endregion

        /// <summary>
        /// The main event bubbles up to ancestors. Its preview twin tunnels down from the root
        /// first, as OnSelectedDateChanged raises them in that order.
        /// </summary>
        public static readonly RoutedEvent SelectedDateChangedEvent = EventManager.RegisterRoutedEvent("SelectedDateChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MonthCalendar));
        public static readonly RoutedEvent PreviewSelectedDateChangedEvent = EventManager.RegisterRoutedEvent("PreviewSelectedDateChanged", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(MonthCalendar));

        /// <summary>
        /// Gets or sets the maximum number of days that can be selected in a month calendar control.
        /// </summary>
        [DefaultValue(7), Description("Gets or sets the maximum number of days that can be selected in a month calendar control.")]
        public int MaxSelectionCount
        {
            get { return (int)GetValue(MaxSelectionCountProperty); }
            set { SetValue(MaxSelectionCountProperty, value); }
        }
        /// <summary>
        /// Default 7. The limit is applied in OnCoerceSelectionEnd and in the mouse-drag handler,
        /// not in this property's own callback.
        /// </summary>
        public static readonly DependencyProperty MaxSelectionCountProperty = DependencyProperty.Register("MaxSelectionCount", typeof(int), typeof(MonthCalendar), new UIPropertyMetadata(7, OnMaxSelectionCountChanged));
        private static void OnMaxSelectionCountChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnMaxSelectionCountChanged((int)e.OldValue, (int)e.NewValue);
        }
        protected virtual void OnMaxSelectionCountChanged(int oldValue, int newValue)
        {
        }

        public static readonly DependencyProperty SelectionStartProperty = DependencyProperty.Register("SelectionStart", typeof(DateTime?), typeof(MonthCalendar), new UIPropertyMetadata(null, OnSelectionStartChanged, OnCoerceSelectionStart));
        private static object OnCoerceSelectionStart(DependencyObject o, object value)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return value;

            return p.OnCoerceSelectionStart((DateTime?)value);
        }
        virtual protected DateTime? OnCoerceSelectionStart(DateTime? value)
        {
            return value;
        }
        private static void OnSelectionStartChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnSelectionStartChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue);
        }
        virtual protected void OnSelectionStartChanged(DateTime? oldValue, DateTime? newValue)
        {
            // SelectionEnd is coerced again against the new start on every change, even outside
            // MultiSelect mode. An end that now lies before the start, or too far from it, is
            // pulled back into range.
            CoerceValue(SelectionEndProperty);
            if (!MultiSelect)
                return;
            // Both ends here come from the new start, because SelectionStart already returns
            // newValue. The children are therefore shown a one-day range at the start until
            // SelectionEnd changes, and a null start is passed as DateTime.MinValue.
            var start = DateTime.MinValue;
            if (SelectionStart != null)
                start = SelectionStart.Value;
            var end = start;
            if (newValue != null)
                end = newValue.Value;
            ApplyMultiSelect(start, end);
        }
        [DefaultValue(null)]
        public DateTime? SelectionStart
        {
            get { return (DateTime?)GetValue(SelectionStartProperty); }
            set { SetValue(SelectionStartProperty, value); }
        }

        public static readonly DependencyProperty SelectionEndProperty = DependencyProperty.Register("SelectionEnd", typeof(DateTime?), typeof(MonthCalendar), new UIPropertyMetadata(null, OnSelectionEndChanged, OnCoerceSelectionEnd));
        private static object OnCoerceSelectionEnd(DependencyObject o, object value)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return value;

            return p.OnCoerceSelectionEnd((DateTime?)value);
        }
        virtual protected DateTime? OnCoerceSelectionEnd(DateTime? value)
        {
            // Rules in order: no start means no end; an end before the start snaps to the start; a
            // span of MaxSelectionCount days or more is cut to start plus MaxSelectionCount - 1.
            // With the default 7, a start on day 10 and an end on day 17 give a span of 7, so the
            // end becomes day 16 and the range is days 10 to 16.
            if (value != null)
            {
                if (SelectionStart == null)
                    value = null;
                else
                {
                    var date = value.Value;
                    if (date < SelectionStart)
                        value = SelectionStart;
                    else
                    {
                        // TotalDays includes any difference in time of day, so this comparison is
                        // not purely by calendar day.
                        if (SelectionStart != null && date.Subtract(SelectionStart.Value).TotalDays >= MaxSelectionCount)
                            value = SelectionStart.Value.AddDays(MaxSelectionCount - 1);
                    }
                }
            }
            return value;
        }
        private static void OnSelectionEndChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            MonthCalendar p = o as MonthCalendar;
            if (p == null)
                return;

            p.OnSelectionEndChanged((DateTime?)e.OldValue, (DateTime?)e.NewValue);
        }
        virtual protected void OnSelectionEndChanged(DateTime? oldValue, DateTime? newValue)
        {
            // Unlike the start callback, this one also raises the preview and bubbling
            // SelectedDateChanged events, even though SelectedDate itself is untouched. Listeners
            // therefore hear about range changes through the same events.
            if (!MultiSelect)
                return;
            var start = DateTime.MinValue;
            if (SelectionStart != null)
                start = SelectionStart.Value;
            var end = start;
            if (newValue != null)
                end = newValue.Value;
            ApplyMultiSelect(start, end);
            OnSelectedDateChanged();
        }
        [DefaultValue(null)]
        public DateTime? SelectionEnd
        {
            get { return (DateTime?)GetValue(SelectionEndProperty); }
            set { SetValue(SelectionEndProperty, value); }
        }

        public Visibility TodayButtonVisibility
        {
            get { return (Visibility)GetValue(TodayButtonVisibilityProperty); }
            set { SetValue(TodayButtonVisibilityProperty, value); }
        }
        /// <summary>
        /// A button named TodayButton in the template is handled by OnButtonClick. It is collapsed
        /// by default.
        /// </summary>
        public static readonly DependencyProperty TodayButtonVisibilityProperty = DependencyProperty.Register("TodayButtonVisibility", typeof(Visibility), typeof(MonthCalendar), new UIPropertyMetadata(Visibility.Collapsed));

        public Visibility ClearButtonVisibility
        {
            get { return (Visibility)GetValue(ClearButtonVisibilityProperty); }
            set { SetValue(ClearButtonVisibilityProperty, value); }
        }
        /// <summary>
        /// A button named ClearButton is handled the same way and is also collapsed by default.
        /// </summary>
        public static readonly DependencyProperty ClearButtonVisibilityProperty = DependencyProperty.Register("ClearButtonVisibility", typeof(Visibility), typeof(MonthCalendar), new UIPropertyMetadata(Visibility.Collapsed));

        [Localizable(true)]
        public object TodayButtonContent
        {
            get { return GetValue(TodayButtonContentProperty); }
            set { SetValue(TodayButtonContentProperty, value); }
        }
        public static readonly DependencyProperty TodayButtonContentProperty = DependencyProperty.Register("TodayButtonContent", typeof(object), typeof(MonthCalendar), new UIPropertyMetadata("Today"));

        [Localizable(true)]
        public object ClearButtonContent
        {
            get { return GetValue(ClearButtonContentProperty); }
            set { SetValue(ClearButtonContentProperty, value); }
        }
        public static readonly DependencyProperty ClearButtonContentProperty = DependencyProperty.Register("ClearButtonContent", typeof(object), typeof(MonthCalendar), new UIPropertyMetadata("Clear"));

        /// <summary>
        /// Gets or sets the degree to which the corners of the Container are rounded. This is a dependency property. 
        /// </summary>
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(MonthCalendar), new UIPropertyMetadata(new CornerRadius()));

        #endregion

        #region Private Variables

        /// <summary>
        /// The template part PART_Border. While it is present it is reported as this control's only
        /// logical child.
        /// </summary>
        Border _ContentBorder;
        #endregion

        #region Constructor

        static MonthCalendar()
        {
            //This OverrideMetadata call tells the system that this element wants to provide a style that is different than its base class.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MonthCalendar), new FrameworkPropertyMetadata(typeof(MonthCalendar)));

            // These class handlers run for every instance. Click events bubbling up from any
            // button under the control, including buttons inside child calendars, reach
            // OnButtonClick, and each child's SelectedDateChanged reaches
            // OnSingleMonthSelectedDateChanged.
            EventManager.RegisterClassHandler(typeof(MonthCalendar), ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick));
            EventManager.RegisterClassHandler(typeof(MonthCalendar), SingleMonthCalendar.SelectedDateChangedEvent, new RoutedEventHandler(OnSingleMonthSelectedDateChanged));
        }

        
        #endregion

        #region Base Class Overrides
        public override void OnApplyTemplate()
        {
            // The previous border is removed before the new one is looked up, so reapplying a
            // template leaves only the current border in the logical tree.
            if (_ContentBorder != null)
                RemoveLogicalChild(_ContentBorder);
            _ContentBorder = GetTemplateChild("PART_Border") as Border;
            if (_ContentBorder != null)
                AddLogicalChild(_ContentBorder);
            // The grid must be found before UpdateCalendarDimension creates and places the
            // children. That in turn must run before UpdateCalendarDisplay, which walks _Calendars
            // to hand out months.
            _Grid = GetTemplateChild("CalendarGrid") as Grid;
            UpdateCalendarDimension();
            UpdateCalendarDisplay(false, false);
            base.OnApplyTemplate();
        }
        protected override IEnumerator LogicalChildren
        {
            get
            {
                // Without a border the base enumerator is used. With one, the border is reported
                // as the only logical child.
                if (_ContentBorder == null)
                    return base.LogicalChildren;
                List<FrameworkElement> list = new List<FrameworkElement>();
                list.Add(_ContentBorder);
                return list.GetEnumerator();
            }
        }
        #endregion

        #region Internal Implementation

        /// <summary>
        /// Redraws each child in place without changing any child's month. It is called when a
        /// marked-date collection or its contents change.
        /// </summary>
        private void UpdateDisplay()
        {
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.UpdateCalendarDisplay();
            }
        }

        private void UpdateCalendarDisplay(bool isNewMonthGreaterThanPrevious, bool animateTransition)
        {
            DateTime m = DisplayMonth;
            // StateAnimation is looked up on every call. If the template has no such part, the
            // months still update, just without the transition.
            StateAnimationControl ctrl = GetTemplateChild("StateAnimation") as StateAnimationControl;
            bool startedAnimation = false;
            // Animation needs a requested transition, a template control that is not already
            // animating, a multi-month layout with AnimationEnabled (GetAnimationEnabled), and an
            // initialized control. StartStateTransition runs before the months change and
            // AnimateStateTransition runs after, so the two calls bracket the update.
            if (animateTransition && ctrl != null && !ctrl.IsAnimating && GetAnimationEnabled() && IsInitialized)
            {
                ctrl.AnimationType = isNewMonthGreaterThanPrevious ? eStateAnimationType.PushOut : eStateAnimationType.PushIn;
                ctrl.StartStateTransition();
                startedAnimation = true;
            }

            // Children get consecutive months in list order, and UpdateCalendarDimension lays that
            // list out row by row. In a 2 x 2 grid starting at month M, the top row shows M and
            // M+1 and the bottom row shows M+2 and M+3.
            foreach (SingleMonthCalendar month in _Calendars)
            {
                month.DisplayMonth = m;
                try
                {
                    // When the step fails, the break leaves any remaining children on the months
                    // they already had.
                    m = m.AddMonths(1);
                }
                catch (ArgumentOutOfRangeException)
                {
                    //Adding a month beyond the last supported month throws an exception
                    break;
                }
            }
            // The selection range is applied again after the months move, so newly shown days
            // reflect it.
            if (MultiSelect)
                UpdateMultiSelectDisplay();

            if (!startedAnimation)
                return;
            ctrl.AnimateStateTransition();
            
        }
        private void UpdateMultiSelectDisplay()
        {
            // A missing start becomes DateTime.MinValue and a missing end becomes the start.
            // Together, a fully null range is sent as a single day at DateTime.MinValue.
            var start = DateTime.MinValue;
            if (SelectionStart != null)
                start = SelectionStart.Value;

            var end = start;
            if (SelectionEnd != null)
                end = SelectionEnd.Value;

            ApplyMultiSelect(start, end);
        }
        /// <summary>
        /// Indicates whether trailing days are visible on control.
        /// </summary>
        /// <returns>True if trailing days are visible, otherwise false.</returns>
        private bool GetTrailingDaysVisible()
        {
            Size dimensions = CalendarDimensions;
            // True only for a single-month layout with TrailingDaysVisible on. For example, 2 x 1
            // gives 2 calendars, so the result is false whatever the property says.
            return (int)(dimensions.Width * dimensions.Height) == 1 && TrailingDaysVisible;
        }
        /// <summary>
        /// Updates number of single month calendar displayed on control.
        /// </summary>
        private void UpdateCalendarDimension()
        {
            // Needs both IsInitialized and the template grid. Earlier calls simply return, and
            // OnApplyTemplate runs this again once the grid exists.
            if (!IsInitialized || _Grid == null)
                return;
            Size dimension = CalendarDimensions;
            int requiredCalendarCount = (int)(dimension.Width * dimension.Height);
            bool trailingVisible = GetTrailingDaysVisible();

            // Extra calendars are removed from the end of the list, so the calendars at the front,
            // and their months, survive a shrink.
            if (_Calendars.Count > requiredCalendarCount)
            {
                while (_Calendars.Count > requiredCalendarCount)
                {
                    SingleMonthCalendar calendar = _Calendars[_Calendars.Count - 1];
                    if (_Grid.Children.Contains(calendar))
                    {
                        _Grid.Children.Remove(calendar);
                    }
                    _Calendars.RemoveAt(_Calendars.Count - 1);
                }
            }
            // New calendars start from the owner's current settings. The computed trailing-day
            // flag then replaces the raw TrailingDaysVisible that CreateSingleMonthCalendar
            // copied.
            if (requiredCalendarCount > _Calendars.Count)
            {
                while (requiredCalendarCount > _Calendars.Count)
                {
                    SingleMonthCalendar calendar = CreateSingleMonthCalendar();
                    calendar.TrailingDaysVisible = trailingVisible;
                    _Calendars.Add(calendar);
                    _Grid.Children.Add(calendar);
                }
            }

            // Column and row definitions are rebuilt only when their count differs from the
            // coerced whole-number size.
            if (_Grid.ColumnDefinitions.Count != dimension.Width)
            {
                _Grid.ColumnDefinitions.Clear();
                for (int i = 0; i < dimension.Width; i++)
                {
                    _Grid.ColumnDefinitions.Add(new ColumnDefinition());
                }
            }
            if (_Grid.RowDefinitions.Count != dimension.Height)
            {
                _Grid.RowDefinitions.Clear();
                for (int i = 0; i < dimension.Height; i++)
                {
                    _Grid.RowDefinitions.Add(new RowDefinition());
                }
            }

            // Placement is row-major, the same order in which UpdateCalendarDisplay hands out
            // months. The index runs from 0 to Width*Height - 1, which equals _Calendars.Count
            // after the loops above.
            int index = 0;
            for (int row = 0; row < dimension.Height; row++)
            {
                for (int col = 0; col < dimension.Width; col++)
                {
                    SingleMonthCalendar monthCalendar = _Calendars[index];
                    Grid.SetRow(monthCalendar, row);
                    Grid.SetColumn(monthCalendar, col);

                    // With one column, the top calendar shows both arrows and, only if it is the
                    // sole calendar, gets AnimationEnabled; lower rows fall to the last branch and
                    // show none. With several columns, the top-left calendar shows only Previous
                    // and the top-right only Next. For 3 x 2, index 0 gets Previous, index 2 gets
                    // Next, and indexes 1, 3, 4 and 5 get neither.
                    if (dimension.Width == 1 && row == 0)
                    {
                        monthCalendar.NextMonthButtonVisibility = Visibility.Visible;
                        monthCalendar.PreviousMonthButtonVisibility = Visibility.Visible;
                        // The child's own animation is switched on here only for a 1 x 1 layout.
                        // GetAnimationEnabled returns false for that layout, so the StateAnimation
                        // path is skipped there.
                        monthCalendar.AnimationEnabled = requiredCalendarCount == 1 && AnimationEnabled;
                    }
                    else if (dimension.Width > 1)
                    {
                        if (row == 0 && col == 0)
                        {
                            monthCalendar.NextMonthButtonVisibility = Visibility.Collapsed;
                            monthCalendar.PreviousMonthButtonVisibility = Visibility.Visible;
                        }
                        else if (row == 0 && col == dimension.Width - 1)
                        {
                            monthCalendar.PreviousMonthButtonVisibility = Visibility.Collapsed;
                            monthCalendar.NextMonthButtonVisibility = Visibility.Visible;
                        }
                        else
                        {
                            monthCalendar.PreviousMonthButtonVisibility = Visibility.Collapsed;
                            monthCalendar.NextMonthButtonVisibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        monthCalendar.PreviousMonthButtonVisibility = Visibility.Collapsed;
                        monthCalendar.NextMonthButtonVisibility = Visibility.Collapsed;
                    }
                    index++;
                }
            }
        }

        /// <summary>
        /// Creates new single month calendar instance and synchronizes owner calendar settings.
        /// </summary>
        private SingleMonthCalendar CreateSingleMonthCalendar()
        {
            // AutoNavigate and AnimationEnabled start off on every child. This control navigates
            // through its Click class handler, and UpdateCalendarDimension may turn child
            // animation on afterwards. OwnerMonthCalendar links the child back to this control,
            // and AutoSelect is off in MultiSelect mode.
            return new SingleMonthCalendar() 
            { 
                OwnerMonthCalendar = this,
                AutoNavigate = false, 
                AnimationEnabled = false, 
                MinDate = MinDate, 
                MaxDate = MaxDate, 
                SelectedDate = SelectedDate, 
                DayNameLabelStyle = DayNameLabelStyle,
                DayStyle=DayStyle,
                TrailingDayStyle=TrailingDayStyle,
                ShowWeekNumbers=ShowWeekNumbers,
                ShowTodayMarker=ShowTodayMarker,
                MonthNames=MonthNames,
                FirstDayOfWeek=FirstDayOfWeek,
                DayNames=DayNames,
                TodayDate = TodayDate,
                TrailingDaysVisible=TrailingDaysVisible,
                TwoLetterDayName=TwoLetterDayName,
                WeekendDaysSelectable=WeekendDaysSelectable,
                WeekLabelStyle=WeekLabelStyle,
                WeekOfYearRule=WeekOfYearRule,
                AutoSelect=!MultiSelect
            };
        }

        private static void OnButtonClick(object sender, RoutedEventArgs e)
        {
            ((MonthCalendar)sender).OnButtonClick(e);
        }

        private void OnButtonClick(RoutedEventArgs e)
        {
            // Buttons are recognised by Name only, so any button under the control with one of
            // these names, including one inside a child calendar, triggers the action. Marking the
            // event Handled stops it from bubbling further.
            Button button = e.OriginalSource as Button;
            if (!AutoNavigate || button == null)
                return;

            if (button.Name == "ButtonPreviousMonth")
            {
                e.Handled = true;
                PreviousMonth();
                return;
            }
            if (button.Name == "ButtonNextMonth")
            {
                e.Handled = true;
                NextMonth();
                return;
            }
            if (button.Name == "TodayButton")
            {
                e.Handled = true;
                // TodayDate, when set, takes the place of the system date. DisplayMonth is set
                // after SelectedDate, which moves the view to the month that holds the new
                // selection.
                DateTime today = TodayDate ?? DateTime.Today;
                SelectedDate = today;
                DisplayMonth = new DateTime(today.Year, today.Month, 1);
                return;
            }
            if (button.Name == "ClearButton")
            {
                e.Handled = true;
                // If SelectedDate was already null its callback does not fire. The range ends are
                // therefore cleared explicitly as well in MultiSelect mode.
                SelectedDate = null;
                if (MultiSelect)
                {
                    SelectionStart = null;
                    SelectionEnd = null;
                }
                return;
            }
        }

        public void PreviousMonth()
        {
            // Subtracting Day - 1 first moves to the 1st, so the result is the first day of the
            // previous month. With DisplayMonth already on the 1st, this is a plain one-month step
            // back.
            DateTime newDate = 
                DisplayMonth
                .AddDays(-(DisplayMonth.Day - 1))
                .AddMonths(-1);

            // The lower bound is widened to the first of MinDate's month. A MinDate on the 20th
            // still lets the view reach that month, but not the month before it, because that
            // month's 1st is earlier than the bound.
            DateTime min = MinDate;
            if (MinDate != DateTime.MinValue)
                min = min.AddDays(-(min.Day - 1));

            if (newDate < min)
                return;

            Size dimension = CalendarDimensions;
            // For a lone calendar the child takes the step itself, and DisplayMonth is copied back
            // from it so both agree. In every other layout, setting DisplayMonth runs
            // UpdateCalendarDisplay for all children.
            if (dimension.Width == 1 && dimension.Height == 1 && _Calendars.Count == 1)
            {
                _Calendars[0].PreviousMonth();
                DisplayMonth = _Calendars[0].DisplayMonth;
                return;
            }

            DisplayMonth = newDate;
        }
        public void NextMonth()
        {
            DateTime newDate;
            try
            {
                // Moves to the last day of the current month, using the active culture's calendar
                // from EditorsSettings, and then one month ahead. For example, from the 1st of a
                // 30-day month, adding 29 days reaches the 30th, and AddMonths(1) lands on the
                // 30th of the next month, or its last day if that month is shorter; DisplayMonth
                // coercion later pins it to the 1st.
                newDate =
                   DisplayMonth
                   .AddDays(
                   (EditorsSettings.GetActiveCulture().Calendar.GetDaysInMonth(DisplayMonth.Year, DisplayMonth.Month) - DisplayMonth.Day))
                   .AddMonths(1);
            }
            catch (ArgumentException)
            {
                // ArgumentException also catches ArgumentOutOfRangeException, which is thrown when
                // the step would pass DateTime.MaxValue. Navigation then does nothing.
                return;
            }

            DateTime max = MaxDate;
            // The upper bound is widened to the last day of MaxDate's month. For example, a
            // MaxDate on the 10th of a 31-day month becomes the 31st, so that month stays
            // reachable; DateTime.MaxValue is left as is.
            if (max != DateTime.MaxValue)
                max = max.AddDays(EditorsSettings.GetActiveCulture().Calendar.GetDaysInMonth(max.Year, max.Month) - max.Day);
            if (newDate > max)
                return;

            Size dimension = CalendarDimensions;
            if (dimension.Width == 1 && dimension.Height == 1 && _Calendars.Count == 1)
            {
                _Calendars[0].NextMonth();
                DisplayMonth = _Calendars[0].DisplayMonth;
                return;
            }

            DisplayMonth = newDate;
        }

        private bool GetAnimationEnabled()
        {
            Size dimension = CalendarDimensions;
            // True only for multi-month layouts with AnimationEnabled. A 1 x 1 layout returns
            // false here because UpdateCalendarDimension hands animation to that single child
            // instead.
            return ((dimension.Width != 1 || dimension.Height != 1) && AnimationEnabled);
        }

        private static void OnSingleMonthSelectedDateChanged(object o, RoutedEventArgs e)
        {
            ((MonthCalendar)o).OnSingleMonthSelectedDateChanged(e);
        }
        private void OnSingleMonthSelectedDateChanged(RoutedEventArgs e)
        {
            // Only events whose OriginalSource is a child calendar are used. Copying its date into
            // SelectedDate coerces it and, outside MultiSelect mode, pushes it back down to every
            // child, which is how all shown months end up with the same selection.
            SingleMonthCalendar single = e.OriginalSource as SingleMonthCalendar;
            if (single == null)
                return;
            SelectedDate = single.SelectedDate;
        }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // In MultiSelect mode a press starts a new range at the day under the pointer.
            // SelectionEnd is cleared before SelectionStart is set, so the old end is not coerced
            // against the new start when OnSelectionStartChanged calls CoerceValue. The base call
            // still runs, so the children also see the press.
            if (MultiSelect)
            {
                MonthCalendarDayLabel label = GetDayAt(e);
                if (label != null)
                {
                    label.IsChecked = true;
                    SelectionEnd = null;
                    SelectionStart = label.Date;
                }
            }
            base.OnPreviewMouseLeftButtonDown(e);
        }
        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // While the left button is held, the end follows the pointer if it is fewer than
            // MaxSelectionCount days from the start; otherwise it is clamped to the start plus or
            // minus MaxSelectionCount - 1. With 7, a start on day 10 and the pointer on day 20
            // give day 16. Any end earlier than the start is then raised to the start by
            // OnCoerceSelectionEnd.
            if (MultiSelect && e.LeftButton == MouseButtonState.Pressed)
            {
                if (SelectionStart != null)
                {
                    MonthCalendarDayLabel label = GetDayAt(e);
                    if (label != null)
                    {
                        if (Math.Abs(label.Date.Subtract(SelectionStart.Value).TotalDays) < MaxSelectionCount)
                            SelectionEnd = label.Date;
                        else
                        {
                            if (label.Date.Subtract(SelectionStart.Value).TotalDays < 0)
                                SelectionEnd = SelectionStart.Value.AddDays(-(MaxSelectionCount - 1));
                            else if (label.Date.Subtract(SelectionStart.Value).TotalDays > 0)
                                SelectionEnd = SelectionStart.Value.AddDays(MaxSelectionCount - 1);
                        }
                    }
                }
            }
            base.OnPreviewMouseMove(e);
        }
        private MonthCalendarDayLabel GetDayAt(MouseEventArgs e)
        {
            foreach (SingleMonthCalendar item in _Calendars)
            {
                foreach (MonthCalendarDayLabel day in item.DayLabels)
                {
                    // Hit-tests by converting the pointer into each label's own coordinates and
                    // checking it against that label's rendered size. The first label in calendar
                    // order that contains the point wins, and null means the pointer is over no
                    // day.
                    Rect r=new Rect(day.RenderSize);
                    if (r.Contains(e.GetPosition(day)))
                    {
                        return day;
                    }
                }
            }

            return null;
        }
        private void ApplyMultiSelect(DateTime start, DateTime end)
        {
            foreach (SingleMonthCalendar item in _Calendars)
            {
                // Every child receives the same full range.
                item.SelectRange(start, end);
            }

        }
        #endregion

        #region Calendars

        /// <summary>
        /// The single list of child calendars, kept in layout order. Only UpdateCalendarDimension
        /// adds or removes entries.
        /// </summary>
        private List<SingleMonthCalendar> _Calendars = new List<SingleMonthCalendar>();
        private ReadOnlyCollection<SingleMonthCalendar> _CalendarsReadOnly = null;

        /// <summary>
        /// Gets the internal collection of display SingleMonthCalendar instances.
        /// </summary>
        [Browsable(false), BindableAttribute(false)]
        public ReadOnlyCollection<SingleMonthCalendar> Calendars
        {
            get
            {
                // The wrapper is created once and cached. ReadOnlyCollection wraps the list rather
                // than copying it, so later layout changes show through it.
                if (_CalendarsReadOnly == null)
                    _CalendarsReadOnly = new ReadOnlyCollection<SingleMonthCalendar>(_Calendars);
                return _CalendarsReadOnly;
            }
        }
        public MonthCalendarDayLabel GetDay(DateTime date)
        {
            foreach (SingleMonthCalendar item in _Calendars)
            {
                foreach (MonthCalendarDayLabel day in item.DayLabels)
                {
                    // Matches by year, month and day only, ignoring the time. The first matching
                    // label in calendar order is returned, or null when no shown label has that
                    // date.
                    if (day.Date.Year == date.Year && day.Date.Month == date.Month && day.Date.Day == date.Day)
                        return day;
                }
            }
            return null;
        }

        #endregion
    }
}
