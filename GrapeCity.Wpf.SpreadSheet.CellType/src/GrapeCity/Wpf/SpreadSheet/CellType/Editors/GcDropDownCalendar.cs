/*
 * Implements a drop-down calendar control with month, year and decade views. FocusedDate, the
 * displayed page (m_pagingDate) and the date selection form one shared state. Keyboard commands,
 * mouse drags and property changes all edit that state, and mostly do so through FocusedDay,
 * DisplayedDate and the Selection/Selector pair. The CalendarItem parts found in the template are
 * indexed by row and subscribed to the internal events, so each change here repaints them.
 * Completing a pick at the start display mode, by Enter or by a click, executes the drop-down
 * submit command. A SelectedDate binding that arrives between BeginInit and EndInit is held back
 * and applied after initialization.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Common;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    /// <summary>
    /// GcDropDownCalendarを生成するクラスです。
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    [StyleTypedProperty(Property = "CalendarButtonStyle", StyleTargetType = typeof(CalendarButton))]
    [StyleTypedProperty(Property = "CalendarDayButtonStyle", StyleTargetType = typeof(CalendarDayButton))]
    [StyleTypedProperty(Property = "CalendarHeaderButtonStyle", StyleTargetType = typeof(CalendarHeaderButton))]
    [StyleTypedProperty(Property = "CalendarItemStyle", StyleTargetType = typeof(CalendarItem))]
    [StyleTypedProperty(Property = "WeekTitleStyle", StyleTargetType = typeof(WeekTitle))]
    [StyleTypedProperty(Property = "WeekNumberStyle", StyleTargetType = typeof(WeekNumber))]
    [TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
    [TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
    [LicenseProvider(typeof(SpreadLicenseProvider))]
    public class GcDropDownCalendar : ControlBase
    {
        #region declarations
        private const string UNFocusedCalendarDayButtonBackgroundBrushPropertyName = null;

        private const string UNFocusedCalendarHeaderButtonForegroundBrushPropertyName = null;

        private const string UNFocusedTrailingDayButtonBackgroundBrushPropertyName = null;

        /// <summary>
        /// Created on the first read of BlackoutDates, which also subscribes to its
        /// CollectionChanged, so adding or removing blackout dates refreshes the selection and the
        /// item visuals through RefreshBlackoutDates.
        /// </summary>
        private BlackoutDatesCollection blackoutDates;

        /// <summary>
        /// 行ごとのカレンダーアイテム
        /// </summary>
        private IndexedItemMap<CalendarItem> calendarItems;

        /// <summary>
        /// 日付の選択操作を管理するオブジェクト
        /// </summary>
        private CalendarSelector selector;

        /// <summary>
        /// 日付部分が押下された状態かどうかを判定する
        /// </summary>
        private bool m_downDayButton;

        /// <summary>
        /// 年月部分が押下された状態かどうかを判定する
        /// </summary>
        private bool m_downCalendarButton;

        /// <summary>
        /// シングルクリックとして扱うかどうか
        /// </summary>
        private bool m_isSingleClick;

        /// <summary>
        /// ダブルクリックとして扱うかどうか
        /// </summary>
        private bool m_isDoubleClick;

        /// <summary>
        /// 連続したクリックの回数
        /// </summary>
        private int m_clickCount;

        /// <summary>
        /// Enterキー押下時に確定を行うかどうか
        /// </summary>
        private bool m_submitOnEnter;

        /// <summary>
        /// Public view of the selection, exposed as SelectedDates. Initialization builds it over a
        /// NotifyingDateRangeList whose RangesChanged copies external edits back into Selection,
        /// while UpdateSelectedDates refills it from Selection.
        /// </summary>
        private SelectedDatesCollection m_selectedDates;

        /// <summary>
        /// Built on demand by PartsFactory with this calendar as its owner; nothing else in this
        /// class assigns it.
        /// </summary>
        private MonthViewBuilder partsFactory;

        /// <summary>
        /// Built on demand by ButtonFactory with this calendar as its owner; nothing else in this
        /// class assigns it.
        /// </summary>
        private YearDecadeBuilder buttonFactory;

        /// <summary>
        /// Row indexes of the CalendarItem parts currently in the template. AddVisibleRow re-sorts
        /// the list after each insert, and AdjustDisplayedDate relies on that ascending order when
        /// it picks the nearest visible row.
        /// </summary>
        private List<int> visibleRows;

        /// <summary>
        /// 表示している日付
        /// </summary>
        private DateTime m_pagingDate;

        /// <summary>
        /// Selection model created lazily by the Selection property. SelectedDateOrNull reads its
        /// first entry, and SelectedDate, SelectedDates, Enter/Space and the Clear command all edit
        /// it inside BeginChange/EndChange brackets.
        /// </summary>
        private DateSelection selection;

        /// <summary>
        /// SelectedDate values or bindings stored while initialization is running. The dictionary
        /// stays null until the first StorePendingBinding call, and ClearPendingBindings sets it
        /// back to null after EndInit has applied it.
        /// </summary>
        private Dictionary<DependencyProperty, object> pendingValues;

        /// <summary>
        /// True only while ApplyPendingBindings is replaying stored SelectedDate values; the
        /// try/finally there resets it even if the replay throws.
        /// </summary>
        private bool isApplyingBindingValue;

        /// <summary>
        /// Set by BeginInit and reset by EndInit. While it is true and IsInitialized is still
        /// false, CoerceSelectedDateValue stores incoming SelectedDate values instead of applying
        /// them.
        /// </summary>
        private bool isBindingInitializing;

        /// <summary>
        /// 休日設定コンテキストメニューです
        /// </summary>
        private global::System.Windows.Controls.ContextMenu contextMenu_HolidaySet;

        /// <summary>
        /// 休日設定コンテキストメニューのバインディングです
        /// </summary>
        private Binding contextMenu_HolidaySetBindings;
        #endregion

        #region singleton

        /// <summary>
        /// Runs the license check for the concrete type and then the shared Initialization, which
        /// every instance needs before it can handle keys or selection.
        /// </summary>
        public GcDropDownCalendar()
        {
            SpreadLicenseProvider.ValidateLicense(this, this.GetType());
            this.Initialization();
        }

        /// <summary>
        /// The argument is never read; it only selects this overload, which runs a base-type
        /// assembly check in place of the public license validation before the same Initialization.
        /// </summary>
        internal GcDropDownCalendar(object invisibleWindow)
        {
            LicenseGuard.CheckBaseTypeAssembly(this, typeof(GcDropDownCalendar));
            this.Initialization();
        }

        static GcDropDownCalendar()
        {
            // Class-wide metadata, handlers and commands are registered once per type, so every
            // calendar instance shares them.
            ControlBase.RegisterClassDefaults();
            Type type = typeof(GcDropDownCalendar);
            // Once lets Tab and Ctrl+Tab enter the calendar at a single element and leave it on
            // the next press, while Cycle makes arrow navigation wrap inside the control.
            KeyboardNavigation.ControlTabNavigationProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));
            KeyboardNavigation.TabNavigationProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(KeyboardNavigationMode.Once));
            KeyboardNavigation.DirectionalNavigationProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(KeyboardNavigationMode.Cycle));
            // The calendar itself is not a tab stop. When it still receives focus,
            // OnGotKeyboardFocus passes it on to the button of the focused date.
            Control.IsTabStopProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(false));
            // The calendar takes no text, so the input method is turned off for it.
            InputMethod.IsInputMethodEnabledProperty.OverrideMetadata(type, new PropertyMetadata(false));
            DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
            RegisterClassHandlers(type);
            RegisterCommands(type);
            // Routes IsEnabled changes to the shared base handler, which in turn drives
            // ChangeVisualState between the Normal and Disabled states.
            IsEnabledProperty.OverrideMetadata(type, new UIPropertyMetadata(new PropertyChangedCallback(ControlBase.OnIsEnabledChanged)));
        }

        /// <summary>
        /// 初回のみ実行される処理です。
        /// </summary>
        private void Initialization()
        {
            // Registered with handledEventsToo set to true, so Enter and Space reach
            // GcDropDownCalendar_KeyDown even after a child button has marked the key as handled.
            this.AddHandler(KeyDownEvent, new KeyEventHandler(GcDropDownCalendar_KeyDown), true);

            // The first displayed page is the one holding the focused day. Writing the field
            // directly, instead of the DisplayedDate setter, raises no paging or Scrolled event
            // during construction.
            m_pagingDate = this.FocusedDay;
            NotifyingDateRangeList dates = new NotifyingDateRangeList();
            m_selectedDates = new SelectedDatesCollection(this, dates);
            // Edits made through SelectedDates reach OnSelectedDatesCollectionChanged, which
            // copies them into Selection.
            dates.RangesChanged += new EventHandler(OnSelectedDatesCollectionChanged);
            // The selector is created here with the focused day for both of its first two
            // arguments, the Min/Max limits, the shared Selection and the current mode.
            // OnCalendarLimitChanged, OnSelectionModeChanged and OnFocusedDateChanged keep those
            // inputs current afterwards.
            this.selector = new CalendarSelector(this.FocusedDay, this.FocusedDay, this.MinDate, this.MaxDate, this.Selection, this.SelectionMode);
            // Selector range changes are forwarded as HighlightDatesRefreshed so the CalendarItems
            // repaint their highlights.
            this.selector.RangesChanged += new EventHandler(OnSelectorRangesChanged);
        }

        /// <summary>
        /// <see cref="SelectedDates"/> の内容が変更されたときのハンドラです。
        /// </summary>
        private void OnSelectedDatesCollectionChanged(object sender, EventArgs e)
        {
            // Edits made while Selection is already inside a change are skipped, so a refill
            // driven by the selection itself is not copied back into it.
            if (!this.Selection.IsChanging)
            {
                // Replacing the selection from a collection only makes sense for multi-date modes;
                // in SingleDate or None mode an external edit raises InvalidOperationException.
                if (this.SelectionMode == CalendarSelectionMode.SingleDate || this.SelectionMode == CalendarSelectionMode.None)
                {
                    throw new InvalidOperationException(SR.GetString("InvalidOperationException.GcDropDownCalendar.OnSelectedDatesCollectionChanged"));
                }
                // The clear-and-add runs as one change: on failure CancelChange rolls it back and
                // the exception is rethrown, and EndChange runs only after both steps succeed.
                this.Selection.BeginChange();
                try
                {
                    this.Selection.Clear();
                    this.Selection.AddCollection(this.SelectedDates.DateList);
                }
                catch
                {
                    this.Selection.CancelChange();
                    throw;
                }
                this.Selection.EndChange();
            }
        }
        #endregion

        #region プロパティ

        /// <summary>
        /// 日付の選択をコントロールします。
        /// </summary>
        public AllowSelection AllowSelection
        {
            get { return (AllowSelection)GetValue(AllowSelectionProperty); }
            set { SetValue(AllowSelectionProperty, value); }
        }

        /// <summary>
        /// 表示または選択できる最大日付を取得または設定します。
        /// </summary>
        public DateTime MaxDate
        {
            get { return (DateTime)GetValue(MaxDateProperty); }
            set { SetValue(MaxDateProperty, value); }
        }

        /// <summary>
        /// 表示または選択できる最小日付を取得または設定します。
        /// </summary>
        public DateTime MinDate
        {
            get { return (DateTime)GetValue(MinDateProperty); }
            set { SetValue(MinDateProperty, value); }
        }

        /// <summary>
        /// この Calendar で使用する週の最初の曜日を取得または設定します。
        /// </summary>
        public DayOfWeek FirstDayOfWeek
        {
            get { return (DayOfWeek)GetValue(FirstDayOfWeekProperty); }
            set { SetValue(FirstDayOfWeekProperty, value); }
        }

        /// <summary>
        /// 空白行の表示設定を取得または設定します。
        /// </summary>
        public EmptyRow EmptyRow
        {
            get { return (EmptyRow)GetValue(EmptyRowProperty); }
            set { SetValue(EmptyRowProperty, value); }
        }

        /// <summary>
        /// この Calendar で使用する年を取得または設定します。
        /// </summary>
        public CalendarYear CalendarYear
        {
            get { return (CalendarYear)GetValue(CalendarYearProperty); }
            set { SetValue(CalendarYearProperty, value); }
        }

        /// <summary>
        /// この Calendar で使用する会計年度の初めの月を取得または設定します。
        /// </summary>
        public Month FirstFiscalMonth
        {
            get { return (Month)GetValue(FirstFiscalMonthProperty); }
            set { SetValue(FirstFiscalMonthProperty, value); }
        }

        /// <summary>
        /// カレンダーの表示モードを定義する
        /// </summary>
        public CalendarMode DisplayMode
        {
            get { return (CalendarMode)GetValue(DisplayModeProperty); }
            set { SetValue(DisplayModeProperty, value); }
        }

        /// <summary>
        /// カレンダーが最初に表示されるときの表示モードを取得，設定する
        /// </summary>
        public CalendarMode StartDisplayMode
        {
            get { return (CalendarMode)GetValue(StartDisplayModeProperty); }
            set { SetValue(StartDisplayModeProperty, value); }

        }

        /// <summary>
        /// カレンダーが最大限に拡張されるときの表示モードを取得，設定する
        /// </summary>
        public CalendarMode EndDisplayMode
        {
            get { return (CalendarMode)GetValue(EndDisplayModeProperty); }
            set { SetValue(EndDisplayModeProperty, value); }
        }

        /// <summary>
        /// カレンダーの週に含まれた日付のスタイルを取得または設定する。
        /// </summary>
        public Style CalendarDayButtonStyle
        {
            get { return (Style)GetValue(CalendarDayButtonStyleProperty); }
            set { SetValue(CalendarDayButtonStyleProperty, value); }
        }

        /// <summary>
        /// カレンダーのスタイルを取得または設定する。
        /// </summary>
        public Style CalendarButtonStyle
        {
            get { return (Style)GetValue(CalendarButtonStyleProperty); }
            set { SetValue(CalendarButtonStyleProperty, value); }
        }

        /// <summary>
        /// 週の日付欄のスタイルを取得または設定する。
        /// </summary>
        public Style WeekTitleStyle
        {
            get { return (Style)GetValue(WeekTitleStyleProperty); }
            set { SetValue(WeekTitleStyleProperty, value); }
        }

        /// <summary>
        /// 週番号欄のスタイルを設定する。
        /// </summary>
        public Style WeekNumberStyle
        {
            get { return (Style)GetValue(WeekNumberStyleProperty); }
            set { SetValue(WeekNumberStyleProperty, value); }
        }

        /// <summary>
        /// カレンダーアイテムのスタイルを取得または設定する。
        /// </summary>
        public Style CalendarItemStyle
        {
            get { return (Style)GetValue(CalendarItemStyleProperty); }
            set { SetValue(CalendarItemStyleProperty, value); }
        }

        /// <summary>
        /// カレンダー前後の月の日にちを表示するかどうかを取得または設定する。
        /// </summary>
        public bool ShowTrailing
        {
            get { return (bool)GetValue(ShowTrailingProperty); }
            set { SetValue(ShowTrailingProperty, value); }
        }

        /// <summary>
        /// カレンダー上で日にちの選択を変更するために用いる選択モードを取得および設定する。
        /// </summary>
        public CalendarSelectionMode SelectionMode
        {
            get { return (CalendarSelectionMode)GetValue(SelectionModeProperty); }
            set { SetValue(SelectionModeProperty, value); }
        }

        /// <summary>
        ///  選択された日付を取得または設定します。
        /// </summary>
        [global::System.ComponentModel.Bindable(true)]
        [global::System.ComponentModel.TypeConverter(typeof(global::System.ComponentModel.DateTimeConverter))]
        public global::System.Nullable<DateTime> SelectedDate
        {
            get { return (global::System.Nullable<DateTime>)GetValue(SelectedDateProperty); }
            set { SetValue(SelectedDateProperty, value); }
        }

        /// <summary>
        /// 現在選択されている日付または日付の範囲を取得する。
        /// </summary>
        public SelectedDatesCollection SelectedDates
        {
            // The returned collection is the same instance for the life of the control;
            // UpdateSelectedDates replaces its contents rather than the object.
            get { return m_selectedDates; }
        }

        /// <summary>
        /// ブラックアウトの日付が含まれた <see cref="T:System.DateTime"/> インスタンスのコレクションを取得します。
        /// </summary>
        public BlackoutDatesCollection BlackoutDates
        {
            get
            {
                // The first read creates the collection and subscribes to it; later reads return
                // that same instance.
                if (this.blackoutDates == null)
                {
                    this.blackoutDates = new BlackoutDatesCollection(this);
                    this.blackoutDates.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnBlackoutDatesChanged);
                }
                return this.blackoutDates;
            }
        }

        /// <summary>
        /// フォーカスのある日付を取得または設定します。
        /// </summary>
        [global::System.ComponentModel.Bindable(true)]
        public DateTime FocusedDate
        {
            // Changes go through CoerceFocusedDate, which clamps the value into MinDate..MaxDate,
            // and then through OnFocusedDateChanged, which may page the view.
            get { return (DateTime)GetValue(FocusedDateProperty); }
            set { SetValue(FocusedDateProperty, value); }
        }

        /// <summary>
        /// カレンダーに表示される [年] の書式を取得または設定する。
        /// </summary>
        public string YearFormat
        {
            get { return (string)GetValue(YearFormatProperty); }
            set { SetValue(YearFormatProperty, value); }
        }

        /// <summary>
        /// カレンダーに表示される [月] の書式を取得または設定する。
        /// </summary>
        public string MonthFormat
        {
            get { return (string)GetValue(MonthFormatProperty); }
            set { SetValue(MonthFormatProperty, value); }
        }

        /// <summary>
        /// カレンダーに表示される [年月] の書式を取得または設定する。
        /// </summary>
        public string YearMonthFormat
        {
            get { return (string)GetValue(YearMonthFormatProperty); }
            set { SetValue(YearMonthFormatProperty, value); }
        }

        /// <summary>
        /// 日付シートの内側の余白を取得および設定する
        /// </summary>
        public Thickness InnerMargin
        {
            get { return (Thickness)GetValue(InnerMarginProperty); }
            set { SetValue(InnerMarginProperty, value); }
        }

        /// <summary>
        /// 休日設定を取得または設定します。
        /// </summary>
        public HolidaySettingBase HolidaySetting
        {
            get { return (HolidaySettingBase)GetValue(HolidaySettingProperty); }
            set { SetValue(HolidaySettingProperty, value); }
        }

        /// <summary>
        /// 現在の日付がハイライトされるかどうか。
        /// </summary>
        public bool IsTodayHighlighted
        {
            get { return (bool)GetValue(IsTodayHighlightedProperty); }
            set { SetValue(IsTodayHighlightedProperty, value); }
        }

        /// <summary>
        /// 現在の日付がハイライトされた時の色を取得または設定します。
        /// </summary>
        public Brush TodayForeground
        {
            get { return (Brush)GetValue(TodayForegroundProperty); }
            set { SetValue(TodayForegroundProperty, value); }
        }

        /// <summary>
        /// 現在の日付背景色を取得または設定します。
        /// </summary>
        public Brush TodayBackground
        {
            get { return (Brush)GetValue(TodayBackgroundProperty); }
            set { SetValue(TodayBackgroundProperty, value); }
        }

        /// <summary>
        /// 選択した日にち背景色を取得または設定します。
        /// </summary>
        public Brush CalendarSelectionBackground
        {
            get { return (Brush)GetValue(CalendarSelectionBackgroundProperty); }
            set { SetValue(CalendarSelectionBackgroundProperty, value); }
        }

        /// <summary>
        /// ヘッダーボタンのスタイルを取得または設定します。
        /// </summary>
        public Style CalendarHeaderButtonStyle
        {
            get { return (Style)GetValue(CalendarHeaderButtonStyleProperty); }
            set { SetValue(CalendarHeaderButtonStyleProperty, value); }
        }

        /// <summary>
        /// 週タイトルのスタイルを選択するオブジェクトを取得または設定します。
        /// </summary>
        [global::System.ComponentModel.TypeConverter(typeof(global::System.ComponentModel.TypeConverter))]
        public WeekTitleStyleSelector WeekTitleStyleSelector
        {
            get { return (WeekTitleStyleSelector)GetValue(WeekTitleStyleSelectorProperty); }
            set { SetValue(WeekTitleStyleSelectorProperty, value); }
        }

        /// <summary>
        /// 日付ボタンのスタイルを選択するオブジェクトを取得または設定します。
        /// </summary>
        [global::System.ComponentModel.TypeConverter(typeof(global::System.ComponentModel.TypeConverter))]
        public CalendarDayButtonStyleSelector CalendarDayButtonStyleSelector
        {
            get { return (CalendarDayButtonStyleSelector)GetValue(CalendarDayButtonStyleSelectorProperty); }
            set { SetValue(CalendarDayButtonStyleSelectorProperty, value); }
        }

        /// <summary>
        /// 右クリックした場合のコンテキストメニューの表示・非表示を取得または設定します。
        /// </summary>
        public bool ShowContextMenu
        {
            get { return (bool)GetValue(ShowContextMenuProperty); }
            set { SetValue(ShowContextMenuProperty, value); }
        }
        #endregion

        #region 内部プロパティ

        /// <summary>
        /// Each read returns a new opaque gray SolidColorBrush, so callers never share a mutable
        /// brush instance.
        /// </summary>
        internal static Brush SelectionBrush
        {
            get
            {
                return new SolidColorBrush(Color.FromArgb(255, 173, 173, 173));
            }
        }

        internal MonthViewBuilder PartsFactory
        {
            get
            {
                // Built on first use and then reused for the rest of the control's life.
                if (this.partsFactory == null)
                {
                    this.partsFactory = new MonthViewBuilder(this);
                }
                return this.partsFactory;
            }
        }

        internal YearDecadeBuilder ButtonFactory
        {
            get
            {
                // Built on first use and then reused for the rest of the control's life.
                if (this.buttonFactory == null)
                {
                    this.buttonFactory = new YearDecadeBuilder(this);
                }
                return this.buttonFactory;
            }
        }

        private List<int> VisibleRows
        {
            get
            {
                // Created empty on first use, so callers never see null; OnRestructureTemplate
                // refills it from the template.
                if (this.visibleRows == null)
                {
                    this.visibleRows = new List<int>();
                }
                return this.visibleRows;
            }
        }

        internal int CurrentRowKey
        {
            // Row key of the page holding the focused day, counted as the page offset of
            // FocusedDay from DisplayedDate in the current mode. It is zero when the focus lies on
            // the displayed page, and it is the key used for lookups in CalendarItems.
            get
            {
                // The helper uses the fiscal start month from GetFirstDayOfWeekValue, so page
                // boundaries follow the fiscal year when CalendarYear is Fiscal.
                int first = this.GetFirstDayOfWeekValue();
                return CalendarDateHelper.GetOffset(this.FocusedDay, this.DisplayedDate, this.DisplayMode, first);
            }
        }

        internal IndexedItemMap<CalendarItem> CalendarItems
        {
            get
            {
                if (this.calendarItems == null)
                {
                    this.calendarItems = new IndexedItemMap<CalendarItem>();
                }
                return this.calendarItems;
            }
        }

        /// <summary>
        /// Date that identifies the page being shown, backed by m_pagingDate. Only the setter
        /// raises paging notifications; AdjustDisplayedDate writes the field directly.
        /// </summary>
        internal DateTime DisplayedDate
        {
            get { return m_pagingDate; }
            set
            {
                // Assigning the same value does nothing, so repeated syncs raise no events.
                if (value != m_pagingDate)
                {
                    DateTime oldDate = m_pagingDate;
                    m_pagingDate = value;
                    // The old value is passed along so the handler can tell whether the page
                    // actually changed.
                    this.OnDisplayedDateChanged(oldDate, value);
                }
            }
        }

        private DateSelection Selection
        {
            get
            {
                // Created on first use with this calendar as its owner.
                if (this.selection == null)
                {
                    this.selection = new DateSelection(this);
                }
                return this.selection;
            }
        }

        internal CalendarSelector Selector
        {
            get
            {
                // Normally already created by Initialization; this branch only builds and
                // subscribes a selector when none exists yet.
                if (this.selector == null)
                {
                    this.selector = new CalendarSelector(this.FocusedDay, this.FocusedDay, this.MinDate, this.MaxDate, this.Selection, this.SelectionMode);
                    this.selector.RangesChanged += new EventHandler(OnSelectorRangesChanged);
                }
                return this.selector;
            }
        }

        /// <summary>
        /// マウスによる選択中かどうか
        /// </summary>
        internal bool IsDragging
        {
            get
            {
                // A drag is in progress while either a day button or a header button is held down.
                // OnFocusedDateChanged checks this and does not page the view during a drag.
                return m_downDayButton || m_downCalendarButton;
            }
        }

        internal DateTime FocusedDay
        {
            // Date part of FocusedDate, with the time of day removed.
            get { return this.FocusedDate.Date; }
            set
            {
                // The setter replaces only the date and keeps FocusedDate's time of day. For
                // example, a FocusedDate at 14:30 moved to another day is still at 14:30.
                TimeSpan time = this.FocusedDate.TimeOfDay;
                DateTime date = value.Date.Add(time);
                // Skipping equal values avoids a redundant coercion and a second round of focus
                // events.
                if (this.FocusedDate != date)
                {
                    this.FocusedDate = date;
                }
            }
        }

        internal System.Nullable<DateTime> SelectedDateOrNull
        {
            get
            {
                // The first entry of Selection stands for the single selected date; an empty
                // selection gives null.
                if (this.Selection.HasItems)
                {
                    return new System.Nullable<DateTime>(this.Selection[0]);
                }
                return null;
            }
        }

        internal bool CanZoomIn
        {
            get
            {
                // Zooming in is allowed while the mode is above StartDisplayMode and not above
                // EndDisplayMode. With the defaults Start=Month and End=Decade, Decade and Year
                // can zoom in and Month cannot.
                return this.DisplayMode > this.StartDisplayMode && !(this.DisplayMode > this.EndDisplayMode);
            }
        }

        /// <summary>
        /// True when the view shows the finest allowed level. Keyboard moves, clicks and Enter only
        /// select and submit in this mode; in coarser modes they zoom instead.
        /// </summary>
        internal bool IsAtStartMode { get { return this.DisplayMode == this.StartDisplayMode; } }

        internal bool IsApplyingBindingValue
        {
            get { return this.isApplyingBindingValue; }
            // Only ApplyPendingBindings sets this flag, inside a try/finally.
            private set { this.isApplyingBindingValue = value; }
        }

        internal bool IsBindingInitializing
        {
            get { return this.isBindingInitializing; }
            set { this.isBindingInitializing = value; }
        }

        /// <summary>
        /// 休日設定を選択するコンテキストメニューを取得します。
        /// </summary>
        internal global::System.Windows.Controls.ContextMenu ContextMenuInstance
        {
            get
            {
                // The menu, its styles and its binding are built once, on first access, and reused
                // afterwards.
                if (this.contextMenu_HolidaySet == null)
                {
                    // Binds the menu's items to this calendar's HolidaySetting; MenuItemConverter
                    // turns the setting into the list of menu items.
                    this.contextMenu_HolidaySetBindings = new Binding(HolidaySettingProperty.Name);

                    this.contextMenu_HolidaySet = new global::System.Windows.Controls.ContextMenu();

                    var factory = new FrameworkElementFactory(typeof(TextBlock));
                    // Each item header is a TextBlock showing the item's HolidaySettingName.
                    factory.SetBinding(TextBlock.TextProperty, new Binding("HolidaySettingName"));

                    var dataTemplate = new DataTemplate();
                    dataTemplate.VisualTree = factory;

                    Style menuItemStyle = new Style(typeof(MenuItem));
                    // Items are checkable and their check mark is bound to the item's IsActive, so
                    // each entry shows whether that holiday setting takes part in GetTypeOfDay.
                    menuItemStyle.Setters.Add(new Setter(MenuItem.IsCheckableProperty, true));
                    menuItemStyle.Setters.Add(new Setter(HeaderedContentControl.HeaderTemplateProperty, dataTemplate));
                    menuItemStyle.Setters.Add(new Setter(MenuItem.IsCheckedProperty, new Binding("IsActive")));

                    Style rootStyle = new Style(typeof(global::System.Windows.Controls.ContextMenu));
                    this.contextMenu_HolidaySetBindings.Source = this;
                    // OneWay with this calendar as the source: replacing HolidaySetting rebuilds
                    // the items, but the menu never writes back to the property.
                    this.contextMenu_HolidaySetBindings.Mode = BindingMode.OneWay;
                    this.contextMenu_HolidaySetBindings.Converter = new MenuItemConverter();

                    // Items source, container style and template are applied through the menu's
                    // Style, not set directly on the menu.
                    rootStyle.Setters.Add(new Setter(ItemsControl.ItemsSourceProperty, this.contextMenu_HolidaySetBindings));
                    rootStyle.Setters.Add(new Setter(ItemsControl.ItemContainerStyleProperty, menuItemStyle));
                    rootStyle.Setters.Add(new Setter(ItemsControl.ItemTemplateProperty, dataTemplate));

                    this.contextMenu_HolidaySet.Style = rootStyle;
                }
                return this.contextMenu_HolidaySet;
            }
        }
        #endregion

        #region DP
        /// <summary>
        /// 日付の選択をコントロールします。
        /// </summary>
        public static readonly DependencyProperty AllowSelectionProperty = DependencyProperty.Register(
            "AllowSelection",
            typeof(AllowSelection),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(AllowSelection.AnyDay, new PropertyChangedCallback(OnAllowSelectionChanged)),
            new ValidateValueCallback(IsValidAllowSelection));

        /// <summary>
        /// 表示または使用できる最大日付を識別します。
        /// </summary>
        public static readonly DependencyProperty MaxDateProperty = DependencyProperty.Register(
            "MaxDate",
            typeof(DateTime),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(DateTime.MaxValue, new PropertyChangedCallback(OnMaxDateChanged), new CoerceValueCallback(CoerceMaxDate)));

        /// <summary>
        /// 表示または使用できる最小日付を識別します。
        /// </summary>
        public static readonly DependencyProperty MinDateProperty = DependencyProperty.Register(
            "MinDate",
            typeof(DateTime),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(DateTime.MinValue, new PropertyChangedCallback(OnMinDateChanged)));

        /// <summary>
        /// Calendar で使用する週の最初の曜日を識別する。
        /// </summary>
        public static readonly DependencyProperty FirstDayOfWeekProperty = DependencyProperty.Register(
            "FirstDayOfWeek",
            typeof(DayOfWeek),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(DayOfWeek.NotSet, new PropertyChangedCallback(OnFirstDayOfWeekChanged)),
            new ValidateValueCallback(IsValidFirstDayOfWeek));

        /// <summary>
        /// 空白行の表示設定を表します。
        /// </summary>
        public static readonly DependencyProperty EmptyRowProperty = DependencyProperty.Register(
            "EmptyRow",
            typeof(EmptyRow),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(EmptyRow.StartEmpty, new PropertyChangedCallback(OnEmptyRowChanged)),
            new ValidateValueCallback(IsValidEmptyRow));

        /// <summary>
        /// Calendar で使用する年を識別する。
        /// </summary>
        public static readonly DependencyProperty CalendarYearProperty = DependencyProperty.Register(
            "CalendarYear",
            typeof(CalendarYear),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(CalendarYear.Normal, new PropertyChangedCallback(OnCalendarYearChanged)),
            new ValidateValueCallback(IsValidCalendarYear));

        /// <summary>
        /// Calendar で使用する会計年度の初めの月を識別する。
        /// </summary>
        public static readonly DependencyProperty FirstFiscalMonthProperty = DependencyProperty.Register(
            "FirstFiscalMonth",
            typeof(Month),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(Month.Default, new PropertyChangedCallback(OnFirstFiscalMonthChanged)),
            new ValidateValueCallback(IsValidFirstFiscalMonth));

        /// <summary>
        /// カレンダーの表示モードを定義します
        /// </summary>
        public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register(
            "DisplayMode",
            typeof(CalendarMode),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(CalendarMode.Month, new PropertyChangedCallback(OnDisplayModeChanged), new CoerceValueCallback(CoerceDisplayMode)),
            new ValidateValueCallback(IsValidDisplayMode));

        /// <summary>
        /// StartDisplayModeプロパティを定義します。
        /// StartDisplayModeとは、カレンダーが最初に表示されるときの表示モードを指します。
        /// </summary>
        public static readonly DependencyProperty StartDisplayModeProperty = DependencyProperty.Register(
            "StartDisplayMode",
            typeof(CalendarMode),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(CalendarMode.Month, new PropertyChangedCallback(OnStartDisplayModeChanged), new CoerceValueCallback(CoerceStartDisplayMode)),
            new ValidateValueCallback(IsValidStartDisplayMode));

        /// <summary>
        /// EndDisplayModeプロパティを定義します。
        /// EndDisplayModeとは、カレンダーが最大限に拡張されるときの表示モードを指します。
        /// </summary>
        public static readonly DependencyProperty EndDisplayModeProperty = DependencyProperty.Register(
            "EndDisplayMode",
            typeof(CalendarMode),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(CalendarMode.Decade, new PropertyChangedCallback(OnEndDisplayModeChanged), new CoerceValueCallback(CoerceEndDisplayMode)),
            new ValidateValueCallback(IsValidEndDisplayMode));

        /// <summary>
        ///ShowTrailingProperty を定義する。
        /// </summary>
        public static readonly DependencyProperty ShowTrailingProperty = DependencyProperty.Register(
            "ShowTrailing",
            typeof(bool),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(true));

        /// <summary>
        /// CalendarItemStyle の DependencyProperty を識別する。
        /// </summary>
        public static readonly DependencyProperty CalendarItemStyleProperty = DependencyProperty.Register(
            "CalendarItemStyle",
            typeof(Style),
            typeof(GcDropDownCalendar),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCalendarItemStyleChanged)));

        /// <summary>
        /// CalendarDayButtonStyle の DependencyProperty を識別する。
        /// </summary>
        public static readonly DependencyProperty CalendarDayButtonStyleProperty = DependencyProperty.Register(
            "CalendarDayButtonStyle",
            typeof(Style),
            typeof(GcDropDownCalendar),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCalendarDayButtonStyleChanged)));

        /// <summary>
        /// CalendarButtonStyle の DependencyProperty を識別する。
        /// </summary>
        public static readonly DependencyProperty CalendarButtonStyleProperty = DependencyProperty.Register(
            "CalendarButtonStyle",
            typeof(Style),
            typeof(GcDropDownCalendar),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCalendarButtonStyleChanged)));

        /// <summary>
        /// CalendarHeaderButtonStyle の DependencyProperty を識別する。
        /// </summary>
        public static readonly DependencyProperty CalendarHeaderButtonStyleProperty = DependencyProperty.Register(
            "CalendarHeaderButtonStyle",
            typeof(Style),
            typeof(GcDropDownCalendar),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCalendarHeaderButtonStyleChanged)));

        /// <summary>
        /// WeekTitleStyle の DependencyProperty を識別する。
        /// </summary>
        public static readonly DependencyProperty WeekTitleStyleProperty = DependencyProperty.Register(
            "WeekTitleStyle",
            typeof(Style),
            typeof(GcDropDownCalendar),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnWeekTitleStyleChanged)));

        /// <summary>
        /// WeekNumberStyle の DependencyProperty を識別する。
        /// </summary>
        public static readonly DependencyProperty WeekNumberStyleProperty = DependencyProperty.Register(
            "WeekNumberStyle",
            typeof(Style),
            typeof(GcDropDownCalendar),
            new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnWeekNumberStyleChanged)));

        /// <summary>
        /// カレンダー上で日にちの選択を変更するために用いる選択モードを識別する。
        /// </summary>
        public static readonly DependencyProperty SelectionModeProperty = DependencyProperty.Register(
            "SelectionMode",
            typeof(CalendarSelectionMode),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(CalendarSelectionMode.SingleDate, new PropertyChangedCallback(OnSelectionModeChanged)),
            new ValidateValueCallback(IsValidCalendarSelectionMode));

        /// <summary>
        /// 選択された日付を識別する。
        /// </summary>
        public static readonly DependencyProperty SelectedDateProperty = DependencyProperty.Register(
            "SelectedDate",
            typeof(DateTime?),
            typeof(GcDropDownCalendar),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback(OnSelectedDateChanged), new CoerceValueCallback(CoerceSelectedDateValue)));

        /// <summary>
        /// フォーカスのある日付を識別する。
        /// </summary>
        public static readonly DependencyProperty FocusedDateProperty = DependencyProperty.Register(
            "FocusedDate",
            typeof(DateTime),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(DateTime.Today, new PropertyChangedCallback(OnFocusedDateChanged), new CoerceValueCallback(CoerceFocusedDate)));

        /// <summary>
        /// 年の書式を指定する。
        /// </summary>
        public static readonly DependencyProperty YearFormatProperty = DependencyProperty.Register(
            "YearFormat",
            typeof(string),
            typeof(GcDropDownCalendar),
            new PropertyMetadata((object)null, new PropertyChangedCallback(OnYearFormatChanged)));

        /// <summary>
        /// 月の書式を指定する。
        /// </summary>
        public static readonly DependencyProperty MonthFormatProperty = DependencyProperty.Register(
            "MonthFormat",
            typeof(string),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(null, new PropertyChangedCallback(OnMonthFormatChanged)));

        /// <summary>
        /// 年月の書式を指定する。
        /// </summary>
        public static readonly DependencyProperty YearMonthFormatProperty = DependencyProperty.Register(
            "YearMonthFormat",
            typeof(string),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(null, new PropertyChangedCallback(OnYearMonthFormatChanged)));

        /// <summary>
        /// InnerMarginプロパティを定義する。
        /// </summary>
        public static readonly DependencyProperty InnerMarginProperty = DependencyProperty.Register(
            "InnerMargin",
            typeof(Thickness),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(new Thickness()));

        /// <summary>
        /// 休日設定を識別する。
        /// </summary>
        public static readonly DependencyProperty HolidaySettingProperty = DependencyProperty.Register(
            "HolidaySetting",
            typeof(HolidaySettingBase),
            typeof(GcDropDownCalendar),
            new PropertyMetadata((object)null, new PropertyChangedCallback(OnHolidaySettingChanged)));

        /// <summary>
        /// 現在の日付をハイライトするかどうかを識別する。
        /// </summary>
        public static readonly DependencyProperty IsTodayHighlightedProperty = DependencyProperty.Register(
            "IsTodayHighlighted",
            typeof(bool),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(true));

        /// <summary>
        /// 現在の日付がハイライトされた時の色を定義します
        /// </summary>
        public static readonly DependencyProperty TodayForegroundProperty = DependencyProperty.Register("TodayForeground", typeof(Brush), typeof(GcDropDownCalendar), new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// 現在の日付背景色を定義します
        /// </summary>
        public static readonly DependencyProperty TodayBackgroundProperty = DependencyProperty.Register("TodayBackground", typeof(Brush), typeof(GcDropDownCalendar), new PropertyMetadata((PropertyChangedCallback)null));
        /// <summary>
        /// 選択した日にち背景色を設定します
        /// </summary>
        public static readonly DependencyProperty CalendarSelectionBackgroundProperty = DependencyProperty.Register("CalendarSelectionBackground", typeof(Brush), typeof(GcDropDownCalendar), new PropertyMetadata((PropertyChangedCallback)null));

        /// <summary>
        /// WeekTitleStyleSelector の DependencyProperty を識別する。
        /// </summary>
        public static readonly DependencyProperty WeekTitleStyleSelectorProperty = DependencyProperty.Register(
            "WeekTitleStyleSelector",
            typeof(WeekTitleStyleSelector),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(null, new PropertyChangedCallback(OnWeekTitleStyleSelectorChanged)));

        /// <summary>
        /// CalendarDayButtonStyleSelector の DependencyProperty を識別する。
        /// </summary>
        public static readonly DependencyProperty CalendarDayButtonStyleSelectorProperty = DependencyProperty.Register(
            "CalendarDayButtonStyleSelector",
            typeof(CalendarDayButtonStyleSelector),
            typeof(GcDropDownCalendar),
            new PropertyMetadata(null, new PropertyChangedCallback(OnCalendarDayButtonStyleSelectorChanged)));

        /// <summary>
        /// スタイルの選択条件に一致したかどうかを示す MeetsAnyCondition プロパティを表す依存関係プロパティ識別子です。
        /// </summary>
        internal static readonly DependencyProperty MeetsAnyConditionProperty = DependencyProperty.RegisterAttached(
            "MeetsAnyCondition", typeof(bool), typeof(GcDropDownCalendar), new PropertyMetadata(false));

        /// <summary>
        /// ShowContextMenuプロパティを表す依存関係プロパティを表すフィールドを取得します。
        /// </summary>
        public static readonly DependencyProperty ShowContextMenuProperty = DependencyProperty.Register(
            "ShowContextMenu", typeof(bool), typeof(GcDropDownCalendar), new PropertyMetadata(true));
        #endregion

        #region ルーティングイベント
        /// <summary>
        /// All six routed events bubble, so a parent such as the drop-down host can handle them
        /// without subscribing to the calendar itself.
        /// </summary>
        public static readonly RoutedEvent ClickDateEvent = EventManager.RegisterRoutedEvent("ClickDate", RoutingStrategy.Bubble, typeof(ClickDateEventHandler), typeof(GcDropDownCalendar));

        public static readonly RoutedEvent DoubleClickDateEvent = EventManager.RegisterRoutedEvent("DoubleClickDate", RoutingStrategy.Bubble, typeof(ClickDateEventHandler), typeof(GcDropDownCalendar));

        public static readonly RoutedEvent SelectedDatesChangedEvent = EventManager.RegisterRoutedEvent("SelectedDatesChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(GcDropDownCalendar));

        public static readonly RoutedEvent FocusedDateChangedEvent = EventManager.RegisterRoutedEvent("FocusedDateChanged", RoutingStrategy.Bubble, typeof(CalendarDateChangedEventHandler), typeof(GcDropDownCalendar));

        public static readonly RoutedEvent DisplayModeChangedEvent = EventManager.RegisterRoutedEvent("DisplayModeChanged", RoutingStrategy.Bubble, typeof(CalendarModeChangedEventHandler), typeof(GcDropDownCalendar));

        public static readonly RoutedEvent ScrolledEvent = EventManager.RegisterRoutedEvent("Scrolled", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(GcDropDownCalendar));

        /// <summary>
        /// 選択された日付が変更されたときに発生します。
        /// </summary>
        public event SelectionChangedEventHandler SelectedDatesChanged
        {
            add { AddHandler(SelectedDatesChangedEvent, value); }
            remove { RemoveHandler(SelectedDatesChangedEvent, value); }
        }

        /// <summary>
        /// フォーカスのある日付が変更されたときに発生します。
        /// </summary>
        public event CalendarDateChangedEventHandler FocusedDateChanged
        {
            add { AddHandler(FocusedDateChangedEvent, value); }
            remove { RemoveHandler(FocusedDateChangedEvent, value); }
        }

        /// <summary>
        /// 表示モードが変更されたときに発生します。
        /// </summary>
        public event CalendarModeChangedEventHandler DisplayModeChanged
        {
            add { AddHandler(DisplayModeChangedEvent, value); }
            remove { RemoveHandler(DisplayModeChangedEvent, value); }
        }

        /// <summary>
        /// 表示されるページが変更されたときに発生します。
        /// </summary>
        public event RoutedEventHandler Scrolled
        {
            add { AddHandler(ScrolledEvent, value); }
            remove { RemoveHandler(ScrolledEvent, value); }
        }

        /// <summary>
        /// 日付がクリックされたときに発生します。
        /// </summary>
        public event ClickDateEventHandler ClickDate
        {
            add { AddHandler(ClickDateEvent, value); }
            remove { RemoveHandler(ClickDateEvent, value); }
        }

        /// <summary>
        /// 日付がダブルクリックされたときに発生します。
        /// </summary>
        public event ClickDateEventHandler DoubleClickDate
        {
            add { AddHandler(DoubleClickDateEvent, value); }
            remove { RemoveHandler(DoubleClickDateEvent, value); }
        }

        /// <summary>
        /// Builds the SelectedDatesChanged arguments from the removed and added ranges, sets this
        /// calendar as the source and passes them to the overridable raise method.
        /// </summary>
        internal void RaiseSelectionChangedInternal(DateRangeCollection removedItems, DateRangeCollection addedItems)
        {
            SelectionChangedEventArgs args = new SelectionChangedEventArgs(SelectedDatesChangedEvent, removedItems, addedItems);
            args.Source = this;
            this.OnSelectionChanged(args);
        }

        /// <summary>
        /// Overrides that do not call the base method stop SelectedDatesChanged from being raised;
        /// the same holds for the other protected On* methods below.
        /// </summary>
        protected virtual void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        private void RaiseFocusedDateChanged(DependencyPropertyChangedEventArgs e)
        {
            // Takes the old and new values from the FocusedDate property change, so both carry
            // their time of day.
            this.OnFocusedDateChanged(new CalendarDateEventArgs((DateTime)e.OldValue, (DateTime)e.NewValue, FocusedDateChangedEvent, this));
        }

        protected virtual void OnFocusedDateChanged(CalendarDateEventArgs e)
        {
            this.RaiseEvent(e);
        }

        private void RaiseDisplayModeChanged(DependencyPropertyChangedEventArgs e)
        {
            // The arguments carry both the previous and the new mode from the DisplayMode property
            // change.
            this.OnDisplayModeChanged(new CalendarModeChangedEventArgs((CalendarMode)e.OldValue, (CalendarMode)e.NewValue, DisplayModeChangedEvent, this));
        }

        protected virtual void OnDisplayModeChanged(CalendarModeChangedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        /// <summary>
        /// Called from OnDisplayedDateChanged only when the displayed page really changed.
        /// </summary>
        private void RaiseScrolled()
        {
            this.OnScrolled(new RoutedEventArgs(ScrolledEvent, this));
        }

        protected virtual void OnScrolled(RoutedEventArgs e)
        {
            this.RaiseEvent(e);
        }

        private void RaiseClickEvents(CalendarDayButton button)
        {
            // At most one of the single and double flags is true: BeginDayButtonDrag and
            // BeginHeaderButtonDrag set them from the parity of m_clickCount.
            if (m_isSingleClick)
            {
                // For a day button the event carries that button's date.
                this.OnClickDate(new ClickDateEventArgs(button.DayInfo.Date, ClickDateEvent, this));
            }
            if (m_isDoubleClick)
            {
                this.OnDoubleClickDate(new ClickDateEventArgs(button.DayInfo.Date, DoubleClickDateEvent, this));
            }
        }

        private void RaiseClickEvents(CalendarButton button)
        {
            if (m_isSingleClick)
            {
                // For a year or decade button the event carries the start date of the range the
                // button covers.
                this.OnClickDate(new ClickDateEventArgs(button.CalendarInfo.StartDate, ClickDateEvent, this));
            }
            if (m_isDoubleClick)
            {
                this.OnDoubleClickDate(new ClickDateEventArgs(button.CalendarInfo.StartDate, DoubleClickDateEvent, this));
            }
        }

        protected virtual void OnClickDate(ClickDateEventArgs e)
        {
            this.RaiseEvent(e);
        }

        protected virtual void OnDoubleClickDate(ClickDateEventArgs e)
        {
            this.RaiseEvent(e);
        }
        #endregion

        #region 内部イベント

        /// <summary>
        /// The internal events below are the channel between the calendar and its CalendarItem
        /// parts; OnCalendarItemAdded subscribes each item to all of them.
        /// </summary>
        internal event EventHandler FocusedDayChanged;
        private void OnFocusedDayChanged(EventArgs e)
        {
            var handler = this.FocusedDayChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal event EventHandler CalendarModeChanged;
        private void OnCalendarModeChanged(EventArgs e)
        {
            // A mode change in the middle of a drag ends the drag first, so mouse capture and
            // highlights do not outlive the buttons they were started on.
            if (this.m_downDayButton || this.m_downCalendarButton)
            {
                this.ReleaseDragState();
            }

            var handler = this.CalendarModeChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal event EventHandler BlackoutDatesRefreshed;
        /// <summary>
        /// Raised after RefreshBlackoutDates has refreshed the selection, so items repaint with the
        /// blackout list already applied.
        /// </summary>
        private void OnBlackoutDatesRefreshed(EventArgs e)
        {
            var handler = this.BlackoutDatesRefreshed;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal event EventHandler CalendarLimitChanged;
        /// <summary>
        /// Raised for Min/Max, EmptyRow, FirstDayOfWeek, CalendarYear and FirstFiscalMonth changes;
        /// items handle all of them as a display change.
        /// </summary>
        private void OnCalendarLimitChanged(EventArgs e)
        {
            var handler = this.CalendarLimitChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal event EventHandler HolidaySettingChanged;
        /// <summary>
        /// Raised after Selection.Refresh, so items re-read holiday types after the selection has
        /// dropped dates that are no longer allowed.
        /// </summary>
        private void OnHolidaySettingChanged(EventArgs e)
        {
            var handler = this.HolidaySettingChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        internal event EventHandler FormatChanged;
        /// <summary>
        /// Shared by the three format properties; subscribers get no detail on which format
        /// changed.
        /// </summary>
        private void OnFormatChanged()
        {
            var handler = this.FormatChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal event EventHandler HighlightDatesRefreshed;
        /// <summary>
        /// Subscribed to the selector's RangesChanged and re-raised as HighlightDatesRefreshed for
        /// the items.
        /// </summary>
        private void OnSelectorRangesChanged(object sender, EventArgs e)
        {
            var handler = this.HighlightDatesRefreshed;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        internal event EventHandler<CalendarLayoutArgs> DisplayedDateChanged;
        private void OnDisplayedDateChanged(CalendarLayoutArgs e)
        {
            var handler = this.DisplayedDateChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Runs on every real change of DisplayedDate: it announces a new page, then moves the
        /// focus onto that page.
        /// </summary>
        private void OnDisplayedDateChanged(DateTime oldDate, DateTime newDate)
        {
            int first = this.GetFirstDayOfWeekValue();
            // Only a change of page notifies the items and raises Scrolled. Moving to another date
            // on the same page returns offset 0 and raises neither.
            bool pageChanged = CalendarDateHelper.GetOffset(newDate, oldDate, this.DisplayMode, first) != 0;
            if (pageChanged)
            {
                this.OnDisplayedDateChanged(new CalendarLayoutArgs(oldDate, newDate));
                this.RaiseScrolled();
            }
            // Moves FocusedDay back by its page offset so that it lies on the displayed page.
            // Assigning FocusedDay goes through OnFocusedDateChanged, which syncs the page for the
            // new date.
            int offset = CalendarDateHelper.GetOffset(this.FocusedDay, this.DisplayedDate, this.DisplayMode, first);
            this.FocusedDay = CalendarDateHelper.AddOffset(this.FocusedDay, this.DisplayMode, -offset);
        }

        internal event EventHandler<DependencyChangedArgs<Style>> StyleChanged;
        private void OnStylePropertyChanged(DependencyChangedArgs<Style> e)
        {
            var handler = this.StyleChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Converts the property change into typed old and new Style values tagged with the
        /// property, so one StyleChanged event serves all six style properties.
        /// </summary>
        private void OnStylePropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            Style oldStyle = e.OldValue as Style;
            Style newStyle = e.NewValue as Style;
            this.OnStylePropertyChanged(new DependencyChangedArgs<Style>(oldStyle, newStyle, e.Property));
        }

        internal event EventHandler SelectedDaysChanged;
        private void OnSelectedDaysChanged(EventArgs e)
        {
            var handler = this.SelectedDaysChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Entry point for code outside this class to ask the items to repaint their selected days.
        /// </summary>
        internal void NotifySelectedDaysChanged()
        {
            this.OnSelectedDaysChanged(EventArgs.Empty);
        }
        #endregion

        #region クラスハンドラとコマンド

        private static void RegisterClassHandlers(Type type)
        {
            // Both mouse handlers see events already handled by child buttons; this lets the
            // mouse-up path end a drag wherever the button is released.
            EventManager.RegisterClassHandler(type, Mouse.MouseDownEvent, new MouseButtonEventHandler(OnMouseDownHandler), true);
            EventManager.RegisterClassHandler(type, Mouse.MouseUpEvent, new MouseButtonEventHandler(OnMouseUpHandler), true);
            EventManager.RegisterClassHandler(type, FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(OnContextMenuOpeningHandler));
        }

        private static void RegisterCommands(Type type)
        {
            // Ctrl+Down zooms in and Ctrl+Up zooms out. Paging, start and end commands have no
            // gestures here because PageUp/PageDown/Home/End are handled directly in
            // KeyDownProcess.
            CommandBindingHelper.RegisterCommand(type, CalendarCommands.ZoomIn, new ExecutedRoutedEventHandler(OnZoomInCommand), new CanExecuteRoutedEventHandler(OnCanZoomInCommand),
                new InputGesture[] { new KeyGesture(Key.Down, ModifierKeys.Control, "ZoomIn") });
            CommandBindingHelper.RegisterCommand(type, CalendarCommands.ZoomOut, new ExecutedRoutedEventHandler(OnZoomOutCommand), new CanExecuteRoutedEventHandler(OnCanZoomOutCommand),
                new InputGesture[] { new KeyGesture(Key.Up, ModifierKeys.Control, "ZoomOut") });
            CommandBindingHelper.RegisterCommand(type, CalendarCommands.MoveToPrevious, new ExecutedRoutedEventHandler(OnPreviousPageCommand), new CanExecuteRoutedEventHandler(OnCanPreviousPageCommand),
                Array.Empty<InputGesture>());
            CommandBindingHelper.RegisterCommand(type, CalendarCommands.MoveToNext, new ExecutedRoutedEventHandler(OnNextPageCommand), new CanExecuteRoutedEventHandler(OnCanNextPageCommand),
                Array.Empty<InputGesture>());
            CommandBindingHelper.RegisterCommand(type, CalendarCommands.MoveToStart, new ExecutedRoutedEventHandler(OnMoveToStartCommand), new CanExecuteRoutedEventHandler(OnCanMoveToStartCommand),
                Array.Empty<InputGesture>());
            CommandBindingHelper.RegisterCommand(type, CalendarCommands.MoveToEnd, new ExecutedRoutedEventHandler(OnMoveToEndCommand), new CanExecuteRoutedEventHandler(OnCanMoveToEndCommand),
                Array.Empty<InputGesture>());
            // F5 moves to today and F2 clears the selection.
            CommandBindingHelper.RegisterCommand(type, CalendarCommands.MoveToToday, new ExecutedRoutedEventHandler(OnMoveToTodayCommand), new CanExecuteRoutedEventHandler(OnCanMoveToTodayCommand),
                new InputGesture[] { new KeyGesture(Key.F5, ModifierKeys.None, "MoveToToday") });
            CommandBindingHelper.RegisterCommand(type, CalendarCommands.Clear, new ExecutedRoutedEventHandler(OnClearCommand), new CanExecuteRoutedEventHandler(OnCanClearCommand),
                new InputGesture[] { new KeyGesture(Key.F2, ModifierKeys.None, "Clear") });
            // Enter is bound to submit, and GcDropDownCalendar_KeyDown also executes the submit
            // command itself on Enter at the start mode.
            CommandBindingHelper.RegisterCommand(type, DropDownWindow.SubmitCommand, new ExecutedRoutedEventHandler(OnSubmitCommand), new CanExecuteRoutedEventHandler(OnCanSubmitCommand),
                new InputGesture[] { new KeyGesture(Key.Enter, ModifierKeys.None, "SubmitCommand") });
            // Lets the focus leave the calendar from the focused button; see OnNextControl.
            CommandBindingHelper.RegisterCommand(type, ControlNavigationCommands.NextControl, new ExecutedRoutedEventHandler(OnNextControl), new CanExecuteRoutedEventHandler(OnCanNextControl),
                Array.Empty<InputGesture>());
        }

        /// <summary>
        /// 表示を拡大します。
        /// </summary>
        private static void OnZoomInCommand(object target, ExecutedRoutedEventArgs e)
        {
            // Each command handler ignores targets that are not calendars, so the commands are
            // no-ops when routed to other elements.
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.ZoomIn();
            }
        }

        /// <summary>
        /// 表示を縮小します。
        /// </summary>
        private static void OnZoomOutCommand(object target, ExecutedRoutedEventArgs e)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.ZoomOut();
            }
        }

        /// <summary>
        /// 前の月/年/10年を表すビューへ移動します。
        /// </summary>
        private static void OnPreviousPageCommand(object target, ExecutedRoutedEventArgs e)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.MoveToPreviousPage();
            }
        }

        /// <summary>
        /// 次の月/年/10年を表すビューへ移動します。
        /// </summary>
        private static void OnNextPageCommand(object target, ExecutedRoutedEventArgs e)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.MoveToNextPage();
            }
        }

        /// <summary>
        /// 表示しているページの最初の日付へ移動します。
        /// </summary>
        private static void OnMoveToStartCommand(object target, ExecutedRoutedEventArgs e)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.MoveToFirstDate();
            }
        }

        /// <summary>
        /// 表示しているページの最後の日付へ移動します。
        /// </summary>
        private static void OnMoveToEndCommand(object target, ExecutedRoutedEventArgs e)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.MoveToLastDate();
            }
        }

        /// <summary>
        /// 今日の日を表すビューへ移動する。
        /// </summary>
        private static void OnMoveToTodayCommand(object target, ExecutedRoutedEventArgs e)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.MoveToToday();
            }
        }

        /// <summary>
        /// 日付の選択をクリアする。
        /// </summary>
        private static void OnClearCommand(object target, ExecutedRoutedEventArgs e)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.ClearSelection();
            }
        }

        /// <summary>
        /// 選択した日付を確定する。
        /// </summary>
        private static void OnSubmitCommand(object target, ExecutedRoutedEventArgs e)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null)
            {
                // Raises the submitted event with the current SelectedDate, which may be null if
                // nothing is selected.
                calendar.RaiseEvent(new SubmittedEventArgs(true, calendar.SelectedDate, calendar));
            }
        }

        private static void OnCanSubmitCommand(object target, CanExecuteRoutedEventArgs e)
        {
            // Most commands are only enabled on an enabled calendar; paging and today add range
            // checks.
            e.CanExecute = CanExecute(target);
        }

        private static void OnCanZoomInCommand(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(target);
        }

        private static void OnCanZoomOutCommand(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(target);
        }

        private static void OnCanPreviousPageCommand(object target, CanExecuteRoutedEventArgs e)
        {
            // Previous and next paging are disabled when one step in that direction would leave
            // the allowed date range.
            e.CanExecute = CanMoveTo(target, -1);
        }

        private static void OnCanNextPageCommand(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanMoveTo(target, 1);
        }

        private static void OnCanMoveToStartCommand(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(target);
        }

        private static void OnCanMoveToEndCommand(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(target);
        }

        /// <summary>
        /// 今日の日を表すビューへ移動できるかを調べる。
        /// </summary>
        private static void OnCanMoveToTodayCommand(object target, CanExecuteRoutedEventArgs e)
        {
            DateTime today = DateTime.Today;
            // Today must also pass ValidateDate against this calendar, so the command is disabled
            // when today lies outside the allowed dates.
            e.CanExecute = CanExecute(target) && CalendarDateHelper.ValidateDate(target as GcDropDownCalendar, ref today);
        }

        private static void OnCanClearCommand(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecute(target);
        }

        private static bool CanExecute(object target)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            // A disabled calendar or a non-calendar target disables the command.
            return calendar != null && calendar.IsEnabled;
        }

        /// <summary>
        /// 指定した量だけページを移動できるかどうかを調べる。
        /// </summary>
        private static bool CanMoveTo(object target, int offset)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null && offset != 0)
            {
                // Pages in the unit of the current display mode, mapped to a calendar level.
                CalendarLevel level = CalendarDateHelper.GetLevel(calendar.DisplayMode);
                DateTime date = CalendarDateHelper.AddOffset(calendar.DisplayedDate, level, offset);
                // ValidateDate may pull the date back inside the allowed range. For example, with
                // the last allowed page displayed, +1 is pulled back, the actual offset becomes 0,
                // and since 0 differs from 1 the command is disabled.
                CalendarDateHelper.ValidateDate(calendar, ref date);
                int first = calendar.GetFirstDayOfWeekValue();
                int actualOffset = CalendarDateHelper.GetOffset(date, calendar.DisplayedDate, level, first);
                return actualOffset == offset && calendar.IsEnabled;
            }
            // An offset of 0 or a non-calendar target always reports false.
            return false;
        }

        private static void OnNextControl(object target, ExecutedRoutedEventArgs e)
        {
            GcDropDownCalendar calendar = target as GcDropDownCalendar;
            if (calendar != null)
            {
                FrameworkElement element = null;

                // Starts from the button showing the focused date so the focus moves on to the
                // next control after the calendar, not to another button inside it.
                switch (calendar.DisplayMode)
                {
                    case CalendarMode.Month:
                        element = calendar.FindCurrentCalendarDayButton(calendar.FocusedDay);
                        break;
                    case CalendarMode.Year:
                    case CalendarMode.Decade:
                        element = calendar.FindCurrentCalendarButton(calendar.FocusedDay);
                        break;
                    default:
                        break;
                }

                // With no matching button, for example before the template exists, the calendar
                // itself is the starting point.
                if (element == null)
                {
                    element = calendar;
                }

                // The command counts as handled only if WPF actually moved the focus.
                e.Handled = element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            }
        }

        private static void OnCanNextControl(object target, CanExecuteRoutedEventArgs e)
        {
            if (target as GcDropDownCalendar != null)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = false;
            }
            // Marked handled in both branches, so the query never routes further up the tree.
            e.Handled = true;
        }
        #endregion

        #region handlers

        private static void OnCalendarItemStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // Item, header and number style changes are only forwarded to the items through
                // StyleChanged.
                calendar.OnStylePropertyChanged(e);
            }
        }

        private static void OnCalendarHeaderButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.OnStylePropertyChanged(e);
            }
        }

        private static void OnCalendarDayButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.OnStylePropertyChanged(e);

                // With a selector present, day button styles are merged from the base style and
                // the selector, so every day button has to be restyled.
                if (calendar.CalendarDayButtonStyleSelector != null)
                {
                    calendar.ApplyCalendarDayButtonStyles();
                }
            }
        }

        private static void OnCalendarButtonStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.OnStylePropertyChanged(e);
            }
        }

        private static void OnWeekTitleStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.OnStylePropertyChanged(e);

                // With a selector present, week titles get a merged style and must be restyled
                // whenever the base style changes.
                if (calendar.WeekTitleStyleSelector != null)
                {
                    calendar.ApplyWeekTitleStyles();
                }
            }
        }

        private static void OnWeekNumberStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.OnStylePropertyChanged(e);
            }
        }

        /// <summary>
        /// 年度の開始月を取得する。
        /// </summary>
        internal int GetFirstDayOfWeekValue()
        {
            // Returns the month a year begins in: 1 for a normal year, or for a fiscal year the
            // configured first month, with Month.Default meaning April. The value feeds the page
            // offset helpers.
            int index = 1;

            if (this.CalendarYear == CalendarYear.Fiscal)
            {
                index = (int)(this.FirstFiscalMonth == Month.Default ? Month.April : this.FirstFiscalMonth);
            }
            return index;
        }

        private void SetDisplayMode(CalendarMode value)
        {
            // An undefined mode, such as one step past either end of the enum, is ignored; this is
            // how ZoomIn and ZoomOut stop at the ends.
            if (EnumHelper.IsDefined(typeof(CalendarMode), value))
            {
                // The page for the new mode is computed before the mode changes: the focused day
                // moved back by its current row key. CurrentRowKey is still measured in the old
                // mode at this point.
                this.DisplayedDate = CalendarDateHelper.AddOffset(this.FocusedDay, value, -this.CurrentRowKey);
                // The assignment goes through CoerceDisplayMode and may be clamped to the
                // Start/End range; OnDisplayModeChanged then adjusts the page to the visible rows.
                this.DisplayMode = value;
            }
        }

        private static void OnAllowSelectionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // Dates that the new rule no longer allows may drop out of the selection when it
                // refreshes.
                calendar.Selection.Refresh();
            }
        }

        private static bool IsValidAllowSelection(object value)
        {
            // The validation callbacks reject values that are not defined members of their enum,
            // so an invalid cast integer throws on set.
            return EnumHelper.IsDefined(typeof(AllowSelection), value);
        }

        private static void OnMaxDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // A new maximum re-clamps FocusedDate and the selector's range before the items
                // redraw.
                calendar.OnCalendarLimitChanged();
            }
        }

        /// <summary>
        /// 最大日付が最小日付より前にならないようにする。
        /// </summary>
        private static object CoerceMaxDate(DependencyObject od, object newValue)
        {
            var calendar = od as GcDropDownCalendar;

            // The maximum may not fall below the current minimum; an earlier value is replaced by
            // MinDate.
            DateTime src = calendar.MinDate;

            // For example, with MinDate at noon of some day, a MaxDate of 9:00 that same day is
            // coerced up to noon.
            if ((DateTime)newValue < src)
            {
                return src;
            }
            else
            {
                return newValue;
            }
        }

        /// <summary>
        /// 最小使用可能日が変更されたときに発生する処理です。
        /// </summary>
        private static void OnMinDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // Re-coercing MaxDate first keeps Max at or after the new Min before the focus and
                // selector limits are recomputed.
                calendar.CoerceValue(MaxDateProperty);
                calendar.OnCalendarLimitChanged();
            }
        }

        /// <summary>
        /// 表示範囲の上限、下限が変更されたときに発生する処理です。
        /// </summary>
        private void OnCalendarLimitChanged()
        {
            // FocusedDate is re-clamped into the new limits first, which may in turn page the view
            // through OnFocusedDateChanged.
            this.CoerceValue(FocusedDateProperty);
            // The selector's range follows the limits so that drags and highlights cannot extend
            // past them.
            this.Selector.RangeEnd = this.MaxDate;
            this.Selector.RangeStart = this.MinDate;
            this.OnCalendarLimitChanged(EventArgs.Empty);
        }

        private static void OnEmptyRowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // EmptyRow and FirstDayOfWeek only change the layout, so they reuse the limit
                // event to make items redraw without re-clamping the focus.
                calendar.OnCalendarLimitChanged(EventArgs.Empty);
            }
        }

        private static bool IsValidEmptyRow(object value)
        {
            return EnumHelper.IsDefined(typeof(EmptyRow), value);
        }

        private static void OnFirstDayOfWeekChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.OnCalendarLimitChanged(EventArgs.Empty);
            }
        }

        private static bool IsValidFirstDayOfWeek(object value)
        {
            return EnumHelper.IsDefined(typeof(DayOfWeek), value);
        }

        private static void OnCalendarYearChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // Switching between normal and fiscal years moves page boundaries, so the focused
                // day may now fall on another page; the sync pages there before the items redraw.
                calendar.SyncFocusedDate(calendar.FocusedDay);
                calendar.OnCalendarLimitChanged(EventArgs.Empty);
            }
        }

        private static bool IsValidCalendarYear(object value)
        {
            return EnumHelper.IsDefined(typeof(CalendarYear), value);
        }

        private static void OnFirstFiscalMonthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // A new fiscal start month changes layout only; unlike CalendarYear, the focus is
                // not re-synced here.
                calendar.OnCalendarLimitChanged(EventArgs.Empty);
            }
        }

        private static bool IsValidFirstFiscalMonth(object value)
        {
            return EnumHelper.IsDefined(typeof(Month), value);
        }

        /// <summary>
        /// DisplayModeが変更されたときに発生する処理です。
        /// </summary>
        private static void OnDisplayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // The page is first fitted to the visible rows, then the items and listeners are
                // told about the new mode.
                calendar.AdjustDisplayedDate(calendar.FocusedDay);
                calendar.OnCalendarModeChanged(EventArgs.Empty);
                calendar.RaiseDisplayModeChanged(e);
            }
        }

        /// <summary>
        /// 表示されている行に収まるように表示日付を調整します。
        /// </summary>
        private void AdjustDisplayedDate(DateTime date)
        {
            // Snaps the page so that the given date falls on a visible row. If the date's row is
            // not visible, the next visible row at or after it is chosen, or the last one when
            // none is.
            int first = this.GetFirstDayOfWeekValue();
            int offset = CalendarDateHelper.GetOffset(date, this.DisplayedDate, this.DisplayMode, first);
            List<int> rows = this.VisibleRows;

            // With no visible rows yet, or with the row already visible, the page is left
            // unchanged.
            if (rows.Count > 0 && !rows.Contains(offset))
            {
                for (int i = 0; i < rows.Count; i++)
                {
                    // Relies on VisibleRows being sorted. For example, with rows [0, 2] an offset
                    // of 1 becomes 2, and an offset of -1 becomes 0.
                    if (offset <= rows[i])
                    {
                        offset = rows[i];
                        break;
                    }
                }

                // Past the last row the last one is used. For example, with rows [0, 1, 2] an
                // offset of 5 becomes 2.
                if (offset > rows[rows.Count - 1])
                {
                    offset = rows[rows.Count - 1];
                }
                // Writes the field directly, so this adjustment raises no Scrolled event and does
                // not move the focused day.
                this.m_pagingDate = CalendarDateHelper.AddOffset(date, this.DisplayMode, -offset);
            }
        }

        private static bool IsValidDisplayMode(object value)
        {
            return EnumHelper.IsDefined(typeof(CalendarMode), value);
        }

        private static object CoerceDisplayMode(DependencyObject d, object value)
        {
            var calendar = d as GcDropDownCalendar;
            var mode = (CalendarMode)value;

            if (calendar != null)
            {
                // Clamps the mode into StartDisplayMode..EndDisplayMode. For example, with
                // Start=Month and End=Year, a requested Decade becomes Year.
                if (mode < calendar.StartDisplayMode)
                {
                    return calendar.StartDisplayMode;
                }
                else if (mode > calendar.EndDisplayMode)
                {
                    return calendar.EndDisplayMode;
                }
            }
            return mode;
        }

        /// <summary>
        /// StartDisplayModeが変更されたときに発生する処理
        /// </summary>
        private static void OnStartDisplayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // End is re-coerced first so that it is not below the new Start, then DisplayMode
                // is clamped against both limits.
                calendar.CoerceValue(EndDisplayModeProperty);
                calendar.CoerceValue(DisplayModeProperty);
                // A limit change in the middle of a drag ends the drag so that capture is
                // released.
                calendar.ResetMouseCapture();
            }
        }

        /// <summary>
        /// マウスキャプチャ状態をリセットする
        /// </summary>
        private void ResetMouseCapture()
        {
            if (this.m_downDayButton || this.m_downCalendarButton)
            {
                this.ReleaseDragState();
            }
        }

        private static object CoerceStartDisplayMode(DependencyObject d, object value)
        {
            // No restriction is applied to StartDisplayMode itself; End and DisplayMode are
            // coerced around it instead.
            return value;
        }

        private static bool IsValidStartDisplayMode(object value)
        {
            return EnumHelper.IsDefined(typeof(CalendarMode), value);
        }

        /// <summary>
        /// EndDisplayModeが変更されたときに発生する処理
        /// </summary>
        private static void OnEndDisplayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.CoerceValue(DisplayModeProperty);
                calendar.ResetMouseCapture();
            }
        }

        /// <summary>
        /// EndDisplayModeがStartDisplayModeより前にならないようにする。
        /// </summary>
        private static object CoerceEndDisplayMode(DependencyObject d, object value)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                var startDisplayMode = calendar.StartDisplayMode;

                // An End below Start is raised to Start, so the allowed mode range is never empty.
                if ((CalendarMode)value < startDisplayMode)
                {
                    return startDisplayMode;
                }
            }
            return value;
        }

        private static bool IsValidEndDisplayMode(object value)
        {
            return EnumHelper.IsDefined(typeof(CalendarMode), value);
        }

        /// <summary>
        /// SelectionModeが変更されたときに発生する処理
        /// </summary>
        private static void OnSelectionModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // The selector is told of the new mode; the current Selection itself is not
                // changed here.
                calendar.Selector.SelectionMode = (CalendarSelectionMode)e.NewValue;
            }
        }

        private static bool IsValidCalendarSelectionMode(object value)
        {
            return EnumHelper.IsDefined(typeof(CalendarSelectionMode), value);
        }

        /// <summary>
        /// SelectedDateが変更されたときに発生する処理
        /// </summary>
        private static void OnSelectedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.VerifyState();
                // Any mode accepts clearing to null, while a non-null value in None mode raises
                // InvalidOperationException.
                if (calendar.SelectionMode != CalendarSelectionMode.None || e.NewValue == null)
                {
                    // When Selection is already changing, the change came from the selection
                    // itself, so it is not written back.
                    if (!calendar.Selection.IsChanging)
                    {
                        DateTime? newValue = (DateTime?)e.NewValue;

                        try
                        {
                            calendar.Selection.BeginChange();

                            // The selection is replaced by the single new date, or left empty for
                            // null, in one change bracket; failure cancels it and rethrows.
                            calendar.Selection.Clear();

                            if (newValue.HasValue)
                            {
                                // Only the date part is stored, so the time of day in SelectedDate
                                // does not affect the selection.
                                calendar.Selection.Add(newValue.Value.Date);
                            }
                        }
                        catch
                        {
                            calendar.Selection.CancelChange();
                            throw;
                        }
                        calendar.Selection.EndChange();
                    }
                }
                else
                {
                    throw new InvalidOperationException(SR.GetString("InvalidOperationException.GcDropDownCalendar.OnSelectedDateChanged"));
                }
            }
        }

        internal bool IsSelectableDate(DateTime date)
        {
            // Blackout dates are never selectable, whatever AllowSelection says.
            if (this.IsBlackoutDate(date))
            {
                return false;
            }
            // AnyDay allows every other date; Workday and Holiday use IsWorkday and IsHoliday,
            // which come from the holiday settings. Any other value allows nothing.
            switch (this.AllowSelection)
            {
                case AllowSelection.AnyDay:
                    return true;
                case AllowSelection.Workday:
                    return this.IsWorkday(date);
                case AllowSelection.Holiday:
                    return this.IsHoliday(date);
                default:
                    return false;
            }
        }

        private static object CoerceSelectedDateValue(DependencyObject dependencyObject, object value)
        {
            GcDropDownCalendar calendar = dependencyObject as GcDropDownCalendar;
            if (calendar != null)
            {
                global::System.Nullable<DateTime> nullable;
                // Before initialization completes, the incoming value, or its binding if one is
                // set, is stored for EndInit, and the property keeps its value from the current
                // selection.
                if (!calendar.IsInitialized && calendar.IsBindingInitializing)
                {
                    BindingExpression bindingExpression = calendar.GetBindingExpression(SelectedDateProperty);
                    if (bindingExpression != null)
                    {
                        calendar.StorePendingBinding(SelectedDateProperty, bindingExpression.ParentBindingBase);
                    }
                    else
                    {
                        calendar.StorePendingBinding(SelectedDateProperty, value);
                    }
                    return calendar.SelectedDateOrNull;
                }
                nullable = (DateTime?)value;
                // Non-null values are only accepted outside None mode; null, or any value in None
                // mode, coerces to null.
                if (nullable.HasValue && calendar.SelectionMode != CalendarSelectionMode.None)
                {
                    DateTime date = nullable.Value.Date;
                    // A date outside the allowed range or not selectable leaves the property at
                    // the current selection's first date, or null if nothing is selected.
                    if (CalendarDateHelper.ValidateDate(calendar, ref date) && calendar.IsSelectableDate(date))
                    {
                        // The accepted value is returned as given, time of day included; only the
                        // selection stores the date part.
                        return nullable;
                    }
                    return calendar.SelectedDateOrNull;
                }
            }
            return null;
        }

        /// <summary>
        /// FocusedDateが変更されたときに発生する処理
        /// </summary>
        private static void OnFocusedDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // Paging works on the date part, while the event arguments keep the full values.
                DateTime date = ((DateTime)e.NewValue).Date;

                // During a drag the page does not follow the focus, so the grid under the mouse
                // stays put; the drag-end handlers call SyncFocusedDate afterwards.
                if (!calendar.IsDragging)
                {
                    calendar.SyncFocusedDate(date);
                }
                // Keeps the selector's current date in step before items and listeners are
                // notified.
                calendar.Selector.CurrentDate = calendar.FocusedDay;
                calendar.OnFocusedDayChanged(EventArgs.Empty);
                calendar.RaiseFocusedDateChanged(e);
            }
        }

        private static object CoerceFocusedDate(DependencyObject dependencyObject, object value)
        {
            var calendar = dependencyObject as GcDropDownCalendar;
            var date = (DateTime)value;
            if (calendar != null)
            {
                // Clamps into MinDate..MaxDate using the full DateTime, time of day included. For
                // example, a value one minute past MaxDate becomes MaxDate.
                if (date < calendar.MinDate)
                {
                    return calendar.MinDate;
                }

                if (date > calendar.MaxDate)
                {
                    return calendar.MaxDate;
                }
            }
            return date;
        }

        /// <summary>
        /// 指定した日付が表示ページ外の場合に、表示日付を更新する。
        /// </summary>
        internal void SyncFocusedDate(DateTime date)
        {
            // Pages to the date only when it lies off the displayed page. A date already on that
            // page leaves DisplayedDate alone and raises no events.
            int first = this.GetFirstDayOfWeekValue();
            int offset = CalendarDateHelper.GetOffset(date, this.DisplayedDate, this.DisplayMode, first);

            if (offset != 0)
            {
                this.DisplayedDate = date;
            }
        }

        private static void OnYearFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // All three format changes raise the same FormatChanged event so items redraw
                // their text.
                calendar.OnFormatChanged();
            }
        }

        private static void OnMonthFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.OnFormatChanged();
            }
        }

        private static void OnYearMonthFormatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.OnFormatChanged();
            }
        }

        internal DayType GetTypeOfDay(DateTime date)
        {
            IHoliday holiday;
            // Convenience overload for callers that need neither the matching setting nor the
            // holiday.
            HolidaySetting setting = null;
            return GetTypeOfDay(date, ref setting, out holiday);
        }

        internal DayType GetTypeOfDay(DateTime date, ref HolidaySetting setting, out IHoliday holiday)
        {
            // holiday is always assigned; setting is only overwritten when a setting matches, so
            // the caller's value survives otherwise.
            holiday = null;

            // Without holiday settings every date counts as a normal day.
            if (this.HolidaySetting == null)
            {
                return DayType.Normal;
            }

            DayType result = DayType.Normal;
            IHoliday currentHoliday = null;

            HolidaySettingCollection holidaySettings = null;
            // A group contributes its children, and a single setting is wrapped in a one-element
            // collection. Other HolidaySettingBase types yield no settings, and every date counts
            // as Normal.
            var holidaySettingGroup = this.HolidaySetting as HolidayGroup;
            if (holidaySettingGroup != null)
            {
                holidaySettings = holidaySettingGroup.Children;
            }
            else
            {
                var holidaySetting = this.HolidaySetting as HolidaySetting;
                if (holidaySetting != null)
                {
                    holidaySettings = new HolidaySettingCollection(new HolidaySetting[] { holidaySetting });
                }
            }

            if (holidaySettings != null)
            {
                // Walks the settings from last to first, so later settings take precedence over
                // earlier ones.
                for (int i = holidaySettings.Count - 1; i >= 0; i--)
                {
                    // Null entries and inactive settings, those whose IsActive the context menu
                    // unchecks, are skipped.
                    if (holidaySettings[i] != null && holidaySettings[i].IsActive)
                    {
                        DayType typeOfDay;

                        if (holidaySettings[i].Holidays == null)
                        {
                            typeOfDay = DayType.Normal;
                        }
                        else
                        {
                            typeOfDay = holidaySettings[i].Holidays.GetTypeOfDay(date, out currentHoliday);
                        }

                        // A setting decides the day when it reports any of these five types.
                        // Because the loop breaks on the first match, result is still Normal
                        // whenever this test runs, so a weekly holiday also ends the search.
                        if (typeOfDay == DayType.OverriddenHoliday ||
                            typeOfDay == DayType.Holiday ||
                            typeOfDay == DayType.ForcedWorkday ||
                            typeOfDay == DayType.ForcedHoliday ||
                            (typeOfDay == DayType.WeeklyHoliday && result == DayType.Normal))
                        {
                            result = typeOfDay;

                            setting = holidaySettings[i];
                            holiday = currentHoliday;
                            // Only the first matching setting from the end is reported, together
                            // with its holiday; a Normal from every setting leaves result as
                            // Normal.
                            break;
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// HolidaySettingプロパティが変更された際にこのメソッドが呼ばれます。
        /// </summary>
        private static void OnHolidaySettingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                calendar.OnHolidaySettingChanged(e);
            }
        }

        private void OnHolidaySettingChanged(DependencyPropertyChangedEventArgs e)
        {
            HolidaySettingBase oldSetting = e.OldValue as HolidaySettingBase;
            if (oldSetting != null)
            {
                // Handlers are detached from the old setting, so a setting that is swapped out no
                // longer refreshes this calendar.
                oldSetting.PropertyChanged -= new PropertyChangedEventHandler(OnHolidaySettingPropertyChanged);
                var hs = oldSetting as HolidaySetting;
                if (hs != null)
                {
                    // A single setting reports changes to its holiday list, and a group reports
                    // changes to its settings and to which settings are enabled; each kind is
                    // subscribed to match.
                    hs.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnHolidaysChanged);
                }
                var hg = oldSetting as HolidayGroup;
                if (hg != null)
                {
                    hg.HolidaySettingCollectionChanged -= new NotifyCollectionChangedEventHandler(OnHolidaySettingCollectionChanged);
                    hg.EnabledHolidaySettingCollectionChanged -= new NotifyCollectionChangedEventHandler(OnEnabledHolidaySettingCollectionChanged);
                }
            }

            HolidaySettingBase newSetting = e.NewValue as HolidaySettingBase;
            if (newSetting != null)
            {
                newSetting.PropertyChanged += new PropertyChangedEventHandler(OnHolidaySettingPropertyChanged);
                var hs = newSetting as HolidaySetting;
                if (hs != null)
                {
                    hs.CollectionChanged += new NotifyCollectionChangedEventHandler(OnHolidaysChanged);
                }
                var hg = newSetting as HolidayGroup;
                if (hg != null)
                {
                    hg.HolidaySettingCollectionChanged += new NotifyCollectionChangedEventHandler(OnHolidaySettingCollectionChanged);
                    hg.EnabledHolidaySettingCollectionChanged += new NotifyCollectionChangedEventHandler(OnEnabledHolidaySettingCollectionChanged);
                }
            }

            // One refresh runs for the swap itself, whatever type the old and new values have.
            this.OnHolidaySettingChanged();
        }

        private void OnHolidaySettingChanged()
        {
            // The selection is refreshed before items are told, so dates that are no longer
            // allowed drop out before the repaint.
            this.Selection.Refresh();
            this.OnHolidaySettingChanged(EventArgs.Empty);
        }

        private void OnHolidaySettingPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Property, collection and enabled-state changes inside the setting all lead to the
            // same full refresh.
            this.OnHolidaySettingChanged();
        }

        private void OnEnabledHolidaySettingCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnHolidaySettingChanged();
        }

        private void OnHolidaySettingCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnHolidaySettingChanged();
        }

        private void OnHolidaysChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            this.OnHolidaySettingChanged();
        }

        /// <summary>
        /// カレンダーアイテムが追加された際に発生します。
        /// ハンドラにイベントを登録します。
        /// </summary>
        private void OnCalendarItemAdded(CalendarItem item)
        {
            if (item != null)
            {
                // Gives the item a back reference to this calendar; OnCalendarItemRemoved clears
                // it.
                item.Calendar = this;

                // These ten subscriptions must stay matched with the unsubscriptions in
                // OnCalendarItemRemoved, or removed items keep receiving calendar events.
                this.CalendarLimitChanged += item.OnCalendarDisplayChanged;
                this.HolidaySettingChanged += item.OnHolidaysChanged;
                this.FocusedDayChanged += item.OnFocusedDateChanged;
                this.DisplayedDateChanged += item.OnCalendarLayoutChanged;
                this.CalendarModeChanged += item.OnCalendarVisualChanged;
                this.SelectedDaysChanged += item.OnCalendarSelectedDaysChanged;
                this.HighlightDatesRefreshed += item.OnCalendarHighlightChanged;
                this.FormatChanged += item.OnDisplayRefreshRequested;
                this.StyleChanged += item.OnStylePropertyChanged;
                this.BlackoutDatesRefreshed += item.OnBlackoutDaysRefreshed;
            }
        }

        /// <summary>
        /// カレンダーアイテムが削除された際に発生します。
        /// ハンドラのイベントを登録解除します。
        /// </summary>
        private void OnCalendarItemRemoved(CalendarItem item)
        {
            if (item != null)
            {
                // Detaches the item from every calendar event it was subscribed to on add.
                item.Calendar = null;

                this.CalendarLimitChanged -= item.OnCalendarDisplayChanged;
                this.HolidaySettingChanged -= item.OnHolidaysChanged;
                this.FocusedDayChanged -= item.OnFocusedDateChanged;
                this.DisplayedDateChanged -= item.OnCalendarLayoutChanged;
                this.CalendarModeChanged -= item.OnCalendarVisualChanged;
                this.SelectedDaysChanged -= item.OnCalendarSelectedDaysChanged;
                this.HighlightDatesRefreshed -= item.OnCalendarHighlightChanged;
                this.FormatChanged -= item.OnDisplayRefreshRequested;
                this.StyleChanged -= item.OnStylePropertyChanged;
                this.BlackoutDatesRefreshed -= item.OnBlackoutDaysRefreshed;
            }
        }
        #endregion

        #region メソッド

        /// <summary>
        /// 表示モードを一段階詳細にします。
        /// </summary>
        public void ZoomIn()
        {
            // Steps one enum value down toward finer views. SetDisplayMode ignores undefined
            // values, and CoerceDisplayMode keeps the result within the Start/End modes.
            SetDisplayMode(DisplayMode - 1);
        }

        /// <summary>
        /// 表示モードを一段階粗くします。
        /// </summary>
        public void ZoomOut()
        {
            // Steps one enum value up toward coarser views, with the same bounds as ZoomIn.
            SetDisplayMode(DisplayMode + 1);
        }

        /// <summary>
        /// <paramref name="offset"/> の値に応じて、<see cref="DisplayMode"/> の単位で表示するページを移動します。
        /// </summary>
        /// <param name="offset">現在の表示から移動するページ数</param>
        public void Scroll(int offset)
        {
            // Moves the page by offset units of the current mode. ValidateDate can pull the result
            // back inside the allowed range, so at an edge the page may move less than requested
            // or not at all.
            DateTime pagingDate = CalendarDateHelper.AddOffset(this.DisplayedDate, DisplayMode, offset);
            CalendarDateHelper.ValidateDate(this, ref pagingDate);
            // Going through the DisplayedDate setter raises Scrolled and moves the focused day
            // onto the new page.
            this.DisplayedDate = pagingDate;
        }

        /// <summary>
        /// 前のページを表示する
        /// </summary>
        internal void MoveToPreviousPage()
        {
            // One page back; OnCanPreviousPageCommand reports whether this step can actually
            // happen.
            Scroll(-1);
        }

        /// <summary>
        /// 次のページを表示する
        /// </summary>
        internal void MoveToNextPage()
        {
            Scroll(1);
        }

        /// <summary>
        /// 表示しているページの最初の日付にフォーカスを移動する
        /// </summary>
        internal void MoveToFirstDate()
        {
            List<CalendarItem> items = null;
            // Uses the first item stored under the focused row; without template parts nothing
            // happens.
            if (this.CalendarItems.TryGetValue(this.CurrentRowKey, out items) && items != null && items.Count > 0)
            {
                HeaderInfo headerInfo = items[0].HeaderInfo;
                if (headerInfo != null)
                {
                    // The header's start date becomes the focus, and the coercion keeps it within
                    // MinDate.
                    FocusedDate = headerInfo.StartDate;
                }
            }
        }

        /// <summary>
        /// 表示しているページの最後の日付にフォーカスを移動する
        /// </summary>
        internal void MoveToLastDate()
        {
            List<CalendarItem> items = null;
            if (this.CalendarItems.TryGetValue(this.CurrentRowKey, out items) && items != null && items.Count > 0)
            {
                HeaderInfo headerInfo = items[0].HeaderInfo;
                if (headerInfo != null)
                {
                    // The header's end date becomes the focus, and the coercion keeps it within
                    // MaxDate.
                    FocusedDate = headerInfo.EndDate;
                }
            }
        }

        /// <summary>
        /// 今日の日付けを指定する
        /// </summary>
        internal void MoveToToday()
        {
            // Compares date parts, so today counts as allowed even if MaxDate is earlier in the
            // day; outside the limits the call does nothing.
            if (MaxDate.Date >= DateTime.Today && DateTime.Today >= MinDate.Date)
            {
                FocusedDate = DateTime.Today;

                if (this.SelectionMode != CalendarSelectionMode.None)
                {
                    // Selecting today still passes through CoerceSelectedDateValue, which keeps
                    // the old selection if today is a blackout date or otherwise not selectable.
                    SelectedDate = FocusedDate;
                }
            }
        }

        /// <summary>
        /// カレンダーから日付項目を取得します。
        /// </summary>
        public DateTime[] GetDatesInView(PickDayType type)
        {
            // An undefined PickDayType raises InvalidEnumArgumentException before any lookup.
            if (!EnumHelper.IsDefined(typeof(PickDayType), type))
            {
                throw new System.ComponentModel.InvalidEnumArgumentException("type", (int)type, typeof(PickDayType));
            }

            // Returns null until the template has provided at least one item; otherwise the first
            // item under CalendarItems[0] supplies the dates.
            if (this.CalendarItems.Count > 0 &&
                this.CalendarItems[0].Count > 0)
            {
                return this.CalendarItems[0][0].GetPickedDays(type);
            }
            return null;
        }

        /// <summary>
        /// カレンダーから日付項目を取得します。
        /// </summary>
        public DateTime[] GetDatesInView()
        {
            return GetDatesInView(PickDayType.NormalDay);
        }

        internal override void OnRestructureTemplate()
        {
            // Rebuilds the item index after the template is replaced: old items are detached, new
            // ones are found in the visual tree and attached.
            base.OnRestructureTemplate();

            List<CalendarItem> items = null;
            foreach (int row in this.VisibleRows)
            {
                if (this.CalendarItems.TryGetValue(row, out items))
                {
                    // Old items lose their event subscriptions and the Style this calendar set on
                    // them.
                    foreach (var item in items)
                    {
                        this.OnCalendarItemRemoved(item);
                        item.ClearValue(FrameworkElement.StyleProperty);
                    }
                }
            }
            // Both indexes are emptied before the new items are added, so no stale row or item
            // survives.
            this.VisibleRows.Clear();
            this.CalendarItems.Clear();

            List<CalendarItem> pageItems = VisualTreeUtilities.FindDescendants<CalendarItem>(this);
            if (pageItems != null && pageItems.Count > 0)
            {
                foreach (var item in pageItems)
                {
                    // Each item's Index serves both as its visible row and as its key in
                    // CalendarItems.
                    this.AddVisibleRow(item.Index);
                    this.CalendarItems.AddItem(item.Index, item);
                    this.OnCalendarItemAdded(item);
                    // Applies CalendarItemStyle to the new item last, after it has been attached.
                    this.SetCalendarItem(item);
                }
            }
        }

        private void SetCalendarItem(CalendarItem calendarItem)
        {
            var localValue = ReadLocalValue(CalendarItemStyleProperty);
            // Reads the effective style, whether local, from a style or inherited, separately from
            // the local value.
            Style calendarItemStyle = GetValue(CalendarItemStyleProperty) as Style;

            // A non-null style is pushed to the item. An explicitly set null clears the item's
            // style, and a style that was never set leaves the item unchanged.
            if (calendarItemStyle != null)
            {
                calendarItem.SetValue(FrameworkElement.StyleProperty, calendarItemStyle);
            }
            else if (localValue != DependencyProperty.UnsetValue)
            {
                calendarItem.ClearValue(FrameworkElement.StyleProperty);
            }
        }

        internal void AddVisibleRow(int row)
        {
            this.VisibleRows.Add(row);
            // Sorting after each insert keeps the ascending order that AdjustDisplayedDate relies
            // on.
            this.VisibleRows.Sort();
            // A new visible row can change which page shows the focused day, so the page is
            // resynced.
            this.SyncFocusedDate(this.FocusedDay);
        }

        internal void RemoveVisibleRow(int row)
        {
            // The list is left sorted, and the page is resynced against the remaining rows.
            this.VisibleRows.Remove(row);
            this.SyncFocusedDate(this.FocusedDay);
        }

        /// <summary>
        /// 選択をクリアする。
        /// </summary>
        private void ClearSelection()
        {
            // Empties the selection inside a change bracket; failure cancels and rethrows, and
            // EndChange runs only on success.
            this.Selection.BeginChange();
            try
            {
                this.Selection.Clear();
            }
            catch
            {
                this.Selection.CancelChange();
                throw;
            }
            this.Selection.EndChange();
        }

        /// <summary>
        /// 選択状態を SelectedDate と SelectedDates に反映する。
        /// </summary>
        internal void SyncSelectedDateValue()
        {
            // Pushes the selection's first date into SelectedDate when it differs by date, or when
            // only one side is null. Same-day values with different times are left alone.
            if (SelectedDate.HasValue && this.SelectedDateOrNull.HasValue)
            {
                if (SelectedDate.Value.Date != this.SelectedDateOrNull.Value.Date)
                {
                    // SetValue goes through CoerceSelectedDateValue, and OnSelectedDateChanged
                    // ignores it while Selection is changing.
                    this.SetValue(SelectedDateProperty, this.SelectedDateOrNull);
                }
            }
            else if (SelectedDate.HasValue != this.SelectedDateOrNull.HasValue)
            {
                this.SetValue(SelectedDateProperty, this.SelectedDateOrNull);
            }
            // SelectedDates is refilled every time, even when SelectedDate did not change.
            this.UpdateSelectedDates();
        }

        private void UpdateSelectedDates()
        {
            // Replaces the contents of the public collection with the ranges currently in
            // Selection.
            this.SelectedDates.ReplaceDates(this.Selection);
        }

        private void OnBlackoutDatesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            this.RefreshBlackoutDates();
        }

        internal void RefreshBlackoutDates()
        {
            // The selection drops dates that are now blacked out before the items repaint.
            this.Selection.Refresh();
            this.OnBlackoutDatesRefreshed(EventArgs.Empty);
        }

        /// <summary>
        /// マウスによる選択状態を解除する。
        /// </summary>
        private void ReleaseDragState()
        {
            // Clears both drag flags, drops the selector's temporary highlights and releases
            // capture if this calendar holds it.
            m_downDayButton = false;
            m_downCalendarButton = false;
            this.Selector.ResetHighlights();
            if (this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }
        }

        internal bool QueryIsSelected(DateTime date)
        {
            // Selection queries are delegated to the selector, which tracks committed selection
            // and drag highlights.
            return this.Selector.IsDateSelected(date);
        }

        internal bool IsRangeSelected(DateTime start, DateTime end)
        {
            return this.Selector.IsRangeSelected(start, end);
        }

        internal bool IsBlackoutDate(DateTime date)
        {
            // The blackout collection is created on this first call if it does not exist yet.
            return this.BlackoutDates.Contains(date);
        }

        internal bool IsWorkday(DateTime date)
        {
            // Any day that is not a holiday counts as a workday, ForcedWorkday included.
            return !IsHoliday(date);
        }

        internal bool IsHoliday(DateTime date)
        {
            // Holiday, ForcedHoliday, OverriddenHoliday and WeeklyHoliday count as holidays.
            // Normal, ForcedWorkday and any other value do not.
            switch (GetTypeOfDay(date))
            {
                case DayType.Normal: return false;
                case DayType.Holiday:
                case DayType.ForcedHoliday:
                case DayType.OverriddenHoliday:
                case DayType.WeeklyHoliday: return true;
                case DayType.ForcedWorkday:
                default:
                    return false;
            }
        }

        internal bool ContainsDateInRanges(DateTime date)
        {
            return this.Selector.ContainsDateInRanges(date);
        }

        internal bool ContainsRangeInRanges(DateTime start, DateTime end)
        {
            return this.Selector.ContainsRangeInRanges(start, end);
        }

        internal override void ChangeVisualState(bool useTransitions)
        {
            // Switches between the Disabled and Normal states declared on the class, then lets the
            // base class update its own states.
            if (!IsEnabled)
            {
                VisualStateManager.GoToState(this, "Disabled", useTransitions);
            }
            else
            {
                VisualStateManager.GoToState(this, "Normal", useTransitions);
            }
            base.ChangeVisualState(useTransitions);
        }
        #endregion

        #region キー操作

        private void GcDropDownCalendar_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    // IsAtStartMode is read before processing, because KeyDownDisplayProcess may
                    // zoom in. An Enter that zooms down to the start mode therefore does not also
                    // submit.
                    m_submitOnEnter = this.IsAtStartMode;
                    this.KeyDownDisplayProcess(e);
                    // Only a plain Enter submits; with modifiers the key only selects or zooms.
                    if (m_submitOnEnter && Keyboard.Modifiers == ModifierKeys.None)
                    {
                        ((RoutedCommand)DropDownWindow.SubmitCommand).Execute(null, this);
                        e.Handled = true;
                    }
                    break;
                case Key.Space:
                    this.KeyDownDisplayProcess(e);
                    break;
            }
        }

        /// <summary>
        /// Enter、Spaceキー押下時に、日付ボタンまたは年月ボタンの選択、拡大を行います。
        /// </summary>
        private void KeyDownDisplayProcess(System.Windows.Input.KeyEventArgs e)
        {
            // Handles Enter/Space on a view button: it moves the focus to that button, then either
            // zooms in or selects the button's date or range.
            int offsetValue = 0;
            CalendarButton calendarButton = e.OriginalSource as CalendarButton;
            Nullable<DateRange> range = null;

            //対象がCalendarButtonか判定します。
            if (calendarButton != null)
            {
                CalendarButton currentCalendarButton = FindCurrentCalendarButton(this.FocusedDay);
                if (currentCalendarButton != null)
                {
                    // The difference in button index from the focused date's button converts the
                    // pressed button into a step count for the focused day.
                    offsetValue = calendarButton.Index - currentCalendarButton.Index;
                }
                CalendarInfo calendarInfo = calendarButton.CalendarInfo;
                if (calendarInfo != null)
                {
                    // A year or decade button covers a range from StartDate to EndDate.
                    range = new Nullable<DateRange>(new DateRange(calendarButton.CalendarInfo.StartDate, calendarButton.CalendarInfo.EndDate));
                }
            }
            else
            {
                CalendarDayButton calendarDayButton = e.OriginalSource as CalendarDayButton;
                //対象がCalendarDayButtonか判定します。
                if (calendarDayButton != null)
                {
                    CalendarDayButton currentCalendarDayButton = this.FindCurrentCalendarDayButton(this.FocusedDay);
                    if (currentCalendarDayButton != null)
                    {
                        offsetValue = calendarDayButton.Index - currentCalendarDayButton.Index;
                    }
                    DayInfo dayInfo = calendarDayButton.DayInfo;
                    if (dayInfo != null)
                    {
                        // A day button covers a one-day range.
                        range = new Nullable<DateRange>(new DateRange(dayInfo.Date, dayInfo.Date));
                    }
                }
            }
            if (range.HasValue)
            {
                if (offsetValue != 0)
                {
                    DateTime focusedDate = new DateTime();
                    // Each mode passes its own level, so one index step moves FocusedDay by one
                    // button of the current view.
                    switch (this.DisplayMode)
                    {
                        case CalendarMode.Decade:
                            focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Upper, offsetValue);
                            break;
                        case CalendarMode.Year:
                            focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Lower, offsetValue);
                            break;
                        case CalendarMode.Month:
                            focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Hidden, offsetValue);
                            break;
                    }

                    this.FocusedDate = focusedDate;
                }
                // Zooming in takes precedence. Selection only happens at the finest allowed mode
                // and never in None mode.
                if (this.CanZoomIn)
                {
                    ZoomIn();
                }
                else if (this.SelectionMode != CalendarSelectionMode.None)
                {
                    this.Selection.BeginChange();
                    try
                    {
                        this.Selection.Clear();
                        // SingleDate keeps only the range start; the other modes select the whole
                        // period.
                        if (this.SelectionMode == CalendarSelectionMode.SingleDate)
                        {
                            this.Selection.Add(range.Value.Start);
                        }
                        else
                            this.Selection.AddPeriod(range.Value.Start, range.Value.End);
                    }
                    catch
                    {
                        this.Selection.CancelChange();
                        throw;
                    }
                    this.Selection.EndChange();
                }
                // The key is only consumed when a view button was the source; keys from elsewhere
                // keep routing.
                e.Handled = true;
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The navigation keys are handled before the base class sees them.
            this.KeyDownProcess(e);
            base.OnKeyDown(e);
        }

        /// <summary>
        /// ページ移動、フォーカス移動のキー操作を処理します。
        /// </summary>
        private void KeyDownProcess(System.Windows.Input.KeyEventArgs e)
        {
            bool isHandled = false;
            switch (e.Key)
            {
                case Key.PageDown:
                    // While the mouse is captured by a drag, navigation keys do nothing, but they
                    // are still marked handled so they do not move focus elsewhere.
                    if (!this.IsMouseCaptureWithin)
                    {
                        ProcessPageDown();
                    }
                    isHandled = true;
                    break;
                case Key.PageUp:
                    if (!this.IsMouseCaptureWithin)
                    {
                        ProcessPageUp();
                    }
                    isHandled = true;
                    break;
                case Key.Home:
                    if (!this.IsMouseCaptureWithin)
                    {
                        ProcessHome();
                    }
                    isHandled = true;
                    break;
                case Key.End:
                    if (!this.IsMouseCaptureWithin)
                    {
                        ProcessEnd();
                    }
                    isHandled = true;
                    break;
                case Key.Left:
                case Key.Up:
                case Key.Right:
                case Key.Down:
                    if (!this.IsMouseCaptureWithin)
                    {
                        ProcessArrowKey(e);
                    }
                    isHandled = true;
                    break;
            }
            if (isHandled)
            {
                e.Handled = true;
            }
        }

        private void ProcessEnd()
        {
            // End focuses the last date of the page; at the start mode the selection follows the
            // focus.
            this.MoveToLastDate();
            if (this.IsAtStartMode)
            {
                // The selector selects the focused day in the current mode, so keyboard movement
                // also moves the selection.
                this.Selector.SelectDate(this.DisplayMode, this.FocusedDay);
            }
        }

        private void ProcessHome()
        {
            // Home focuses the first date of the page; at the start mode the selection follows the
            // focus.
            this.MoveToFirstDate();
            if (this.IsAtStartMode)
            {
                this.Selector.SelectDate(this.DisplayMode, this.FocusedDay);
            }
        }

        private void ProcessPageUp()
        {
            // PageUp pages back and the focus follows to the new page, so the selection moves with
            // it at the start mode.
            this.MoveToPreviousPage();
            if (this.IsAtStartMode)
            {
                this.Selector.SelectDate(this.DisplayMode, this.FocusedDay);
            }
        }

        private void ProcessPageDown()
        {
            // PageDown pages forward; focus and selection follow as with PageUp.
            this.MoveToNextPage();
            if (this.IsAtStartMode)
            {
                this.Selector.SelectDate(this.DisplayMode, this.FocusedDay);
            }
        }

        private void ProcessArrowKey(KeyEventArgs e)
        {
            int offsetValue = 0;
            // The step comes from the grid of the CalendarItem that contains the focused button.
            DependencyObject dependencyObject = e.OriginalSource as DependencyObject;

            if (dependencyObject != null)
            {
                CalendarItem ancestorElement = VisualTreeUtilities.FindAncestor<CalendarItem>(dependencyObject);
                if (ancestorElement != null)
                {
                    // Month mode reads the month grid; the other modes, or a missing month grid,
                    // fall back to the year grid.
                    if (this.DisplayMode == CalendarMode.Month && ancestorElement.MonthViewGrid != null)
                    {
                        // The helper turns the arrow key into an index step on that grid.
                        offsetValue = GridLayoutHelper.GetOffsetForKey(ancestorElement.MonthViewGrid, e.Key);
                    }
                    else if (ancestorElement.YearViewGrid != null)
                    {
                        offsetValue = GridLayoutHelper.GetOffsetForKey(ancestorElement.YearViewGrid, e.Key);
                    }
                }
            }

            // With no source grid the step stays 0, and FocusedDate is reassigned to the same day.
            DateTime focusedDate = new DateTime();

            switch (this.DisplayMode)
            {
                case CalendarMode.Decade:
                    focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Upper, offsetValue);
                    break;
                case CalendarMode.Year:
                    focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Lower, offsetValue);
                    break;
                case CalendarMode.Month:
                    focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Hidden, offsetValue);
                    break;
            }

            // The coercion keeps the target inside MinDate..MaxDate, and OnFocusedDateChanged
            // pages the view when the target leaves the page.
            this.FocusedDate = focusedDate;

            if (this.IsAtStartMode)
            {
                this.Selector.SelectDate(this.DisplayMode, this.FocusedDay);
            }
        }

        internal CalendarDayButton FindCurrentCalendarDayButton(DateTime date)
        {
            List<CalendarItem> items = null;
            // Looks only at the first item of row 0; without template parts the result is null.
            if (this.CalendarItems.TryGetValue(0, out items) && items != null && items.Count > 0)
            {
                // Asks the item for the day button of the date, passing 0 as the second argument.
                return items[0].FindDayButton(date, 0);
            }
            return null;
        }

        internal CalendarButton FindCurrentCalendarButton(DateTime date)
        {
            List<CalendarItem> items = null;
            if (this.CalendarItems.TryGetValue(0, out items) && items != null && items.Count > 0)
            {
                // Same lookup as for day buttons, for month, year and decade buttons.
                return items[0].FindCalendarButton(date, 0);
            }
            return null;
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // The button gets focus before the base handler runs.
            this.FocusCurrentButton(e);
            base.OnGotKeyboardFocus(e);
        }

        /// <summary>
        /// フォーカスのある日付のボタンにキーボードフォーカスを移動します。
        /// </summary>
        private void FocusCurrentButton(RoutedEventArgs e)
        {
            // Only focus that lands on the calendar itself is redirected; focus arriving on a
            // child button is left alone.
            if (e.OriginalSource == this)
            {
                switch (this.DisplayMode)
                {
                    // Month mode focuses a day button; Year and Decade focus a month or year
                    // button.
                    case CalendarMode.Month:
                        CalendarDayButton dayButton = this.FindCurrentCalendarDayButton(this.FocusedDate);
                        if (dayButton != null)
                        {
                            dayButton.Focus();
                            e.Handled = true;
                        }
                        break;
                    case CalendarMode.Year:
                    case CalendarMode.Decade:
                        CalendarButton calendarButton = this.FindCurrentCalendarButton(this.FocusedDate);
                        if (calendarButton != null)
                        {
                            calendarButton.Focus();
                            e.Handled = true;
                        }
                        break;
                }
            }
        }
        #endregion

        #region マウス操作

        private static void OnMouseDownHandler(object sender, MouseButtonEventArgs e)
        {
            GcDropDownCalendar calendar = sender as GcDropDownCalendar;
            // A left press while the focus is outside the calendar focuses it. Because the handler
            // also sees handled events, this happens even when a child button consumed the press.
            if (calendar != null && !calendar.IsKeyboardFocusWithin && e.ChangedButton == MouseButton.Left && e.LeftButton == MouseButtonState.Pressed)
            {
                calendar.Focus();
                e.Handled = true;
            }
        }

        /// <summary>
        /// Starts a day-button drag. The guard ignores a second press while one is active, and the
        /// press must be down.
        /// </summary>
        internal void BeginDayButtonDrag(CalendarDayButton button, MouseButtonState state, int clickCount)
        {
            if (!m_downDayButton && state == MouseButtonState.Pressed)
            {
                m_downDayButton = true;
                // SubTree capture keeps mouse events flowing to the buttons inside the calendar,
                // so dragging over them can extend the selection.
                this.CaptureMouseInternal();
                DayInfo dayInfo = button.DayInfo;
                if (dayInfo != null)
                {
                    // The pressed day becomes the focus, and the selector anchors its click
                    // selection there.
                    this.FocusedDate = dayInfo.Date;
                    this.Selector.ApplyClickDate(dayInfo.Date);
                }
                // Consecutive clicks are counted so that odd counts are single clicks and even
                // counts double. For example, WPF counts 1, 2, 3 give m_clickCount 1, 2, 3:
                // single, double, single.
                if (clickCount > 1)
                {
                    m_clickCount++;
                }
                else if (clickCount == 1)
                {
                    // A fresh click restarts the count; a click count of 0 leaves it as it was.
                    m_clickCount = 1;
                }
                int parity = m_clickCount % 2;
                m_isSingleClick = parity != 0;
                m_isDoubleClick = parity == 0;
            }
        }

        /// <summary>
        /// Starts a header-button drag in Year or Decade view, with the same guard and capture as
        /// day buttons.
        /// </summary>
        internal void BeginHeaderButtonDrag(CalendarButton button, MouseButtonState state, int clickCount)
        {
            if (!m_downCalendarButton && state == MouseButtonState.Pressed)
            {
                m_downCalendarButton = true;
                this.CaptureMouseInternal();
                CalendarInfo calendarInfo = button.CalendarInfo;
                if (calendarInfo != null)
                {
                    DateTime focusedDate = new DateTime();
                    // The focused date moves by the index difference between the pressed button
                    // and the one for the current focus.
                    CalendarButton currentCalendarButton = FindCurrentCalendarButton(this.FocusedDay);
                    if (currentCalendarButton != null)
                    {
                        int offsetValue = button.Index - currentCalendarButton.Index;
                        switch (this.DisplayMode)
                        {
                            case CalendarMode.Decade:
                                focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Upper, offsetValue);
                                break;
                            case CalendarMode.Year:
                                focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Lower, offsetValue);
                                break;
                            case CalendarMode.Month:
                                focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Hidden, offsetValue);
                                break;
                        }
                    }
                    // When no current button exists, focusedDate stays at its default and
                    // FocusedDate is set to that value, which the coercion clamps to MinDate.
                    this.FocusedDate = focusedDate;
                    // A range is only applied at the start mode; in coarser modes the press leads
                    // to a zoom on release instead.
                    if (this.IsAtStartMode)
                    {
                        this.Selector.ApplyClickRange(calendarInfo.StartDate, calendarInfo.EndDate);
                    }
                }
                if (clickCount > 1)
                {
                    m_clickCount++;
                }
                else if (clickCount == 1)
                {
                    m_clickCount = 1;
                }
                int parity = m_clickCount % 2;
                m_isSingleClick = parity != 0;
                m_isDoubleClick = parity == 0;
            }
        }

        internal void UpdateDayButtonDrag(CalendarDayButton button, MouseButtonState state)
        {
            // Only an active day drag with the button still down updates anything; hovering
            // otherwise has no effect.
            if (m_downDayButton && state == MouseButtonState.Pressed)
            {
                DayInfo dayInfo = button.DayInfo;
                if (dayInfo != null)
                {
                    this.FocusedDate = dayInfo.Date;
                    // Moves the focus and the selector's drag end to the day under the mouse; the
                    // page does not scroll because IsDragging is true.
                    this.Selector.ApplyDragDate(dayInfo.Date);
                }
            }
        }

        internal void UpdateHeaderButtonDrag(CalendarButton button, MouseButtonState state)
        {
            // Extends an active header drag to the button under the mouse, with the same
            // index-based focus move as the press.
            if (m_downCalendarButton && state == MouseButtonState.Pressed)
            {
                CalendarInfo calendarInfo = button.CalendarInfo;
                if (calendarInfo != null)
                {
                    DateTime focusedDate = new DateTime();
                    CalendarButton currentCalendarButton = FindCurrentCalendarButton(this.FocusedDay);
                    if (currentCalendarButton != null)
                    {
                        int offsetValue = button.Index - currentCalendarButton.Index;
                        switch (this.DisplayMode)
                        {
                            case CalendarMode.Decade:
                                focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Upper, offsetValue);
                                break;
                            case CalendarMode.Year:
                                focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Lower, offsetValue);
                                break;
                            case CalendarMode.Month:
                                focusedDate = CalendarDateHelper.AddOffset(this.FocusedDay, CalendarLevel.Hidden, offsetValue);
                                break;
                        }
                    }
                    this.FocusedDate = focusedDate;
                    // Ranges are only applied at the start mode, where header buttons stand for
                    // selectable periods.
                    if (this.IsAtStartMode)
                    {
                        this.Selector.ApplyDragRange(calendarInfo.StartDate, calendarInfo.EndDate);
                    }
                }
            }
        }

        internal void EndDayButtonDrag(CalendarDayButton button, MouseButtonState state)
        {
            // Ends a drag started on either kind of button, but only on release.
            if (m_downDayButton || m_downCalendarButton)
            {
                if (state == MouseButtonState.Released)
                {
                    // The drag flags are cleared before click events and the page sync, so
                    // SyncFocusedDate can page again.
                    m_downCalendarButton = false;
                    m_downDayButton = false;
                    if (button != null && button.DayInfo != null)
                    {
                        // The click flags set at press decide whether ClickDate or DoubleClickDate
                        // is raised; both flags are then reset.
                        this.RaiseClickEvents(button);
                    }
                    m_isSingleClick = false;
                    m_isDoubleClick = false;
                    this.SyncFocusedDate(this.FocusedDay);
                    // The selector turns its drag state into the committed selection, and at the
                    // start mode the pick is submitted.
                    this.Selector.RefreshSelection();
                    if (this.IsAtStartMode)
                    {
                        ((RoutedCommand)DropDownWindow.SubmitCommand).Execute(null, this);
                    }
                    if (this.IsMouseCaptured)
                    {
                        this.ReleaseMouseCaptureInternal();
                    }
                }
            }
        }

        internal void EndHeaderButtonDrag(CalendarButton button, MouseButtonState state)
        {
            if (m_downCalendarButton)
            {
                if (state == MouseButtonState.Released)
                {
                    // Releasing on a coarse header zooms in. The count is taken back by one, so
                    // the next press after a zoom starts from an even count and does not become a
                    // double click.
                    if (this.CanZoomIn)
                    {
                        this.SyncFocusedDate(this.FocusedDay);
                        this.ZoomIn();
                        m_clickCount--;
                    }
                    else
                    {
                        // At the finest allowed mode the header acts like a day button: it raises
                        // click events, commits the selection and submits at the start mode.
                        if (button != null && button.CalendarInfo != null)
                        {
                            this.RaiseClickEvents(button);
                        }
                        m_isSingleClick = false;
                        m_isDoubleClick = false;
                        this.SyncFocusedDate(this.FocusedDay);
                        this.Selector.RefreshSelection();
                        if (this.IsAtStartMode)
                        {
                            ((RoutedCommand)DropDownWindow.SubmitCommand).Execute(null, this);
                        }
                    }
                    // Both flags are cleared on every release, including after a zoom.
                    m_downCalendarButton = false;
                    m_downDayButton = false;
                    if (this.IsMouseCaptured)
                    {
                        this.ReleaseMouseCaptureInternal();
                    }
                }
            }
        }

        private static void OnMouseUpHandler(object sender, MouseButtonEventArgs e)
        {
            GcDropDownCalendar calendar = sender as GcDropDownCalendar;
            // Left-button ups only; the class handler also sees ups that buttons already handled.
            if (calendar != null && e.ChangedButton == MouseButton.Left)
            {
                calendar.HandleMouseUp(e.LeftButton);
                e.Handled = true;
            }
        }

        private void HandleMouseUp(MouseButtonState state)
        {
            // Fallback end of a drag for releases away from any button. If a button's End*Drag
            // already cleared the flags, nothing happens here.
            if (m_downDayButton || m_downCalendarButton)
            {
                if (state == MouseButtonState.Released)
                {
                    m_downCalendarButton = false;
                    m_downDayButton = false;
                    // Commits the selection only at the start mode, and without raising click
                    // events or submitting.
                    if (this.IsAtStartMode)
                    {
                        this.Selector.RefreshSelection();
                    }
                    this.SyncFocusedDate(this.FocusedDay);
                    if (this.IsMouseCaptured)
                    {
                        this.ReleaseMouseCaptureInternal();
                    }
                    m_isSingleClick = false;
                    m_isDoubleClick = false;
                }
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            // When capture is lost to something else during a drag, the selector resyncs and the
            // drag flags are cleared, with no click or submit.
            if (m_downCalendarButton || m_downDayButton)
            {
                // Only applies when this calendar no longer holds the capture and is the element
                // reporting the loss.
                if (!this.IsMouseCaptured && e.OriginalSource == this)
                {
                    this.Selector.SyncSelection();
                    m_downDayButton = false;
                    m_downCalendarButton = false;
                    e.Handled = true;
                }
            }
            base.OnLostMouseCapture(e);
        }

        private void CaptureMouseInternal()
        {
            // SubTree mode lets the descendant buttons keep receiving mouse events during the
            // capture.
            Mouse.Capture(this, CaptureMode.SubTree);
        }

        private void ReleaseMouseCaptureInternal()
        {
            this.ReleaseMouseCapture();
        }
        #endregion

        #region 選択状態の表示

        internal void ClearSelectedVisuals()
        {
            List<CalendarItem> items = null;
            // Touches only the first item of row 0, and only the first button of each map entry.
            if (this.CalendarItems.TryGetValue(0, out items) && items.Count > 0)
            {
                foreach (KeyValuePair<int, List<CalendarDayButton>> pair in items[0].DayButtonMap)
                {
                    List<CalendarDayButton> dayButtons = pair.Value;
                    if (dayButtons != null && dayButtons.Count > 0)
                    {
                        // Day buttons lose their selected look; month and year buttons lose their
                        // selected-days marker.
                        dayButtons[0].ClearIsSelected();
                    }
                }

                foreach (KeyValuePair<int, List<CalendarButton>> pair in items[0].YearButtons)
                {
                    List<CalendarButton> buttons = pair.Value;
                    if (buttons != null && buttons.Count > 0)
                    {
                        buttons[0].ClearHasSelectedDays();
                    }
                }
            }
        }

        internal void RefreshSelectedVisuals()
        {
            List<CalendarItem> items = null;
            if (this.CalendarItems.TryGetValue(0, out items) && items.Count > 0)
            {
                foreach (KeyValuePair<int, List<CalendarDayButton>> pair in items[0].DayButtonMap)
                {
                    List<CalendarDayButton> dayButtons = pair.Value;
                    // Each button takes its selected state from its info object, and day buttons
                    // are restyled, since a style selector may depend on selection.
                    if (dayButtons != null && dayButtons.Count > 0 && dayButtons[0].DayInfo != null)
                    {
                        dayButtons[0].SetIsSelected(dayButtons[0].DayInfo.IsSelected);
                        this.ApplyCalendarDayButtonStyle(dayButtons[0]);
                    }
                }

                foreach (KeyValuePair<int, List<CalendarButton>> pair in items[0].YearButtons)
                {
                    List<CalendarButton> buttons = pair.Value;
                    if (buttons != null && buttons.Count > 0 && buttons[0].CalendarInfo != null)
                    {
                        buttons[0].SetHasSelectedDays(buttons[0].CalendarInfo.HasSelectedDays);
                    }
                }
            }
        }
        #endregion

        #region スタイルセレクタ

        private static void OnWeekTitleStyleSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // A new or removed selector restyles all week titles currently shown.
                calendar.ApplyWeekTitleStyles();
            }
        }

        private void ApplyWeekTitleStyles()
        {
            List<CalendarItem> items = null;
            // Restyles only the titles of the first item of row 0.
            if (this.CalendarItems.TryGetValue(0, out items) && items != null && items[0] != null)
            {
                for (int i = 0; i < items[0].WeekTitleMap.Count; i++)
                {
                    foreach (WeekTitle title in items[0].WeekTitleMap[i])
                    {
                        this.ApplyWeekTitleStyle(title);
                    }
                }
            }
        }

        private static void OnCalendarDayButtonStyleSelectorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var calendar = d as GcDropDownCalendar;
            if (calendar != null)
            {
                // A new or removed selector restyles all day buttons currently shown.
                calendar.ApplyCalendarDayButtonStyles();
            }
        }

        private void ApplyCalendarDayButtonStyles()
        {
            List<CalendarItem> items = null;
            if (this.CalendarItems.TryGetValue(0, out items) && items != null && items[0] != null)
            {
                for (int i = 0; i < items[0].DayButtonMap.Count; i++)
                {
                    foreach (CalendarDayButton button in items[0].DayButtonMap[i])
                    {
                        this.ApplyCalendarDayButtonStyle(button);
                    }
                }
            }
        }

        internal void ApplyWeekTitleStyle(WeekTitle title)
        {
            // MeetsAnyCondition is read before and after SelectStyle, so a change the selector
            // makes while choosing is seen.
            bool wasMatched = (bool)title.GetValue(MeetsAnyConditionProperty);
            Style baseStyle = this.WeekTitleStyle;
            Style selectedStyle = this.WeekTitleStyleSelector != null ? this.WeekTitleStyleSelector.SelectStyle(title) : null;
            Style style = MergeStyles(baseStyle, selectedStyle);
            bool isMatched = (bool)title.GetValue(MeetsAnyConditionProperty);
            // The style is touched only when a condition matched before or after; titles that
            // never matched keep whatever style they have.
            if (wasMatched | isMatched)
            {
                if (style != null)
                {
                    // A merged style replaces the title's style; with no style at all, the local
                    // style is cleared.
                    title.Style = style;
                    return;
                }
                title.ClearValue(FrameworkElement.StyleProperty);
            }
        }

        internal void ApplyCalendarDayButtonStyle(CalendarDayButton button)
        {
            // Same before-and-after check as for week titles, applied to day buttons.
            bool wasMatched = (bool)button.GetValue(MeetsAnyConditionProperty);
            Style baseStyle = this.CalendarDayButtonStyle;
            Style selectedStyle = this.CalendarDayButtonStyleSelector != null ? this.CalendarDayButtonStyleSelector.SelectStyle(button) : null;
            Style style = MergeStyles(baseStyle, selectedStyle);
            bool isMatched = (bool)button.GetValue(MeetsAnyConditionProperty);
            if (wasMatched | isMatched)
            {
                if (style != null)
                {
                    button.Style = style;
                    return;
                }
                button.ClearValue(FrameworkElement.StyleProperty);
            }
        }

        /// <summary>
        /// The selector's style wins and gets the base style as its BasedOn. Without a selector
        /// style the base style is used, and the result is null when both are null.
        /// </summary>
        private static Style MergeStyles(Style baseStyle, Style selectedStyle)
        {
            Style style = selectedStyle;
            if (style != null)
            {
                if (baseStyle != null)
                {
                    // Changes the selector's Style object itself, so every element using that
                    // instance shares this base.
                    style.BasedOn = baseStyle;
                }
            }
            else
            {
                style = baseStyle;
            }
            return style;
        }
        #endregion

        #region 初期化とバインディング

        public override void BeginInit()
        {
            // Set before base.BeginInit, so SelectedDate values set during XAML loading are
            // deferred.
            this.IsBindingInitializing = true;
            base.BeginInit();
        }

        public override void EndInit()
        {
            // base.EndInit runs first so IsInitialized is true; the stored SelectedDate then takes
            // the normal coercion path when it is replayed.
            base.EndInit();
            this.IsBindingInitializing = false;
            this.ApplyPendingBindings();
            // Stored values are dropped after one replay, so a later EndInit has nothing to apply.
            this.ClearPendingBindings();
        }

        private void ClearPendingBindings()
        {
            if (this.pendingValues != null)
            {
                this.pendingValues.Clear();
                this.pendingValues = null;
            }
        }

        private void ApplyPendingBindings()
        {
            this.IsApplyingBindingValue = true;
            try
            {
                // Only SelectedDate is ever deferred, so only its pending value is replayed.
                this.ApplyPendingSelectedDateBinding();
            }
            finally
            {
                this.IsApplyingBindingValue = false;
            }
        }

        internal void ApplyPendingSelectedDateBinding()
        {
            object value;
            if (this.TryGetPendingValue(SelectedDateProperty, out value))
            {
                BindingBase binding = value as BindingBase;
                // A stored binding is re-attached to the property; a plain value is set directly.
                if (binding != null)
                {
                    this.SetBinding(SelectedDateProperty, binding);
                    return;
                }
                this.SetValue(SelectedDateProperty, value);
            }
        }

        internal void StorePendingBinding(DependencyProperty property, object value)
        {
            if (this.pendingValues == null)
            {
                this.pendingValues = new Dictionary<DependencyProperty, object>();
            }
            // A later store for the same property overwrites the earlier one, so the last value
            // set during initialization wins.
            this.pendingValues[property] = value;
        }

        internal object GetPendingValue(DependencyProperty property)
        {
            if (this.pendingValues == null)
            {
                return null;
            }
            // The indexer requires the key to exist; TryGetPendingValue checks HasPendingBinding
            // before calling this.
            return this.pendingValues[property];
        }

        internal bool HasPendingBinding(DependencyProperty property)
        {
            return this.pendingValues != null && this.pendingValues.ContainsKey(property);
        }

        internal bool TryGetPendingValue(DependencyProperty property, out object value)
        {
            value = null;
            // Returns true with the stored value, which may be a binding, a raw value or null;
            // otherwise returns false with null.
            if (this.HasPendingBinding(property))
            {
                value = this.GetPendingValue(property);
                return true;
            }
            return false;
        }
        #endregion

        #region コンテキストメニュー

        private static void OnContextMenuOpeningHandler(object sender, ContextMenuEventArgs e)
        {
            var calendar = sender as GcDropDownCalendar;
            if (calendar != null)
            {
                // Calendars only; other senders leave the event alone.
                calendar.OnShowContextMenu(e);
            }
        }

        private void OnShowContextMenu(ContextMenuEventArgs e)
        {
            var mainContextMenu = (global::System.Windows.Controls.ContextMenu)GetValue(FrameworkElement.ContextMenuProperty);
            if (this.ShowContextMenu)
            {
                // The built-in holiday menu opens only when no ContextMenu is set, neither
                // effective nor local, and it has at least one setting to show.
                if (mainContextMenu == null &&
                    ReadLocalValue(FrameworkElement.ContextMenuProperty) == DependencyProperty.UnsetValue &&
                    this.ContextMenuInstance.Items.Count > 0)
                {
                    this.PrepareContextMenu(this.ContextMenuInstance, e);
                    this.ContextMenuInstance.IsOpen = true;
                    e.Handled = true;
                }
            }
            else
            {
                if (mainContextMenu != null)
                {
                    mainContextMenu.IsOpen = false;
                    e.Handled = true;
                }

                this.ContextMenuInstance.IsOpen = false;

                // Reading ContextMenuInstance builds the menu if needed; a non-empty menu marks
                // the event handled even though it stays closed.
                if (this.ContextMenuInstance.Items.Count > 0)
                {
                    e.Handled = true;
                }
            }
        }

        private void PrepareContextMenu(global::System.Windows.Controls.ContextMenu contextMenu, ContextMenuEventArgs e)
        {
            contextMenu.Placement = PlacementMode.RelativePoint;
            contextMenu.PlacementTarget = this;
            double horizontalOffset;
            double verticalOffset;
            // WPF reports -1 for CursorLeft when the menu is opened from the keyboard; the menu
            // then appears at the center of the calendar instead of at the mouse.
            if (e.CursorLeft == -1)
            {
                this.GetContextMenuPosition(out horizontalOffset, out verticalOffset);
                contextMenu.HorizontalOffset = horizontalOffset;
                contextMenu.VerticalOffset = verticalOffset;
            }
            else
            {
                // Mouse-opened menus appear at the pointer, relative to this calendar.
                var position = Mouse.GetPosition(this);
                contextMenu.HorizontalOffset = position.X;
                contextMenu.VerticalOffset = position.Y;
            }
        }

        private void GetContextMenuPosition(out double horizontalOffset, out double verticalOffset)
        {
            // Half the rendered width and height, so the menu appears at the center of the
            // calendar.
            horizontalOffset = this.ActualWidth / 2;
            verticalOffset = this.ActualHeight / 2;
        }
        #endregion

        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarButton m_dcj(global::System.DateTime anchorDate) => default!;
        public void m_eji() { }
        public void m_ejj() { }
        public static global::System.Windows.Media.Brush DisabledForegroundBrush { get; set; }
        public bool IsEnabledDate(global::System.DateTime day) => default!;
        public bool QueryIsHighlighted(global::System.DateTime startDate, global::System.DateTime endDate = default) => default!;
        public bool QueryHasSelectedDays(global::System.DateTime startDate, global::System.DateTime endDate) => default!;
        public object CurrentDate { get; set; }
        public bool m_azf(global::System.DateTime start, global::System.DateTime end) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IYearViewProvider YearViewProvider { get; set; }
        public object GetFocusedItemIndex() => default!;
        public object FocusAnchorDate { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IMonthViewProvider MonthViewProvider { get; set; }
        public void ProcessCalendarButtonMouseDown(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarButton item, global::System.Windows.Input.MouseButtonState leftButton, int clickCount) { }
        public void ProcessCalendarButtonMouseUp(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarButton item, global::System.Windows.Input.MouseButtonState leftButton) { }
        public void VerifyState() { }
        public void ProcessCalendarButtonMouseEnter(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarButton button, global::System.Windows.Input.MouseButtonState leftButton) { }
        public void UpdateDayButtonState(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarDayButton arg0) { }
        public void UpdateWeekTitleState(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.WeekTitle item) { }
        public void ProcessDayButtonMouseDown(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarDayButton item, global::System.Windows.Input.MouseButtonState leftButton, int clickCount) { }
        public void ProcessDayButtonMouseUp(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarDayButton item, global::System.Windows.Input.MouseButtonState leftButton) { }
        public void ProcessDayButtonMouseEnter(global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.CalendarDayButton button, global::System.Windows.Input.MouseButtonState leftButton) { }
        internal virtual void InitializeDropDown() { }
        public bool IsBlackedOutDate(global::System.DateTime date) => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.DayType GetDayType(global::System.DateTime date, ref global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.HolidaySetting holidaySetting, out global::GrapeCity.Wpf.SpreadSheet.CellType.Editors.IHoliday holiday) { holiday = default!; return default!; }
    }
}
