/*
 * Renders one page of a drop-down calendar: a month grid of week titles, week numbers and 42 day
 * buttons, and a year grid of 12 buttons that serves both Year and Decade modes. OnApplyTemplate
 * tears down any earlier cells, builds new ones inside the PART_MonthView and PART_YearView grids,
 * attaches mouse handlers and fills the cells from the owning GcDropDownCalendar's month and year
 * view providers. The owner is assigned through Calendar, and its change events arrive in the
 * On... handlers, which refresh selection, highlights, holidays, styles, the header or the whole
 * display. Mouse input on cells is forwarded to the owner's Process methods, and Index moves the
 * date this item shows away from the owner's CurrentDate by that many display units.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	[DesignTimeVisible(false)]
	[TemplatePart(Name = MonthViewPartName, Type = typeof(Grid))]
	[TemplatePart(Name = YearViewPartName, Type = typeof(Grid))]
	[TemplateVisualState(Name = MonthStateName, GroupName = DisplayModeStatesGroup)]
	[TemplateVisualState(Name = YearStateName, GroupName = DisplayModeStatesGroup)]
	[TemplateVisualState(Name = DecadeStateName, GroupName = DisplayModeStatesGroup)]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	public class CalendarItem : Control
	{
		/// <summary>
		/// Name of the Display Mode States group.
		/// </summary>
		private const string DisplayModeStatesGroup = "DisplayModeStates";

		/// <summary>
		/// The name of the Month state.
		/// </summary>
		private const string MonthStateName = "Month";

		/// <summary>
		/// The name of the Year state.
		/// </summary>
		private const string YearStateName = "Year";

		/// <summary>
		/// The name of the Decade state
		/// </summary>
		private const string DecadeStateName = "Decade";

		/// <summary>
		/// The MonthView template part.
		/// </summary>
		private const string MonthViewPartName = "PART_MonthView";

		/// <summary>
		/// The part YearView.
		/// </summary>
		private const string YearViewPartName = "PART_YearView";

		private const int YearViewFirstIndex = 1;

		/// <summary>
		/// Row stride used by CreateYearButtons, so the button at row i, column j gets index j +
		/// i*4, which keeps the twelve indexes in 0..11.
		/// </summary>
		private const int YearViewColumnStride = 4;

		private const int YearViewRowCount = 3;

		private const int YearViewColumnCount = 4;

		/// <summary>
		/// Equals YearViewRowCount * YearViewColumnCount (3 * 4); GetPickedYearDays walks exactly
		/// this many indexes.
		/// </summary>
		private const int YearViewItemCount = 12;

		/// <summary>
		/// Row 0 and column 0 of the month grid are reserved for week titles and week numbers, so
		/// day buttons start at row 1 and column 1.
		/// </summary>
		private const int MonthViewCellOffset = 1;

		private const int WeekTitleCount = 7;

		/// <summary>
		/// One week number per day row; there are six day rows.
		/// </summary>
		private const int WeekNumberCount = 6;

		private const int DaysPerWeek = 7;

		/// <summary>
		/// The number of days curently being shown.
		/// </summary>
		private const int DayCellCount = 6*7;

		private const int MonthViewColumnCount = 7;

		/// <summary>
		/// Exclusive upper bound for day button columns, so the loop in CreateMonthCells uses
		/// columns 1 through 7.
		/// </summary>
		private const int MonthViewColumnLimit = 8;

		internal const int MaxDayCellCount = 56;

		/// <summary>
		/// Exclusive upper bound for day button rows, so the loop in CreateMonthCells uses rows 1
		/// through 6.
		/// </summary>
		private const int MonthViewRowLimit = 7;

		private const int WeekRowCount = 6;
		
		#region Private Fields

		/// <summary>
		/// Owning calendar that supplies providers, styles and state queries. It stays null until
		/// the Calendar setter runs, and most members check for null before using it.
		/// </summary>
		private GcDropDownCalendar
			_calendar;

		private Grid _monthViewGrid;
		private Grid _yearViewGrid;

		/// <summary>
		/// Each map below is keyed by cell index and holds a list of elements for that index.
		/// CreateMonthCells and CreateYearButtons fill them, and ClearTemplateParts empties them
		/// when the template is reapplied.
		/// </summary>
		private IndexedItemMap<WeekNumber>
			_weekNumbers;

		private IndexedItemMap<WeekTitle>
			_weekTitles;

		private IndexedItemMap<CalendarDayButton>
			_dayButtons;

		private IndexedItemMap<CalendarButton>
			_yearButtons;

		/// <summary>
		/// Header buttons found in the applied template; they receive the calendar's header button
		/// style.
		/// </summary>
		private List<CalendarHeaderButton>
			_headerButtons;

		#endregion

		#region Constructors

		/// <summary>
		/// To initialize all static properties for the <see cref="CalendarItem"/> class.
		/// </summary>
		static CalendarItem()
		{
			// Registers the properties and overrides metadata once per type. The default style key
			// makes the theme style keyed by CalendarItem apply. Turning off IsTabStop and
			// Focusable keeps keyboard focus on the inner buttons rather than on this control.
			InnerMarginProperty = DependencyProperty.Register("InnerMargin", typeof (Thickness), typeof (CalendarItem),
			                                                  new PropertyMetadata(new Thickness(0)));
			var type = typeof (CalendarItem);
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(type));
			Control.IsTabStopProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(false));
			UIElement.FocusableProperty.OverrideMetadata(type, new FrameworkPropertyMetadata(false));
			IndexProperty = DependencyProperty.Register("Index", typeof (int), type, new PropertyMetadata(0));
			// HeaderInfo is read-only to outside code; only SetHeaderInfo writes it, through this
			// key.
			HeaderInfoPropertyKey =
				DependencyProperty.RegisterReadOnly("HeaderInfo", typeof (HeaderInfo), type,
				                                    new PropertyMetadata(null));
			HeaderInfoProperty = HeaderInfoPropertyKey.DependencyProperty;
			// Hooks IsEnabled changes so the Disabled or Normal visual state follows the enabled
			// flag.
			UIElement.IsEnabledProperty.OverrideMetadata(typeof (CalendarItem),
			                                             new UIPropertyMetadata(OnIsEnabledChanged));
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="CalendarItem"/> class.
		/// </summary>
		public CalendarItem()
		{
		}

		#endregion //Constructors

		#region Base Class Overrides

		/// <summary>
		/// Thickness with a default of 0 on every side; nothing in this class reads it, so only the
		/// template can use it.
		/// </summary>
		public static readonly DependencyProperty InnerMarginProperty;

		public Thickness InnerMargin
		{
			get { return (Thickness) GetValue(InnerMarginProperty); }
			set { SetValue(InnerMarginProperty, value); }
		}

		internal static readonly DependencyProperty IndexProperty;

		/// <summary>
		/// Number of display units (days, months or years, as chosen by the mode) by which
		/// CurrentDate is shifted from the calendar's CurrentDate. The default of 0 shows the
		/// calendar's own date.
		/// </summary>
		internal int Index
		{
			get { return (int) GetValue(IndexProperty); }
			set { SetValue(IndexProperty, value); }
		}

		private static readonly DependencyPropertyKey
			HeaderInfoPropertyKey;

		public static readonly DependencyProperty HeaderInfoProperty;

		public HeaderInfo HeaderInfo
		{
			get { return (HeaderInfo) GetValue(HeaderInfoProperty); }
		}

		/// <summary>
		/// Plain field access with no event wiring; the owner must subscribe the On... handlers
		/// itself.
		/// </summary>
		internal GcDropDownCalendar Calendar
		{
			get { return _calendar; }
			set { _calendar = value; }
		}

		/// <summary>
		/// Updates only the DayInfo of the first button at each index. Nothing happens until both a
		/// calendar and a month grid exist.
		/// </summary>
		internal void OnBlackoutDaysRefreshed(object sender, EventArgs e)
		{
			if (Calendar != null && MonthViewGrid != null)
			{
				foreach (var item in DayButtonMap)
				{
					var buttons = item.Value;
					if (buttons != null && buttons.Count > 0)
					{
						var dayInfo = buttons[0].DayInfo;
						if (dayInfo != null)
						{
							dayInfo.IsBlackedOut = Calendar.IsBlackedOutDate(dayInfo.Date);
						}
					}
				}
			}
		}

		internal void OnCalendarSelectedDaysChanged(object sender, EventArgs e)
		{
			// The sender check drops events raised by any calendar other than the owner.
			if (Calendar != null && Calendar == sender as GcDropDownCalendar)
			{
				RefreshSelection();
			}
		}

		internal void OnCalendarHighlightChanged(object sender, EventArgs e)
		{
			if (Calendar != null && Calendar == sender as GcDropDownCalendar)
			{
				RefreshHighlights();
			}
		}

		/// <summary>
		/// Year and Decade modes share the year buttons, so every mode other than Month goes to
		/// RefreshYearHighlights.
		/// </summary>
		private void RefreshHighlights()
		{
			if (DisplayMode == CalendarMode.Month)
			{
				RefreshDayHighlights();
			}
			else
			{
				RefreshYearHighlights();
			}
		}

		/// <summary>
		/// Each year button covers a date range, so the highlight query is asked about the whole
		/// span from StartDate to EndDate.
		/// </summary>
		private void RefreshYearHighlights()
		{
			if (YearViewGrid != null)
			{
				foreach (var item in YearButtons)
				{
					var
						buttons = item.Value;

					if (buttons != null && buttons.Count > 0)
					{
						var
							calendarInfo = buttons[0].CalendarInfo;

						if (calendarInfo != null)
						{
							calendarInfo.IsHighlighted = Calendar.QueryIsHighlighted(calendarInfo.StartDate, calendarInfo.EndDate);
						}
					}
				}
			}
		}

		/// <summary>
		/// After the DayInfo flag changes, UpdateDayButtonState asks the calendar to recompute that
		/// button's visual state.
		/// </summary>
		private void RefreshDayHighlights()
		{
			if (MonthViewGrid != null)
			{
				foreach (var item in DayButtonMap)
				{
					var
						buttons = item.Value;

					if (buttons != null && buttons.Count > 0)
					{
						var
							dayInfo = buttons[0].DayInfo;

						if (dayInfo != null)
						{
							dayInfo.IsHighlighted = Calendar.QueryIsHighlighted(dayInfo.Date);
						}

						Calendar.UpdateDayButtonState(buttons[0]);
					}
				}
			}
		}

		private void RefreshSelection()
		{
			if (DisplayMode == CalendarMode.Month)
			{
				RefreshDaySelection();
			}
			else
			{
				RefreshYearSelection();
			}
		}

		/// <summary>
		/// A year button counts as having selected days when the calendar reports any selected day
		/// inside its StartDate to EndDate range.
		/// </summary>
		private void RefreshYearSelection()
		{
			if (YearViewGrid != null)
			{
				foreach (var item in YearButtons)
				{
					var buttons = item.Value;
					if (buttons != null && buttons.Count > 0)
					{
						var calendarInfo = buttons[0].CalendarInfo;
						if (calendarInfo != null)
						{
							calendarInfo.HasSelectedDays = Calendar.QueryHasSelectedDays(calendarInfo.StartDate, calendarInfo.EndDate);
						}
					}
				}
			}
		}

		/// <summary>
		/// Same pattern as RefreshDayHighlights, but it writes IsSelected before the button state
		/// is recomputed.
		/// </summary>
		private void RefreshDaySelection()
		{
			if (MonthViewGrid != null)
			{
				foreach (var item in DayButtonMap)
				{
					var buttons = item.Value;
					if (buttons != null && buttons.Count > 0)
					{
						var dayInfo = buttons[0].DayInfo;
						if (dayInfo != null)
						{
							dayInfo.IsSelected = Calendar.QueryIsSelected(dayInfo.Date);
						}

						Calendar.UpdateDayButtonState(buttons[0]);
					}
				}
			}
		}

		/// <summary>
		/// Routes a calendar style change to the elements that use it. CalendarItemStyle goes onto
		/// this control itself, and a null value clears the local style so the default style
		/// applies again. Header button styles apply whatever the grids are. The other styles apply
		/// only when their grid exists, since the maps are empty without it. Any other property is
		/// ignored.
		/// </summary>
		internal void OnStylePropertyChanged(object sender, DependencyChangedArgs<Style> e)
		{
			if (e.Property == GcDropDownCalendar.CalendarItemStyleProperty)
			{
				if (e.NewValue == null)
				{
					ClearValue(StyleProperty);
				}
				else
				{
					SetValue(StyleProperty, e.NewValue);
				}
				return;
			}

			if (e.Property == GcDropDownCalendar.CalendarHeaderButtonStyleProperty)
			{
				ApplyHeaderButtonStyleChange(e);
				return;
			}

			if (e.Property == GcDropDownCalendar.CalendarButtonStyleProperty)
			{
				if (YearViewGrid != null)
				{
					ApplyCalendarButtonStyleChange(e);
				}
				return;
			}

			if (e.Property == GcDropDownCalendar.CalendarDayButtonStyleProperty ||
			    e.Property == GcDropDownCalendar.WeekTitleStyleProperty ||
			    e.Property == GcDropDownCalendar.WeekNumberStyleProperty)
			{
				if (MonthViewGrid != null)
				{
					ApplyStyleChange(e);
				}
				return;
			}
		}

		/// <summary>
		/// A null style clears each header button's local style instead of setting null.
		/// </summary>
		private void ApplyHeaderButtonStyleChange(DependencyChangedArgs<Style> e)
		{
			if (e.NewValue == null)
			{
				ClearHeaderButtonStyle();
				return;
			}

			SetHeaderButtonStyle(e.NewValue);
		}

		private void SetHeaderButtonStyle(Style style)
		{
			if (_headerButtons != null)
			{
				foreach (var item in _headerButtons)
				{
					item.SetValue(StyleProperty, style);
				}
			}
		}

		private void ClearHeaderButtonStyle()
		{
			if (_headerButtons != null)
			{
				foreach (var item in _headerButtons)
				{
					item.ClearValue(StyleProperty);
				}
			}
		}

		private void ApplyCalendarButtonStyleChange(DependencyChangedArgs<Style> e)
		{
			if (e.NewValue == null)
			{
				ClearCalendarButtonStyle();
				return;
			}

			SetCalendarButtonStyle(e.NewValue);
		}

		/// <summary>
		/// Runs for any sender, unlike the date and display handlers.
		/// </summary>
		internal void OnHolidaysChanged(object sender, EventArgs e)
		{
			RefreshHolidays();
		}

		/// <summary>
		/// GetDayType returns the day type and also outputs the matching holiday and holiday
		/// setting. The flags come from that type: ForcedHoliday, Holiday and OverriddenHoliday all
		/// set IsHoliday, so an overridden holiday sets both IsOverrideHoliday and IsHoliday.
		/// WeeklyHoliday sets only IsWeeklyHoliday, and ForcedWorkday sets only IsForceWorkday.
		/// </summary>
		private void RefreshHolidays()
		{
			if (MonthViewGrid != null)
			{
				foreach (var item in DayButtonMap)
				{
					var buttons = item.Value;
					if (buttons != null && buttons.Count > 0)
					{
						var dayInfo = buttons[0].DayInfo;

						if (dayInfo != null)
						{
							HolidaySetting holidaySetting = null;
							IHoliday holiday = null;
							var dayType = _calendar.GetDayType(dayInfo.Date, ref holidaySetting, out holiday);
							dayInfo.CurrentHoliday = holiday;
							dayInfo.SelectedHolidaySetting = holidaySetting;
							dayInfo.IsForceWorkday = dayType == DayType.ForcedWorkday;
							dayInfo.IsOverrideHoliday = dayType == DayType.OverriddenHoliday;
							dayInfo.IsWeeklyHoliday = dayType == DayType.WeeklyHoliday;
							dayInfo.IsHoliday = dayType == DayType.ForcedHoliday || dayType == DayType.Holiday ||
							              dayType == DayType.OverriddenHoliday;
						}

						Calendar.UpdateDayButtonState(buttons[0]);
					}
				}
			}
		}

		internal void OnDisplayRefreshRequested(object sender, EventArgs e)
		{
			RefreshDisplay();
		}

		/// <summary>
		/// Focus moves only when keyboard focus is already inside the owning calendar, so a date
		/// change never pulls focus in from elsewhere.
		/// </summary>
		internal void OnFocusedDateChanged(object sender, EventArgs e)
		{
			if (Calendar != null && Calendar == sender && Calendar.IsKeyboardFocusWithin)
			{
				FocusDate(Calendar.FocusedDate);
			}
		}

		/// <summary>
		/// Try to focus on the specified date.
		/// </summary>
		/// <param name="date">The date</param>
		/// <returns>Whether focus date successfully.</returns>
		private bool FocusDate(DateTime date)
		{
			// Any mode value other than the three handled here returns false.
			switch (DisplayMode)
			{
				case CalendarMode.Month:
					return FocusDayButton(date);

				case CalendarMode.Year:
				case CalendarMode.Decade:
					return FocusCalendarButton(date);
			}

			return false;
		}

		/// <summary>
		/// Try to focus on the specified date.
		/// </summary>
		/// <param name="date">The date to focus on.</param>
		/// <returns>Whether focus date successfully.</returns>
		private bool FocusDayButton(DateTime date)
		{
			var button = FindDayButton(date, 0);

			// Returns false when no button shows the date, when the button already holds keyboard
			// focus (so it is not focused again), or when Focus itself fails.
			return button != null && !button.IsKeyboardFocusWithin && button.Focus();
		}

		/// <summary>
		/// Try to focus on the specified date.
		/// </summary>
		/// <param name="date">The date to focus on.</param>
		/// <returns>Whether focus the specified date successfully</returns>
		private bool FocusCalendarButton(DateTime date)
		{
			var button = FindCalendarButton(date, 0);

			return button != null && !button.IsKeyboardFocusWithin && button.Focus();
		}

		/// <summary>
		/// Find the corresponding <see cref="CalendarDayButton"/> with the specified date and index.
		/// </summary>
		/// <param name="date">The date.</param>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		internal CalendarDayButton FindDayButton(DateTime date, int index)
		{
			if (MonthViewGrid != null)
			{
				var day = date.Date;
				foreach (var item in DayButtonMap)
				{
					var buttons = item.Value;
					if (buttons != null && buttons.Count > 0)
					{
						var dayInfo = buttons[index].DayInfo;
						if (dayInfo != null && dayInfo.Date == day)
						{
							return buttons[index];
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Finds the <see cref="CalendarButton"/> with the specified date and the index.
		/// </summary>
		/// <param name="date">The date value.</param>
		/// <param name="index">The index.</param>
		/// <returns></returns>
		internal CalendarButton FindCalendarButton(DateTime date, int index)
		{
			if (YearViewGrid != null)
			{
				var day = date.Date;

				foreach (var item in YearButtons)
				{
					var buttons = item.Value;

					if (buttons != null && buttons.Count > 0)
					{
						var calendarInfo = buttons[index].CalendarInfo;
						if (calendarInfo != null && calendarInfo.StartDate <= day && calendarInfo.EndDate >= day)
						{
							return buttons[index];
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Set header text.
		/// </summary>
		/// <param name="headerInfo"></param>
		internal void SetHeaderInfo(HeaderInfo headerInfo)
		{
			SetValue(HeaderInfoPropertyKey, headerInfo);
		}

		/// <summary>
		/// Display, layout and visual change notifications from the owner all rebuild the shown
		/// cells and header; the visual one also reapplies the visual state.
		/// </summary>
		internal void OnCalendarDisplayChanged(object sender, EventArgs e)
		{
			if (Calendar != null && Calendar == sender as GcDropDownCalendar)
			{
				RefreshDisplay();
			}
		}

		internal void OnCalendarLayoutChanged(object sender, CalendarLayoutArgs e)
		{
			if (Calendar != null && Calendar == sender as GcDropDownCalendar)
			{
				RefreshDisplay();
			}
		}

		internal void OnCalendarVisualChanged(object sender, EventArgs e)
		{
			if (Calendar != null && Calendar == sender as GcDropDownCalendar)
			{
				RefreshDisplay();
				RefreshVisualState();
			}
		}

		internal Grid MonthViewGrid
		{
			get { return _monthViewGrid; }
		}

		internal Grid YearViewGrid
		{
			get { return _yearViewGrid; }
		}

		/// <summary>
		/// Without a calendar this is today's date. Otherwise the calendar's CurrentDate is shifted
		/// by Index units, with the unit chosen by GetShiftUnit for the current mode; Index 0
		/// returns the calendar's date shifted by zero units.
		/// </summary>
		internal DateTime CurrentDate
		{
			get
			{
				if (Calendar == null)
				{
					return DateTime.Today;
				}

				return CalendarDateHelper.ShiftDate(Calendar.CurrentDate, CalendarDateHelper.GetShiftUnit(DisplayMode), Index);
			}
		}

		/// <summary>
		/// Falls back to Month until a calendar is attached, so a detached item builds and
		/// refreshes as a month view.
		/// </summary>
		internal CalendarMode DisplayMode
		{
			get
			{
				if (Calendar == null)
				{
					return CalendarMode.Month;
				}

				return Calendar.DisplayMode;
			}
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate"/>. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// ClearTemplateParts must run first because it detaches handlers from, and empties,
			// the grids held from the previous template before InitializeTemplateParts replaces
			// the grid fields. The rebuild and the header update sit between BeginUpdate and
			// EndUpdate, and the visual state is refreshed only after EndUpdate.
			TemplateHelper.BeginUpdate();
			ClearTemplateParts();
			base.OnApplyTemplate();
			InitializeTemplateParts();
			UpdateHeader();
			TemplateHelper.EndUpdate();
			RefreshVisualState(false);
		}

		/// <summary>
		/// Handlers are detached before the maps are cleared, because detaching walks the maps to
		/// find the buttons. The move offsets written by InitializeTemplateParts are cleared so the
		/// old grids keep none of them.
		/// </summary>
		private void ClearTemplateParts()
		{
			if (_headerButtons != null)
			{
				foreach (var item in _headerButtons)
				{
					item.ClearValue(StyleProperty);
				}
				_headerButtons.Clear();
			}

			if (_monthViewGrid != null)
			{
				DetachDayButtonHandlers();
				_monthViewGrid.Children.Clear();
				WeekTitleMap.Clear();
				WeekNumbers.Clear();
				DayButtonMap.Clear();
				_monthViewGrid.ClearValue(GridLayoutHelper.MoveUpOffsetProperty);
				_monthViewGrid.ClearValue(GridLayoutHelper.MoveDownOffsetProperty);
				_monthViewGrid.ClearValue(GridLayoutHelper.MoveLeftOffsetProperty);
				_monthViewGrid.ClearValue(GridLayoutHelper.MoveRightOffsetProperty);
			}

			if (_yearViewGrid != null)
			{
				DetachYearButtonHandlers();
				_yearViewGrid.Children.Clear();
				YearButtons.Clear();
				_yearViewGrid.ClearValue(GridLayoutHelper.MoveUpOffsetProperty);
				_yearViewGrid.ClearValue(GridLayoutHelper.MoveDownOffsetProperty);
				_yearViewGrid.ClearValue(GridLayoutHelper.MoveLeftOffsetProperty);
				_yearViewGrid.ClearValue(GridLayoutHelper.MoveRightOffsetProperty);
			}
		}

		private void InitializeTemplateParts()
		{
			// A template without the month part leaves the grid null, and the month view methods
			// then do nothing.
			_monthViewGrid = GetTemplateChild(MonthViewPartName) as Grid;
			if (_monthViewGrid != null)
			{
				// Offsets used for keyboard movement through the grid: up or down moves 7 indexes
				// (one week row), left or right moves 1 (one day).
				GridLayoutHelper.SetMoveUpOffset(_monthViewGrid, -7);
				GridLayoutHelper.SetMoveDownOffset(_monthViewGrid, 7);
				GridLayoutHelper.SetMoveLeftOffset(_monthViewGrid, -1);
				GridLayoutHelper.SetMoveRightOffset(_monthViewGrid, 1);
				CreateMonthCells();
				AttachDayButtonHandlers();
			}

			_yearViewGrid = GetTemplateChild(YearViewPartName) as Grid;
			if (_yearViewGrid != null)
			{
				// The year grid has four buttons per row, so up or down moves 4 indexes and left
				// or right moves 1.
				GridLayoutHelper.SetMoveUpOffset(_yearViewGrid, -4);
				GridLayoutHelper.SetMoveDownOffset(_yearViewGrid, 4);
				GridLayoutHelper.SetMoveLeftOffset(_yearViewGrid, -1);
				GridLayoutHelper.SetMoveRightOffset(_yearViewGrid, 1);
				CreateYearButtons();
				AttachYearButtonHandlers();
			}

			// Header buttons are whatever CalendarHeaderButton descendants the template holds;
			// each gets the calendar's current header style.
			_headerButtons = VisualTreeUtilities.FindDescendants<CalendarHeaderButton>(this);
			if (_headerButtons != null)
			{
				foreach (var item in _headerButtons)
				{
					ApplyHeaderButtonStyle(item);
				}
			}
		}

		/// <summary>
		/// If the calendar resolves any Style for this property, it is set on the button. If it
		/// resolves none but holds a local value (for example an explicit null), the button's local
		/// style is cleared. With neither, the button is left unchanged.
		/// </summary>
		private void ApplyHeaderButtonStyle(CalendarHeaderButton button)
		{
			if (_calendar != null)
			{
				var localValue = _calendar.ReadLocalValue(GcDropDownCalendar.CalendarHeaderButtonStyleProperty);
				var style = _calendar.GetValue(GcDropDownCalendar.CalendarHeaderButtonStyleProperty) as Style;
				if (style != null)
				{
					button.SetValue(StyleProperty, style);
				}
				else if (localValue != DependencyProperty.UnsetValue)
				{
					button.ClearValue(StyleProperty);
				}
			}
		}

		/// <summary>
		/// Same rule as ApplyHeaderButtonStyle, using the calendar button style.
		/// </summary>
		private void ApplyCalendarButtonStyle(CalendarButton button)
		{
			if (_calendar != null)
			{
				var localValue = _calendar.ReadLocalValue(GcDropDownCalendar.CalendarButtonStyleProperty);
				var style = _calendar.GetValue(GcDropDownCalendar.CalendarButtonStyleProperty) as Style;
				if (style != null)
				{
					button.SetValue(StyleProperty, style);
				}
				else if (localValue != DependencyProperty.UnsetValue)
				{
					button.ClearValue(StyleProperty);
				}
			}
		}

		/// <summary>
		/// Sets the style on every button in every list of the year map; the map is empty when
		/// there is no year grid.
		/// </summary>
		private void SetCalendarButtonStyle(Style style)
		{
			foreach (var item in YearButtons)
			{
				var buttons = item.Value;
				if (buttons != null)
				{
					foreach (var button in buttons)
					{
						button.SetValue(StyleProperty, style);
					}
				}
			}
		}

		private void ClearCalendarButtonStyle()
		{
			foreach (var item in YearButtons)
			{
				var buttons = item.Value;
				if (buttons != null)
				{
					foreach (var button in buttons)
					{
						button.ClearValue(StyleProperty);
					}
				}
			}
		}

		/// <summary>
		/// Builds the 3 by 4 year grid. Each button is styled before it is added, and its index is
		/// column + row*4, so row 2, column 1 gives 1 + 2*4 = 9, and the twelve indexes run from 0
		/// to 11.
		/// </summary>
		private void CreateYearButtons()
		{
			for (int i = 0; i < YearViewRowCount; i++)
			{
				for (int j = 0; j < YearViewColumnCount; j++)
				{
					var item = new CalendarButton();
					ApplyCalendarButtonStyle(item);
					item.SetValue(Grid.RowProperty, i);
					item.SetValue(Grid.ColumnProperty, j);
					item.Index = j + i*YearViewColumnStride;
					YearButtons.AddItem(item.Index, item);
					_yearViewGrid.Children.Add(item);
				}
			}
		}

		/// <summary>
		/// Week titles stay in row 0 (their row is never set) at columns 1 to 7, and week numbers
		/// sit in column 0 at rows 1 to 6. Day buttons fill rows 1 to 6 and columns 1 to 7 with
		/// index (row-1)*7 + (column-1): row 3, column 5 gives 2*7 + 4 = 18, so the 42 buttons take
		/// indexes 0 to 41.
		/// </summary>
		private void CreateMonthCells()
		{
			for (int i = 0; i < WeekTitleCount; i++)
			{
				var name = new WeekTitle();
				ApplyWeekTitleStyle(name);
				name.Index = i;
				Grid.SetColumn(name, i + MonthViewCellOffset);
				WeekTitleMap.AddItem(i, name);
				_monthViewGrid.Children.Add(name);
			}

			for (int i = 0; i < WeekNumberCount; i++)
			{
				var data = new WeekNumber();
				ApplyWeekNumberStyle(data);
				data.Index = i;
				Grid.SetRow(data, i + MonthViewCellOffset);
				WeekNumbers.AddItem(i, data);
				_monthViewGrid.Children.Add(data);
			}

			for (int i = MonthViewCellOffset; i < MonthViewRowLimit; i++)
			{
				for (int j = MonthViewCellOffset; j < MonthViewColumnLimit; j++)
				{
					var day = new CalendarDayButton();
					ApplyDayButtonStyle(day);
					day.SetValue(Grid.RowProperty, i);
					day.SetValue(Grid.ColumnProperty, j);
					day.Index = (i - MonthViewCellOffset)*DaysPerWeek + j - MonthViewCellOffset;
					DayButtonMap.AddItem(day.Index, day);
					_monthViewGrid.Children.Add(day);
				}
			}
		}

		/// <summary>
		/// Same resolve-then-set or clear rule as ApplyHeaderButtonStyle, using the week title
		/// style.
		/// </summary>
		private void ApplyWeekTitleStyle(WeekTitle title)
		{
			if (_calendar != null)
			{
				var localValue = _calendar.ReadLocalValue(GcDropDownCalendar.WeekTitleStyleProperty);
				var style = _calendar.GetValue(GcDropDownCalendar.WeekTitleStyleProperty) as Style;
				if (style != null)
				{
					title.SetValue(StyleProperty, style);
				}
				else if (localValue != DependencyProperty.UnsetValue)
				{
					title.ClearValue(StyleProperty);
				}
			}
		}

		/// <summary>
		/// Same rule as ApplyHeaderButtonStyle, using the week number style.
		/// </summary>
		private void ApplyWeekNumberStyle(WeekNumber weekNumber)
		{
			if (_calendar != null)
			{
				var localValue = _calendar.ReadLocalValue(GcDropDownCalendar.WeekNumberStyleProperty);
				var style = _calendar.GetValue(GcDropDownCalendar.WeekNumberStyleProperty) as Style;
				if (style != null)
				{
					weekNumber.SetValue(StyleProperty, style);
				}
				else if (localValue != DependencyProperty.UnsetValue)
				{
					weekNumber.ClearValue(StyleProperty);
				}
			}
		}

		/// <summary>
		/// Same rule as ApplyHeaderButtonStyle, using the day button style.
		/// </summary>
		private void ApplyDayButtonStyle(CalendarDayButton button)
		{
			if (_calendar != null)
			{
				var localValue = _calendar.ReadLocalValue(GcDropDownCalendar.CalendarDayButtonStyleProperty);
				var style = _calendar.GetValue(GcDropDownCalendar.CalendarDayButtonStyleProperty) as Style;
				if (style != null)
				{
					button.SetValue(StyleProperty, style);
				}
				else if (localValue != DependencyProperty.UnsetValue)
				{
					button.ClearValue(StyleProperty);
				}
			}
		}

		/// <summary>
		/// Handles only the day button, week title and week number styles. A null value clears the
		/// local style of every element of that kind, and any other value sets it on all of them.
		/// </summary>
		internal void ApplyStyleChange(DependencyChangedArgs<Style> e)
		{
			if (e.NewValue == null)
			{
				if (e.Property == GcDropDownCalendar.CalendarDayButtonStyleProperty)
				{
					ClearDayButtonStyle();
				}
				else if (e.Property == GcDropDownCalendar.WeekTitleStyleProperty)
				{
					ClearWeekTitleStyle();
				}
				else if (e.Property == GcDropDownCalendar.WeekNumberStyleProperty)
				{
					ClearWeekNumberStyle();
				}
			}
			else
			{
				if (e.Property == GcDropDownCalendar.CalendarDayButtonStyleProperty)
				{
					SetDayButtonStyle(e.NewValue);
				}
				else if (e.Property == GcDropDownCalendar.WeekTitleStyleProperty)
				{
					SetWeekTitleStyle(e.NewValue);
				}
				else if (e.Property == GcDropDownCalendar.WeekNumberStyleProperty)
				{
					SetWeekNumberStyle(e.NewValue);
				}
			}
		}

		private void ClearDayButtonStyle()
		{
			foreach (var item in DayButtonMap)
			{
				var buttons = item.Value;
				if (buttons != null)
				{
					foreach (var button in buttons)
					{
						button.ClearValue(StyleProperty);
					}
				}
			}
		}

		private void ClearWeekNumberStyle()
		{
			foreach (var item in WeekNumbers)
			{
				var numbers = item.Value;
				if (numbers != null)
				{
					foreach (var number in numbers)
					{
						number.ClearValue(StyleProperty);
					}
				}
			}
		}

		private void ClearWeekTitleStyle()
		{
			foreach (var item in WeekTitleMap)
			{
				var titles = item.Value;
				if (titles != null)
				{
					foreach (var title in titles)
					{
						title.ClearValue(StyleProperty);
					}
				}
			}
		}

		private void SetDayButtonStyle(Style style)
		{
			foreach (var item in DayButtonMap)
			{
				var buttons = item.Value;
				if (buttons != null)
				{
					foreach (var button in buttons)
					{
						button.SetValue(StyleProperty, style);
					}
				}
			}
		}

		private void SetWeekNumberStyle(Style style)
		{
			foreach (var item in WeekNumbers)
			{
				var numbers = item.Value;
				if (numbers != null)
				{
					foreach (var number in numbers)
					{
						number.SetValue(StyleProperty, style);
					}
				}
			}
		}

		private void SetWeekTitleStyle(Style style)
		{
			foreach (var item in WeekTitleMap)
			{
				var titles = item.Value;
				if (titles != null)
				{
					foreach (var title in titles)
					{
						title.SetValue(StyleProperty, style);
					}
				}
			}
		}

		/// <summary>
		/// Each map getter creates its map on first access, so callers that enumerate or clear it
		/// never meet null, even before a template is applied.
		/// </summary>
		internal IndexedItemMap<CalendarButton> YearButtons
		{
			get
			{
				if (_yearButtons == null)
				{
					_yearButtons = new IndexedItemMap<CalendarButton>();
				}

				return _yearButtons;
			}
		}

		internal IndexedItemMap<WeekNumber> WeekNumbers
		{
			get
			{
				if (_weekNumbers == null)
				{
					_weekNumbers = new IndexedItemMap<WeekNumber>();
				}

				return _weekNumbers;
			}
		}

		internal IndexedItemMap<WeekTitle> WeekTitleMap
		{
			get
			{
				if (_weekTitles == null)
				{
					_weekTitles = new IndexedItemMap<WeekTitle>();
				}

				return _weekTitles;
			}
		}

		internal IndexedItemMap<CalendarDayButton> DayButtonMap
		{
			get
			{
				if (_dayButtons == null)
				{
					_dayButtons = new IndexedItemMap<CalendarDayButton>();
				}

				return _dayButtons;
			}
		}

		/// <summary>
		/// RemoveHandler with a newly built delegate still removes the earlier one, because
		/// delegates to the same method on the same target compare equal.
		/// </summary>
		private void DetachDayButtonHandlers()
		{
			if (MonthViewGrid != null)
			{
				foreach (var item in DayButtonMap)
				{
					foreach (var button in item.Value)
					{
						button.RemoveHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(OnDayButtonMouseDown));
						button.RemoveHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(OnDayButtonMouseUp));
						button.RemoveHandler(Mouse.MouseEnterEvent, new MouseEventHandler(OnDayButtonMouseEnter));
					}
				}
			}
		}

		private void AttachDayButtonHandlers()
		{
			if (MonthViewGrid != null)
			{
				foreach (var item in DayButtonMap)
				{
					foreach (var button in item.Value)
					{
						// The true argument makes these handlers run even after an inner element
						// has already marked the mouse event handled.
						button.AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(OnDayButtonMouseDown), true);
						button.AddHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(OnDayButtonMouseUp), true);
						button.AddHandler(Mouse.MouseEnterEvent, new MouseEventHandler(OnDayButtonMouseEnter), true);
					}
				}

				// Fills the freshly built month cells right away, so they show data before any
				// refresh event arrives.
				UpdateMonthView();
			}
		}

		private void DetachYearButtonHandlers()
		{
			if (YearViewGrid != null)
			{
				foreach (var item in YearButtons)
				{
					foreach (var button in item.Value)
					{
						button.RemoveHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(OnCalendarButtonMouseDown));
						button.RemoveHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(OnCalendarButtonMouseUp));
						button.RemoveHandler(Mouse.MouseEnterEvent, new MouseEventHandler(OnCalendarButtonMouseEnter));
					}
				}
			}
		}

		private void AttachYearButtonHandlers()
		{
			if (YearViewGrid != null)
			{
				foreach (var item in YearButtons)
				{
					foreach (var button in item.Value)
					{
						button.AddHandler(Mouse.MouseDownEvent, new MouseButtonEventHandler(OnCalendarButtonMouseDown), true);
						button.AddHandler(Mouse.MouseUpEvent, new MouseButtonEventHandler(OnCalendarButtonMouseUp), true);
						button.AddHandler(Mouse.MouseEnterEvent, new MouseEventHandler(OnCalendarButtonMouseEnter), true);
					}
				}

				// The year cells are filled only when the calendar is in Year or Decade mode; in
				// Month mode they wait for a later refresh.
				if (DisplayMode > CalendarMode.Month)
				{
					UpdateYearView();
				}
			}
		}

		private void UpdateYearView()
		{
			if (Calendar != null)
			{
				UpdateYearButtons();
			}
		}

		/// <summary>
		/// The first pass finds the first cell whose range contains the focus date, restores that
		/// cell's first button's visibility and focuses it, then stops. The second pass pushes each
		/// CalendarInfo into every button at the matching index. The focus date is the focus anchor
		/// shifted back by the shift count that GetShiftCount computes from the anchor,
		/// CurrentDate, mode and focused item index.
		/// </summary>
		private void UpdateYearButtons()
		{
			var calendarInfos = Calendar.YearViewProvider.GetCalendarInfos(CurrentDate);
			var focusedIndex = Calendar.GetFocusedItemIndex();
			var shiftCount = CalendarDateHelper.GetShiftCount(Calendar.FocusAnchorDate, CurrentDate, DisplayMode, focusedIndex);
			var focusDate = CalendarDateHelper.ShiftDate(Calendar.FocusAnchorDate, DisplayMode, 0 - shiftCount);
			for (int i = 0; i < calendarInfos.Length; i++)
			{
				if (calendarInfos[i] != null && ShouldFocus(calendarInfos[i], focusDate))
				{
					List<CalendarButton> buttons;
					if (!YearButtons.TryGetValue(i, out buttons))
					{
						// A missing map entry for the matching index ends the search without
						// focusing anything.
						break;
					}

					buttons[0].RestoreVisibility();
					buttons[0].Focus();
					break;
				}
			}

			for (int i = 0; i < calendarInfos.Length; i++)
			{
				List<CalendarButton> buttons;
				if (YearButtons.TryGetValue(i, out buttons))
				{
					foreach (var button in buttons)
					{
						button.SetCalendarInfo(calendarInfos[i]);
					}
				}
			}
		}

		private bool ShouldFocus(CalendarInfo calendarInfo, DateTime focusDate)
		{
			// The date is coerced on the local copy only. A match also needs keyboard focus inside
			// the calendar and a Year or Decade mode, so a refresh never grabs focus from outside.
			CalendarDateHelper.CoerceDate(Calendar, ref focusDate);
			var range = new DateRange(calendarInfo.StartDate, calendarInfo.EndDate);
			if (Calendar.IsKeyboardFocusWithin && Calendar.DisplayMode > CalendarMode.Month
			    && range.Contains(focusDate))
			{
				return true;
			}

			return false;
		}

		private void RefreshDisplay()
		{
			// The header is refreshed in every mode; only the grid for the current mode is
			// refilled.
			UpdateHeader();
			switch (DisplayMode)
			{
				case CalendarMode.Month:
					if (MonthViewGrid != null)
					{
						UpdateMonthView();
					}

					break;

				case CalendarMode.Year:
				case CalendarMode.Decade:
					if (YearViewGrid != null)
					{
						UpdateYearView();
					}

					break;
			}
		}

		/// <summary>
		/// The header comes from the month provider in Month mode and from the year provider
		/// otherwise, always for this item's shifted CurrentDate.
		/// </summary>
		private void UpdateHeader()
		{
			if (Calendar != null)
			{
				if (DisplayMode == CalendarMode.Month)
				{
					SetHeaderInfo(Calendar.MonthViewProvider.GetHeaderInfo(CurrentDate));
				}
				else
				{
					SetHeaderInfo(Calendar.YearViewProvider.GetHeaderInfo(CurrentDate));
				}
			}
		}

		private void UpdateMonthView()
		{
			if (Calendar != null)
			{
				// Week numbers, week titles and day buttons are refilled in that order.
				UpdateWeekNumbers();
				UpdateWeekTitles();
				UpdateDayButtons();
			}
		}

		/// <summary>
		/// Week titles don't depend on the date; each title receives its info and then has its
		/// state recomputed by the calendar.
		/// </summary>
		private void UpdateWeekTitles()
		{
			var titleInfos = Calendar.MonthViewProvider.GetWeekTitleInfos();
			for (int i = 0; i < titleInfos.Length; i++)
			{
				List<WeekTitle> titles;
				if (WeekTitleMap.TryGetValue(i, out titles))
				{
					foreach (var item in titles)
					{
						item.SetWeekTitleInfo(titleInfos[i]);
						Calendar.UpdateWeekTitleState(item);
					}
				}
			}
		}

		/// <summary>
		/// Works like UpdateYearButtons: the first pass focuses the first day button whose date
		/// equals the focus date, and the second pass assigns each DayInfo to the buttons at its
		/// index and recomputes their state.
		/// </summary>
		private void UpdateDayButtons()
		{
			var dayInfos = Calendar.MonthViewProvider.GetDayInfos(CurrentDate);
			var focusedIndex = Calendar.GetFocusedItemIndex();
			var shiftCount = CalendarDateHelper.GetShiftCount(Calendar.FocusAnchorDate, CurrentDate, DisplayMode, focusedIndex);
			var focusDate = CalendarDateHelper.ShiftDate(Calendar.FocusAnchorDate, DisplayMode, 0 - shiftCount);
			for (int i = 0; i < dayInfos.Length; i++)
			{
				if (dayInfos[i] != null && ShouldFocus(dayInfos[i], focusDate))
				{
					List<CalendarDayButton> buttons;
					if (!DayButtonMap.TryGetValue(i, out buttons))
					{
						break;
					}

					buttons[0].RestoreVisibility();
					buttons[0].Focus();
					break;
				}
			}

			for (int i = 0; i < dayInfos.Length; i++)
			{
				List<CalendarDayButton> buttons;
				if (DayButtonMap.TryGetValue(i, out buttons))
				{
					foreach (var button in buttons)
					{
						button.SetDayInfo(dayInfos[i]);
						Calendar.UpdateDayButtonState(button);
					}
				}
			}
		}

		/// <summary>
		/// Requires Month mode, keyboard focus inside the calendar and an exact match between the
		/// day's date and the coerced focus date.
		/// </summary>
		private bool ShouldFocus(DayInfo dayInfo, DateTime focusDate)
		{
			CalendarDateHelper.CoerceDate(Calendar, ref focusDate);
			if (Calendar.IsKeyboardFocusWithin && Calendar.DisplayMode == CalendarMode.Month
			    && dayInfo.Date == focusDate)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Week numbers are assigned by index; numberInfos entries with no matching map entry are
		/// skipped.
		/// </summary>
		private void UpdateWeekNumbers()
		{
			var numberInfos = Calendar.MonthViewProvider.GetWeekNumberInfos(CurrentDate);
			for (int i = 0; i < numberInfos.Length; i++)
			{
				List<WeekNumber> numbers;
				if (WeekNumbers.TryGetValue(i, out numbers))
				{
					foreach (var item in numbers)
					{
						item.SetWeekNumberInfo(numberInfos[i]);
					}
				}
			}
		}

		/// <summary>
		/// Only left-button changes are forwarded, and the event is marked handled only when it is
		/// forwarded. The click count goes along with it.
		/// </summary>
		private void OnDayButtonMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				var item = sender as CalendarDayButton;
				if (item != null && Calendar != null)
				{
					Calendar.ProcessDayButtonMouseDown(item, e.LeftButton, e.ClickCount);
					e.Handled = true;
				}
			}
		}

		private void OnDayButtonMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				var item = sender as CalendarDayButton;
				if (item != null && Calendar != null)
				{
					Calendar.ProcessDayButtonMouseUp(item, e.LeftButton);
					e.Handled = true;
				}
			}
		}

		/// <summary>
		/// Mouse enter is forwarded whatever buttons are pressed; the calendar receives the left
		/// button's current state.
		/// </summary>
		private void OnDayButtonMouseEnter(object sender, MouseEventArgs e)
		{
			var item = sender as CalendarDayButton;
			if (item != null && Calendar != null)
			{
				HandleDayButtonMouseEnter(e, item);
			}
		}

		/// <summary>
		/// Year-view version of OnDayButtonMouseDown, forwarding to the calendar button processor.
		/// </summary>
		private void OnCalendarButtonMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				var item = sender as CalendarButton;
				if (item != null && Calendar != null)
				{
					Calendar.ProcessCalendarButtonMouseDown(item, e.LeftButton, e.ClickCount);
					e.Handled = true;
				}
			}
		}

		private void OnCalendarButtonMouseUp(object sender, MouseButtonEventArgs e)
		{
			if (e.ChangedButton == MouseButton.Left)
			{
				var item = sender as CalendarButton;
				if (item != null && Calendar != null)
				{
					Calendar.ProcessCalendarButtonMouseUp(item, e.LeftButton);
					e.Handled = true;
				}
			}
		}

		private void OnCalendarButtonMouseEnter(object sender, MouseEventArgs e)
		{
			var item = sender as CalendarButton;
			if (item != null && Calendar != null)
			{
				HandleCalendarButtonMouseEnter(e, item);
			}
		}

		/// <summary>
		/// Month mode picks from the day cells; Year and Decade modes pick from the year buttons.
		/// </summary>
		internal DateTime[] GetPickedDays(PickDayType type)
		{
			if (DisplayMode == CalendarMode.Month)
			{
				return GetPickedMonthDays(type);
			}

			return GetPickedYearDays(type);
		}

		/// <summary>
		/// Walks indexes 0 to 41 and reads the first button's DayInfo at each. NormalDay skips
		/// trailing days, because the continue inside the switch moves on to the next index.
		/// TrailingDay adds every day, trailing or not. Any other type adds nothing. The result is
		/// null without a month grid and may be an empty array.
		/// </summary>
		private DateTime[] GetPickedMonthDays(PickDayType type)
		{
			if (MonthViewGrid != null)
			{
				var dates = new List<DateTime>();
				for (int i = 0; i < DayCellCount; i++)
				{
					List<CalendarDayButton> buttons = null;
					if (DayButtonMap.TryGetValue(i, out buttons) && buttons.Count > 0)
					{
						var dayInfo = buttons[0].DayInfo;
						if (dayInfo != null)
						{
							switch (type)
							{
								case PickDayType.NormalDay:
									if (dayInfo.IsTrailing)
									{
										continue;
									}

									dates.Add(dayInfo.Date);
									break;

								case PickDayType.TrailingDay:
									dates.Add(dayInfo.Date);
									continue;
							}
						}
					}
				}

				return dates.ToArray();
			}

			return null;
		}

		/// <summary>
		/// Adds each year button's StartDate to EndDate period to a range collection, skipping
		/// trailing items for NormalDay. The result is null when there is no year grid or no period
		/// was added. Otherwise it is an array sized by ranges.Count and filled by CopyTo.
		/// </summary>
		private DateTime[] GetPickedYearDays(PickDayType type)
		{
			if (YearViewGrid != null)
			{
				var ranges = new DateRangeCollection();
				for (int i = 0; i < YearViewItemCount; i++)
				{
					List<CalendarButton> buttons = null;
					if (YearButtons.TryGetValue(i, out buttons) && buttons.Count > 0)
					{
						var calendarInfo = buttons[0].CalendarInfo;
						if (calendarInfo != null)
						{
							switch (type)
							{
								case PickDayType.NormalDay:
									if (calendarInfo.IsTrailing)
									{
										continue;
									}

									ranges.AddPeriod(calendarInfo.StartDate, calendarInfo.EndDate);
									break;

								case PickDayType.TrailingDay:
									ranges.AddPeriod(calendarInfo.StartDate, calendarInfo.EndDate);
									break;
							}
						}
					}
				}

				if (ranges.HasItems)
				{
					var
						dates = new DateTime[ranges.Count];

					ranges.CopyTo(dates, 0);

					return dates;
				}
			}

			return null;
		}

		internal BatchUpdater TemplateHelper
		{
			get { return _templateHelper; }
		}

		/// <summary>
		/// Change to the correct visual state for the Day/Month/Year/Control.
		/// </summary>
		internal virtual void ChangeVisualState(bool useTransitions)
		{
			switch (DisplayMode)
			{
				case CalendarMode.Month:
					VisualStateManager.GoToState(this, MonthStateName, useTransitions);
					break;

				case CalendarMode.Year:
					VisualStateManager.GoToState(this, YearStateName, useTransitions);
					break;

				case CalendarMode.Decade:
					VisualStateManager.GoToState(this, DecadeStateName, useTransitions);
					break;
			}

			if (!IsEnabled)
			{
				VisualStateManager.GoToState(this, "Disabled", useTransitions);
			}
			else
			{
				VisualStateManager.GoToState(this, "Normal", useTransitions);
			}
		}

		internal void RefreshVisualState(bool useTransitions)
		{
			// Does nothing while TemplateHelper reports that it can't refresh.
			if (TemplateHelper.CanRefresh)
			{
				ChangeVisualState(true);
			}
		}

		internal void RefreshVisualState()
		{
			RefreshVisualState(true);
		}

		/// <summary>
		/// Registered in the static constructor as the IsEnabled change callback.
		/// </summary>
		internal static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var item = d as CalendarItem;
			if (item != null)
			{
				item.RefreshVisualState();
			}
		}

		/// <summary>
		/// The event is marked handled after it is forwarded, so it does not go on to other
		/// handlers.
		/// </summary>
		private void HandleDayButtonMouseEnter(MouseEventArgs e, CalendarDayButton button)
		{
			Calendar.ProcessDayButtonMouseEnter(button, e.LeftButton);
			e.Handled = true;
		}

		private void HandleCalendarButtonMouseEnter(MouseEventArgs e, CalendarButton button)
		{
			Calendar.ProcessCalendarButtonMouseEnter(button, e.LeftButton);
			e.Handled = true;
		}

		#endregion

		#region Private Fields

		/// <summary>
		/// Created with the instance, so TemplateHelper never returns null.
		/// </summary>
		private BatchUpdater
			_templateHelper = new BatchUpdater();

		#endregion
	}
}
