using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Represents a control which displays a drop down.
    /// </summary>
    [TemplatePart(Name = "IsDropDownOpenToggle", Type = typeof(ToggleButton))]
    [TemplatePart(Name = "Popup", Type = typeof(Popup))]
    [TemplateVisualState(GroupName = "DropDownGlyphPositionStates", Name = "DropDownGlyphPositionRight")]
    [TemplateVisualState(GroupName = "DropDownGlyphPositionStates", Name = "DropDownGlyphPositionBottom")]
    [TemplateVisualState(GroupName = "DropDownGlyphPositionStates", Name = "DropDownGlyphPositionLeft")]
    [TemplateVisualState(GroupName = "DropDownGlyphPositionStates", Name = "DropDownGlyphPositionTop")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
    [TemplateVisualState(GroupName = "CheckStates", Name = "Checked")]
    [TemplateVisualState(GroupName = "CheckStates", Name = "Unchecked")]
    [TemplateVisualState(GroupName = "CheckStates", Name = "Indeterminate")]
    [DesignTimeVisible(false)]
    public class DropDownButton : HeaderedItemsControl
    {
        #region Constructors

        /// <summary>
        /// Initializes static members of the <see cref="DropDownButton" /> class.
        /// </summary>
        static DropDownButton()
        {
            // Without this override the control would use the HeaderedItemsControl style; with it,
            // the theme style keyed to DropDownButton applies.
            System.Windows.FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DropDownButton), new FrameworkPropertyMetadata(typeof(DropDownButton)));
        }

        #endregion

        #region Internal Properties

        /// <summary>
        /// Internal resource key for the glyph tempate.
        /// </summary>
        public static readonly ComponentResourceKey GlyphTemplateKey = new ComponentResourceKey(typeof(DropDownButton), "GlyphTemplateKey");

        #endregion

        #region Events

        /// <summary>
        /// Identifies the DropDownClosed routed event.
        /// </summary>
        public static readonly RoutedEvent DropDownClosedEvent = EventManager.RegisterRoutedEvent("DropDownClosed", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        /// <summary>
        /// Occurs when the drop down is closed.
        /// </summary>
        public event RoutedEventHandler DropDownClosed
        {
            add { AddHandler(DropDownClosedEvent, value); }
            remove { RemoveHandler(DropDownClosedEvent, value); }
        }

        /// <summary>
        /// Identifies the DropDownOpened routed event.
        /// </summary>
        public static readonly RoutedEvent DropDownOpenedEvent = EventManager.RegisterRoutedEvent("DropDownOpened", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        /// <summary>
        /// Occurs when the drop down is opened.
        /// </summary>
        public event RoutedEventHandler DropDownOpened
        {
            add { AddHandler(DropDownOpenedEvent, value); }
            remove { RemoveHandler(DropDownOpenedEvent, value); }
        }

        /// <summary>
        /// Identifies the DropDownOpenedChanged routed event.
        /// </summary>
        public static readonly RoutedEvent IsDropDownOpenedChangedEvent = EventManager.RegisterRoutedEvent("IsDropDownOpenedChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DropDownButton));

        /// <summary>
        /// Occurs when the <see cref="DropDownButton.IsDropDownOpen"/> property changes.
        /// </summary>
        public event RoutedEventHandler IsDropDownOpenedChanged
        {
            add { AddHandler(IsDropDownOpenedChangedEvent, value); }
            remove { RemoveHandler(IsDropDownOpenedChangedEvent, value); }
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Identifies the <see cref="DropDownButton.ClickMode" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ClickModeProperty = DependencyProperty.Register("ClickMode", typeof(ClickMode), typeof(DropDownButton), new PropertyMetadata(ClickMode.Press));

        /// <summary>
        /// Gets or sets when the drop down should be opened.
        /// </summary>
        [Browsable(true)]
        [Category("DropDownButton")]
        [Description("Specifies when the drop down should be opened.")]
        public ClickMode ClickMode
        {
            get { return (ClickMode)GetValue(ClickModeProperty); }
            set { SetValue(ClickModeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="DropDownButton.CloseOnClick"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CloseOnClickProperty = DependencyProperty.Register("CloseOnClick", typeof(bool), typeof(DropDownButton));

        /// <summary>
        /// Gets or sets whether the drop down should close when a click event happens within it.
        /// </summary>
        [Browsable(true)]
        [Category("DropDownButton")]
        [Description("Determines whether the drop down should close when a click event happens within it.")]
        public bool CloseOnClick
        {
            get { return (bool)GetValue(CloseOnClickProperty); }
            set { SetValue(CloseOnClickProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="DropDownButton.CornerRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(CornerRadius), typeof(DropDownButton));

        /// <summary>
        /// Gets or sets the corner radius of the button.
        /// </summary>
        [Browsable(true)]
        [Category("DropDownButton")]
        [Description("Specifies the corner radius of the button.")]
        public CornerRadius CornerRadius
        {
            get { return (CornerRadius)GetValue(CornerRadiusProperty); }
            set { SetValue(CornerRadiusProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="DropDownButton.DropDownCornerRadius"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownCornerRadiusProperty = DependencyProperty.Register("DropDownCornerRadius", typeof(CornerRadius), typeof(DropDownButton));

        /// <summary>
        /// Gets or sets corner radius of the border surrounding the drop down.
        /// </summary>
        [Browsable(true)]
        [Category("DropDownButton")]
        [Description("Specifies the corner radius of the border surrounding the drop down.")]
        public CornerRadius DropDownCornerRadius
        {
            get { return (CornerRadius)GetValue(DropDownCornerRadiusProperty); }
            set { SetValue(DropDownCornerRadiusProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="DropDownButton.DropDownPadding"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DropDownPaddingProperty = DependencyProperty.Register("DropDownPadding", typeof(Thickness), typeof(DropDownButton));

        /// <summary>
        /// Gets or sets the padding for the border surrounding the drop down.
        /// </summary>
        [Browsable(true)]
        [Category("DropDownButton")]
        [Description("Specifies the padding for the border surrounding the drop down.")]
        public Thickness DropDownPadding
        {
            get { return (Thickness)GetValue(DropDownPaddingProperty); }
            set { SetValue(DropDownPaddingProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="PopupPlacement"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty PopupPlacementProperty = DependencyProperty.Register("PopupPlacement", typeof(PlacementMode), typeof(DropDownButton), new PropertyMetadata(PlacementMode.Bottom));

        /// <summary>
        /// Gets or sets placement mode for the Popup which displays the drop down.
        /// </summary>
        [Browsable(true)]
        [Category("DropDownButton")]
        [Description("Placement mode for the Popup which displays the drop down.")]
        public PlacementMode PopupPlacement
        {
            get { return (PlacementMode)GetValue(PopupPlacementProperty); }
            set { SetValue(PopupPlacementProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="DropDownButton.HorizontalPopupAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HorizontalPopupAlignmentProperty = DependencyProperty.Register("HorizontalPopupAlignment", typeof(HorizontalAlignment), typeof(DropDownButton), new UIPropertyMetadata(HorizontalAlignment.Left));

        /// <summary>
        /// Gets or sets horizontal alignment of the popup in relationship to the button.
        /// </summary>
        /// <value>Applies when <see cref="DropDownButton.PopupPlacement"/> is <see cref="PlacementMode.Bottom"/> or <see cref="PlacementMode.Top"/>.</value>
        [Browsable(true)]
        [Category("DropDownButton")]
        [Description("Horizontal alignment of the popup in relationship to the button. Applies when PlacementMode is Bottom or Top.")]
        public HorizontalAlignment HorizontalPopupAlignment
        {
            get { return (HorizontalAlignment)GetValue(HorizontalPopupAlignmentProperty); }
            set { SetValue(HorizontalPopupAlignmentProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="DropDownButton.IsDropDownOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDropDownOpenProperty = DependencyProperty.Register("IsDropDownOpen", typeof(bool), typeof(DropDownButton), new PropertyMetadata(false, (s, e) => ((DropDownButton)s).HandleIsDropDownOpenChanged((bool?)e.OldValue, (bool?)e.NewValue)));

        /// <summary>
        /// Gets or sets whether drop down is open.
        /// </summary>
        [Browsable(false)]
        public bool IsDropDownOpen
        {
            get { return (bool)GetValue(IsDropDownOpenProperty); }
            // SetCurrentValue changes the value without replacing a binding or style setter on
            // IsDropDownOpen.
            set { SetCurrentValue(IsDropDownOpenProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="DropDownButton.MaximumDropDownHeight"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty MaximumDropDownHeightProperty = DependencyProperty.Register("MaximumDropDownHeight", typeof(double), typeof(DropDownButton), new UIPropertyMetadata(double.PositiveInfinity));

        /// <summary>
        /// Gets or sets the maximum height of the drop down.
        /// </summary>
        public double MaximumDropDownHeight
        {
            get { return (double)GetValue(MaximumDropDownHeightProperty); }
            // SetCurrentValue keeps any binding on MaximumDropDownHeight in place.
            set { SetCurrentValue(MaximumDropDownHeightProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="DropDownButton.ShowDropDownGlyph" /> dependency property.
        /// </summary>
        public static readonly DependencyProperty ShowDropDownGlyphProperty = DependencyProperty.Register("ShowDropDownGlyph", typeof(bool), typeof(DropDownButton), new PropertyMetadata(true));

        /// <summary>
        /// Gets or sets a value indicating whether to show the glyph.
        /// </summary>
        [Browsable(true)]
        [Category("DropDownButton")]
        [Description("Specifies whether to show the glyph.")]
        public bool ShowDropDownGlyph
        {
            get { return (bool)GetValue(ShowDropDownGlyphProperty); }
            set { SetValue(ShowDropDownGlyphProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="DropDownButton.StaysOpen"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register("StaysOpen", typeof(bool), typeof(DropDownButton), new UIPropertyMetadata(false));

        /// <summary>
        /// Gets or sets whether the dropdown will stay open on deactivation of inner content.
        /// </summary>
        public bool StaysOpen
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            // SetCurrentValue keeps any binding on StaysOpen in place.
            set { SetCurrentValue(StaysOpenProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="ToggleButtonStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ToggleButtonStyleProperty = DependencyProperty.Register("ToggleButtonStyle", typeof(Style), typeof(DropDownButton));

        /// <summary>
        /// Gets or sets Style for the internal ToggleButton.
        /// </summary>
        [Browsable(true)]
        [Category("DropDownButton")]
        [Description("Specifies a Style for the internal ToggleButton.")]
        public Style ToggleButtonStyle
        {
            get { return (Style)GetValue(ToggleButtonStyleProperty); }
            set { SetValue(ToggleButtonStyleProperty, value); }
        }

        #endregion

        #region Implementation

        /// <summary>
        /// Gates GoToPopupPlacementState until OnApplyTemplate has run, so no state change is
        /// attempted before the template exists.
        /// </summary>
        private bool IsTemplateApplied = false;
        private Popup _Popup;
        private ToggleButton _IsDropDownOpenToggle;

        /// <summary>
        /// Called when the Template's tree has been generated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // This flag must be set before GoToPopupPlacementState runs at the end of this method.
            // Otherwise that call returns without entering a placement state.
            IsTemplateApplied = true;
            base.OnApplyTemplate();

            // get ToggleButton
            _IsDropDownOpenToggle = GetTemplateChild("IsDropDownOpenToggle") as ToggleButton;

            // get Popup
            _Popup = GetTemplateChild("Popup") as Popup;
            if (_Popup != null)
            {
                // Positioning is deferred to ContextIdle priority so the popup content has
                // finished layout. Until then, DesiredSize and ActualWidth, which SetPopupPosition
                // reads, are not up to date.
                _Popup.Opened += (_param1, _param2) => base.Dispatcher.BeginInvoke(new Action(() => SetPopupPosition()), System.Windows.Threading.DispatcherPriority.ContextIdle);
            }

            // set state
            VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);
            // Keeps the CommonStates group in step with IsEnabled after the template is applied.
            // The line above sets the initial state.
            IsEnabledChanged += (_param1, _param2) => VisualStateManager.GoToState(this, IsEnabled ? "Normal" : "Disabled", true);

            // Runs last so that IsTemplateApplied is already true and the template's visual states
            // exist.
            GoToPopupPlacementState();
        }

        /// <summary>
        /// Occurs when the mouse enters this control.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseEnter(System.Windows.Input.MouseEventArgs e)
        {
            // While the drop down is open, no MouseOver state is entered, so hovering does not
            // change the look of the open button.
            if (IsDropDownOpen)
                return;

            VisualStateManager.GoToState(this, "MouseOver", true);
        }

        /// <summary>
        /// Occurs when the mouse leaves this control.
        /// </summary>
        /// <param name="e">The event data.</param>
        protected override void OnMouseLeave(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseLeave(e);

            // While the drop down is open, the current state is kept instead of returning to
            // Normal on leave.
            if (IsDropDownOpen)
                return;

            VisualStateManager.GoToState(this, "Normal", true);
        }

        /// <summary>
        /// Gets a reference to the Popup which displays the drop down.
        /// </summary>
        public Popup Popup
        {
            get { return _Popup; }
        }

        /// <summary>
        /// Raise DropDownOpened Event
        /// </summary>
        protected virtual void OnDropDownOpened()
        {
            RaiseEvent(new RoutedEventArgs(DropDownOpenedEvent, this));
        }

        /// <summary>
        /// Raise DropDownClosed Event
        /// </summary>
        protected virtual void OnDropDownClosed()
        {
            RaiseEvent(new RoutedEventArgs(DropDownClosedEvent, this));
        }

        /// <summary>
        /// Handles IsDropDownOpenChanged.
        /// </summary>
        /// <param name="oldIsDropDownOpen">Old IsDropDownOpen property value.</param>
        /// <param name="newIsDropDownOpen">New IsDropDownOpen property value.</param>
        protected void HandleIsDropDownOpenChanged(bool? oldIsDropDownOpen, bool? newIsDropDownOpen)
        {
            // DropDownOpened fires whenever the new value is true. DropDownClosed fires only on a
            // true-to-false change, and a null old value counts as false. The check-state update
            // and IsDropDownOpenedChanged follow in every case.
            if (newIsDropDownOpen.GetValueOrDefault())
                OnDropDownOpened();
            else if (newIsDropDownOpen == false && oldIsDropDownOpen.GetValueOrDefault())
                OnDropDownClosed();

            GoToIsCheckedState();
            RaiseEvent(new RoutedEventArgs(IsDropDownOpenedChangedEvent, this));
        }

        /// <summary>
        /// Indeterminate is chosen only when the template toggle is three-state and its IsChecked
        /// is null. Otherwise the state follows IsDropDownOpen.
        /// </summary>
        private void GoToIsCheckedState()
        {
            string state = null;
            if (_IsDropDownOpenToggle != null && _IsDropDownOpenToggle.IsThreeState)
            {
                if (!_IsDropDownOpenToggle.IsChecked.HasValue)
                    state = "Indeterminate";
            }
            state = state ?? (!IsDropDownOpen ? "Unchecked" : "Checked");

            VisualStateManager.GoToState(this, state, true);
        }

        /// <summary>
        /// Sets Positions of DropDown in relationship to the button based on the PopupPlacement property.
        /// </summary>
        private void SetPopupPosition()
        {
            // Called only from the Popup.Opened handler, which is attached only when _Popup is
            // non-null. The child may still be something other than a FrameworkElement, in which
            // case sizing and focus are skipped.
            var _DropDownElement = _Popup.Child as FrameworkElement;
            if (_DropDownElement != null)
            {
                if (PopupPlacement == PlacementMode.Bottom || PopupPlacement == PlacementMode.Top)
                {
                    // Keeps the drop down at least as wide as the button, plus the child's right
                    // margin. Example: a 100-wide button with a right margin of 4 gives MinWidth
                    // 104.
                    _Popup.MinWidth = this.ActualWidth + _DropDownElement.Margin.Right;
                    // Left alignment is the default, with no offset. The branches below only
                    // override it.
                    _Popup.HorizontalOffset = 0d;

                    if (HorizontalPopupAlignment == HorizontalAlignment.Right)
                    {
                        // This is how far the content, without its margins, extends past the
                        // button. Shifting left by that amount lines up the right edges. Example:
                        // DesiredSize width 160, margins 4 and 4, button 100 gives diff 52 and an
                        // offset of -52.
                        double diff = _DropDownElement.DesiredSize.Width - _DropDownElement.Margin.Left - _DropDownElement.Margin.Right - this.ActualWidth;
                        // Content no wider than the button keeps offset 0, so it never shifts
                        // right.
                        if (diff > 0d)
                            _Popup.HorizontalOffset = -diff;
                    }
                    else if (HorizontalPopupAlignment == HorizontalAlignment.Center)
                        _Popup.HorizontalOffset = (this.ActualWidth - _DropDownElement.ActualWidth) / 2d;
                }
            }
            // For side placements, height rather than width is matched to the button.
            if (PopupPlacement == PlacementMode.Left || PopupPlacement == PlacementMode.Right)
            {
                // The button's height is applied only when DependencyExtensions.IsUnsetValue
                // reports no MinHeight on the drop-down element, so an explicit MinHeight there
                // takes precedence.
                if (_DropDownElement != null && DependencyExtensions.IsUnsetValue(FrameworkElement.MinHeightProperty, _DropDownElement, true))
                    _Popup.MinHeight = this.ActualHeight;
            }
            // Moves keyboard focus into the drop down. If the element itself cannot take focus,
            // the first focusable FrameworkElement returned by GetVisuals gets it. If none is
            // found, focus is left unchanged.
            if (_DropDownElement != null && !_DropDownElement.Focus())
            {
                _DropDownElement.GetVisuals<FrameworkElement>(null).Where(e => e.Focusable).FirstOrDefault()?.Focus();
            }
        }

        private void GoToPopupPlacementState()
        {
            if (!IsTemplateApplied)
                return;

            // The state name is "PopupPlacement" followed by the enum name, for example
            // "PopupPlacementBottom". The template must define states with these names.
            VisualStateManager.GoToState(this, "PopupPlacement" + PopupPlacement.ToString(), true);
        }

        #endregion
    }
}
