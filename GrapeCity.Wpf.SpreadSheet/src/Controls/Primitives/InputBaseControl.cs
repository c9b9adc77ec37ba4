using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.Controls;

namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    /// <summary>
    /// Represents the base class of input controls.
    /// </summary>
    [DesignTimeVisible(false)]
    internal class InputBaseControl : Control
    {
        /// <summary>
        /// This is non-null only while ShowCheckBox is true and a group has been available to hold
        /// it.
        /// </summary>
        private LockUpdateCheckBox _LockUpdate = null;
        /// <summary>
        /// This is null until OnApplyTemplate finds the PART_InputGroup template part.
        /// </summary>
        private EditorGroup _InputGroup = null;

        /// <summary>
        /// Identifies the dependency property that indicates whether display lock update checkbox.
        /// </summary>
        public static readonly System.Windows.DependencyProperty ShowCheckBoxProperty = System.Windows.DependencyProperty.Register(
                "ShowCheckBox",
                typeof(bool),
                typeof(InputBaseControl),
                new System.Windows.UIPropertyMetadata(false, OnShowCheckBoxChanged));
        private static void OnShowCheckBoxChanged(DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var technicianDataBox = o as InputBaseControl;
            if (technicianDataBox != null)
            {
                technicianDataBox.OnShowCheckBoxChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
        /// <summary>
        /// Called when the <see cref="ShowCheckBox" /> property changes.
        /// </summary>
        /// <param name="oldValue"> Old value of the <see cref="ShowCheckBox" /> property.</param>
        /// <param name="newValue">New value of the <see cref="ShowCheckBox" /> property.</param>
        protected virtual void OnShowCheckBoxChanged(bool oldValue, bool newValue)
        {
            UpdateLockUpdateCheckBox();
        }

        /// <summary>
        /// Gets or sets whether display lock update checkbox.
        /// </summary>
        public bool ShowCheckBox
        {
            get { return (bool)GetValue(ShowCheckBoxProperty); }
            set { SetValue(ShowCheckBoxProperty, value); }
        }


        /// <summary>
        /// Identifies the dependency property that indicates whether the lock update checkbox checked.
        /// </summary>
        public static readonly System.Windows.DependencyProperty LockUpdateCheckedProperty = System.Windows.DependencyProperty.Register(
                "LockUpdateChecked",
                typeof(bool),
                typeof(InputBaseControl),
                new System.Windows.UIPropertyMetadata(true, OnLockUpdateCheckedChanged));
        private static void OnLockUpdateCheckedChanged(DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var technicianDataBox = o as InputBaseControl;
            if (technicianDataBox != null)
            {
                technicianDataBox.OnLockUpdateCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
            }
        }
        /// <summary>
        /// Called when the <see cref="LockUpdateChecked" /> property changes.
        /// </summary>
        /// <param name="oldValue"> Old value of the <see cref="LockUpdateChecked" /> property.</param>
        /// <param name="newValue">New value of the <see cref="LockUpdateChecked" /> property.</param>
        protected virtual void OnLockUpdateCheckedChanged(bool oldValue, bool newValue)
        {
            // The checkbox exists only while ShowCheckBox is true and a group is present.
            // Otherwise the value lives only in the property and is not pushed anywhere.
            if (_LockUpdate != null)
            {
                _LockUpdate.IsChecked = newValue;
            }
        }

        /// <summary>
        /// Gets or sets whether the lock update checkbox checked.
        /// </summary>
        public bool LockUpdateChecked
        {
            get { return (bool)GetValue(LockUpdateCheckedProperty); }
            set { SetValue(LockUpdateCheckedProperty, value); }
        }

        /// <summary>
        /// Identifies the routed event  for lock update check changed notifications.
        /// </summary>
        public static readonly System.Windows.RoutedEvent LockUpdateChangedEvent = System.Windows.EventManager.RegisterRoutedEvent(
                "LockUpdateChanged",
                System.Windows.RoutingStrategy.Bubble,
                typeof(System.Windows.RoutedEventHandler), typeof(InputBaseControl));

        /// <summary>
        /// Occurs when the lock update check state changed.
        /// </summary>
        public event System.Windows.RoutedEventHandler LockUpdateChanged
        {
            add { AddHandler(InputBaseControl.LockUpdateChangedEvent, value); }
            remove { RemoveHandler(InputBaseControl.LockUpdateChangedEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="LockUpdateChanged" /> event.
        /// </summary>
        /// <param name="eventArgs">Arguments of the event being raised.</param>
        protected virtual void OnLockUpdateChanged(System.Windows.RoutedEventArgs eventArgs)
        {
            // The event bubbles, so handlers on ancestors receive it as well.
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Identifies the dependency property that This property indicates whether the control is read-only.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsReadOnlyProperty = System.Windows.DependencyProperty.Register(
            "IsReadOnly",
            typeof(bool),
            typeof(InputBaseControl),
            new System.Windows.FrameworkPropertyMetadata(false, IsReadOnlyChanged));

        /// <summary>
        /// Gets or sets whether the control is read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }
        
        private static void IsReadOnlyChanged(DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // This is a direct cast, because the property is registered only on InputBaseControl.
            InputBaseControl inputBaseControl = (InputBaseControl)o;
            inputBaseControl.OnIsReadOnlyChanged(e);
        }

        /// <summary>
        /// Called when the <see cref="IsReadOnly" /> property changed.
        /// </summary>
        /// <param name="e">Arguments of the event being raised.</param>
        protected virtual void OnIsReadOnlyChanged(System.Windows.DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// This property indicates whether the input box overwrites characters to type.
        /// </summary>
        public bool AutoOverwrite
        {
            get { return (bool)GetValue(AutoOverwriteProperty); }
            set { SetValue(AutoOverwriteProperty, value); }
        }

        /// <summary>
        /// Identifies the dependency property for This property indicates whether the input box overwrites characters to type.
        /// </summary>
        public static readonly System.Windows.DependencyProperty AutoOverwriteProperty = System.Windows.DependencyProperty.Register(
                "AutoOverwrite",
                typeof(bool),
                typeof(InputBaseControl),
                new System.Windows.UIPropertyMetadata(false));

        private static void OnButtonCustomChanged(DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var technicianDataBox = o as InputBaseControl;
            if (technicianDataBox != null)
            {
                technicianDataBox.OnButtonCustomChanged((InputButtonSettings)e.OldValue, (InputButtonSettings)e.NewValue);
            }
        }
        /// <summary>
        /// Called when the <see cref="ButtonCustom" /> property changes.
        /// </summary>
        /// <param name="oldValue"> Old value of the <see cref="ButtonCustom" /> property.</param>
        /// <param name="newValue">New value of the <see cref="ButtonCustom" /> property.</param>
        protected virtual void OnButtonCustomChanged(InputButtonSettings oldValue, InputButtonSettings newValue)
        {
            if (oldValue != null)
            {
                // The replaced settings object is detached from this control.
                oldValue.Parent = null;
                
                // By the time this callback runs, ButtonCustom already returns the new settings,
                // so RecreateButtons no longer sees the old button. The old button must be taken
                // out of the group here, or it stays in the group for good.
                EditorGroup inputGroup = GetInputGroup();
                if (oldValue.ButtonReference != null && inputGroup != null)
                {
                    if (inputGroup.Items.Contains(oldValue.ButtonReference))
                    {
                        inputGroup.Items.Remove(oldValue.ButtonReference);
                    }
                }
            }
            if (newValue != null)
            {
                newValue.Parent = this;

                // The new button is only created here, not inserted; RecreateButtons places it in
                // display order. If no template is applied yet, it is inserted later from
                // OnInputGroupAssigned.
                newValue.ButtonReference = this.CreateCustomButton();
            }

            // The rebuild also re-sorts, so a change in one button can move the other.
            RecreateButtons();
        }

        /// <summary>
        /// Gets or sets the first spin button settings.
        /// </summary>
        public InputButtonSettings ButtonCustom
        {
            get { return (InputButtonSettings)GetValue(ButtonCustomProperty); }
            set { SetValue(ButtonCustomProperty, value); }
        }

        private static void OnButtonCustom2Changed(DependencyObject o, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            var technicianDataBox = o as InputBaseControl;
            if (technicianDataBox != null)
            {
                technicianDataBox.OnButtonCustom2Changed((InputButtonSettings)e.OldValue, (InputButtonSettings)e.NewValue);
            }
        }
        /// <summary>
        /// Called when the <see cref="ButtonCustom2" /> property changes.
        /// </summary>
        /// <param name="oldValue"> Old value of the <see cref="ButtonCustom2" /> property.</param>
        /// <param name="newValue">New value of the <see cref="ButtonCustom2" /> property.</param>
        protected virtual void OnButtonCustom2Changed(InputButtonSettings oldValue, InputButtonSettings newValue)
        {
            if (oldValue != null)
            {
                oldValue.Parent = null;

                // Same reason as for ButtonCustom: the old button is no longer reachable through
                // ButtonCustom2 once this callback runs, so it is removed from the group here.
                EditorGroup inputGroup = GetInputGroup();
                if (oldValue.ButtonReference != null && inputGroup != null)
                {
                    if (inputGroup.Items.Contains(oldValue.ButtonReference))
                    {
                        inputGroup.Items.Remove(oldValue.ButtonReference);
                    }
                }
            }
            if (newValue != null)
            {
                newValue.Parent = this;
                
                newValue.ButtonReference = this.CreateCustomButton();
            }

            RecreateButtons();
        }

        /// <summary>
        /// Gets or sets the second spin button settings.
        /// </summary>
        public InputButtonSettings ButtonCustom2
        {
            get { return (InputButtonSettings)GetValue(ButtonCustom2Property); }
            set { SetValue(ButtonCustom2Property, value); }
        }

        /// <summary>
        /// Identifies the dependency property for first spin button settings.
        /// </summary>
        /// <remarks>default: null</remarks>
        public static readonly System.Windows.DependencyProperty ButtonCustomProperty = System.Windows.DependencyProperty.Register(
                "ButtonCustom", 
                typeof(InputButtonSettings), 
                typeof(InputBaseControl), 
                new System.Windows.UIPropertyMetadata(null, OnButtonCustomChanged));

        /// <summary>
        /// Identifies the dependency property for second spin button settings.
        /// </summary>
        /// <remarks>default: null</remarks>
        public static readonly System.Windows.DependencyProperty ButtonCustom2Property = System.Windows.DependencyProperty.Register(
                "ButtonCustom2",
                typeof(InputButtonSettings),
                typeof(InputBaseControl),
                new System.Windows.UIPropertyMetadata(null, OnButtonCustom2Changed));

        /// <summary>
        /// Identifies the routed event for first spin button click notifications.
        /// </summary>
        public static readonly System.Windows.RoutedEvent ButtonCustomClickEvent = System.Windows.EventManager.RegisterRoutedEvent(
                "ButtonCustomClick",
                System.Windows.RoutingStrategy.Bubble,
                typeof(System.Windows.RoutedEventHandler), typeof(InputBaseControl));

        /// <summary>
        /// Identifies the routed event for second spin button click notifications.
        /// </summary>
        public static readonly System.Windows.RoutedEvent ButtonCustom2ClickEvent = System.Windows.EventManager.RegisterRoutedEvent(
                "ButtonCustom2Click",
                System.Windows.RoutingStrategy.Bubble,
                typeof(System.Windows.RoutedEventHandler), typeof(InputBaseControl));

        /// <summary>
        /// Occurs when the first spin button clicked.
        /// </summary>
        public event System.Windows.RoutedEventHandler ButtonCustomClick
        {
            add { AddHandler(InputBaseControl.ButtonCustomClickEvent, value); }
            remove { RemoveHandler(InputBaseControl.ButtonCustomClickEvent, value); }
        }

        /// <summary>
        /// Raises the <see cref="ButtonCustomClick" /> event.
        /// </summary>
        /// <param name="eventArgs">Arguments of the event being raised.</param>
         protected virtual void OnButtonCustomClick(System.Windows.RoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Occurs when second spin button clicked.
        /// </summary>
        public event System.Windows.RoutedEventHandler ButtonCustom2Click
        {
            add { AddHandler(InputBaseControl.ButtonCustom2ClickEvent, value); }
            remove { RemoveHandler(InputBaseControl.ButtonCustom2ClickEvent, value); }
        }

        /// <summary>
        /// Raises the ButtonCustom2Click event.
        /// </summary>
        /// <param name="eventArgs">Arguments of the event being raised.</param>
         protected virtual void OnButtonCustom2Click(System.Windows.RoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Indicates watermark text for input control.
        /// </summary>
        [DefaultValue(null)]
        [Description("Indicates watermark text displayed on the input control when control is empty.")]
        [Category("Watermark")]
        public String WatermarkText
        {
            get { return (String)GetValue(WatermarkTextProperty); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        /// <summary>
        /// Indicates watermark text brush for input control.
        /// </summary>
        [Browsable(true)]
        [Description("Indicates watermark text brush.")]
        [Category("Watermark")]
        public System.Windows.Media.Brush WatermarkBrush
        {
            get { return (System.Windows.Media.Brush)GetValue(WatermarkBrushProperty); }
            set { SetValue(WatermarkBrushProperty, value); }
        }

        /// <summary>
        /// Indicates whether watermark is enabled for input control.
        /// </summary>
        [DefaultValue(true)]
        [Description("Indicates whether watermark text is displayed if set for the input items.")]
        [Category("Watermark")]
        public Boolean WatermarkEnabled
        {
            get { return (Boolean)GetValue(WatermarkEnabledProperty); }
            set { SetValue(WatermarkEnabledProperty, value); }
        }

        /// <summary>
        /// Indicates watermark text horizontal alignment for input control.
        /// </summary>
        [DefaultValue(HorizontalAlignment.Left)]
        [Description("Indicates watermark text alignment.")]
        [Category("Watermark")]
        public HorizontalAlignment WatermarkAlignment
        {
            get { return (HorizontalAlignment)GetValue(WatermarkAlignmentProperty); }
            set { SetValue(WatermarkAlignmentProperty, value); }
        }

        /// <summary>
        /// Indicates watermark hiding behaviour for input control.
        /// </summary>
        [Category("Watermark")]
        [Description("Indicates watermark hiding behaviour.")]
        public eWatermarkBehavior WatermarkBehavior
        {
            get { return (eWatermarkBehavior)GetValue(WatermarkBehaviorProperty); }
            set { SetValue(WatermarkBehaviorProperty, value); }
        }

        /// <summary>Identifies the <see cref="WatermarkText" />   
        /// dependency property.</summary>
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(String), typeof(InputBaseControl),
            new UIPropertyMetadata(null));

                                                             
        /// <summary>Identifies the <see cref="WatermarkBrush" />   
        /// dependency property.</summary>
        public static readonly DependencyProperty WatermarkBrushProperty =
            DependencyProperty.Register("WatermarkBrush", typeof(System.Windows.Media.Brush), typeof(InputBaseControl),
            new UIPropertyMetadata(null));

                                                             
        /// <summary>Identifies the <see cref="WatermarkEnabled" />   
        /// dependency property.</summary>
        public static readonly DependencyProperty WatermarkEnabledProperty =
            DependencyProperty.Register("WatermarkEnabled", typeof(Boolean), typeof(InputBaseControl),
            new UIPropertyMetadata(true));

                                                             
        /// <summary>Identifies the <see cref="WatermarkAlignment" />   
        /// dependency property.</summary>
        public static readonly DependencyProperty WatermarkAlignmentProperty =
            DependencyProperty.Register("WatermarkAlignment", typeof(HorizontalAlignment), typeof(InputBaseControl),
            new UIPropertyMetadata(HorizontalAlignment.Left));

                                                             
        /// <summary>Identifies the <see cref="WatermarkBehavior" />   
        /// dependency property.</summary>
        public static readonly DependencyProperty WatermarkBehaviorProperty =
            DependencyProperty.Register("WatermarkBehavior", typeof(eWatermarkBehavior), typeof(InputBaseControl),
            new UIPropertyMetadata(eWatermarkBehavior.HideOnFocus));                   

        /// <summary>
        /// Initializes the <see cref="InputBaseControl" /> class.
        /// </summary>
        static InputBaseControl()
        {
            // The control itself never takes focus. A click on it is forwarded to the first input
            // in the group by OnMouseLeftButtonDown.
            FocusableProperty.OverrideMetadata(typeof(InputBaseControl), new FrameworkPropertyMetadata(false));

            // No focus rectangle is drawn around the control as a whole.
            FocusVisualStyleProperty.OverrideMetadata(typeof(InputBaseControl), new FrameworkPropertyMetadata((PropertyChangedCallback)null));

            // These class-level bindings handle Cut, Copy and Paste routed to any instance, and
            // the virtual methods they call let derived controls change the behaviour.
            CommandManager.RegisterClassCommandBinding(typeof(InputBaseControl), new CommandBinding(ApplicationCommands.Cut, OnCutCommand, OnCanExecuteCutCommand));
            CommandManager.RegisterClassCommandBinding(typeof(InputBaseControl), new CommandBinding(ApplicationCommands.Copy, OnCopyCommand, OnCanExecuteCopyCommand));
            CommandManager.RegisterClassCommandBinding(typeof(InputBaseControl), new CommandBinding(ApplicationCommands.Paste, OnPasteCommand, OnCanExecutePasteCommand));
        }

        private static void OnCutCommand(object target, ExecutedRoutedEventArgs args)
        {
            InputBaseControl ibc = (InputBaseControl)target;
            ibc.OnCutCommand(args);
        }

        /// <summary>
        /// When overriden in a derived class, Invokes when Cut command executed.
        /// </summary>
        /// <param name="args">Arguments of the event.</param>
        protected virtual void OnCutCommand(ExecutedRoutedEventArgs args)
        {
            OnClipboardCut();

            // mark command as handled
            args.Handled = true;
        }

        private static void OnCanExecuteCutCommand(object target, CanExecuteRoutedEventArgs args)
        {
            InputBaseControl ibc = (InputBaseControl)target;
            ibc.OnCanExecuteCutCommand(args);
        }

        /// <summary>
        /// When overriden in a derived class, determines if Cut command can be executed by the current sender.
        /// </summary>
        /// <param name="args">Arguments of the event.</param>
        protected virtual void OnCanExecuteCutCommand(CanExecuteRoutedEventArgs args)
        {
            // Cut also clears the data, so it is disabled in read-only mode like Paste.
            args.CanExecute = !IsReadOnly;

            // mark command as handled
            args.Handled = true;
        }

        /// <summary>
        /// When overriden in a derived class, This method should implement copying and clearing the data of the current control.
        /// </summary>
        protected virtual void OnClipboardCut()
        {
            // The data is copied before it is cleared. In the reverse order, the clipboard would
            // receive the cleared value.
            OnClipboardCopy();

            OnClear();
        }

        /// <summary>
        /// When overriden in a derived class, Clears the data of the current control.
        /// </summary>
        protected virtual void OnClear()
        {
        }

        private static void OnCopyCommand(object target, ExecutedRoutedEventArgs args)
        {
            InputBaseControl ibc = (InputBaseControl)target;
            ibc.OnCopyCommand(args);
        }

        /// <summary>
        /// When overriden in a derived class, Invokes when Copy command executed.
        /// </summary>
        /// <param name="args">Arguments of the event.</param>
        protected virtual void OnCopyCommand(ExecutedRoutedEventArgs args)
        {
            OnClipboardCopy();

            // mark command as handled
            args.Handled = true;
        }

        private static void OnCanExecuteCopyCommand(object target, CanExecuteRoutedEventArgs args)
        {
            InputBaseControl ibc = (InputBaseControl)target;
            ibc.OnCanExecuteCopyCommand(args);
        }

        /// <summary>
        /// When overriden in a derived class, determines if Copy command can be executed by the current sender.
        /// </summary>
        /// <param name="args">Arguments of the event.</param>
        protected virtual void OnCanExecuteCopyCommand(CanExecuteRoutedEventArgs args)
        {
            // Copy does not change the data, so it stays available in read-only mode.
            args.CanExecute = true;

            // mark command as handled
            args.Handled = true;
        }

        /// <summary>
        /// When overriden in a derived class, This method should implement copying of the data of the current control.
        /// </summary>
        protected virtual void OnClipboardCopy()
        {
            // Clipboard.SetText throws on null, so overrides of GetInputStringValue must return a
            // non-null string.
            Clipboard.SetText(this.GetInputStringValue());
        }

        /// <summary>
        /// When overriden in a derived class, Gets the current control value in a string format.
        /// </summary>
        /// <returns>The current control data in a string form.</returns>
        protected virtual string GetInputStringValue()
        {
            return "";
        }

        private static void OnPasteCommand(object target, ExecutedRoutedEventArgs args)
        {
            InputBaseControl ibc = (InputBaseControl)target;
            ibc.OnPasteCommand(args);
        }

        /// <summary>
        /// When overriden in a derived class, Invokes when Paste command executed.
        /// </summary>
        /// <param name="args">Arguments of the event.</param>
        protected virtual void OnPasteCommand(ExecutedRoutedEventArgs args)
        {
            OnClipboardPaste();

            // mark command as handled
            args.Handled = true;
        }

        private static void OnCanExecutePasteCommand(object target, CanExecuteRoutedEventArgs args)
        {
            InputBaseControl ibc = (InputBaseControl)target;
            ibc.OnCanExecutePasteCommand(args);
        }

        /// <summary>
        /// When overriden in a derived class, determines if Paste command can be executed by the current sender.
        /// </summary>
        /// <param name="args">Arguments of the event.</param>
        protected virtual void OnCanExecutePasteCommand(CanExecuteRoutedEventArgs args)
        {
            // Paste changes the data, so it is disabled in read-only mode.
            args.CanExecute = !IsReadOnly;

            // mark command as handled
            args.Handled = true;
        }

        /// <summary>
        /// When overriden in a derived class, This method should implement clipboard pasting to the current control.
        /// </summary>
        protected virtual void OnClipboardPaste()
        {
            
        }

        /// <summary>
        /// Gets the input container.
        /// </summary>
        /// <returns>The input control's child container.</returns>
        protected virtual EditorGroup GetInputGroup()
        {
            return _InputGroup;
        }

        /// <summary>
        /// Assembles the visual tree for this element after the template has been applied.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The result is null when the template has no PART_InputGroup or it is not an
            // EditorGroup. All group operations then return without doing anything.
            _InputGroup = base.GetTemplateChild("PART_InputGroup") as EditorGroup;

            // The part is stored before OnInputGroupAssigned runs, because that method and its
            // overrides read it through GetInputGroup.
            OnInputGroupAssigned();

            base.OnApplyTemplate();
        }

        /// <summary>
        /// When overriden in a derived class, Raises when input group element received by the <see cref="OnApplyTemplate" /> method.
        /// </summary>
        protected virtual void OnInputGroupAssigned()
        {
            // The checkbox is placed first because it is inserted at index 0. The buttons follow
            // and are appended at the end.
            UpdateLockUpdateCheckBox();

            RecreateButtons();
        }

        private void LockUpdateCheckedChange(object sender, RoutedEventArgs e)
        {
            // Copies the checkbox state back into the property. The comparison skips a redundant
            // set, and the write-back in OnLockUpdateCheckedChanged then assigns an equal value,
            // so the two do not ping-pong.
            bool? lockUpdateChecked =_LockUpdate.IsChecked;
            if (lockUpdateChecked != LockUpdateChecked)
            {
                LockUpdateChecked = (bool)lockUpdateChecked;
                    
            }
            // Raised on every Checked or Unchecked, even when the property already held the new
            // state.
            OnLockUpdateChanged(new RoutedEventArgs(InputBaseControl.LockUpdateChangedEvent));
        }

        /// <summary>
        /// Updates lock update checkbox visibility.
        /// </summary>
        protected void UpdateLockUpdateCheckBox()
        {
            EditorGroup inputGroup = GetInputGroup();
            if (inputGroup == null)
                return;
            if (ShowCheckBox == false)
            {
                if (_LockUpdate != null)
                {
                    // The discarded checkbox is removed and unhooked so that it can no longer
                    // change LockUpdateChecked or raise LockUpdateChanged.
                    inputGroup.Items.Remove(_LockUpdate);
                    _LockUpdate.Checked -= this.LockUpdateCheckedChange;
                    _LockUpdate.Unchecked -= this.LockUpdateCheckedChange;
                    _LockUpdate = null;
                }
            }
                
            if (ShowCheckBox)
            {
                if (_LockUpdate == null)
                {
                    _LockUpdate = new LockUpdateCheckBox();
                    inputGroup.Items.Insert(0, _LockUpdate);
                    // A newly created checkbox takes its initial state from LockUpdateChecked,
                    // so any value set on the property earlier is shown in the checkbox.
                    _LockUpdate.IsChecked = LockUpdateChecked;
                    // Handlers are attached after the initial sync, so creating the checkbox does
                    // not raise LockUpdateChanged.
                    _LockUpdate.Checked += this.LockUpdateCheckedChange;
                    _LockUpdate.Unchecked += this.LockUpdateCheckedChange;
                }
                else
                {
                    // Covers an existing checkbox that is not in the current group, for example
                    // after the template has been applied again, so it is put back at the front.
                    if (!inputGroup.Items.Contains(_LockUpdate))
                    {
                        inputGroup.Items.Insert(0, _LockUpdate);
                    }
                }
            }
        }

        /// <summary>
        /// Invoked when an unhandled System.Windows.Input.Mouse.MouseDown.System.Windows.Input.MouseButtonEventArgs.ChangedButton attached event reaches an element in its route that is derived from this class.
        /// </summary>
        /// <param name="e">The System.Windows.RoutedEventArgs that contains the event data.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // This only acts when no inner element handled the click and focus is not already
            // inside the control, so clicks on an input keep their normal behaviour.
            if (!e.Handled && !IsKeyboardFocusWithin)
            {
                // RenderSize at the origin is in the same coordinate space as GetPosition(this),
                // so this tests whether the click fell within the control's own bounds.
                if (new Rect(RenderSize).Contains(e.GetPosition(this)))
                {
                    this.FocusFirstInput();
                    e.Handled = true;
                }
            }

            base.OnMouseLeftButtonDown(e);
        }

        /// <summary>
        /// When overriden in a derived class, Sets the focus on the first available element in input group.
        /// </summary>
        /// <returns>True if the focus is set.</returns>
        protected virtual bool FocusFirstInput()
        {
            EditorGroup inputGroup = GetInputGroup();
            if (inputGroup == null)
                return false;
            return inputGroup.FocusFirstInput();
        }

        /// <summary>
        /// Set the focus on the input group's first child.
        /// </summary>
        /// <returns>True if the focus is set.</returns>
        public bool FocusInput()
        {
            return this.FocusFirstInput();
        }

        /// <summary>
        /// When overriden in a derived class, Gets the buttons insert position in container.
        /// </summary>
        /// <returns>The buttons position index.</returns>
        protected virtual int GetButtonsInsertPosition()
        {
            EditorGroup inputGroup = GetInputGroup();
            if (inputGroup == null)
                return 0;
            // The default insert position is the end of the group, after the inputs and the
            // checkbox. Without a group it is 0, but RecreateButtons has already returned in that
            // case.
            return inputGroup.Items.Count;
        }

        internal void InputButtonPositionChanged(InputButtonSettings inputButtonSettings)
        {
            this.OnInputButtonPositionChanged(inputButtonSettings);
        }

        /// <summary>
        /// When overriden in a derived class, Raises when the <see cref="InputButtonSettings" /> display position has changed.
        /// </summary>
        /// <param name="inputButtonSettings">The input button settings.</param>
        protected virtual void OnInputButtonPositionChanged(InputButtonSettings inputButtonSettings)
        {
            RecreateButtons();
        }

        internal void InputButtonVisibleChanged(InputButtonSettings inputButtonSettings)
        {
            this.OnInputButtonVisibleChanged(inputButtonSettings);
        }

        /// <summary>
        /// When overriden in a derived class, Raises when the <see cref="InputButtonSettings.Visible" /> property changed.
        /// </summary>
        /// <param name="inputButtonSettings">The input button settings</param>
        protected virtual void OnInputButtonVisibleChanged(InputButtonSettings inputButtonSettings)
        {
            RecreateButtons();
        }

        /// <summary>
        /// Recreates the spin buttons.
        /// </summary>
        protected virtual void RecreateButtons()
        {
            EditorGroup inputGroup = GetInputGroup();
            // Before a template is applied there is nowhere to put buttons. OnInputGroupAssigned
            // rebuilds them once the group exists.
            if (inputGroup == null)
                return;

            List<UIElement> existingButtons = GetExistingButtons();
            // Old buttons are removed before inserting so that a rebuild never leaves two copies
            // of a button in the group.
            foreach (UIElement button in existingButtons)
            {
                if (inputGroup.Items.Contains(button))
                {
                    inputGroup.Items.Remove(button);
                }
            }

            List<UIElement> newButtons = GetSortedButtonList();

            // The position is read after the old buttons are removed. With the default rule this
            // is the item count without them, so the buttons land at the end and do not drift with
            // every rebuild.
            int position = GetButtonsInsertPosition();
            foreach (UIElement button in newButtons)
            {
                // Inserting at consecutive indices keeps the sorted display order inside the
                // group.
                inputGroup.Items.Insert(position, button);
                position++;
            }
        }

        /// <summary>
        /// When overriden in a derived class, Gets all the existing spin buttons.
        /// </summary>
        /// <returns>List of the custom spin buttons.</returns>
        protected virtual List<UIElement> GetExistingButtons()
        {
            List<UIElement> buttons = new List<UIElement>();

            // The list is built from the current property values only. Buttons from replaced
            // settings are removed by the property change callbacks.
            var ibs = this.ButtonCustom;
            if (ibs != null && ibs.ButtonReference != null)
            {
                buttons.Add(ibs.ButtonReference);
            }

            ibs = this.ButtonCustom2;
            if (ibs != null && ibs.ButtonReference != null)
            {
                buttons.Add(ibs.ButtonReference);
            }

            return buttons;
        }

        private List<UIElement> GetSortedButtonList()
        {
            List<InputButtonSettings> inputButtons = GetInputButtons();
            inputButtons.Sort(new InputButtonSettingsDisplayOrderComparer());
            List<UIElement> list = new List<UIElement>(inputButtons.Count);
            foreach (InputButtonSettings ibs in inputButtons)
            {
                list.Add(ibs.ButtonReference);
            }

            return list;
        }

        /// <summary>
        /// When overriden in a derived class, Gets all the existing spin buttons.
        /// </summary>
        /// <returns>List of the <see cref="InputButtonSettings" />.</returns>
        protected virtual List<InputButtonSettings> GetInputButtons()
        {
            List<InputButtonSettings> list = new List<InputButtonSettings>();
            if (this.ButtonCustom != null)
                list.Add(this.ButtonCustom);
            if (this.ButtonCustom2 != null)
                list.Add(this.ButtonCustom2);
            return list;
        }

        private EditorButton CreateCustomButton()
        {
            // The button is not focusable, so clicking it leaves keyboard focus in the input.
            return new EditorButton()
            {
                HorizontalAlignment = HorizontalAlignment.Right,
                Focusable = false,
            };
        }

        internal void InputButtonClicked(InputButtonSettings ibs)
        {
            this.OnCustomInputButtonClicked(ibs);
        }

        /// <summary>
        /// When overriden in a derived class, Raises the corresponding spin button click event.
        /// </summary>
        /// <param name="ibs">The input button settings.</param>
        protected virtual void OnCustomInputButtonClicked(InputButtonSettings ibs)
        {
            // The method returns after the first match, so when both properties hold the same
            // settings object, only ButtonCustomClick is raised.
            if (ibs == this.ButtonCustom)
            {
                OnButtonCustomClick(new RoutedEventArgs(InputBaseControl.ButtonCustomClickEvent));
                return;
            }

            if (ibs == this.ButtonCustom2)
            {
                OnButtonCustom2Click(new RoutedEventArgs(InputBaseControl.ButtonCustom2ClickEvent));
            }
        }


        private class InputButtonSettingsDisplayOrderComparer : IComparer<InputButtonSettings>
        {
            public int Compare(InputButtonSettings x, InputButtonSettings y)
            {
                // Sorts ascending by DisplayPosition. List.Sort is not stable, so two buttons with
                // equal positions may swap order between rebuilds.
                return x.DisplayPosition - y.DisplayPosition;
            }
        }

        /// <summary>
        /// When overriden in a derived class, Updates the control in response to the free text box.
        /// </summary>
        protected virtual void UpdateFreeTextEntry()
        {
            EditorGroup inputGroup = GetInputGroup();
            if (inputGroup == null)
                return;
            var textBox = GetFreeEntryTextBox();

            if (IsFreeTextBoxVisible)
            {
                if (textBox != null && !inputGroup.Items.Contains(textBox))
                {
                    // The free text box takes the slot of the first EditorInputBase, and every
                    // EditorInputBase is collapsed. For example, with items [checkbox, input A,
                    // input B, button], i becomes 1, the box is inserted at 1, and A and B are
                    // hidden. If there is no input, the box goes to index 0.
                    int i = -1;
                    for (int x = 0; x < inputGroup.Items.Count; x++)
                    {
                        UIElement element = inputGroup.Items[x];
                        if (element is EditorInputBase)
                        {
                            if (i < 0)
                            {
                                i = x;
                            }
                            element.Visibility = System.Windows.Visibility.Collapsed;
                        }
                    }
                    if (i < 0)
                        i = 0;
                    inputGroup.Items.Insert(i, textBox);
                }

                UpdateFreeTextBoxValue();


                // Each update while the box is visible moves keyboard focus into it.
                if (this._FreeTextEntryBox.IsFocused == false)
                {
                    this._FreeTextEntryBox.Focus();
                }
            }
            else
            {
                if (textBox != null)
                {
                    if (inputGroup.Items.Contains(textBox))
                    {
                        // Makes visible every EditorInputBase that is currently collapsed, then
                        // removes the text box from the group.
                        foreach (UIElement element in inputGroup.Items)
                        {
                            if (element is EditorInputBase && element.Visibility == System.Windows.Visibility.Collapsed)
                            {
                                element.Visibility = System.Windows.Visibility.Visible;
                            }
                        }
                        inputGroup.Items.Remove(textBox);
                    }
                    // The box is dropped even if it was not in the group. The next time the box is
                    // shown, GetFreeEntryTextBox builds a new one with fresh handlers.
                    DestroyFreeTextBox();
                }
            }
        }

        /// <summary>
        /// When overriden in a derived class, Called during the <see cref="IsFreeTextBoxVisible"/> property changed.
        /// </summary>
        protected virtual void UpdateFreeTextBoxValue()
        {
        }

        /// <summary>
        /// When overriden in a derived class, Destroys the free text box.
        /// </summary>
        protected virtual void DestroyFreeTextBox()
        {
            if (_FreeTextEntryBox != null)
            {
                // The handlers are removed so that a discarded box no longer calls into this
                // control.
                this._FreeTextEntryBox.ApplyValue -= new EventHandler(FreeTextEntryBoxApplyValue);
                this._FreeTextEntryBox.RevertValue -= new EventHandler(FreeTextEntryBoxRevertValue);
                _FreeTextEntryBox = null;
            }
        }

        /// <summary>
        /// When overriden in a derived class, Gets the free text box element.
        /// </summary>
        /// <returns>The input control free text box.</returns>
        protected virtual TextBox GetFreeEntryTextBox()
        {
            // The box is created on first request and reused until DestroyFreeTextBox clears it.
            if (_FreeTextEntryBox == null)
            {
                _FreeTextEntryBox = new FreeTextEntryBox();
                // OneWay binding: the box's read-only state follows IsReadOnly, and the box never
                // writes it back.
                _FreeTextEntryBox.SetBinding(TextBoxBase.IsReadOnlyProperty, new Binding("IsReadOnly") { Source = this, Mode = BindingMode.OneWay });

                this._FreeTextEntryBox.ApplyValue += new EventHandler(FreeTextEntryBoxApplyValue);
                this._FreeTextEntryBox.RevertValue += new EventHandler(FreeTextEntryBoxRevertValue);
            }
            return _FreeTextEntryBox;
        }

        private void FreeTextEntryBoxRevertValue(object sender, EventArgs e)
        {
            RevertFreeTextValue();
        }

        /// <summary>
        /// When overriden in a derived class, Allows revert value from the free text box.
        /// </summary>
        protected virtual void RevertFreeTextValue()
        {
            // Reverting reloads the box from the control's value, using the same step that fills
            // it when it is shown.
            UpdateFreeTextBoxValue();
        }

        private void FreeTextEntryBoxApplyValue(object sender, EventArgs e)
        {
            ApplyFreeTextValue();
        }

        /// <summary>
        /// When overriden in a derived class, Applies value from the free text box.
        /// </summary>
        protected virtual void ApplyFreeTextValue()
        {
        }

        /// <summary>
        /// When overriden in a derived class, Indicates whether free text entry box is visible.
        /// </summary>
        protected virtual bool IsFreeTextBoxVisible
        {
            get
            {
                return _IsFreeTextBoxVisible;
            }
            set
            {
                // Only a real change rebuilds the layout. Setting the current value again does
                // nothing.
                if (_IsFreeTextBoxVisible != value)
                {
                    _IsFreeTextBoxVisible = value;
                    this.UpdateFreeTextEntry();
                }
            }
        }

        private bool _IsFreeTextBoxVisible = false;

        /// <summary>
        /// When overriden in a derived class, Indicates whether the free text entry is supported.
        /// </summary>
        protected virtual bool SupportsFreeTextEntry
        {
            get
            {
                // The base control does not support free text entry. Derived controls opt in by
                // overriding this property.
                return false;
            }
        }

        internal bool _IsApplyingTextBoxValue = false;

        internal FreeTextEntryBox _FreeTextEntryBox = null;
    }
}
