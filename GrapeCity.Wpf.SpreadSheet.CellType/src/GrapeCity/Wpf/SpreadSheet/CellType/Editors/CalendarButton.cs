/*
 * Shows one cell of a drop-down calendar as a button whose visual states follow a CalendarInfo
 * object. SetCalendarInfo copies the info's trailing, selected-days and highlighted flags into
 * read-only dependency properties. It puts the info into Content for the template and subscribes
 * to its PropertyChanged so the flags stay in step. Flag, focus and ShowTrailing changes all end
 * in RefreshVisualStates, which picks the Selected, Active and focus states, hides or shows the
 * button and adjusts the text foreground. Each template application binds ShowTrailing and
 * CalendarSelectionBackground one-way to the nearest GcDropDownCalendar ancestor. Updates are
 * bracketed by UpdateScope.m_bvk and m_bvl, and states are refreshed only while UpdateScope.p_bvm
 * is true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
	/// <summary>
	/// CalendarButton
	/// </summary>
	[TemplatePart(Name = "PART_Content", Type = typeof(FrameworkElement))]
	[TemplateVisualState(Name = "Selected", GroupName = "SelectionStates")]
	[TemplateVisualState(Name = "Unselected", GroupName = "SelectionStates")]
	[TemplateVisualState(Name = "CalendarButtonFocused", GroupName = "CalendarButtonFocusStates")]
	[TemplateVisualState(Name = "CalendarButtonUnfocused", GroupName = "CalendarButtonFocusStates")]
	[DesignTimeVisible(false)]
	public sealed class CalendarButton : Button
	{
		private const string IsTrailingPropertyName = "IsTrailing";
		/// <summary>
		/// Maps a CalendarInfo property name to the read-only flag that must be re-read when that
		/// property changes; filled once by the static constructor.
		/// </summary>
		private static readonly Dictionary<string, int> _propertyKinds;
		private const string SelectedBackgroundName = "SelectedBackground";
		/// <summary>
		/// The template's "SelectedBackground" rectangle, which receives
		/// CalendarSelectionBackground; when the template has no such Rectangle this is null and
		/// the brush is ignored.
		/// </summary>
		private Rectangle _selectedBackground;
		/// <summary>
		/// Nearest GcDropDownCalendar ancestor, looked up again on every template application and
		/// used as the source of the ShowTrailing and CalendarSelectionBackground bindings.
		/// </summary>
		private GcDropDownCalendar _ownerCalendar;
		/// <summary>
		/// Shared by every update path in this class: m_bvk and m_bvl calls bracket a group of
		/// property writes, and p_bvm gates RefreshVisualStates.
		/// </summary>
		private BatchUpdater _updateScope = new BatchUpdater();
		private const int IsInactiveKind = 1;
		/// <summary>
		/// IsTrailing shares kind 1 with IsInactive, so a change reported under either name
		/// re-reads CalendarInfo.IsTrailing into IsInactive.
		/// </summary>
		private const int IsTrailingKind = 1;
		private const int HasSelectedDaysKind = 2;
		private const int IsHighlightedKind = 3;

		// Summary:
		//     Identifies the Index dependency property.
		internal static readonly DependencyProperty IndexProperty;

		private static readonly DependencyPropertyKey IsInactivePropertyKey;

		// Summary:
		//     Identifies the IsInactive dependency property.
		public static readonly DependencyProperty IsInactiveProperty;

		private static readonly DependencyPropertyKey CalendarInfoPropertyKey;

		// Summary:
		//     Identifies the CalendarInfo dependency property.
		public static readonly DependencyProperty CalendarInfoProperty;

		private static readonly DependencyPropertyKey HasSelectedDaysPropertyKey;

		// Summary:
		//     Identifies the HasSelectedDays dependency property.
		public static readonly DependencyProperty HasSelectedDaysProperty;

		private static readonly DependencyPropertyKey IsHighlightedPropertyKey;

		// Summary:
		//     Identifies the IsHighlighted dependency property.
		public static readonly DependencyProperty IsHighlightedProperty;

		// Summary:
		//     Gets the System.Windows.DependencyProperty that is used for the ShowTrailing
		//     property
		internal static readonly DependencyProperty ShowTrailingProperty;

		// Summary:
		//     Gets the System.Windows.DependencyProperty that is used for CalendarSelectionBackground
		//     property
		internal static readonly DependencyProperty CalendarSelectionBackgroundProperty;

		// Summary:
		//     Gets the string that is the name of the PART_Content.
		internal const string ContentName = "PART_Content";
		internal const string ContentTextName = "ContentText";

		/// <summary>
		/// True while HideButton's local Opacity, IsHitTestVisible and Focusable values are in
		/// place; this keeps RestoreVisibility from clearing local values it did not set.
		/// </summary>
		private bool _isHidden;
		/// <summary>
		/// PART_Content from the current template; it is null before a template is applied or when
		/// the part is missing, and then UpdateContentForeground does nothing.
		/// </summary>
		private FrameworkElement _contentElement;

		/// <summary>
		/// ctor
		/// </summary>
		public CalendarButton()
		{
			// Enabling or disabling the button swaps the content text between its normal
			// foreground and the disabled brush.
			this.IsEnabledChanged += this.OnIsEnabledChanged;
		}

		private void OnIsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			this.UpdateContentForeground();
		}

		/// <summary>
		/// Runs from the static constructor after the dictionary exists; Add throws on a duplicate
		/// key, so this must run only once.
		/// </summary>
		private static void InitializePropertyKinds()
		{
			CalendarButton._propertyKinds.Add("IsInactive", 1);
			CalendarButton._propertyKinds.Add("IsTrailing", 1);
			CalendarButton._propertyKinds.Add("HasSelectedDays", 2);
			CalendarButton._propertyKinds.Add("IsHighlighted", 3);
		}
		/// <summary>
		/// Runs before a new template is applied, so the old bindings stop tracking a previous
		/// owner.
		/// </summary>
		private void ClearOwnerBindings()
		{
			BindingOperations.ClearBinding(this, CalendarButton.ShowTrailingProperty);
			BindingOperations.ClearBinding(this, CalendarButton.CalendarSelectionBackgroundProperty);
		}
		private void BindToOwnerCalendar()
		{
			// The template part is read before the bindings are set, so the first
			// CalendarSelectionBackground value delivered by SetBinding can already reach the
			// rectangle.
			this._selectedBackground = (base.GetTemplateChild("SelectedBackground") as Rectangle);
			this._ownerCalendar = VisualTreeUtilities.FindAncestor<GcDropDownCalendar>(this);
			Binding binding = new Binding("ShowTrailing")
			{
				Mode = BindingMode.OneWay,
				Source = this._ownerCalendar
			};
			base.SetBinding(CalendarButton.ShowTrailingProperty, binding);
			Binding selectionBackgroundBinding = new Binding("CalendarSelectionBackground")
			{
				Mode = BindingMode.OneWay,
				Source = this._ownerCalendar
			};
			base.SetBinding(CalendarButton.CalendarSelectionBackgroundProperty, selectionBackgroundBinding);
		}

		// Summary:
		//     Gets or sets a value that represents the index of this object in a collection
		//     of CalendarButton.
		internal int Index
		{
			get
			{
				return (int)base.GetValue(CalendarButton.IndexProperty);
			}
			set
			{
				base.SetValue(CalendarButton.IndexProperty, value);
			}
		}

		// Summary:
		//     Gets the calendar information displayed by this button.
		public CalendarInfo CalendarInfo
		{
			get
			{
				return (CalendarInfo)base.GetValue(CalendarButton.CalendarInfoProperty);
			}
		}

		// Summary:
		//     Gets a value indicating whether this button is inactive.
		public bool IsInactive
		{
			get
			{
				return (bool)base.GetValue(CalendarButton.IsInactiveProperty);
			}
		}

		// Summary:
		//     Gets a value indicating whether this button contains selected days.
		public bool HasSelectedDays
		{
			get
			{
				return (bool)base.GetValue(CalendarButton.HasSelectedDaysProperty);
			}
		}

		public bool IsHighlighted
		{
			get
			{
				return (bool)base.GetValue(CalendarButton.IsHighlightedProperty);
			}
		}
		internal void SetIsInactive(bool value)
		{
			base.SetValue(CalendarButton.IsInactivePropertyKey, value);
		}
		internal void SetCalendarInfo(CalendarInfo value)
		{
			base.SetValue(CalendarButton.CalendarInfoPropertyKey, value);
		}
		internal void SetHasSelectedDays(bool value)
		{
			base.SetValue(CalendarButton.HasSelectedDaysPropertyKey, value);
		}
		internal void ClearHasSelectedDays()
		{
			base.ClearValue(CalendarButton.HasSelectedDaysPropertyKey);
		}
		internal void SetIsHighlighted(bool value)
		{
			base.SetValue(CalendarButton.IsHighlightedPropertyKey, value);
		}

		// Summary:
		//     Applies the state of the new calendar information to the button.
		//
		// Parameters:
		//   d:
		//     The CalendarButton object whose CalendarInfo changed.
		//
		//   e:
		//     Event data for the event.
		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Only internal listener - argument has already been validated")]
		private static void OnCalendarInfoChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CalendarButton calendarButton = d as CalendarButton;
			if (calendarButton != null)
			{
				// Each flag setter below fires OnStateFlagChanged; the setters are bracketed by
				// m_bvk and m_bvl, and states are refreshed once afterwards, which leaves it to
				// the p_bvm check whether those intermediate refreshes do anything.
				calendarButton.UpdateScope.m_bvk();
				CalendarInfo calendarInfo = calendarButton.CalendarInfo;
				if (calendarInfo != null)
				{
					// The info itself becomes Content so the template can display it; IsInactive
					// is taken from the info's IsTrailing.
					calendarButton.SetValue(ContentControl.ContentProperty, calendarInfo);
					calendarButton.SetIsInactive(calendarInfo.IsTrailing);
					calendarButton.SetHasSelectedDays(calendarInfo.HasSelectedDays);
					calendarButton.SetIsHighlighted(calendarInfo.IsHighlighted);
				}
				else
				{
					// A null info clears the content and resets all three flags to their
					// registered default of false.
					calendarButton.ClearValue(ContentControl.ContentProperty);
					calendarButton.ClearValue(CalendarButton.IsInactivePropertyKey);
					calendarButton.ClearValue(CalendarButton.HasSelectedDaysPropertyKey);
					calendarButton.ClearValue(CalendarButton.IsHighlightedPropertyKey);
				}
				calendarButton.UpdateScope.m_bvl();
				calendarButton.RefreshVisualStates();
				// The subscription is switched last, using the old and new values carried by the
				// change event.
				calendarButton.UpdateCalendarInfoSubscription(e);
			}
		}
		private void UpdateCalendarInfoSubscription(DependencyPropertyChangedEventArgs e)
		{
			// The handler is detached from the old info before it is attached to the new one, so
			// the button reacts only to the info it currently shows.
			CalendarInfo oldInfo = e.OldValue as CalendarInfo;
			CalendarInfo newInfo = e.NewValue as CalendarInfo;
			if (oldInfo != null)
			{
				((INotifyPropertyChanged)oldInfo).PropertyChanged -= this.OnCalendarInfoPropertyChanged;
			}
			if (newInfo != null)
			{
				((INotifyPropertyChanged)newInfo).PropertyChanged += this.OnCalendarInfoPropertyChanged;
			}
		}
		private void OnCalendarInfoPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			CalendarInfo calendarInfo = sender as CalendarInfo;
			if (calendarInfo != null)
			{
				this.UpdateScope.m_bvk();
				// Example: PropertyName "HasSelectedDays" gives kind 2 and only that flag is
				// re-read; a name not in the dictionary updates no flag, but the states are still
				// refreshed below.
				int propertyKind = -1;
				if (CalendarButton._propertyKinds.TryGetValue(e.PropertyName, out propertyKind))
				{
					switch (propertyKind)
					{
						case 1:
							base.SetValue(CalendarButton.IsInactivePropertyKey, calendarInfo.IsTrailing);
							break;
						case 2:
							base.SetValue(CalendarButton.HasSelectedDaysPropertyKey, calendarInfo.HasSelectedDays);
							break;
						case 3:
							this.SetIsHighlighted(calendarInfo.IsHighlighted);
							break;
					}
				}
				this.UpdateScope.m_bvl();
				this.RefreshVisualStates();
			}
		}

		internal BatchUpdater UpdateScope
		{
			get
			{
				return this._updateScope;
			}
		}

		/// <summary>
		/// Visibility is decided first. Selected applies when HasSelectedDays or IsHighlighted is
		/// true, Inactive when IsInactive is true, and the focused state when this button itself
		/// has keyboard focus. In the positive cases the state names go to VisualStateHelper.m_bhw;
		/// otherwise GoToState is called with the negative state. The foreground is adjusted last.
		/// </summary>
		internal void UpdateVisualStates(bool useTransitions)
		{
			this.UpdateVisibility();
			if (this.HasSelectedDays || this.IsHighlighted)
			{
				VisualStateHelper.m_bhw(this, useTransitions, new string[] { "Selected", "Unselected" });
			}
			else
			{
				VisualStateManager.GoToState(this, "Unselected", useTransitions);
			}
			if (!this.IsInactive)
			{
				VisualStateHelper.m_bhw(this, useTransitions, new string[] { "Active", "Inactive" });
			}
			else
			{
				VisualStateManager.GoToState(this, "Inactive", useTransitions);
			}
			if (base.IsKeyboardFocused)
			{
				VisualStateHelper.m_bhw(this, useTransitions, new string[] { "CalendarButtonFocused", "CalendarButtonUnfocused" });
			}
			else
			{
				VisualStateManager.GoToState(this, "CalendarButtonUnfocused", useTransitions);
			}
			this.UpdateContentForeground();
		}
		internal void RefreshVisualStates(bool useTransitions)
		{
			// While p_bvm is false nothing is updated; the paths that bracket their writes with
			// m_bvk and m_bvl call this again afterwards.
			if (this.UpdateScope.p_bvm)
			{
				this.UpdateVisualStates(useTransitions);
			}
		}
		/// <summary>
		/// Uses transitions; only CompleteTemplateUpdate refreshes without them.
		/// </summary>
		internal void RefreshVisualStates()
		{
			this.RefreshVisualStates(true);
		}
		/// <summary>
		/// Change callback shared by IsInactive, HasSelectedDays and IsHighlighted.
		/// </summary>
		internal static void OnStateFlagChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CalendarButton calendarButton = d as CalendarButton;
			if (calendarButton != null)
			{
				calendarButton.RefreshVisualStates();
			}
		}

		/// <summary>
		/// Bound from the owner calendar; its registered default of true keeps inactive (trailing)
		/// buttons visible.
		/// </summary>
		internal bool ShowTrailing
		{
			get
			{
				return (bool)base.GetValue(CalendarButton.ShowTrailingProperty);
			}
			set
			{
				base.SetValue(CalendarButton.ShowTrailingProperty, value);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Only internal listener - argument has already been validated")]
		private static void OnShowTrailingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CalendarButton calendarButton = d as CalendarButton;
			if (calendarButton != null)
			{
				calendarButton.RefreshVisualStates();
			}
		}

		internal Brush CalendarSelectionBackground
		{
			get
			{
				return (Brush)base.GetValue(CalendarButton.CalendarSelectionBackgroundProperty);
			}
			set
			{
				base.SetValue(CalendarButton.CalendarSelectionBackgroundProperty, value);
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1", Justification = "Only internal listener - argument has already been validated")]
		private static void OnCalendarSelectionBackgroundChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			CalendarButton calendarButton = d as CalendarButton;
			if (calendarButton != null)
			{
				calendarButton.ApplySelectionBackground(e);
			}
		}

		/// <summary>
		/// A null or non-Brush new value clears the rectangle's local Fill so the template's own
		/// fill applies again; without a SelectedBackground part the change is ignored.
		/// </summary>
		private void ApplySelectionBackground(DependencyPropertyChangedEventArgs e)
		{
			if (this._selectedBackground != null)
			{
				Brush brush = e.NewValue as Brush;
				if (brush != null)
				{
					this._selectedBackground.Fill = brush;
					return;
				}
				this._selectedBackground.ClearValue(Shape.FillProperty);
			}
		}

		/// <summary>
		/// Example: with a CalendarInfo set, ShowTrailing false and IsInactive true, this is true;
		/// with ShowTrailing true the same inactive button stays visible. A button with no
		/// CalendarInfo is always hidden.
		/// </summary>
		private bool ShouldHide
		{
			get
			{
				return this.CalendarInfo == null || (!this.ShowTrailing && this.IsInactive);
			}
		}

		private void UpdateVisibility()
		{
			if (this.ShouldHide)
			{
				this.HideButton();
				return;
			}
			this.RestoreVisibility();
		}
		/// <summary>
		/// Clearing the local values lets style and template values take effect again; this does
		/// nothing unless HideButton set them.
		/// </summary>
		internal void RestoreVisibility()
		{
			if (this._isHidden)
			{
				base.ClearValue(UIElement.OpacityProperty);
				base.ClearValue(UIElement.IsHitTestVisibleProperty);
				base.ClearValue(FrameworkElement.FocusableProperty);
				this._isHidden = false;
			}
		}
		/// <summary>
		/// Hiding uses Opacity 0 rather than Visibility, so the button keeps its layout slot while
		/// it cannot be clicked or focused.
		/// </summary>
		private void HideButton()
		{
			if (!this._isHidden)
			{
				base.Opacity = 0.0;
				base.IsHitTestVisible = false;
				base.Focusable = false;
				this._isHidden = true;
			}
		}

		/// <summary>
		/// When overridden in a derived class, is invoked whenever application code or internal processes (such as a rebuilding layout pass) call <see cref="M:System.Windows.Controls.Control.ApplyTemplate" />. In simplest terms, this means the method is called just before a UI element displays in an application. For more information, see Remarks.
		/// </summary>
		public override void OnApplyTemplate()
		{
			// Detaching before base.OnApplyTemplate drops the owner bindings and the old content
			// reference; attaching afterwards reads the new template's parts.
			this.DetachTemplate();
			base.OnApplyTemplate();
			this.AttachTemplate();
		}

		private void DetachTemplate()
		{
			// Paired with the m_bvl in CompleteTemplateUpdate, which runs later from the
			// dispatcher.
			this.UpdateScope.m_bvk();
			this.ClearOwnerBindings();
			if (this._contentElement != null)
			{
				this._contentElement = null;
			}
		}
		private void AttachTemplate()
		{
			this._contentElement = (base.GetTemplateChild(ContentName) as FrameworkElement);
			this.BindToOwnerCalendar();
			// Background priority defers the final refresh until higher-priority dispatcher work
			// such as layout has run, so the new parts and bindings are in place first.
			base.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(this.CompleteTemplateUpdate));
		}

		/// <summary>
		/// Only the first TextBlock named ContentText inside the content is touched. When enabled,
		/// a local Foreground is cleared and an unset one is left alone; when disabled,
		/// GcDropDownCalendar.DisabledForegroundBrush is set locally.
		/// </summary>
		private void UpdateContentForeground()
		{
			if (this._contentElement != null)
			{
				List<TextBlock> textBlocks = VisualTreeUtilities.FindDescendants<TextBlock>(this._contentElement);
				foreach (TextBlock textBlock in textBlocks)
				{
					if (textBlock != null && string.CompareOrdinal(textBlock.Name, ContentTextName) == 0)
					{
						if (IsEnabled)
						{
							if (textBlock.ReadLocalValue(TextBlock.ForegroundProperty) == DependencyProperty.UnsetValue)
							{
								break;
							}
							textBlock.ClearValue(TextBlock.ForegroundProperty);
						}
						else
						{
							textBlock.Foreground = GcDropDownCalendar.DisabledForegroundBrush;
						}
						break;
					}
				}
			}
		}

		[SuppressMessage("Microsoft.Design", "CA1504:ReviewMisleadingFieldNames")]
		static CalendarButton()
		{
			// A capacity of 4 matches the four names added by InitializePropertyKinds at the end
			// of this constructor.
			CalendarButton._propertyKinds = new Dictionary<string, int>(4);
			Type typeFromHandle = typeof(CalendarButton);
			DefaultStyleKeyProperty.OverrideMetadata(typeFromHandle, new FrameworkPropertyMetadata(typeFromHandle));
			CalendarButton.IndexProperty = DependencyProperty.Register("Index", typeof(int), typeFromHandle, new PropertyMetadata(0));
			// The three read-only flags share OnStateFlagChanged, so any flag change refreshes the
			// visual states.
			CalendarButton.IsInactivePropertyKey = DependencyProperty.RegisterReadOnly("IsInactive", typeof(bool), typeFromHandle, new PropertyMetadata(false, CalendarButton.OnStateFlagChanged));
			CalendarButton.IsInactiveProperty = CalendarButton.IsInactivePropertyKey.DependencyProperty;
			CalendarButton.CalendarInfoPropertyKey = DependencyProperty.RegisterReadOnly("CalendarInfo", typeof(CalendarInfo), typeFromHandle, new PropertyMetadata(null, CalendarButton.OnCalendarInfoChanged));
			CalendarButton.CalendarInfoProperty = CalendarButton.CalendarInfoPropertyKey.DependencyProperty;
			CalendarButton.HasSelectedDaysPropertyKey = DependencyProperty.RegisterReadOnly("HasSelectedDays", typeof(bool), typeFromHandle, new PropertyMetadata(false, CalendarButton.OnStateFlagChanged));
			CalendarButton.HasSelectedDaysProperty = CalendarButton.HasSelectedDaysPropertyKey.DependencyProperty;
			CalendarButton.IsHighlightedPropertyKey = DependencyProperty.RegisterReadOnly("IsHighlighted", typeof(bool), typeof(CalendarButton), new PropertyMetadata(false, CalendarButton.OnStateFlagChanged));
			CalendarButton.IsHighlightedProperty = CalendarButton.IsHighlightedPropertyKey.DependencyProperty;
			CalendarButton.ShowTrailingProperty = DependencyProperty.Register("ShowTrailing", typeof(bool), typeof(CalendarButton), new PropertyMetadata(true, CalendarButton.OnShowTrailingChanged));
			CalendarButton.CalendarSelectionBackgroundProperty = DependencyProperty.Register("CalendarSelectionBackground", typeof(Brush), typeof(CalendarButton), new PropertyMetadata(null, new PropertyChangedCallback(CalendarButton.OnCalendarSelectionBackgroundChanged)));

			// Must run after the dictionary is created at the top of this constructor.
			InitializePropertyKinds();
		}

		/// <summary>
		/// Invoked when the button receives keyboard focus; refreshes the visual states.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			// Focus changes switch between CalendarButtonFocused and CalendarButtonUnfocused
			// through the refresh.
			base.OnGotKeyboardFocus(e);
			this.RefreshVisualStates();
		}
		/// <summary>
		/// Invoked when the button loses keyboard focus; refreshes the visual states.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
		{
			base.OnLostKeyboardFocus(e);
			this.RefreshVisualStates();
		}

		/// <summary>
		/// Closes the group opened in DetachTemplate and refreshes without transitions, so after a
		/// template change the button shows its current state at once.
		/// </summary>
		private void CompleteTemplateUpdate()
		{
			this.UpdateScope.m_bvl();
			this.RefreshVisualStates(false);
		}
	}
}
