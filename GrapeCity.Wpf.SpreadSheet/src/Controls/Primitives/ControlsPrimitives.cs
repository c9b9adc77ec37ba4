/*
 * Supplies editor primitives used inside editor groups. FreeTextEntryBox turns keys, edits and
 * focus loss into apply and revert events and computes a watermark visibility.
 * FreeTextEntryConversionEventArgs carries entered text for conversion. InputNumericControl adds
 * or removes its up-down and clear buttons in its input group, binds watermark settings two-way to
 * that group, and toggles a free-text entry mode whose box is shown only while that mode is on and
 * focus is inside the control. LockUpdateCheckBox enables or disables the other items of its
 * parent group when it is checked or unchecked.
 */
namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    using System;
    using System.Collections.Generic;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.ComponentModel;
    using System.Windows.Media;


    /// <summary>
    /// A TextBox that raises ApplyValue and RevertValue notifications and keeps a read-only
    /// WatermarkVisibility in step with its watermark settings, its text and its focus.
    /// </summary>
    [DesignTimeVisible(false)]
    internal class FreeTextEntryBox : TextBox
    {
        #region RevertValue Event

        /// <summary>
        /// Raised when Escape is pressed, with this box as sender and the key event args passed
        /// through.
        /// </summary>
        public event System.EventHandler RevertValue;

        #endregion

        #region ApplyValue Event

        /// <summary>
        /// Raised on Enter, on every text change while the box is focused, and on every loss of
        /// focus, so a single edit can raise it several times.
        /// </summary>
        public event System.EventHandler ApplyValue;

        #endregion

        #region Watermark Dependency Properties

        /// <summary>
        /// Registered read-only, so only code holding this key (the internal setter below) can
        /// change the value; it stays Collapsed until UpdateWatermarkVisibility first runs.
        /// </summary>
        private static readonly DependencyPropertyKey WatermarkVisibilityPropertyKey = DependencyProperty.RegisterReadOnly(
            "WatermarkVisibility", typeof(Visibility), typeof(FreeTextEntryBox),
            new UIPropertyMetadata(Visibility.Collapsed));

        public static readonly DependencyProperty WatermarkVisibilityProperty = WatermarkVisibilityPropertyKey.DependencyProperty;

        public static readonly DependencyProperty WatermarkTextProperty = DependencyProperty.Register(
            "WatermarkText", typeof(string), typeof(FreeTextEntryBox),
            new UIPropertyMetadata(""));

        public static readonly DependencyProperty WatermarkAlignmentProperty = DependencyProperty.Register(
            "WatermarkAlignment", typeof(HorizontalAlignment), typeof(FreeTextEntryBox),
            new UIPropertyMetadata(HorizontalAlignment.Left));

        public static readonly DependencyProperty WatermarkBrushProperty = DependencyProperty.Register(
            "WatermarkBrush", typeof(Brush), typeof(FreeTextEntryBox),
            new UIPropertyMetadata(Brushes.DarkGray));

        /// <summary>
        /// Defaults to HideOnFocus; any change recomputes visibility through the static callback
        /// and the virtual instance handler.
        /// </summary>
        public static readonly DependencyProperty WatermarkBehaviorProperty = DependencyProperty.Register(
            "WatermarkBehavior", typeof(eWatermarkBehavior), typeof(FreeTextEntryBox),
            new UIPropertyMetadata(eWatermarkBehavior.HideOnFocus, OnWatermarkBehaviorChanged));

        /// <summary>
        /// Defaults to true; turning it off forces the computed visibility to Collapsed on the next
        /// update, which the change callback triggers at once.
        /// </summary>
        public static readonly DependencyProperty WatermarkEnabledProperty = DependencyProperty.Register(
            "WatermarkEnabled", typeof(bool), typeof(FreeTextEntryBox),
            new UIPropertyMetadata(true, OnWatermarkEnabledChanged));

        #region Properties

        public Visibility WatermarkVisibility
        {
            get { return (Visibility)GetValue(WatermarkVisibilityProperty); }
            // The setter goes through the private key because the public property was registered
            // read-only.
            internal set
            {
                this.SetValue(WatermarkVisibilityPropertyKey, value);
            }
        }

        public string WatermarkText
        {
            get { return (string)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        [DefaultValue(HorizontalAlignment.Left)]
        [Description("Indicates watermark text alignment.")]
        [Category("Watermark")]
        public HorizontalAlignment WatermarkAlignment
        {
            get { return (HorizontalAlignment)GetValue(WatermarkAlignmentProperty); }
            set { SetValue(WatermarkAlignmentProperty, value); }
        }

        [Browsable(true)]
        [Description("Indicates watermark text brush.")]
        [Category("Watermark")]
        public Brush WatermarkBrush
        {
            get { return (Brush)GetValue(WatermarkBrushProperty); }
            set { SetValue(WatermarkBrushProperty, value); }
        }

        [Category("Watermark")]
        [Description("Indicates watermark hiding behaviour.")]
        public eWatermarkBehavior WatermarkBehavior
        {
            get { return (eWatermarkBehavior)GetValue(WatermarkBehaviorProperty); }
            set { SetValue(WatermarkBehaviorProperty, value); }
        }

        /// <summary>
        /// The static callback only forwards to the overridable instance method, so subclasses can
        /// react without touching registration.
        /// </summary>
        private static void OnWatermarkBehaviorChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FreeTextEntryBox owner = o as FreeTextEntryBox;
            if (owner != null)
                owner.OnWatermarkBehaviorChanged((eWatermarkBehavior)e.OldValue, (eWatermarkBehavior)e.NewValue);
        }

        protected virtual void OnWatermarkBehaviorChanged(eWatermarkBehavior oldValue, eWatermarkBehavior newValue)
        {
            UpdateWatermarkVisibility();
        }

        /// <summary>
        /// Starts from Collapsed and switches to Visible only when the watermark is enabled and the
        /// behavior's own condition holds: HideNonEmpty needs null or empty Text, HideOnFocus needs
        /// IsFocused to be false. Any other behavior value stays Collapsed. Example: enabled,
        /// HideOnFocus, unfocused, Text "12" gives Visible, because HideOnFocus ignores the text.
        /// </summary>
        private void UpdateWatermarkVisibility()
        {
            Visibility newVisibility = Visibility.Collapsed;

            if (this.WatermarkEnabled)
            {
                if (this.WatermarkBehavior == eWatermarkBehavior.HideNonEmpty && string.IsNullOrEmpty(this.Text))
                {
                    newVisibility = Visibility.Visible;
                }
                else if (this.WatermarkBehavior == eWatermarkBehavior.HideOnFocus && !IsFocused)
                {
                    newVisibility = Visibility.Visible;
                }
            }
            this.WatermarkVisibility = newVisibility;
        }

        /// <summary>
        /// Re-evaluates the watermark whenever keyboard focus enters or leaves the box or its
        /// descendants, which is what lets HideOnFocus follow focus.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateWatermarkVisibility();

            base.OnIsKeyboardFocusWithinChanged(e);
        }

        private static void OnWatermarkEnabledChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            FreeTextEntryBox owner = o as FreeTextEntryBox;
            if (owner != null)
                owner.OnWatermarkEnabledChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnWatermarkEnabledChanged(bool oldValue, bool newValue)
        {
            UpdateWatermarkVisibility();
        }

        public bool WatermarkEnabled
        {
            get { return (bool)GetValue(WatermarkEnabledProperty); }
            set { SetValue(WatermarkEnabledProperty, value); }
        }

        #endregion

        #endregion

        /// <summary>
        /// Points the default style key at this type so a style keyed to FreeTextEntryBox is looked
        /// up instead of the plain TextBox style.
        /// </summary>
        static FreeTextEntryBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FreeTextEntryBox),
                new FrameworkPropertyMetadata(typeof(FreeTextEntryBox)));
        }

        public FreeTextEntryBox()
            : base()
        {
        }

        /// <summary>
        /// Raises ApplyValue only if a handler is attached; with no handlers nothing happens.
        /// </summary>
        private void OnApplyValue(EventArgs e)
        {
            if (ApplyValue != null)
                ApplyValue(this, e);
        }

        private void OnRevertValue(EventArgs e)
        {
            if (RevertValue != null)
                RevertValue(this, e);
        }

        /// <summary>
        /// The apply or revert handlers run before the base TextBox processes the key, and the key
        /// event is not marked handled here.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
                OnApplyValue(e);
            else if (e.Key == Key.Escape)
                OnRevertValue(e);
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Text changes while the box is focused are applied immediately; changes made while it is
        /// unfocused only refresh the watermark.
        /// </summary>
        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            if (IsFocused)
                OnApplyValue(EventArgs.Empty);

            UpdateWatermarkVisibility();
            base.OnTextChanged(e);
        }

        /// <summary>
        /// Leaving the box always applies the value, passing the routed focus args through as the
        /// event args.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            OnApplyValue(e);
            base.OnLostFocus(e);
        }

    }

    /// <summary>
    /// Event data for free-text conversion: ValueEntered is fixed when the args are built, while
    /// ControlValue and IsValueConverted are public writable fields a handler can fill to return a
    /// converted value and flag success.
    /// </summary>
    class FreeTextEntryConversionEventArgs : RoutedEventArgs
    {
        public readonly string ValueEntered;
        public object ControlValue;
        public bool IsValueConverted;

        public FreeTextEntryConversionEventArgs(RoutedEvent routedEvent, string valueEntered)
            : base(routedEvent)
        {
            this.ValueEntered = valueEntered;
        }

        /// <summary>
        /// Same as the first constructor but also sets the event source.
        /// </summary>
        public FreeTextEntryConversionEventArgs(RoutedEvent routedEvent, object source, string valueEntered)
            : base(routedEvent, source)
        {
            this.ValueEntered = valueEntered;
        }
    }

    [DesignTimeVisible(false)]
    internal partial class InputNumericControl : InputBaseControl
    {
        #region MouseWheelValueChangeEnabled Dependency Property

        public static readonly DependencyProperty MouseWheelValueChangeEnabledProperty = DependencyProperty.Register(
            "MouseWheelValueChangeEnabled", typeof(bool), typeof(InputNumericControl),
            new UIPropertyMetadata(true));

        [DefaultValue(true)]
        [Category("Behavior")]
        [Description("Indicates whether mouse wheel increases or decreases the input value when used.")]
        public bool MouseWheelValueChangeEnabled
        {
            get { return (bool)GetValue(MouseWheelValueChangeEnabledProperty); }
            set { SetValue(MouseWheelValueChangeEnabledProperty, value); }
        }
        #endregion

        #region NavigationKeyValueChange Dependency Property

        public static readonly DependencyProperty NavigationKeyValueChangeProperty = DependencyProperty.Register(
            "NavigationKeyValueChange", typeof(bool), typeof(InputNumericControl),
            new FrameworkPropertyMetadata(true));

        public bool NavigationKeyValueChange
        {
            get { return (bool)GetValue(NavigationKeyValueChangeProperty); }
            set { SetValue(NavigationKeyValueChangeProperty, value); }
        }
        #endregion

        #region ShowUpDown Dependency Property

        /// <summary>
        /// Defaults to true; each change re-runs UpdateShowUpDownButton, which does nothing until
        /// an input group exists.
        /// </summary>
        public static readonly DependencyProperty ShowUpDownProperty = DependencyProperty.Register(
            "ShowUpDown", typeof(bool), typeof(InputNumericControl),
            new UIPropertyMetadata(true, OnShowUpDownChanged));

        private static void OnShowUpDownChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputNumericControl owner = o as InputNumericControl;
            if (owner != null)
                owner.OnShowUpDownChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Raises when ShowUpDown property value changed. By default, it calls UpdateShowUpDownButton.
        /// </summary>
        /// <param name="oldValue">The old value for ShowUpDown property.</param>
        /// <param name="newValue">The new value for ShowUpDown property.</param>
        protected virtual void OnShowUpDownChanged(bool oldValue, bool newValue)
        {
            UpdateShowUpDownButton();
        }

        /// <summary>
        /// Determines whether up-down buttons shows or not.
        /// </summary>
        public bool ShowUpDown
        {
            get { return (bool)GetValue(ShowUpDownProperty); }
            set { SetValue(ShowUpDownProperty, value); }
        }
        #endregion

        #region ValueChanged Event
        /// <summary>
        /// Raises when input value changes.
        /// </summary>
        public event RoutedEventHandler ValueChanged
        {
            add { base.AddHandler(ValueChangedEvent, value); }
            remove { base.RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Bubbling routed event; OnValueChanged raises the args it is given, so the args must
        /// carry this event.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
            typeof(InputNumericControl));

        /// <summary>
        /// Raises ValueChanged event.
        /// </summary>
        /// <param name="eventArgs">Event data</param>
        protected virtual void OnValueChanged(RoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }

        #endregion

        #region ShowClearButton Dependency Property

        /// <summary>
        /// Defaults to false, so the clear button is only created once this is set to true.
        /// </summary>
        public static readonly DependencyProperty ShowClearButtonProperty = DependencyProperty.Register(
            "ShowClearButton", typeof(bool), typeof(InputNumericControl),
            new UIPropertyMetadata(false, OnShowClearButtonChanged));

        private static void OnShowClearButtonChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputNumericControl owner = o as InputNumericControl;
            if (owner != null)
                owner.OnShowClearButtonChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnShowClearButtonChanged(bool oldValue, bool newValue)
        {
            UpdateShowClearButton();
        }

        /// <summary>
        /// Determines whether clear button shows or not.
        /// </summary>
        public bool ShowClearButton
        {
            get { return (bool)GetValue(ShowClearButtonProperty); }
            set { SetValue(ShowClearButtonProperty, value); }
        }
        #endregion

        #region AllowEmptyState Dependency Property

        public static readonly DependencyProperty AllowEmptyStateProperty = DependencyProperty.Register(
            "AllowEmptyState", typeof(bool), typeof(InputNumericControl),
            new UIPropertyMetadata(true));

        [DefaultValue(true)]
        [Category("Behavior")]
        public bool AllowEmptyState
        {
            get { return (bool)GetValue(AllowEmptyStateProperty); }
            set { SetValue(AllowEmptyStateProperty, value); }
        }

        #endregion

        #region DisplayFormat Dependency Property

        public static readonly DependencyProperty DisplayFormatProperty = DependencyProperty.Register(
            "DisplayFormat", typeof(string), typeof(InputBaseControl),
            new UIPropertyMetadata(""));

        [DefaultValue("")]
        [Description("Indicates Numeric String Format that is used to format the numeric value entered for display purpose.")]
        public string DisplayFormat
        {
            get { return (string)GetValue(DisplayFormatProperty); }
            set { SetValue(DisplayFormatProperty, value); }
        }
        #endregion

        /// <summary>
        /// Buttons are created lazily while their show property is true and set back to null when
        /// it turns false; _FreeTextButton is only read to mirror the free-text mode in its checked
        /// state.
        /// </summary>
        private EditorUpDownButton _UpDownButton;
        private EditorClearButton _ClearButton;
        private EditorButton _FreeTextButton;

        /// <summary>
        /// Runs the Update methods once a group exists, since each returns early while
        /// GetInputGroup is null. The up-down button goes in before the clear button because the
        /// clear button's insert index is offset by one when ShowUpDown is true.
        /// </summary>
        protected override void OnInputGroupAssigned()
        {
            UpdateShowUpDownButton();
            UpdateShowClearButton();
            UpdateFreeTextButtonVisibility();
            UpdateInputGroupBindings();
            base.OnInputGroupAssigned();
        }

        /// <summary>
        /// Binds five watermark properties of the group two-way to the same-named properties on
        /// this control, so a change on either side reaches the other. Groups that are not
        /// EditorInputGroup get no bindings.
        /// </summary>
        protected virtual void UpdateInputGroupBindings()
        {
            EditorInputGroup group = GetInputGroup() as EditorInputGroup;
            if (group == null)
                return;

            Binding binding = new Binding("WatermarkAlignment");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.Source = this;
            group.SetBinding(EditorInputGroup.WatermarkAlignmentProperty, binding);

            binding = new Binding("WatermarkBehavior");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.Source = this;
            group.SetBinding(EditorInputGroup.WatermarkBehaviorProperty, binding);

            binding = new Binding("WatermarkBrush");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.Source = this;
            group.SetBinding(EditorInputGroup.WatermarkBrushProperty, binding);

            binding = new Binding("WatermarkEnabled");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.Source = this;
            group.SetBinding(EditorInputGroup.WatermarkEnabledProperty, binding);

            binding = new Binding("WatermarkText");
            binding.Mode = System.Windows.Data.BindingMode.TwoWay;
            binding.Source = this;
            group.SetBinding(EditorInputGroup.WatermarkTextProperty, binding);
        }

        /// <summary>
        /// When shown, the button is built once, then removed and reinserted at
        /// GetUpDownButtonInsertPosition, so repeated calls never add a duplicate and the button
        /// returns to its slot. When hidden, it is removed and dropped, so the next show builds a
        /// fresh one with the current read-only state and default input item.
        /// </summary>
        private void UpdateShowUpDownButton()
        {
            EditorGroup group = GetInputGroup();
            if (group == null)
                return;

            bool showUpDown = ShowUpDown;
            if (showUpDown)
            {
                if (_UpDownButton == null)
                {
                    _UpDownButton = new EditorUpDownButton();
                    _UpDownButton.AutoChangeItem = GetDefaultInputItem();
                    _UpDownButton.HorizontalAlignment = HorizontalAlignment.Right;
                    // Only the starting state; later read-only changes reach the button through
                    // OnIsReadOnlyChanged.
                    _UpDownButton.IsEnabled = !IsReadOnly;
                }
                if (group.Items.Contains(_UpDownButton))
                    group.Items.Remove(_UpDownButton);
                group.Items.Insert(GetUpDownButtonInsertPosition(), _UpDownButton);
            }
            else
            {
                if (_UpDownButton != null)
                {
                    group.Items.Remove(_UpDownButton);
                }
                _UpDownButton = null;
            }
        }

        /// <summary>
        /// Uses the same build-once, remove-then-insert pattern as the up-down button, one slot
        /// further along when ShowUpDown is true. Example: an up-down position of 2 with ShowUpDown
        /// true puts the clear button at index 3, right after the up-down button.
        /// </summary>
        private void UpdateShowClearButton()
        {
            EditorGroup group = GetInputGroup();
            if (group == null)
                return;

            bool showClearButton = ShowClearButton;
            if (showClearButton)
            {
                if (_ClearButton == null)
                {
                    _ClearButton = new EditorClearButton();
                    _ClearButton.Click += ClearButtonClick;
                    _ClearButton.HorizontalAlignment = HorizontalAlignment.Right;
                    _ClearButton.IsEnabled = !IsReadOnly;
                }
                if (group.Items.Contains(_ClearButton))
                    group.Items.Remove(_ClearButton);
                int insertPosition = GetUpDownButtonInsertPosition();
                if (ShowUpDown)
                    insertPosition++;
                group.Items.Insert(insertPosition, _ClearButton);
            }
            else
            {
                if (_ClearButton != null)
                {
                    group.Items.Remove(_ClearButton);
                    // Unsubscribing before dropping the reference stops a discarded button from
                    // still calling ResetValue.
                    _ClearButton.Click -= ClearButtonClick;
                }
                _ClearButton = null;
            }
        }

        /// <summary>
        /// Keeps both optional buttons disabled while the control is read-only and enabled
        /// otherwise, covering buttons created before the change.
        /// </summary>
        protected override void OnIsReadOnlyChanged(DependencyPropertyChangedEventArgs e)
        {
            if (_ClearButton != null)
                _ClearButton.IsEnabled = !IsReadOnly;
            if (_UpDownButton != null)
                _UpDownButton.IsEnabled = !IsReadOnly;

            base.OnIsReadOnlyChanged(e);
        }

        /// <summary>
        /// Clearing means ResetValue, so what the value becomes is decided there.
        /// </summary>
        private void ClearButtonClick(object sender, RoutedEventArgs e)
        {
            ResetValue();
        }

        #region ShowFreeText Dependency Property

        /// <summary>
        /// Defaults to false; each change calls UpdateFreeTextButtonVisibility.
        /// </summary>
        public static readonly DependencyProperty ShowFreeTextProperty = DependencyProperty.Register(
            "ShowFreeText", typeof(bool), typeof(InputNumericControl),
            new FrameworkPropertyMetadata(false, OnShowFreeTextChanged));


        private static void OnShowFreeTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputNumericControl owner = o as InputNumericControl;
            if (owner != null)
                owner.OnShowFreeTextChanged((bool)e.OldValue, (bool)e.NewValue);
        }


        protected virtual void OnShowFreeTextChanged(bool oldValue, bool newValue)
        {
            UpdateFreeTextButtonVisibility();
        }

        /// <summary>
        /// Determines whether down Free-Text button shows or not.
        /// </summary>
        public bool ShowFreeText
        {
            get { return (bool)GetValue(ShowFreeTextProperty); }
            set { SetValue(ShowFreeTextProperty, value); }
        }
        #endregion

        #region ConvertFreeTextEntry Routed Event

        [Description("Occurs if Free-Text entry value is not natively recognized by the control and provides you with opportunity to convert that value to the value control expects.")]
        [Category("Free-Text")]
        public event RoutedEventHandler ConvertFreeTextEntry
        {
            add { base.AddHandler(ConvertFreeTextEntryEvent, value); }
            remove { base.RemoveHandler(ConvertFreeTextEntryEvent, value); }
        }


        /// <summary>
        /// Bubbling event whose handler type is FreeTextEntryConversionEventHandler;
        /// OnConvertFreeTextEntry raises whatever args it receives.
        /// </summary>
        public static readonly RoutedEvent ConvertFreeTextEntryEvent =
            EventManager.RegisterRoutedEvent("ConvertFreeTextEntry", RoutingStrategy.Bubble, typeof(FreeTextEntryConversionEventHandler), typeof(InputBaseControl));


        protected virtual void OnConvertFreeTextEntry(FreeTextEntryConversionEventArgs eventArgs)
        {
            this.RaiseEvent(eventArgs);
        }
        #endregion

        /// <summary>
        /// Copies this control's ToString into the free-text box only when the two differ and
        /// _IsApplyingTextBoxValue is not set. If the box is unfocused, its text is then selected
        /// so the next typing replaces it.
        /// </summary>
        protected override void UpdateFreeTextBoxValue()
        {
            if (_FreeTextEntryBox != null && !_IsApplyingTextBoxValue)
            {
                string valueToString = this.ToString();
                if (valueToString != _FreeTextEntryBox.Text)
                {
                    _FreeTextEntryBox.Text = this.ToString();
                    if (!_FreeTextEntryBox.IsFocused)
                        _FreeTextEntryBox.SelectAll();
                }
            }
        }

        /// <summary>
        /// In free-text mode, shows the free-text box and reports whether that box already has
        /// focus instead of focusing the regular first input; otherwise the base behavior applies.
        /// </summary>
        protected override bool FocusFirstInput()
        {
            if (SupportsFreeTextEntry && FreeTextEntryMode)
            {
                IsFreeTextBoxVisible = true;
                return _FreeTextEntryBox.IsFocused;
            }
            return base.FocusFirstInput();
        }

        /// <summary>
        /// While free-text mode is on, the free-text box is visible exactly while keyboard focus is
        /// inside this control, so it appears on entry and hides on exit.
        /// </summary>
        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            if (SupportsFreeTextEntry && FreeTextEntryMode)
            {
                IsFreeTextBoxVisible = IsKeyboardFocusWithin;
            }
            base.OnIsKeyboardFocusWithinChanged(e);
        }

        private void UpdateFreeTextButtonVisibility()
        {
        }

        #region ButtonFreeTextClick Routed Events

        private void FreeTextButtonClick(object sender, RoutedEventArgs e)
        {
            ProcessFreeTextButtonClick();
        }

        /// <summary>
        /// The tunneling preview event goes first, and if any handler marks it handled nothing else
        /// happens. Otherwise the bubbling click event is raised, focus is moved inside the
        /// control, the mode is flipped and, when it turns on, the free-text box is focused. Focus
        /// is moved in before the flip because the mode-change handler shows the box only when
        /// IsKeyboardFocusWithin is true.
        /// </summary>
        private void ProcessFreeTextButtonClick()
        {
            RoutedEventArgs args = new RoutedEventArgs(PreviewButtonFreeTextClickEvent);
            this.RaiseEvent(args);
            if (args.Handled)
                return;

            RoutedEventArgs eventArgs = new RoutedEventArgs(ButtonFreeTextClickEvent);
            this.RaiseEvent(eventArgs);
            if (!IsKeyboardFocusWithin)
                FocusInput();

            FreeTextEntryMode = !FreeTextEntryMode;
            if (FreeTextEntryMode && _FreeTextEntryBox != null && !_FreeTextEntryBox.IsFocused)
                _FreeTextEntryBox.Focus();
        }

        public event RoutedEventHandler ButtonFreeTextClick
        {
            add { base.AddHandler(ButtonFreeTextClickEvent, value); }
            remove { base.RemoveHandler(ButtonFreeTextClickEvent, value); }
        }

        public event RoutedEventHandler PreviewButtonFreeTextClick
        {
            add { base.AddHandler(PreviewButtonFreeTextClickEvent, value); }
            remove { base.RemoveHandler(PreviewButtonFreeTextClickEvent, value); }
        }

        public static readonly RoutedEvent ButtonFreeTextClickEvent =
            EventManager.RegisterRoutedEvent("ButtonFreeTextClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InputNumericControl));

        /// <summary>
        /// Tunneling counterpart of ButtonFreeTextClickEvent, raised first so an outer element can
        /// cancel the click by marking it handled.
        /// </summary>
        public static readonly RoutedEvent PreviewButtonFreeTextClickEvent =
            EventManager.RegisterRoutedEvent("PreviewButtonFreeTextClick", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(InputNumericControl));
        #endregion

        #region FreeTextEntryMode Dependency Property

        /// <summary>
        /// Defaults to false; changes run OnFreeTextEntryModeChanged to update box visibility and
        /// the button's checked state.
        /// </summary>
        public static readonly DependencyProperty FreeTextEntryModeProperty = DependencyProperty.Register(
            "FreeTextEntryMode", typeof(bool), typeof(InputNumericControl),
            new FrameworkPropertyMetadata(false, OnFreeTextEntryModeChanged));

        private static void OnFreeTextEntryModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputNumericControl owner = o as InputNumericControl;
            if (owner != null)
                owner.OnFreeTextEntryModeChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Turning the mode off hides the box whatever the focus is; turning it on shows the box
        /// only if focus is already inside. In both cases the free-text button, if one exists, is
        /// checked to match the mode.
        /// </summary>
        protected virtual void OnFreeTextEntryModeChanged(bool oldValue, bool newValue)
        {
            if (!FreeTextEntryMode)
            {
                IsFreeTextBoxVisible = false;
            }
            else
            {
                UpdateFreeTextBoxVisibility();
            }
            if (_FreeTextButton != null)
                _FreeTextButton.IsChecked = FreeTextEntryMode;
        }

        private void UpdateFreeTextBoxVisibility()
        {
            if (FreeTextEntryMode && IsKeyboardFocusWithin)
                IsFreeTextBoxVisible = true;
            else
                IsFreeTextBoxVisible = false;
        }


        public bool FreeTextEntryMode
        {
            get { return (bool)GetValue(FreeTextEntryModeProperty); }
            set { SetValue(FreeTextEntryModeProperty, value); }
        }

        #endregion

        /// <summary>
        /// Always true here, which enables the free-text branches in FocusFirstInput and
        /// OnIsKeyboardFocusWithinChanged.
        /// </summary>
        protected override bool SupportsFreeTextEntry
        {
            get { return true; }
        }



        /// <summary>
        /// Takes the base text box and, if there is one, right-aligns both its text and the box and
        /// removes its border; a null result from the base is returned unchanged.
        /// </summary>
        protected override TextBox GetFreeEntryTextBox()
        {
            TextBox tb = base.GetFreeEntryTextBox();
            if (tb != null)
            {
                tb.TextAlignment = TextAlignment.Right;
                tb.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                tb.BorderThickness = new Thickness(0);
            }
            return tb;
        }
    }

    /// <summary>
    /// Represents Check Box control that can be used to lock/unlock some controls.
    /// </summary>
    [DesignTimeVisible(false)]
    internal class LockUpdateCheckBox : CheckBox
    {
        /// <summary>
        /// Gives the box its own default style, makes it non-focusable, and makes IsChecked default
        /// to true and inherit down the element tree, so an unset nested box takes its ancestor's
        /// checked value.
        /// </summary>
        static LockUpdateCheckBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(LockUpdateCheckBox), new FrameworkPropertyMetadata(typeof(LockUpdateCheckBox)));
            FocusableProperty.OverrideMetadata(typeof(LockUpdateCheckBox), new FrameworkPropertyMetadata(false));
            ToggleButton.IsCheckedProperty.OverrideMetadata(typeof(LockUpdateCheckBox), new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.Inherits));
        }

        /// <summary>
        /// Both checking and unchecking re-run the lock update before the base raises the routed
        /// event.
        /// </summary>
        protected override void OnChecked(RoutedEventArgs e)
        {
            UpdateLockState();
            base.OnChecked(e);
        }

        protected override void OnUnchecked(RoutedEventArgs e)
        {
            UpdateLockState();
            base.OnUnchecked(e);
        }

        /// <summary>
        /// Acts only when the logical parent is an EditorGroup. Sets IsEnabled on every other item
        /// to the checked state and, when enabling, focuses the first focusable item in order.
        /// Example: items [this box, A not focusable, B, C]; checking enables A, B and C and
        /// focuses B, while unchecking disables all three and moves no focus.
        /// </summary>
        protected virtual void UpdateLockState()
        {
            EditorGroup parent = Parent as EditorGroup;
            if (parent == null)
                return;

            bool controlEnable = IsChecked.Value;
            bool needsToGetFocus = true;
            foreach (UIElement item in parent.Items)
            {
                if (item != this)
                {
                    item.IsEnabled = controlEnable;
                    if (controlEnable && item.Focusable && needsToGetFocus)
                    {
                        item.Focus();
                        // Cleared after the first focus so that later focusable siblings do not
                        // take focus away from it.
                        needsToGetFocus = false;
                    }
                }
            }
        }
    }

}
