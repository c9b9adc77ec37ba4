/*
 * Implements a headered items control whose items are shown in a Popup template part.
 * IsDropDownOpen is the central state. Its change callback raises DropDownOpened or
 * DropDownClosed, then updates the Checked/Unchecked/Indeterminate visual state, then raises
 * IsDropDownOpenedChanged. Each time the popup opens, sizing, offset and keyboard focus are set in
 * a dispatcher callback at ContextIdle, based on the button's actual size, PopupPlacement and
 * HorizontalPopupAlignment. The Normal, MouseOver and Disabled states are switched from
 * OnApplyTemplate, IsEnabledChanged and the mouse enter and leave overrides, and mouse-over
 * changes are ignored while the drop down is open.
 */
using System;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows;
using System.ComponentModel;

namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
	[DesignTimeVisible(false)]
	[TemplatePart(Name = "IsDropDownOpenToggle", Type = typeof(ToggleButton))]
	[TemplatePart(Name = "Popup", Type = typeof(Popup))]
	[TemplateVisualState(Name = "DropDownGlyphPositionRight", GroupName = "DropDownGlyphPositionStates")]
	[TemplateVisualState(Name = "DropDownGlyphPositionBottom", GroupName = "DropDownGlyphPositionStates")]
	[TemplateVisualState(Name = "DropDownGlyphPositionLeft", GroupName = "DropDownGlyphPositionStates")]
	[TemplateVisualState(Name = "DropDownGlyphPositionTop", GroupName = "DropDownGlyphPositionStates")]
	[TemplateVisualState(Name = "Normal", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "MouseOver", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Disabled", GroupName = "CommonStates")]
	[TemplateVisualState(Name = "Checked", GroupName = "CheckStates")]
	[TemplateVisualState(Name = "Unchecked", GroupName = "CheckStates")]
	[TemplateVisualState(Name = "Indeterminate", GroupName = "CheckStates")]
	public class DropDownButton : HeaderedItemsControl
	{
		/// <summary>
		/// Gives themes a resource key scoped to this type under which a glyph template can be
		/// defined.
		/// </summary>
		public static readonly ComponentResourceKey GlyphTemplateKey = new ComponentResourceKey(typeof(DropDownButton), "GlyphTemplateKey");
		/// <summary>
		/// Both template parts are assigned in OnApplyTemplate and stay null when the template has
		/// no element of that name and type.
		/// </summary>
		private Popup _Popup;
		private ToggleButton _IsDropDownOpenToggle;

		/// <summary>
		/// These events are registered with Bubble routing, so ancestors can handle the open and
		/// close of any nested DropDownButton.
		/// </summary>
		public static readonly RoutedEvent DropDownClosedEvent = EventManager.RegisterRoutedEvent("DropDownClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));
		public event RoutedEventHandler DropDownClosed
		{
			add { AddHandler(DropDownClosedEvent, value); }
			remove { RemoveHandler(DropDownClosedEvent, value); }
		}

		public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent("DropDownOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));
		public event RoutedEventHandler DropDownOpened
		{
			add { AddHandler(DropDownOpenedEvent, value); }
			remove { RemoveHandler(DropDownOpenedEvent, value); }
		}

		public static readonly RoutedEvent IsDropDownOpenedChangedEvent = EventManager.RegisterRoutedEvent("IsDropDownOpenedChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));
		public event RoutedEventHandler IsDropDownOpenedChanged
		{
			add { AddHandler(IsDropDownOpenedChangedEvent, value); }
			remove { RemoveHandler(IsDropDownOpenedChangedEvent, value); }
		}

		public static readonly DependencyProperty ClickModeProperty = DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(DropDownButton), new PropertyMetadata((ClickMode)ClickMode.Press));
		/// <summary>
		/// Gets or sets value specifying when the up should be opened.
		/// </summary>
		[BrowsableAttribute(true)]
		[CategoryAttribute("DropDownButton"), DescriptionAttribute("Specifies when the drop down should be opened.")]
		public ClickMode ClickMode
		{
			get { return (ClickMode)GetValue(ClickModeProperty); }
			set { SetValue(ClickModeProperty, value); }
		}

		public static readonly DependencyProperty CloseOnClickProperty = DependencyProperty.Register("CloseOnClick", typeof(bool), typeof(DropDownButton));
		/// <summary>
		/// Gets or sets value determining whether the drop down will close when click event happens within the drop down.
		/// Default value is <b>false</b>.
		/// </summary>
		[BrowsableAttribute(true)]
		[CategoryAttribute("DropDownButton"), DescriptionAttribute("Determines whether the drop down should close when a click event happens within it.")]
		public bool CloseOnClick
		{
			get { return (bool)GetValue(CloseOnClickProperty); }
			set { SetValue(CloseOnClickProperty, value); }
		}

		/// <summary>
		/// No metadata is passed, so CornerRadius, DropDownCornerRadius and DropDownPadding default
		/// to all-zero values.
		/// </summary>
		public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DropDownButton));
		/// <summary>
		/// Gets or sets value specifying the corner radius of the button.
		/// </summary>
		[BrowsableAttribute(true)]
		[CategoryAttribute("DropDownButton"), DescriptionAttribute("Specifies the corner radius of the button.")]
		public CornerRadius CornerRadius
		{
			get { return (CornerRadius)GetValue(CornerRadiusProperty); }
			set { SetValue(CornerRadiusProperty, value); }
		}

		public static readonly DependencyProperty DropDownCornerRadiusProperty = DependencyProperty.Register("DropDownCornerRadius", typeof(CornerRadius), typeof(DropDownButton));
		/// <summary>
		/// Gets or sets value specifying the corner radius of the border surrounding the drop down.
		/// </summary>
		[BrowsableAttribute(true)]
		[CategoryAttribute("DropDownButton"), DescriptionAttribute("Specifies the corner radius of the border surrounding the drop down.")]
		public CornerRadius DropDownCornerRadius
		{
			get { return (CornerRadius)GetValue(DropDownCornerRadiusProperty); }
			set { SetValue(DropDownCornerRadiusProperty, value); }
		}

		public static readonly DependencyProperty DropDownPaddingProperty = DependencyProperty.Register("DropDownPadding", typeof(Thickness), typeof(DropDownButton));
		/// <summary>
		/// Gets or sets value specifying the padding for the border surrounding the drop down.
		/// </summary>
		[BrowsableAttribute(true)]
		[CategoryAttribute("DropDownButton"), DescriptionAttribute("Specifies the padding for the border surrounding the drop down.")]
		public Thickness DropDownPadding
		{
			get { return (Thickness)GetValue(DropDownPaddingProperty); }
			set { SetValue(DropDownPaddingProperty, value); }
		}

		/// <summary>
		/// The default Bottom is one of the two placements for which SetPopupPosition applies a
		/// minimum width and HorizontalPopupAlignment.
		/// </summary>
		public static readonly DependencyProperty PopupPlacementProperty = DependencyProperty.Register("PopupPlacement", typeof(PlacementMode), typeof(DropDownButton), new PropertyMetadata((PlacementMode)PlacementMode.Bottom));
		/// <summary>
		/// Gets or sets value specifying the placement mode for the Popup which displays the drop down.
		/// </summary>
		[BrowsableAttribute(true)]
		[CategoryAttribute("DropDownButton"), DescriptionAttribute("Placement mode for the Popup which displays the drop down.")]
		public PlacementMode PopupPlacement
		{
			get { return (PlacementMode)GetValue(PopupPlacementProperty); }
			set { SetValue(PopupPlacementProperty, value); }
		}

		/// <summary>
		/// The default Left leaves HorizontalOffset at 0 in SetPopupPosition, so the popup's left
		/// edge stays aligned with the button's left edge.
		/// </summary>
		public static readonly DependencyProperty HorizontalPopupAlignmentProperty = DependencyProperty.Register("HorizontalPopupAlignment", typeof(HorizontalAlignment), typeof(DropDownButton), new UIPropertyMetadata(HorizontalAlignment.Left));
		/// <summary>
		/// Gets or sets value specifying the horizontal alignment of the popup in relationship to the button. Applies when PlacementMode is Bottom or Top.
		/// </summary>
		[BrowsableAttribute(true)]
		[CategoryAttribute("DropDownButton"), DescriptionAttribute("Horizontal alignment of the popup in relationship to the button. Applies when PlacementMode is Bottom or Top.")]
		public HorizontalAlignment HorizontalPopupAlignment
		{
			get { return (HorizontalAlignment)GetValue(HorizontalPopupAlignmentProperty); }
			set { SetValue(HorizontalPopupAlignmentProperty, value); }
		}

		/// <summary>
		/// The boxed bool old and new values are cast to bool? for the handler; because the default
		/// is false, the first open arrives as old false and new true.
		/// </summary>
		public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DropDownButton), new PropertyMetadata(false, new PropertyChangedCallback((s, e) => ((DropDownButton)s).HandleIsDropDownOpenChanged((bool?)e.OldValue, (bool?)e.NewValue))));
		/// <summary>
		/// Gets or sets value that specifies whether drop down in opened.
		/// </summary>
		[BrowsableAttribute(false)]
		public bool IsDropDownOpen
		{
			get { return (bool)GetValue(IsDropDownOpenProperty); }
			set { SetCurrentValue(IsDropDownOpenProperty, value); }
		}

		/// <summary>
		/// PositiveInfinity as the default means the popup height is not capped.
		/// </summary>
		public static readonly DependencyProperty MaximumDropDownHeightProperty = DependencyProperty.Register("MaximumDropDownHeight", typeof(double), typeof(DropDownButton), new UIPropertyMetadata(double.PositiveInfinity));
		/// <summary>
		/// Gets or sets value of MaxHeight property of the popup contained within this DropDownButton.
		/// </summary>
		public double MaximumDropDownHeight
		{
			get { return (double)GetValue(MaximumDropDownHeightProperty); }
			set { SetCurrentValue(MaximumDropDownHeightProperty, value); }
		}

		public static readonly DependencyProperty ShowDropDownGlyphProperty = DependencyProperty.Register("ShowDropDownGlyph", typeof(bool), typeof(DropDownButton), new PropertyMetadata(true));
		/// <summary>
		/// Gets or sets value that specifies whether arrow glyph is displayed on DropDownButton.
		/// </summary>
		[BrowsableAttribute(true)]
		[CategoryAttribute("DropDownButton"), DescriptionAttribute("Specifies whether to show the glyph.")]
		public bool ShowDropDownGlyph
		{
			get { return (bool)GetValue(ShowDropDownGlyphProperty); }
			set { SetValue(ShowDropDownGlyphProperty, value); }
		}

		public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register("StaysOpen", typeof(bool), typeof(DropDownButton), new UIPropertyMetadata(false));
		public bool StaysOpen
		{
			get { return (bool)GetValue(StaysOpenProperty); }
			set { SetCurrentValue(StaysOpenProperty, value); }
		}

		public static readonly DependencyProperty ToggleButtonStyleProperty = DependencyProperty.Register("ToggleButtonStyle", typeof(Style), typeof(DropDownButton));
		[BrowsableAttribute(true)]
		[CategoryAttribute("DropDownButton"), DescriptionAttribute("Specifies a Style for the internal ToggleButton.")]
		public Style ToggleButtonStyle
		{
			get { return (Style)GetValue(ToggleButtonStyleProperty); }
			set { SetValue(ToggleButtonStyleProperty, value); }
		}


		static DropDownButton()
		{
			// Points the default style lookup at the theme style keyed by DropDownButton.
			DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
		}


		/// <summary>
		/// This flag is set before base.OnApplyTemplate and never cleared. It only guards
		/// GoToPopupPlacementState, whose states exist only once a template is applied.
		/// </summary>
		bool IsTemplateApplied;
		public override void OnApplyTemplate()
		{
			IsTemplateApplied = true;

			base.OnApplyTemplate();

			_IsDropDownOpenToggle = GetTemplateChild("IsDropDownOpenToggle") as ToggleButton;

			_Popup = GetTemplateChild("Popup") as Popup;
			if (_Popup != null)
			{
				// Positioning is deferred to ContextIdle so the popup child has been measured and
				// arranged; otherwise the DesiredSize and ActualWidth values read in
				// SetPopupPosition could still be stale.
				_Popup.Opened += (sender, e) => { Dispatcher.BeginInvoke(new Action(SetPopupPosition), System.Windows.Threading.DispatcherPriority.ContextIdle); };
			}


			// This sets the starting common state, and the IsEnabledChanged handler keeps it in
			// step with later enable and disable changes.
			VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);
			IsEnabledChanged += (sender, e) => { VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true); };

			GoToPopupPlacementState();
		}

		protected override void OnMouseEnter(MouseEventArgs e)
		{
			// While the drop down is open, entering or leaving with the mouse leaves the current
			// visual state untouched.
			if (!IsDropDownOpen)
				VisualStateManager.GoToState(this, "MouseOver", true);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			base.OnMouseLeave(e);

			if (!IsDropDownOpen)
				VisualStateManager.GoToState(this, "Normal", true);
		}

		/// <summary>
		/// Returns null before the template is applied or when the template has no Popup part.
		/// </summary>
		public Popup Popup
		{
			get { return _Popup; }
		}

		protected virtual void OnDropDownOpened()
		{
			RoutedEventArgs e = new RoutedEventArgs(DropDownOpenedEvent, this);
			RaiseEvent(e);
		}
		protected virtual void OnDropDownClosed()
		{
			RoutedEventArgs e = new RoutedEventArgs(DropDownClosedEvent, this);
			RaiseEvent(e);
		}

		protected void HandleIsDropDownOpenChanged(bool? oldIsDropDownOpen, bool? newIsDropDownOpen)
		{
			// The callback fires only on a real value change, so a new false here means the drop
			// down was open and is now closing. The else branch checks the old value anyway.
			if (newIsDropDownOpen == true)
				OnDropDownOpened();
			else if (newIsDropDownOpen == false && oldIsDropDownOpen == true)
				OnDropDownClosed();

			// The visual state is updated before IsDropDownOpenedChanged is raised, so handlers of
			// that event see the template already in its new state.
			GoToIsCheckedState();

			RoutedEventArgs e = new RoutedEventArgs(IsDropDownOpenedChangedEvent, this);
			RaiseEvent(e);
		}

		private void GoToIsCheckedState()
		{
			string stateName = null;
			// Indeterminate is used only when the toggle is three-state and its IsChecked is null.
			// In every other case the state follows IsDropDownOpen, for example open gives
			// "Checked".
			if (_IsDropDownOpenToggle != null && _IsDropDownOpenToggle.IsThreeState)
				if (_IsDropDownOpenToggle.IsChecked == null)
					stateName = "Indeterminate";
			if (stateName == null)
				if (IsDropDownOpen)
					stateName = "Checked";
				else
					stateName = "Unchecked";
			VisualStateManager.GoToState(this, stateName, true);
		}

		private void SetPopupPosition()
		{
			// A child that is not a FrameworkElement skips sizing and focus entirely. _Popup is
			// not null here because this method runs only from the Popup.Opened handler.
			FrameworkElement child = _Popup.Child as FrameworkElement;
			if (child != null)
			{
				if (PopupPlacement == PlacementMode.Bottom || PopupPlacement == PlacementMode.Top)
				{
					// The popup is at least as wide as the button plus the child's right margin,
					// so a narrower child is widened to match the button.
					_Popup.MinWidth = this.ActualWidth + child.Margin.Right;
					_Popup.HorizontalOffset = 0;
					if (HorizontalPopupAlignment == HorizontalAlignment.Right)
					{
						// The child's content width is its DesiredSize width minus both horizontal
						// margins. For example, desired 220 with margins 5 and 5 and a button 150
						// wide gives 60, and the offset of -60 makes the right edges line up. A
						// child no wider than the button keeps offset 0.
						double widthDiff = child.DesiredSize.Width - child.Margin.Left - child.Margin.Right - this.ActualWidth;
						if (widthDiff > 0)
							_Popup.HorizontalOffset = -widthDiff;
					}
					else if (HorizontalPopupAlignment == HorizontalAlignment.Center)
						_Popup.HorizontalOffset = (this.ActualWidth - child.ActualWidth) / 2; // This is not very accurate but may work in most cases.
				}
			}
			// For side placements the popup gets the button's height as its minimum height, but
			// only when IsUnsetValue reports the child's MinHeightProperty as unset.
			if (PopupPlacement == PlacementMode.Left || PopupPlacement == PlacementMode.Right)
				if (child != null && child.IsUnsetValue(MinHeightProperty))
					_Popup.MinHeight = this.ActualHeight;

			// Focus is moved into the popup so keyboard input goes to its content. If the child
			// itself will not take focus, the first Focusable FrameworkElement returned by
			// GetVisuals receives it.
			if (child != null)
				if (!child.Focus())
				{
					FrameworkElement focusableChild = child.GetVisuals<FrameworkElement>().Where(e => e.Focusable).FirstOrDefault();
					if (focusableChild != null)
						focusableChild.Focus();
				}
		}

		private void GoToPopupPlacementState()
		{
			if (IsTemplateApplied)
			{
				// The state name is "PopupPlacement" plus the enum name, so Bottom gives
				// "PopupPlacementBottom". It is set only from OnApplyTemplate, so a later change
				// to PopupPlacement does not switch the state.
				string stateName = "PopupPlacement" + PopupPlacement.ToString();
				VisualStateManager.GoToState(this, stateName, true);
			}
		}
	}
}
