/*
 * Numeric editor built on InputBaseControl that adds optional up/down, clear and free-text toggle
 * buttons to the editor group returned by GetInputGroup. Each button is created on first use,
 * inserted at an index computed from GetUpDownButtonInsertPosition, and dropped when its Show
 * property turns off; nothing is placed until a group exists, and OnInputGroupAssigned runs all
 * three updates again once it does. The free-text toggle flips FreeTextEntryMode, and in that mode
 * the free-text box is shown only while keyboard focus is inside the control. IsReadOnly disables
 * the up/down and clear buttons, and the clear button resets the value.
 */
using System.Windows;
using System.ComponentModel;
using DevComponents.WpfEditors.Primitives;

namespace DevComponents.WpfEditors
{
    [DesignTimeVisible(false)]
    public partial class InputNumericControl : InputBaseControl
    {
        /// <summary>
        /// Each button field is null whenever its button is not shown or no group has been
        /// available yet.
        /// </summary>
        private EditorUpDownButton _UpDownButton;
        private EditorClearButton _ClearButton;
        private EditorButton _FreeTextButton;

        #region Constructor
        public InputNumericControl()
        {
        }
        #endregion

        #region Events
        #endregion

        #region Public Properties
        /// <summary>
        /// Specifies whether mouse wheel changes increases or decreases the value. Default value is true.
        /// </summary>
        [DefaultValue(true), Category("Behavior"), Description("Indicates whether mouse wheel increases or decreases the input value when used.")]
        public bool MouseWheelValueChangeEnabled
        {
            get { return (bool)GetValue(MouseWheelValueChangeEnabledProperty); }
            set { SetValue(MouseWheelValueChangeEnabledProperty, value); }
        }
        /// <summary>
        /// Registered with a default of true and no change callback, so this file only stores the
        /// value.
        /// </summary>
        public static readonly DependencyProperty MouseWheelValueChangeEnabledProperty =
            DependencyProperty.Register("MouseWheelValueChangeEnabled", typeof(bool), typeof(InputNumericControl), new UIPropertyMetadata(true));

        public bool NavigationKeyValueChange
        {
            get { return (bool)GetValue(NavigationKeyValueChangeProperty); }
            set { SetValue(NavigationKeyValueChangeProperty, value); }
        }
        public static readonly DependencyProperty NavigationKeyValueChangeProperty =
            DependencyProperty.Register("NavigationKeyValueChange", typeof(bool), typeof(InputNumericControl),
                                        new FrameworkPropertyMetadata(true));

        public bool ShowUpDown
        {
            get { return (bool)GetValue(ShowUpDownProperty); }
            set { SetValue(ShowUpDownProperty, value); }
        }
        /// <summary>
        /// The default is true, so the up/down button is added as soon as a group is assigned.
        /// </summary>
        public static readonly DependencyProperty ShowUpDownProperty =
            DependencyProperty.Register("ShowUpDown", typeof(bool), typeof(InputNumericControl), new UIPropertyMetadata(true, OnShowUpDownChanged));

        private static void OnShowUpDownChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputNumericControl control = o as InputNumericControl;
            if (control == null)
                return;

            control.OnShowUpDownChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        /// <summary>
        /// Both directions go through the same update, which either places the button in the group
        /// or removes it.
        /// </summary>
        protected virtual void OnShowUpDownChanged(bool oldValue, bool newValue)
        {
            this.UpdateShowUpDownButton();
        }

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }
        /// <summary>
        /// Bubbling routed event; OnValueChanged raises the arguments it is given, so the caller
        /// must supply arguments whose RoutedEvent is ValueChangedEvent.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InputNumericControl));
        protected virtual void OnValueChanged(RoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }
        #endregion

        #region Internal implementation
        #region ShowClearButton
        public bool ShowClearButton
        {
            get { return (bool)GetValue(ShowClearButtonProperty); }
            set { SetValue(ShowClearButtonProperty, value); }
        }
        /// <summary>
        /// The default is false, so no clear button exists until this is turned on.
        /// </summary>
        public static readonly DependencyProperty ShowClearButtonProperty =
            DependencyProperty.Register("ShowClearButton", typeof(bool), typeof(InputNumericControl), new UIPropertyMetadata(false, OnShowClearButtonChanged));
        private static void OnShowClearButtonChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputNumericControl control = o as InputNumericControl;
            if (control == null)
                return;

            control.OnShowClearButtonChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnShowClearButtonChanged(bool oldValue, bool newValue)
        {
            this.UpdateShowClearButton();
        }
        #endregion

        /// <summary>
        /// Gets or sets the value indicating whether the control can have null value which represents lack of value. Default value is true.
        /// </summary>
        [DefaultValue(true),Category("Behavior")]
        public bool AllowEmptyState
        {
            get { return (bool)GetValue(AllowEmptyStateProperty); }
            set { SetValue(AllowEmptyStateProperty, value); }
        }
        public static readonly DependencyProperty AllowEmptyStateProperty =
            DependencyProperty.Register("AllowEmptyState", typeof(bool), typeof(InputNumericControl), new UIPropertyMetadata(true));

        [DefaultValue("")]
        [Description("Indicates Numeric String Format that is used to format the numeric value entered for display purpose.")]
        public string DisplayFormat
        {
            get { return (string)GetValue(DisplayFormatProperty); }
            set { SetValue(DisplayFormatProperty, value); }
        }
        public static readonly DependencyProperty DisplayFormatProperty =
            DependencyProperty.Register("DisplayFormat", typeof(string), typeof(InputBaseControl), new UIPropertyMetadata(""));

        #region InputGroup Handling
        /// <summary>
        /// The up/down button is placed first because the clear and free-text buttons compute their
        /// indexes relative to it, adding one when ShowUpDown is true.
        /// </summary>
        protected override void OnInputGroupAssigned()
        {
            this.UpdateShowUpDownButton();
            this.UpdateShowClearButton();
            this.UpdateFreeTextButtonVisibility();
            this.UpdateInputGroupBindings();

            base.OnInputGroupAssigned();
        }

        /// <summary>
        /// Overridable step run after the three button updates and before the base call; it returns
        /// at once when there is no group.
        /// </summary>
        protected virtual void UpdateInputGroupBindings()
        {
            EditorGroup group = GetInputGroup();
            if (group == null)
                return;
        }

        /// <summary>
        /// Without a group nothing is created, so toggling ShowUpDown before assignment has no
        /// effect until OnInputGroupAssigned runs.
        /// </summary>
        private void UpdateShowUpDownButton()
        {
            EditorGroup group = GetInputGroup();
            if (group == null)
                return;

            if (this.ShowUpDown)
            {
                if (_UpDownButton == null)
                {
                    // The new button starts disabled when the control is read-only; after that,
                    // OnIsReadOnlyChanged keeps it in sync.
                    _UpDownButton = new EditorUpDownButton();
                    _UpDownButton.HorizontalAlignment = HorizontalAlignment.Right;
                    _UpDownButton.IsEnabled = !this.IsReadOnly;
                }

                // Removing before inserting keeps a single copy in the group and moves it to the
                // current insert index, for example after the group is reassigned.
                if (group.Items.Contains(_UpDownButton))
                    group.Items.Remove(_UpDownButton);
                group.Items.Insert(this.GetUpDownButtonInsertPosition(), _UpDownButton);
            }
            else
            {
                if (_UpDownButton != null)
                    group.Items.Remove(_UpDownButton);
                // The instance is discarded when hidden, so showing it again creates a fresh
                // button.
                _UpDownButton = null;
            }
        }

        private void UpdateShowClearButton()
        {
            EditorGroup group = GetInputGroup();
            if (group == null)
                return;

            if (this.ShowClearButton)
            {
                if (_ClearButton == null)
                {
                    _ClearButton = new EditorClearButton();
                    // The handler is attached once at creation and detached before the reference
                    // is dropped.
                    _ClearButton.Click += ClearButtonClick;
                    _ClearButton.HorizontalAlignment = HorizontalAlignment.Right;
                    _ClearButton.IsEnabled = !this.IsReadOnly;
                }

                if (group.Items.Contains(_ClearButton))
                    group.Items.Remove(_ClearButton);
                // The clear button goes right after the up/down button: if the insert position is
                // 2 and ShowUpDown is true, the up/down button sits at 2 and the clear button is
                // inserted at 3.
                int position = this.GetUpDownButtonInsertPosition();
                if (this.ShowUpDown)
                    position++;
                group.Items.Insert(position, _ClearButton);
            }
            else
            {
                if (_ClearButton != null)
                {
                    // The button is taken out of the group and unhooked before it is released, so
                    // a later click cannot reset the value.
                    group.Items.Remove(_ClearButton);
                    _ClearButton.Click -= ClearButtonClick;
                }
                _ClearButton = null;
            }
        }

        /// <summary>
        /// Raises IsReadOnlyChanged event.
        /// </summary>
        /// <param name="e">Event parameters</param>
        protected override void OnIsReadOnlyChanged(DependencyPropertyChangedEventArgs e)
        {
            // Only buttons that already exist are updated here; buttons created later read
            // IsReadOnly when they are built.
            if (_ClearButton != null)
                _ClearButton.IsEnabled = !this.IsReadOnly;
            if (_UpDownButton != null)
                _UpDownButton.IsEnabled = !this.IsReadOnly;
            
            base.OnIsReadOnlyChanged(e);
        }
        #endregion

        #region Clear Button Handling
        /// <summary>
        /// Clicking clear delegates to ResetValue.
        /// </summary>
        private void ClearButtonClick(object sender, RoutedEventArgs e)
        {
            this.ResetValue();
        }
        #endregion

        #region Free-text Entry Handling
        #region ShowFreeText
        public bool ShowFreeText
        {
            get { return (bool)GetValue(ShowFreeTextProperty); }
            set { SetValue(ShowFreeTextProperty, value); }
        }
        /// <summary>
        /// The default is false; turning it on adds the toggle button to the group.
        /// </summary>
        public static readonly DependencyProperty ShowFreeTextProperty =
            DependencyProperty.Register("ShowFreeText", typeof(bool), typeof(InputNumericControl),
                                        new FrameworkPropertyMetadata(false, OnShowFreeTextChanged));

        private static void OnShowFreeTextChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputNumericControl control = o as InputNumericControl;
            if (control == null)
                return;

            control.OnShowFreeTextChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnShowFreeTextChanged(bool oldValue, bool newValue)
        {
            this.UpdateFreeTextButtonVisibility();
        }
        #endregion

        #region ConvertFreeTextEntry
        [Category("Free-Text"), Description("Occurs if Free-Text entry value is not natively recognized by the control and provides you with opportunity to convert that value to the value control expects.")]
        public event RoutedEventHandler ConvertFreeTextEntry
        {
            add { AddHandler(ConvertFreeTextEntryEvent, value); }
            remove { RemoveHandler(ConvertFreeTextEntryEvent, value); }
        }
        /// <summary>
        /// Handlers use FreeTextEntryConversionEventHandler, and OnConvertFreeTextEntry raises the
        /// arguments it is given.
        /// </summary>
        public static readonly RoutedEvent ConvertFreeTextEntryEvent = EventManager.RegisterRoutedEvent("ConvertFreeTextEntry",
            RoutingStrategy.Bubble, typeof(FreeTextEntryConversionEventHandler), typeof(InputBaseControl));
        protected virtual void OnConvertFreeTextEntry(FreeTextEntryConversionEventArgs eventArgs)
        {
            base.RaiseEvent(eventArgs);
        }
        #endregion

        protected override void UpdateFreeTextBoxValue()
        {
            // Nothing is written while _IsApplyingTextBoxValue is set, so text the user entered is
            // not overwritten while it is being applied.
            if (_FreeTextEntryBox != null && !_IsApplyingTextBoxValue)
            {
                string newValue = this.ToString();
                // The text is replaced only when it differs, which leaves the caret and selection
                // alone when the value already matches.
                if (this.ToString() != _FreeTextEntryBox.Text)
                {
                    _FreeTextEntryBox.Text = newValue;
                    // Selecting all only when the box lacks focus leaves a user's current
                    // selection intact while they type.
                    if (!_FreeTextEntryBox.IsFocused)
                        _FreeTextEntryBox.SelectAll();
                }
            }
        }

        #region FocusFirstInput
        /// <summary>
        /// Outside free-text mode the base behaviour is used. In the mode, showing the box is
        /// expected to move focus into it, and the result tells whether that happened;
        /// _FreeTextEntryBox must exist once IsFreeTextBoxVisible is set, since it is read without
        /// a null check.
        /// </summary>
        protected override bool FocusFirstInput()
        {
            if (!this.SupportsFreeTextEntry || !this.FreeTextEntryMode)
                return base.FocusFirstInput();
            
            this.IsFreeTextBoxVisible = true;
            return this._FreeTextEntryBox.IsFocused;
        }
        #endregion

        protected override void OnIsKeyboardFocusWithinChanged(DependencyPropertyChangedEventArgs e)
        {
            // In free-text mode the box follows focus, so it appears when focus enters the control
            // and hides when focus leaves.
            if (this.SupportsFreeTextEntry && this.FreeTextEntryMode)
                this.IsFreeTextBoxVisible = this.IsKeyboardFocusWithin;
            base.OnIsKeyboardFocusWithinChanged(e);
        }

        /// <summary>
        /// With ShowUpDown true and an insert position of 2, the toggle is inserted at 3, ahead of
        /// a clear button already there. During OnInputGroupAssigned the order is therefore
        /// up/down, free text, then clear.
        /// </summary>
        private void UpdateFreeTextButtonVisibility()
        {
            EditorGroup group = GetInputGroup();
            if (group == null)
                return;
            
            if (this.ShowFreeText)
            {
                if (_FreeTextButton == null)
                {
                    _FreeTextButton = new EditorFreeTextButton();
                    // The new toggle's checked state starts from the current mode;
                    // OnFreeTextEntryModeChanged keeps it in step afterwards.
                    _FreeTextButton.IsChecked = this.FreeTextEntryMode;
                    _FreeTextButton.Click += FreeTextButtonClick;
                    _FreeTextButton.HorizontalAlignment = HorizontalAlignment.Right;
                }
                int position = this.GetUpDownButtonInsertPosition();
                if (this.ShowUpDown)
                    position++;
                group.Items.Insert(position, _FreeTextButton);
            }
            else
            {
                if (_FreeTextButton != null)
                {
                    group.Items.Remove(_FreeTextButton);
                    _FreeTextButton.Click -= FreeTextButtonClick;
                }
                _FreeTextButton = null;
            }
        }

        void FreeTextButtonClick(object sender, RoutedEventArgs e)
        {
            ProcessFreeTextButtonClick();
        }

        /// <summary>
        /// The tunnelling preview is raised first, and any handler that marks it handled cancels
        /// both the bubbling click event and the mode toggle.
        /// </summary>
        private void ProcessFreeTextButtonClick()
        {
            RoutedEventArgs preview = new RoutedEventArgs(PreviewButtonFreeTextClickEvent);
            base.RaiseEvent(preview);
            if (preview.Handled)
                return;

            base.RaiseEvent(new RoutedEventArgs(ButtonFreeTextClickEvent));
            // Focus is moved into the control before the mode flips, so that
            // UpdateFreeTextBoxVisibility can find IsKeyboardFocusWithin true and show the box.
            if (!this.IsKeyboardFocusWithin)
                this.FocusInput();
            this.FreeTextEntryMode = !this.FreeTextEntryMode;
            // Set focus to the entry text box if available
            if (this.FreeTextEntryMode && this._FreeTextEntryBox != null && !_FreeTextEntryBox.IsFocused)
                this._FreeTextEntryBox.Focus();
        }

        public event RoutedEventHandler ButtonFreeTextClick
        {
            add { AddHandler(ButtonFreeTextClickEvent, value); }
            remove { RemoveHandler(ButtonFreeTextClickEvent, value); }
        }
        public static readonly RoutedEvent ButtonFreeTextClickEvent = EventManager.RegisterRoutedEvent("ButtonFreeTextClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(InputNumericControl));

        public event RoutedEventHandler PreviewButtonFreeTextClick
        {
            add { AddHandler(PreviewButtonFreeTextClickEvent, value); }
            remove { RemoveHandler(PreviewButtonFreeTextClickEvent, value); }
        }
        public static readonly RoutedEvent PreviewButtonFreeTextClickEvent = EventManager.RegisterRoutedEvent("PreviewButtonFreeTextClick", RoutingStrategy.Tunnel, typeof(RoutedEventHandler), typeof(InputNumericControl));

        #region FreeTextEntryMode handling
        #region FreeTextEntryMode property
        public bool FreeTextEntryMode
        {
            get { return (bool)GetValue(FreeTextEntryModeProperty); }
            set { SetValue(FreeTextEntryModeProperty, value); }
        }
        /// <summary>
        /// The default is false; setting the property from code also updates the box and the
        /// toggle's checked state through the callback.
        /// </summary>
        public static readonly DependencyProperty FreeTextEntryModeProperty =
            DependencyProperty.Register("FreeTextEntryMode", typeof(bool), typeof(InputNumericControl),
                                        new FrameworkPropertyMetadata(false, OnFreeTextEntryModeChanged));

        private static void OnFreeTextEntryModeChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputNumericControl control = o as InputNumericControl;
            if (control == null)
                return;

            control.OnFreeTextEntryModeChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnFreeTextEntryModeChanged(bool oldValue, bool newValue)
        {
            // Leaving the mode always hides the box. Entering it shows the box only if focus is
            // already inside the control; otherwise the focus-within handler shows it later.
            if (this.FreeTextEntryMode == false)
                this.IsFreeTextBoxVisible = false;
            else
                this.UpdateFreeTextBoxVisibility();
            if (this._FreeTextButton != null)
                this._FreeTextButton.IsChecked = this.FreeTextEntryMode;
        }

        private void UpdateFreeTextBoxVisibility()
        {
            if (this.FreeTextEntryMode && this.IsKeyboardFocusWithin)
                this.IsFreeTextBoxVisible = true;
            else
                this.IsFreeTextBoxVisible = false;
        }
        #endregion

        /// <summary>
        /// Always true here, so the checks in FocusFirstInput and the focus-within handler depend
        /// only on FreeTextEntryMode.
        /// </summary>
        protected override bool SupportsFreeTextEntry
        {
            get { return true; }
        }

        /// <summary>
        /// The base box may be null and is then returned unchanged; otherwise it is right-aligned
        /// with no border.
        /// </summary>
        protected override System.Windows.Controls.TextBox GetFreeEntryTextBox()
        {
            System.Windows.Controls.TextBox textBox = base.GetFreeEntryTextBox();
            if (textBox != null)
            {
                textBox.TextAlignment = TextAlignment.Right;
                textBox.HorizontalAlignment = HorizontalAlignment.Right;
                textBox.BorderThickness = new Thickness();
            }
            return textBox;
        }
        #endregion
        #endregion

        #endregion
    }
}
