/*
 * A base WPF input control that keeps extra parts inside an EditorGroup taken from its template: a
 * lock-update checkbox, up to two custom buttons, and a free-text box that can stand in for the
 * group's normal inputs. These parts can only be placed once OnApplyTemplate has found the group.
 * Until then each group operation returns without doing anything, and OnInputGroupAssigned adds
 * the checkbox and buttons once the group exists. The control's own Cut, Copy and Paste commands
 * call virtual clipboard hooks, which derived editors override to supply the real value handling.
 * User actions come back out as bubbling routed events: checkbox toggles and custom button clicks.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DevComponents.WpfEditors.Primitives;
using System.Collections.Generic;

namespace DevComponents.WpfEditors
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public partial class InputBaseControl : Control
    {
        #region INTERNALS

        /// <summary>
        /// The checkbox that shows LockUpdateChecked. It is created and subscribed when
        /// ShowCheckBox is true and a group exists, and unsubscribed and set back to null when
        /// ShowCheckBox becomes false.
        /// </summary>
        private LockUpdateCheckBox _LockUpdate;
        /// <summary>
        /// The EditorGroup found under the template part name in OnApplyTemplate. It is null when
        /// the template has no part of that name or the part is not an EditorGroup.
        /// </summary>
        private EditorGroup _InputGroup;

        #endregion

        #region ShowCheckBox

        /// <summary>
        /// Gets or sets whether control displays LockUpdate checkbox.
        /// </summary>
        public static readonly DependencyProperty ShowCheckBoxProperty =
            DependencyProperty.Register("ShowCheckBox", typeof(bool), typeof(InputBaseControl),
                                        new UIPropertyMetadata(false, OnShowCheckBoxChanged));

        /// <summary>
        /// Static callback that hands the ShowCheckBox change to the instance's virtual overload.
        /// It ignores objects that are not InputBaseControl.
        /// </summary>
        private static void OnShowCheckBoxChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputBaseControl inputBaseControl =o as InputBaseControl;
            if(inputBaseControl==null)
            {
                return;
            }
            inputBaseControl.OnShowCheckBoxChanged((bool) e.OldValue, (bool) e.NewValue);
        }

        protected virtual void OnShowCheckBoxChanged(bool oldValue, bool newValue)
        {
            // Adds or removes the checkbox in the group right away. If the template has not been
            // applied yet, the call does nothing, and OnInputGroupAssigned repeats it later.
            UpdateLockUpdateCheckBox();
        }

        /// <summary>
        /// Gets or sets whether control displays LockUpdate checkbox.
        /// </summary>
        public bool ShowCheckBox
        {
            get { return ((bool) (GetValue(ShowCheckBoxProperty))); }
            set { SetValue(ShowCheckBoxProperty, value); }
        }
        #endregion
        #region LockUpdateChecked

        /// <summary>Identifies the <see cref="LockUpdateChecked" /> dependency property.</summary>
        public static readonly DependencyProperty LockUpdateCheckedProperty =
            DependencyProperty.Register("LockUpdateChecked", typeof (bool), typeof (InputBaseControl),
                                        new UIPropertyMetadata(true,
                                                               OnLockUpdateCheckedChanged));

        private static void OnLockUpdateCheckedChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputBaseControl inputBaseControl = o as InputBaseControl;
            if (inputBaseControl == null)
            {
                return;
            }
            inputBaseControl.OnLockUpdateCheckedChanged((bool)e.OldValue, (bool)e.NewValue);
        }

        protected virtual void OnLockUpdateCheckedChanged(bool oldValue, bool newValue)
        {
            // Before the checkbox exists, the new value is only stored in the property.
            // UpdateLockUpdateCheckBox copies it into the checkbox when it creates one.
            if (_LockUpdate == null)
                return;
            // Changing IsChecked makes the checkbox raise Checked or Unchecked, which calls
            // LockUpdateCheckedChange. The values already match at that point, so the property is
            // not set again, but LockUpdateChanged is still raised. A programmatic change
            // therefore raises the event as well as a user click does.
            _LockUpdate.IsChecked = newValue;
        }

        /// <summary>
        /// Gets or sets whether lock update checkbox is checked. Used only when ShowCheckBox is true.
        /// </summary>
        public bool LockUpdateChecked
        {
            get { return ((bool) (GetValue(LockUpdateCheckedProperty))); }
            set { SetValue(LockUpdateCheckedProperty, value); }
        }

        /// <summary>Occurs when the value of <see cref="LockUpdateChecked"/> property changes.</summary>
        public event RoutedEventHandler LockUpdateChanged
        {
            add { AddHandler(LockUpdateChangedEvent, value); }
            remove { RemoveHandler(LockUpdateChangedEvent, value); }
        }

        public static readonly RoutedEvent LockUpdateChangedEvent =
            EventManager.RegisterRoutedEvent("LockUpdateChanged", RoutingStrategy.Bubble,
                                             typeof(RoutedEventHandler), typeof(InputBaseControl));

        /// <summary>
        /// Raises LockUpdateChanged as a bubbling routed event from this control.
        /// </summary>
        protected virtual void OnLockUpdateChanged(RoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }

        #endregion
        #region IsReadOnly

        /// <summary>
        /// Gets or sets whether control can be edited. When IsReadOnly is set to True, user cannot edit the value
        /// of the control or any integral part of the control.
        /// </summary>
        public bool IsReadOnly
        {
            get { return ((bool) (GetValue(IsReadOnlyProperty))); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        /// <summary>
        /// Read-only state is a dependency property so the free-text box can bind to it. The cut
        /// and paste CanExecute handlers also read it.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof (bool), typeof (InputBaseControl),
                                        new FrameworkPropertyMetadata(false, IsReadOnlyChanged));

        private static void IsReadOnlyChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            ((InputBaseControl) o).OnIsReadOnlyChanged(e);
        }

        /// <summary>
        /// Empty in this class. Derived editors override it to pass the read-only state on to their
        /// inner inputs.
        /// </summary>
        protected virtual void OnIsReadOnlyChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        #endregion
        #region AutoOverwrite

        /// <summary>
        /// Gets or sets whether typed input will overwrite existing text when AutoOverwrite is set to true.
        /// </summary>
        public bool AutoOverwrite
        {
            get { return (bool) (GetValue(AutoOverwriteProperty)); }
            set { SetValue(AutoOverwriteProperty, value); }
        }

        public static readonly DependencyProperty AutoOverwriteProperty =
            DependencyProperty.Register("AutoOverwrite", typeof (bool), typeof (InputBaseControl),
                                        new UIPropertyMetadata(false));
        #endregion

        #region ButtonCustom
        /// <summary>
        /// Gets or sets the custom input button.
        /// </summary>
        public static readonly DependencyProperty ButtonCustomProperty =
            DependencyProperty.Register("ButtonCustom", typeof(InputButtonSettings), typeof(InputBaseControl),
                                        new UIPropertyMetadata(null, OnButtonCustomChanged));

        private static void OnButtonCustomChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputBaseControl inputBaseControl = o as InputBaseControl;
            if (inputBaseControl == null)
                return;
            inputBaseControl.OnButtonCustomChanged((InputButtonSettings) e.OldValue, (InputButtonSettings) e.NewValue);
        }

        /// <summary>
        /// Runs after the property already holds newValue. GetExistingButtons only sees the current
        /// settings, so the old settings' button must be taken out of the group here, or it would
        /// stay on screen. Each new settings object gets a fresh EditorButton before
        /// RecreateButtons places all buttons again.
        /// </summary>
        protected virtual void OnButtonCustomChanged(InputButtonSettings oldValue, InputButtonSettings newValue)
        {
            if (oldValue != null)
            {
                // Clearing Parent detaches the old settings object from this control.
                oldValue.Parent = null;
                // Remove custom button
                EditorGroup group = GetInputGroup();
                if (oldValue.ButtonReference != null && group != null && group.Items.Contains(oldValue.ButtonReference))
                    group.Items.Remove(oldValue.ButtonReference);
            }
            if (newValue != null)
            {
                // Parent lets the settings object find this control, for example to report clicks
                // through InputButtonClicked.
                newValue.Parent = this;
                newValue.ButtonReference = CreateCustomButton();
            }
            RecreateButtons();
        }

        /// <summary>
        /// Gets or sets the custom input button.
        /// </summary>
        public InputButtonSettings ButtonCustom
        {
            get { return ((InputButtonSettings) (GetValue(ButtonCustomProperty))); }
            set { SetValue(ButtonCustomProperty, value); }
        }
        #endregion
        #region ButtonCustom2

        /// <summary>
        /// Gets or sets the second custom input button.
        /// </summary>
        public static readonly DependencyProperty ButtonCustom2Property =
            DependencyProperty.Register("ButtonCustom2", typeof (InputButtonSettings), typeof (InputBaseControl),
                                        new UIPropertyMetadata(null, OnButtonCustom2Changed));

        private static void OnButtonCustom2Changed(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            InputBaseControl inputBaseControl = o as InputBaseControl;
            if (inputBaseControl == null)
                return;
            inputBaseControl.OnButtonCustom2Changed((InputButtonSettings) e.OldValue, (InputButtonSettings) e.NewValue);
        }

        /// <summary>
        /// Does the same for the second custom button as OnButtonCustomChanged does for the first.
        /// The old button is removed by hand because RecreateButtons only finds the buttons of the
        /// current settings.
        /// </summary>
        protected virtual void OnButtonCustom2Changed(InputButtonSettings oldValue, InputButtonSettings newValue)
        {
            if (oldValue != null)
            {
                oldValue.Parent = null;
                // Remove custom button
                EditorGroup group = GetInputGroup();
                if (oldValue.ButtonReference != null && group != null && group.Items.Contains(oldValue.ButtonReference))
                    group.Items.Remove(oldValue.ButtonReference);
            }
            if (newValue != null)
            {
                newValue.Parent = this;
                newValue.ButtonReference = CreateCustomButton();
            }
            RecreateButtons();
        }

        /// <summary>
        /// Gets or sets the second custom input button.
        /// </summary>
        public InputButtonSettings ButtonCustom2
        {
            get { return ((InputButtonSettings) (GetValue(ButtonCustom2Property))); }
            set { SetValue(ButtonCustom2Property, value); }
        }
        #endregion
        #region Events
        /// <summary>
        /// Custom Button Click event.
        /// </summary>
        public event RoutedEventHandler ButtonCustomClick
        {
            add { AddHandler(ButtonCustomClickEvent, value); }
            remove { RemoveHandler(ButtonCustomClickEvent, value); }
        }
        public static readonly RoutedEvent ButtonCustomClickEvent =
            EventManager.RegisterRoutedEvent("ButtonCustomClick", RoutingStrategy.Bubble, typeof (RoutedEventHandler),
                                             typeof (InputBaseControl));

        /// <summary>
        /// Raises ButtonCustomClick as a bubbling routed event. OnCustomInputButtonClicked calls it
        /// when the first custom button's settings report a click.
        /// </summary>
        protected virtual void OnButtonCustomClick(RoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Occurs when second custom button is clicked.
        /// </summary>
        public event RoutedEventHandler ButtonCustom2Click
        {
            add { AddHandler(ButtonCustom2ClickEvent, value); }
            remove { RemoveHandler(ButtonCustom2ClickEvent, value); }
        }
        public static readonly RoutedEvent ButtonCustom2ClickEvent =
            EventManager.RegisterRoutedEvent("ButtonCustom2Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                                             typeof(InputBaseControl));

        /// <summary>
        /// Raises ButtonCustom2Click in the same way for the second custom button.
        /// </summary>
        protected virtual void OnButtonCustom2Click(RoutedEventArgs eventArgs)
        {
            RaiseEvent(eventArgs);
        }
        #endregion
        #region Watermark Properties

        /// <summary>
        /// Identifies <see cref="WatermarkText"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkTextProperty =
            DependencyProperty.Register("WatermarkText", typeof(string), typeof(InputBaseControl),
                                        new UIPropertyMetadata(null));
        /// <summary>
        /// Gets or sets the text displayed in the control when items does not have text displayed.
        /// </summary>
        [System.ComponentModel.DefaultValue(null), System.ComponentModel.Description("Indicates watermark text displayed on the input control when control is empty."), System.ComponentModel.Category("Watermark")]
        public string WatermarkText
        {
            get { return ((string) (GetValue(WatermarkTextProperty))); }
            set { SetValue(WatermarkTextProperty, value); }
        }

        /// <summary>
        /// Identifies <see cref="WatermarkBrush"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkBrushProperty =
            DependencyProperty.Register("WatermarkBrush", typeof(System.Windows.Media.Brush), typeof(InputBaseControl),
                                        new UIPropertyMetadata(null));
        /// <summary>
        /// Gets or sets brush used to display the watermark text.
        /// </summary>
        [System.ComponentModel.Browsable(true), System.ComponentModel.Description("Indicates watermark text brush."), System.ComponentModel.Category("Watermark")]
        public System.Windows.Media.Brush WatermarkBrush
        {
            get { return ((System.Windows.Media.Brush) (GetValue(WatermarkBrushProperty))); }
            set { SetValue(WatermarkBrushProperty, value); }
        }

        /// <summary>
        /// Identifies <see cref="WatermarkEnabled"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkEnabledProperty =
            DependencyProperty.Register("WatermarkEnabled", typeof(bool), typeof(InputBaseControl),
                                        new UIPropertyMetadata(true));
        /// <summary>
        /// Gets or sets whether watermark text is displayed when applicable.
        /// </summary>
        [System.ComponentModel.DefaultValue(true), System.ComponentModel.Description("Indicates whether watermark text is displayed if set for the input items."), System.ComponentModel.Category("Watermark")]
        public bool WatermarkEnabled
        {
            get { return ((bool) (GetValue(WatermarkEnabledProperty))); }
            set { SetValue(WatermarkEnabledProperty, value); }
        }

        /// <summary>
        /// Identifies <see cref="WatermarkAlignment"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkAlignmentProperty =
            DependencyProperty.Register("WatermarkAlignment", typeof(HorizontalAlignment), typeof(InputBaseControl),
                                        new UIPropertyMetadata(HorizontalAlignment.Left));

        /// <summary>
        /// Gets or sets the watermark text horizontal alignment.
        /// </summary>
        [System.ComponentModel.DefaultValue(HorizontalAlignment.Left), System.ComponentModel.Description("Indicates watermark text alignment."), System.ComponentModel.Category("Watermark")]
        public HorizontalAlignment WatermarkAlignment
        {
            get { return ((HorizontalAlignment) (GetValue(WatermarkAlignmentProperty))); }
            set { SetValue(WatermarkAlignmentProperty, value); }
        }

        /// <summary>
        /// Identifies <see cref="WatermarkBehavior"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty WatermarkBehaviorProperty =
            DependencyProperty.Register("WatermarkBehavior", typeof(eWatermarkBehavior), typeof(InputBaseControl),
                                        new UIPropertyMetadata(eWatermarkBehavior.HideOnFocus));
        /// <summary>
        /// Gets or sets whether watermark text is displayed when applicable.
        /// </summary>
        [System.ComponentModel.Category("Watermark"), System.ComponentModel.Description("Indicates watermark hiding behaviour.")]
        public eWatermarkBehavior WatermarkBehavior
        {
            get { return ((eWatermarkBehavior) (GetValue(WatermarkBehaviorProperty))); }
            set { SetValue(WatermarkBehaviorProperty, value); }
        }
        #endregion

        /// <summary>
        /// Class-wide setup that runs once for the type, before any instance is created.
        /// </summary>
        static InputBaseControl()
        {
            // The control itself cannot take focus, so focus goes to the inputs inside the group.
            // A mouse click reaches them through OnMouseLeftButtonDown and FocusFirstInput.
            UIElement.FocusableProperty.OverrideMetadata(typeof(InputBaseControl), new FrameworkPropertyMetadata(false));
            // A null focus visual style means the outer control draws no focus rectangle.
            FocusVisualStyleProperty.OverrideMetadata(typeof (InputBaseControl),
                                                      new FrameworkPropertyMetadata(null));

            // Class command bindings send Cut, Copy and Paste to this type's static handlers. The
            // static handlers then call the instance's virtual methods, so derived controls can
            // change the behaviour.
            CommandManager.RegisterClassCommandBinding(typeof(InputBaseControl), new CommandBinding(ApplicationCommands.Cut, OnCutCommand, OnCanExecuteCutCommand));
            CommandManager.RegisterClassCommandBinding(typeof(InputBaseControl), new CommandBinding(ApplicationCommands.Copy, OnCopyCommand, OnCanExecuteCopyCommand));
            CommandManager.RegisterClassCommandBinding(typeof(InputBaseControl), new CommandBinding(ApplicationCommands.Paste, OnPasteCommand, OnCanExecutePasteCommand));
        }

        #region Cut Command
        private static void OnCutCommand(object target, ExecutedRoutedEventArgs args)
        {
            ((InputBaseControl)target).OnCutCommand(args);
        }
        /// <summary>
        /// Marking the command handled stops it from routing further to an ancestor.
        /// </summary>
        protected virtual void OnCutCommand(ExecutedRoutedEventArgs args)
        {
            this.OnClipboardCut();
            args.Handled = true;
        }

        private static void OnCanExecuteCutCommand(object target, CanExecuteRoutedEventArgs args)
        {
            ((InputBaseControl)target).OnCanExecuteCutCommand(args);
        }
        protected virtual void OnCanExecuteCutCommand(CanExecuteRoutedEventArgs args)
        {
            // Cut changes the value, so it is disabled while IsReadOnly is true. Copy stays
            // enabled.
            args.CanExecute = !this.IsReadOnly;
            args.Handled = true;
        }

        /// <summary>
        /// Cut is built from two steps: first copy the current text, then clear the value. Derived
        /// classes change it by overriding GetInputStringValue and OnClear.
        /// </summary>
        protected virtual void OnClipboardCut()
        {
            OnClipboardCopy();
            OnClear();
        }
        protected virtual void OnClear()
        {
        }
        #endregion
        #region Copy Command
        private static void OnCopyCommand(object target, ExecutedRoutedEventArgs args)
        {
            ((InputBaseControl)target).OnCopyCommand(args);
        }
        protected virtual void OnCopyCommand(ExecutedRoutedEventArgs args)
        {
            this.OnClipboardCopy();
            args.Handled = true;
        }

        private static void OnCanExecuteCopyCommand(object target, CanExecuteRoutedEventArgs args)
        {
            ((InputBaseControl)target).OnCanExecuteCopyCommand(args);
        }
        protected virtual void OnCanExecuteCopyCommand(CanExecuteRoutedEventArgs args)
        {
            // Copy command is always executable
            args.CanExecute = true;
            args.Handled = true;
        }

        /// <summary>
        /// Puts the control's value on the clipboard as text. The text comes from
        /// GetInputStringValue, which derived controls override.
        /// </summary>
        protected virtual void OnClipboardCopy()
        {
            Clipboard.SetText(GetInputStringValue());
        }
        protected virtual string GetInputStringValue()
        {
            return "";
        }
        #endregion
        #region Paste Command
        private static void OnPasteCommand(object target, ExecutedRoutedEventArgs args)
        {
            ((InputBaseControl)target).OnPasteCommand(args);
        }
        protected virtual void OnPasteCommand(ExecutedRoutedEventArgs args)
        {
            this.OnClipboardPaste();
            args.Handled = true;
        }

        private static void OnCanExecutePasteCommand(object target, CanExecuteRoutedEventArgs args)
        {
            ((InputBaseControl)target).OnCanExecutePasteCommand(args);
        }
        /// <summary>
        /// Paste, like cut, changes the value, so it is disabled while the control is read-only.
        /// </summary>
        protected virtual void OnCanExecutePasteCommand(CanExecuteRoutedEventArgs args)
        {
            args.CanExecute = !this.IsReadOnly;
            args.Handled = true;
        }
        /// <summary>
        /// Empty in this class. A derived editor reads the clipboard and applies the value here.
        /// </summary>
        protected virtual void OnClipboardPaste()
        {
        }
        #endregion

        #region Template Handling

        /// <summary>
        /// Every group operation in this class gets the group through this virtual method, so a
        /// subclass can supply a different container.
        /// </summary>
        protected virtual EditorGroup GetInputGroup()
        {
            return _InputGroup;
        }

        /// <summary>
        /// Called when Control's template has been instantiated.
        /// </summary>
        public override void OnApplyTemplate()
        {
            // The group is looked up before base.OnApplyTemplate runs, and OnInputGroupAssigned
            // runs right after it. This way the checkbox and buttons are placed as soon as a
            // template exists. If the template is replaced, the lookup runs again.
            _InputGroup = GetTemplateChild("PART_InputGroup") as EditorGroup;
            OnInputGroupAssigned();
            base.OnApplyTemplate();
        }
        protected virtual void OnInputGroupAssigned()
        {
            // The checkbox is placed before the buttons. It goes in at position 0, while the
            // default button position is the end of the group.
            UpdateLockUpdateCheckBox();
            RecreateButtons();
        }
        #endregion
        #region Lock Update Checkbox code
        /// <summary>
        /// Handles a toggle of the checkbox. The new state is copied into LockUpdateChecked only
        /// when it differs, which stops the property callback and this handler from calling each
        /// other. LockUpdateChanged is raised on every toggle.
        /// </summary>
        private void LockUpdateCheckedChange(object sender, RoutedEventArgs e)
        {
            if (_LockUpdate.IsChecked != LockUpdateChecked)
            {
                this.LockUpdateChecked = _LockUpdate.IsChecked.Value;
            }
            this.OnLockUpdateChanged(new RoutedEventArgs(InputBaseControl.LockUpdateChangedEvent));
        }

        /// <summary>
        /// Keeps the group in line with ShowCheckBox. When ShowCheckBox is false, the checkbox is
        /// removed and unsubscribed. When it is true, a checkbox is created, or an existing one is
        /// put back if a new group lacks it.
        /// </summary>
        protected void UpdateLockUpdateCheckBox()
        {
            EditorGroup group = GetInputGroup();
            if (group == null)
                return;

            if (!ShowCheckBox && _LockUpdate != null)
            {
                // Unsubscribing before the field is cleared means a discarded checkbox can no
                // longer change the property.
                group.Items.Remove(_LockUpdate);
                _LockUpdate.Checked-=LockUpdateCheckedChange;
                _LockUpdate.Unchecked-=LockUpdateCheckedChange;
                _LockUpdate = null;
            }
            if (!ShowCheckBox)
                return;
            
            if (_LockUpdate == null)
            {
                _LockUpdate = new LockUpdateCheckBox();
                // Index 0 places the checkbox before the inputs and before any buttons already in
                // the group.
                group.Items.Insert(0, _LockUpdate);
                // The new checkbox takes its starting state from LockUpdateChecked, so a value
                // set on the property earlier is shown in the checkbox.
                _LockUpdate.IsChecked = LockUpdateChecked;
                // Handlers are attached only after the starting IsChecked value is set. Setting
                // that value does not raise LockUpdateChanged, even though it can fire Checked.
                _LockUpdate.Checked += LockUpdateCheckedChange;
                _LockUpdate.Unchecked += LockUpdateCheckedChange;
            }
            else
            {
                // The checkbox already exists. It is only put back when it is missing from the
                // group, for example after a new template brings a new group.
                if (group.Items.Contains(_LockUpdate))
                    return;
                group.Items.Insert(0, _LockUpdate);
            }
        }
        #endregion

        /// <summary>
        /// A left click on the control, when focus is outside it, moves focus to the first input
        /// and marks the event handled. The hit test uses the control's render size in its own
        /// coordinates, so only points inside its bounds count. The base handler is still called
        /// afterwards.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled && !IsKeyboardFocusWithin)
            {
                if (new Rect(this.RenderSize).Contains(e.GetPosition(this)))
                {
                    this.FocusFirstInput();
                    e.Handled = true;
                }
            }
            base.OnMouseLeftButtonDown(e);
        }
        /// <summary>
        /// When implemented in a derived class, gets or sets focus onto first focusable input item contained by this instance including embedded controls.
        /// </summary>
        /// <returns>True if item received input focus, otherwise false.</returns>
        protected virtual bool FocusFirstInput()
        {
            // Without a group there is nothing to focus, and the method returns false.
            EditorGroup group = GetInputGroup();
            if (group != null)
                return group.FocusFirstInput();
            return false;
        }
        /// <summary>
        /// Public wrapper that lets outside code move focus to the first input through the
        /// protected virtual FocusFirstInput.
        /// </summary>
        public bool FocusInput()
        {
            return FocusFirstInput();
        }

        #region InputButtons

        /// <summary>
        /// By default buttons go at the end of the group. RecreateButtons calls this after it has
        /// removed the old buttons, so the count covers only the remaining items. Example: with a
        /// checkbox and one input left, it returns 2.
        /// </summary>
        protected virtual int GetButtonsInsertPosition()
        {
            EditorGroup group = GetInputGroup();
            if (group != null)
                return group.Items.Count;
            return 0;
        }

        /// <summary>
        /// Internal. Raises InputButtonPositionChanged event.
        /// </summary>
        internal void InputButtonPositionChanged(InputButtonSettings inputButtonSettings)
        {
            // Internal entry point. A change in a button's DisplayPosition leads to a full rebuild
            // of the buttons.
            OnInputButtonPositionChanged(inputButtonSettings);
        }
        protected virtual void OnInputButtonPositionChanged(InputButtonSettings inputButtonSettings)
        {
            RecreateButtons();
        }

        /// <summary>
        /// Internal. Raises InputButtonVisibleChanged event.
        /// </summary>
        internal void InputButtonVisibleChanged(InputButtonSettings inputButtonSettings)
        {
            // Internal entry point for a change in a button's visibility, also handled by a full
            // rebuild of the buttons.
            OnInputButtonVisibleChanged(inputButtonSettings);
        }
        protected virtual void OnInputButtonVisibleChanged(InputButtonSettings inputButtonSettings)
        {
            RecreateButtons();
        }

        /// <summary>
        /// Takes every current custom button out of the group and inserts them again as one block,
        /// sorted by DisplayPosition. Example: the group holds [checkbox, input], ButtonCustom has
        /// position 1 and ButtonCustom2 has position 0. The result is [checkbox, input,
        /// ButtonCustom2's button, ButtonCustom's button].
        /// </summary>
        protected virtual void RecreateButtons()
        {
            EditorGroup group = GetInputGroup();
            if (group == null)
                return;

            // Removed existing buttons
            foreach (UIElement button in GetExistingButtons())
            {
                // The Contains check lets a button that is not in the group yet, such as one just
                // created in a change callback, be skipped without error.
                if (group.Items.Contains(button))
                    group.Items.Remove(button);
            }

            List<UIElement> designerButtons = GetSortedButtonList();

            int buttonsInsertPosition = GetButtonsInsertPosition();
            foreach (UIElement designerButton in designerButtons)
            {
                group.Items.Insert(buttonsInsertPosition, designerButton);
                // The insert index moves forward after each insert, so the buttons keep their
                // sorted order next to each other.
                ++buttonsInsertPosition;
            }
        }

        /// <summary>
        /// Gets list of currently hosted buttons.
        /// </summary>
        protected virtual List<UIElement> GetExistingButtons()
        {
            // Collects the button controls of the current settings that already have one. The list
            // is used to remove them before they are placed again.
            List<UIElement> list = new List<UIElement>();
            InputButtonSettings custom = this.ButtonCustom;
            if (custom != null && custom.ButtonReference != null)
            {
                list.Add(custom.ButtonReference);
            }
            custom = this.ButtonCustom2;
            if (custom != null && custom.ButtonReference != null)
            {
                list.Add(custom.ButtonReference);
            }
            return list;
        }
        /// <summary>
        /// Turns the settings from GetInputButtons into their button controls, ordered by
        /// DisplayPosition.
        /// </summary>
        private List<UIElement> GetSortedButtonList()
        {
            List<InputButtonSettings> ib = GetInputButtons();
            ib.Sort(new InputButtonSettingsDisplayOrderComparer());

            List<UIElement> buttons = new List<UIElement>(ib.Count);
            foreach (InputButtonSettings button in ib)
            {
                buttons.Add(button.ButtonReference);
            }
            return buttons;
        }
        /// <summary>
        /// Lists the custom button settings that are currently assigned, first ButtonCustom and
        /// then ButtonCustom2. Derived controls can override it to add more.
        /// </summary>
        protected virtual List<InputButtonSettings> GetInputButtons()
        {
            List<InputButtonSettings> buttons = new List<InputButtonSettings>();
            if (ButtonCustom != null)
                buttons.Add(this.ButtonCustom);
            if (ButtonCustom2 != null)
                buttons.Add(this.ButtonCustom2);
            return buttons;
        }


        /// <summary>
        /// A custom button aligns to the right and cannot take keyboard focus, so clicking it
        /// leaves focus on the input.
        /// </summary>
        private EditorButton CreateCustomButton()
        {
            EditorButton btn = new EditorButton();
            btn.HorizontalAlignment = HorizontalAlignment.Right;
            btn.Focusable = false;
            return btn;
        }

        /// <summary>
        /// Internal. Raises InputButtonClicked event.
        /// </summary>
        internal void InputButtonClicked(InputButtonSettings ibs)
        {
            // Internal entry point for a click reported by a settings object. It is passed to the
            // virtual handler.
            OnCustomInputButtonClicked(ibs);
        }

        /// <summary>
        /// Works out which property the settings object belongs to by comparing references, then
        /// raises the matching routed event. If the same object is assigned to both properties,
        /// only ButtonCustomClick is raised. Settings that match neither property are ignored.
        /// </summary>
        protected virtual void OnCustomInputButtonClicked(InputButtonSettings ibs)
        {
            if(ibs==ButtonCustom)
            {
                OnButtonCustomClick(new RoutedEventArgs(InputBaseControl.ButtonCustomClickEvent));
                return;
            }
            if (ibs != ButtonCustom2)
                return;
            OnButtonCustom2Click(new RoutedEventArgs(InputBaseControl.ButtonCustom2ClickEvent));
        }

        #endregion

        #region FreeTextEntry support

        /// <summary>
        /// Swaps the group's EditorInputBase items for one free-text box, or swaps them back,
        /// depending on IsFreeTextBoxVisible. Example: [checkbox, inputA, inputB, button] becomes
        /// [checkbox, box, inputA, inputB, button], with both inputs collapsed.
        /// </summary>
        protected virtual void UpdateFreeTextEntry()
        {
            EditorGroup group = GetInputGroup();
            if (group == null) return;
            TextBox edit = GetFreeEntryTextBox();
            if (IsFreeTextBoxVisible)
            {
                if (edit != null && !group.Items.Contains(edit))
                {
                    // The box takes the index of the first EditorInputBase found. If the group has
                    // none, it goes to the front.
                    int insertPosition = -1;
                    for (int i = 0; i < group.Items.Count; i++)
                    {
                        UIElement item = group.Items[i];
                        // Mock TextBox is inserted in position of standard controls
                        if (item is EditorInputBase)
                        {
                            if (insertPosition < 0)
                                insertPosition = i;
                            // Every EditorInputBase is collapsed, not only the first one, so only
                            // the text box shows in their place.
                            item.Visibility = Visibility.Collapsed;
                        }
                    }
                    if (insertPosition < 0)
                        insertPosition = 0;

                    group.Items.Insert(insertPosition, edit);
                }
                // Fills the box with the current value each time it is shown, then gives it focus
                // unless it already has focus.
                this.UpdateFreeTextBoxValue();
                if (_FreeTextEntryBox.IsFocused) return;
                _FreeTextEntryBox.Focus();
            }
            else
            {
                if (edit == null) return;
                if (group.Items.Contains(edit))
                {
                    foreach (UIElement item in group.Items)
                    {
                        // Only collapsed EditorInputBase items are made visible again, which
                        // reverses what the show branch did.
                        if (item is EditorInputBase && item.Visibility == Visibility.Collapsed)
                            item.Visibility = Visibility.Visible;
                    }
                    group.Items.Remove(edit);
                }
                // The box is destroyed after it is removed, so the next show creates and
                // subscribes a new one.
                DestroyFreeTextBox();
            }
        }

        /// <summary>
        /// Detaches the handlers and drops the reference, so events from an old box no longer reach
        /// this control.
        /// </summary>
        protected virtual void DestroyFreeTextBox()
        {
            if (_FreeTextEntryBox == null) return;
            _FreeTextEntryBox.ApplyValue -= FreeTextEntryBoxApplyValue;
            _FreeTextEntryBox.RevertValue -= FreeTextEntryBoxRevertValue;
            _FreeTextEntryBox = null;
        }
        /// <summary>
        /// Creates the box the first time it is needed and returns the same one after that. Its
        /// IsReadOnly follows this control's IsReadOnly through a one-way binding.
        /// </summary>
        protected virtual TextBox GetFreeEntryTextBox()
        {
            if (_FreeTextEntryBox == null)
            {
                _FreeTextEntryBox = new FreeTextEntryBox();
                _FreeTextEntryBox.SetBinding(System.Windows.Controls.Primitives.TextBoxBase.IsReadOnlyProperty, new System.Windows.Data.Binding("IsReadOnly") { Source = this, Mode = System.Windows.Data.BindingMode.OneWay });
                _FreeTextEntryBox.ApplyValue += FreeTextEntryBoxApplyValue;
                _FreeTextEntryBox.RevertValue += FreeTextEntryBoxRevertValue;
            }
            return _FreeTextEntryBox;
        }
        private void FreeTextEntryBoxRevertValue(object sender, EventArgs e)
        {
            RevertFreeTextValue();
        }
        /// <summary>
        /// Reverting throws away what the user typed by loading the control's current value into
        /// the box again.
        /// </summary>
        protected virtual void RevertFreeTextValue()
        {
            this.UpdateFreeTextBoxValue();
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
        /// When overriden in a derived class, Updates the free text box from the current value.
        /// </summary>
        protected virtual void UpdateFreeTextBoxValue()
        {
        }

        /// <summary>
        /// The setter does nothing when the value is unchanged. Any real change adds or removes the
        /// box through UpdateFreeTextEntry.
        /// </summary>
        protected virtual bool IsFreeTextBoxVisible
        {
            get { return _IsFreeTextBoxVisible; }
            set
            {
                if (_IsFreeTextBoxVisible == value) return;
                _IsFreeTextBoxVisible = value;
                UpdateFreeTextEntry();
            }
        }
        /// <summary>
        /// Returns false in this class. Derived editors that accept typed free text override it.
        /// </summary>
        protected virtual bool SupportsFreeTextEntry
        {
            get { return false; }
        }

        internal bool _IsApplyingTextBoxValue = false;
        private bool _IsFreeTextBoxVisible = false;
        internal FreeTextEntryBox _FreeTextEntryBox;
        #endregion

        #region Nested type: InputButtonSettingsDisplayOrderComparer

        /// <summary>
        /// Orders button settings by DisplayPosition, lowest first.
        /// </summary>
        private class InputButtonSettingsDisplayOrderComparer : IComparer<InputButtonSettings>
        {
            public int Compare(InputButtonSettings x, InputButtonSettings y)
            {
                // The sign of the difference sets the order. For example, positions 2 and 5 give
                // -3, so the button with position 2 comes first.
                return x.DisplayPosition - y.DisplayPosition;
            }
        }

        #endregion
    }
}
