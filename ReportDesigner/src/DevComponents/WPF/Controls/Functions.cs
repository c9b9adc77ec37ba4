/*
 * Provides three independent WPF helpers: a time-of-day spinner control, an attached behavior that
 * flips toggle buttons on mouse press, and an abstract base for transition animations built from
 * storyboards. The spinner keeps an object Value (a DateTime, a TimeSpan or anything else) in step
 * with separate Hours, Minutes, Seconds and AmPm properties. Setting Value splits it into those
 * parts, and changing any part rebuilds Value, so each part assignment made while splitting also
 * passes through the rebuild. Text typed into the template's named text boxes is checked as it
 * changes and is reverted or trimmed when out of range. Arrow keys and the template's repeat
 * buttons step whichever part has keyboard focus. The animation base stores a single active
 * storyboard, which one of its prepare methods must set before Animate runs it.
 */
namespace DevComponents.WPF.Controls
{
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;

    /// <summary>
    /// Represents a control that allows a user to select time from Am/Pm.
    /// </summary>
    [DesignTimeVisible(false)]
    public class TimeOfDaySpinner : System.Windows.Controls.Control
    {
        static TimeOfDaySpinner()
        {
            // Points the default style key at this type so the control picks up its theme style,
            // which must supply the named template parts looked up below.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(TimeOfDaySpinner), new FrameworkPropertyMetadata(typeof(TimeOfDaySpinner)));
        }

        /// <summary>
        /// Identifies the ValueChanged routed event.
        /// </summary>
        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TimeOfDaySpinner));
        /// <summary>
        /// Identifies the AmPm dependency property.
        /// </summary>
        public static readonly DependencyProperty AmPmProperty = DependencyProperty.Register("AmPm", typeof(string), typeof(TimeOfDaySpinner), new UIPropertyMetadata(System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.AMDesignator));
        /// <summary>
        /// Identifies the Hours dependency property.
        /// </summary>
        public static readonly DependencyProperty HoursProperty = DependencyProperty.Register("Hours", typeof(int), typeof(TimeOfDaySpinner), new UIPropertyMetadata(0, null, new CoerceValueCallback((s, v) =>
            {
                // Clamps Hours into range before it is stored: negative values become 0, and the
                // upper limit is 23 when Is24Hour is true or 12 otherwise; for example 15 becomes
                // 12 in 12-hour mode and stays 15 in 24-hour mode.
                var hours = (int)v;
                if (hours < 0)
                    return 0;

                // The flag is read as a boxed object, so comparing with true.Equals avoids a cast;
                // Is24Hour has no change callback, so Hours is clamped only against the flag value
                // current at the moment Hours itself is set.
                var value = s.GetValue(Is24HourProperty);
                if (true.Equals(value))
                {
                    if (hours > 23)
                        return 23;
                }
                else if (hours > 12)
                    return 12;

                return hours;
            })));
        /// <summary>
        /// Identifies the IsReadOnly dependency property.
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TimeOfDaySpinner), new UIPropertyMetadata(false));
        /// <summary>
        /// Identifies the Is24Hour dependency property.
        /// </summary>
        [Description("Specifies whether the value is in 24 hour format.")]
        [Category("Behavior"), Browsable(true)]
        public static readonly DependencyProperty Is24HourProperty = DependencyProperty.Register("Is24Hour", typeof(bool), typeof(TimeOfDaySpinner), new UIPropertyMetadata(false));
        /// <summary>
        /// Identifies the Minutes dependency property.
        /// </summary>
        public static readonly DependencyProperty MinutesProperty = DependencyProperty.Register("Minutes", typeof(int), typeof(TimeOfDaySpinner), new UIPropertyMetadata(0));
        /// <summary>
        /// Identifies the RepeatButtonStyle dependency property.
        /// </summary>
        public static readonly DependencyProperty RepeatButtonStyleProperty = DependencyProperty.Register("RepeatButtonStyle", typeof(Style), typeof(TimeOfDaySpinner), new UIPropertyMetadata(null));
        /// <summary>
        /// Identifies the Seconds dependency property.
        /// </summary>
        public static readonly DependencyProperty SecondsProperty = DependencyProperty.Register("Seconds", typeof(int), typeof(TimeOfDaySpinner), new UIPropertyMetadata(0));
        /// <summary>
        /// Identifies the Value dependency property.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(object), typeof(TimeOfDaySpinner), new UIPropertyMetadata(null, (s, e) => ((TimeOfDaySpinner)s).HandleValueChanged(e.OldValue, e.NewValue)));

        /// <summary>
        /// Occurs when the value is changed.
        /// </summary>
        public event RoutedEventHandler ValueChanged
        {
            // Handlers are stored by the routed event system rather than in a delegate field, so
            // ValueChanged bubbles and can be handled on an ancestor element.
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Gets or sets the string which indicates AM or PM.
        /// </summary>
        [Description("The string which indicates AM or PM.")]
        [Category("Time"), Browsable(true)]
        public string AmPm
        {
            // SetCurrentValue changes the effective value without replacing a binding on the
            // property, so the control's own updates through these wrappers leave template
            // bindings in place; the default designator comes from the current UI culture once,
            // when the property is registered.
            set { SetCurrentValue(AmPmProperty, value); }
            get { return (string)GetValue(AmPmProperty); }
        }
        /// <summary>
        /// Gets or sets the hours component of the time.
        /// </summary>
        [Description("The hours component of the time.")]
        [Category("Time"), Browsable(true)]
        public int Hours
        {
            // Passes through the coercion callback above, so an out-of-range hour is clamped
            // rather than rejected.
            set { SetCurrentValue(HoursProperty, value); }
            get { return (int)GetValue(HoursProperty); }
        }
        /// <summary>
        /// Gets whether the value can be changed by user.
        /// </summary>
        [Description("Determines whether the user can edit values directly with keyboard or if the only way to edit value is with spinner.")]
        [Category("Behavior"), Browsable(true)]
        public bool IsReadOnly
        {
            get
            {
                return (bool)GetValue(IsReadOnlyProperty);
            }
            set
            {
                SetCurrentValue(IsReadOnlyProperty, value);
            }
        }
        /// <summary>
        /// Gets whether the value is shown in 24 hours format.
        /// </summary>
        public bool Is24Hour
        {
            get { return (bool)GetValue(Is24HourProperty); }
            set { SetCurrentValue(Is24HourProperty, value); }
        }
        /// <summary>
        /// Gets or sets the minutes component of the time.
        /// </summary>
        [Description("The minutes component of the time.")]
        [Category("Time"), Browsable(true)]
        public int Minutes
        {
            // Minutes is not coerced, so a value outside 0 to 59 set here is stored as is and is
            // only stopped later when UpdateValue range-checks before rebuilding Value.
            set { SetCurrentValue(MinutesProperty, value); }
            get { return (int)GetValue(MinutesProperty); }
        }
        /// <summary>
        /// Gets or sets the style applied to spin buttons.
        /// </summary>
        [Description("A Style which is applied to the spinner buttons.")]
        [Category("General"), Browsable(true)]
        public Style RepeatButtonStyle
        {
            set { SetCurrentValue(RepeatButtonStyleProperty, value); }
            get { return (Style)GetValue(RepeatButtonStyleProperty); }
        }
        /// <summary>
        /// Gets or sets the seconds component of the time.
        /// </summary>
        [Description("The hours seconds of the time.")]
        [Category("Time"), Browsable(true)]
        public int Seconds
        {
            set { SetCurrentValue(SecondsProperty, value); }
            get { return (int)GetValue(SecondsProperty); }
        }
        /// <summary>
        /// Gets or sets the currently seledted time.
        /// </summary>
        [Description("The currently selected time.")]
        [Category("Time"), Browsable(true)]
        public object Value
        {
            get { return GetValue(ValueProperty); }
            // Setting Value runs HandleValueChanged, which rewrites every time part and then
            // raises ValueChanged.
            set { SetCurrentValue(ValueProperty, value); }
        }

        /// <summary>
        /// Invoked whenever the effective value of any dependency property on this control has been updated.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            // Changes to Value are handled by its own registered callback, so returning here keeps
            // them from also triggering a rebuild.
            if (e.Property == ValueProperty)
            {
                return;
            }

            // Any time part change rebuilds Value from all the parts; Is24Hour is not listed, so
            // switching the format alone leaves Value as it is.
            if (e.Property == MinutesProperty || e.Property == HoursProperty || e.Property == SecondsProperty || e.Property == AmPmProperty)
            {
                UpdateValue();
            }
        }
        /// <summary>
        /// Invoked whenever application code or internal processes (such as a rebuilding layout pass) call System.Windows.Controls.Control.ApplyTemplate().
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Both buttons are optional template parts; a template without them can still be
            // driven from the keyboard.
            var upButton = this.GetTemplateChild("UpButton") as RepeatButton;
            var downButton = this.GetTemplateChild("DownButton") as RepeatButton;
            if (upButton != null)
            {
                // The up button's command runs IncrementFocused, so a click changes the part whose
                // text box holds keyboard focus rather than a fixed part.
                upButton.Command = new RelayCommand(IncrementFocused, CanIncrementFocused);
                // Double clicks are intercepted so the second click of the pair still steps the
                // value.
                upButton.PreviewMouseDoubleClick += HandleButtonDoubleClick;
            }
            if (downButton != null)
            {
                downButton.Command = new RelayCommand(DecrementFocused, CanDecrementFocused);
                downButton.PreviewMouseDoubleClick += HandleButtonDoubleClick;
            }

            // TextChanged bubbles up from the template's text boxes, so one handler on the control
            // validates every part.
            this.AddHandler(TextBox.TextChangedEvent, new TextChangedEventHandler(HandleTextChanged));
            // Once loaded, the Minutes part's measured width is fixed and copied to the Seconds
            // and Hours parts so the three fields line up; if Minutes has no measured width, its
            // Width stays at the default NaN and the other parts are given NaN too, which leaves
            // them auto-sized.
            this.Loaded += (_, __) =>
            {
                var minutes = this.GetTemplateChild("Minutes") as FrameworkElement;
                if (minutes != null && minutes.ActualWidth > 0)
                    minutes.Width = minutes.ActualWidth;

                var seconds = this.GetTemplateChild("Seconds") as FrameworkElement;
                if (seconds != null && minutes != null)
                    seconds.Width = minutes.Width;

                var hours = this.GetTemplateChild("Hours") as FrameworkElement;
                if (hours != null && minutes != null)
                    hours.Width = minutes.Width;
            };
        }
        /// <summary>
        /// Processing for key presses.
        /// </summary>
        /// <param name="e">Event arguments.</param>
        protected override void OnPreviewKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            // Runs in the preview phase, before the focused text box sees the key, so Up and Down
            // step the focused part instead of moving the caret.
            switch (e.Key)
            {
                case Key.Up:
                    this.IncrementFocused();
                    e.Handled = true;
                    break;
                case Key.Down:
                    this.DecrementFocused();
                    e.Handled = true;
                    break;
                // Tab moves focus explicitly from the focused element, forward with no modifier
                // and backward with Shift; any other modifier combination falls through to the
                // break without reaching the base handler.
                case Key.Tab:
                    if (Keyboard.FocusedElement is UIElement element)
                    {
                        if (Keyboard.Modifiers == ModifierKeys.None)
                        {
                            element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                            e.Handled = true;
                            return;
                        }
                        if (Keyboard.Modifiers == ModifierKeys.Shift)
                        {
                            element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Previous));
                            e.Handled = true;
                            return;
                        }
                    }

                    break;
                default:
                    base.OnPreviewKeyDown(e);
                    break;
            }
        }
        /// <summary>
        /// Issues the ValueChanged event.
        /// </summary>
        protected virtual void OnValueChanged()
        {
            // Raised after HandleValueChanged has written the parts, so handlers see Hours,
            // Minutes, Seconds and AmPm already matching the new Value.
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
        }

        private void HandleTextInput(object sender, TextCompositionEventArgs e)
        {
            var textbox = e.OriginalSource as TextBox;
            if (textbox == null)
                return;

            switch (textbox.Name)
            {
                case "Hours":
                case "Minutes":
                case "Seconds":
                    break;
                case "AmPm":
                    break;
            }
        }
        private void HandleTextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            var textBox = e.OriginalSource as TextBox;
            // Only edits that the text box reports with UndoAction Create or Merge, which is
            // ordinary typing, are checked; undo, redo and other actions pass through unchanged.
            if (textBox == null || (e.UndoAction != UndoAction.Create && e.UndoAction != UndoAction.Merge))
                return;

            var text = textBox.Text;
            // An empty part is not allowed: the text box is refilled from its binding and its text
            // selected.
            if (string.IsNullOrEmpty(text))
            {
                UndoTextBoxChange(textBox, false);
                return;
            }

            switch (textBox.Name)
            {
                case "Hours":
                    // Text that IsNumber rejects is reverted; text longer than two characters is
                    // cut back to its first two, so "123" becomes "12".
                    if (!text.IsNumber(true))
                    {
                        this.UndoTextBoxChange(textBox, false);
                        return;
                    }
                    if (text.Length > 2)
                    {
                        this.UndoTextBoxChange(textBox, true);
                        return;
                    }
                    var hours = text.ToNumber<int>();
                    // The typed hour limit follows the format: in 12-hour mode "13" is reverted,
                    // while in 24-hour mode values up to "23" are kept.
                    if (Is24Hour)
                    {
                        if (hours > 23)
                            UndoTextBoxChange(textBox, false);
                    }
                    else if (hours > 12)
                        UndoTextBoxChange(textBox, false);
                    break;
                case "Minutes":
                    if (!text.IsNumber(true))
                    {
                        this.UndoTextBoxChange(textBox, false);
                        return;
                    }
                    if (text.Length > 2)
                    {
                        this.UndoTextBoxChange(textBox, true);
                        return;
                    }
                    var minutes = text.ToNumber<int>();
                    // Minutes accept 0 to 59, so "60" is reverted while "59" stays; seconds below
                    // follow the same rule.
                    if (minutes > 59)
                        UndoTextBoxChange(textBox, false);
                    break;
                case "Seconds":
                    if (!text.IsNumber(true))
                    {
                        this.UndoTextBoxChange(textBox, false);
                        return;
                    }
                    if (text.Length > 2)
                    {
                        this.UndoTextBoxChange(textBox, true);
                        return;
                    }
                    var seconds = text.ToNumber<int>();
                    if (seconds > 59)
                        UndoTextBoxChange(textBox, false);
                    break;
                case "AmPm":
                    // Comparisons are made in upper case under the current UI culture, so typing
                    // in either case matches the culture's designators.
                    var str = text.ToUpper(CultureInfo.CurrentUICulture);
                    var am = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.AMDesignator.ToUpper(CultureInfo.CurrentUICulture);
                    var pm = System.Globalization.CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator.ToUpper(CultureInfo.CurrentUICulture);
                    // A full match in any case is replaced with the culture's own spelling; in a
                    // culture whose designators are "AM" and "PM", typing "pm" yields "PM".
                    if (str == am)
                    {
                        textBox.Text = CultureInfo.CurrentUICulture.DateTimeFormat.AMDesignator;
                        return;
                    }
                    if (str == pm)
                    {
                        textBox.Text = CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator;
                        return;
                    }
                    // Text is kept only while it is a substring of either designator, so partial
                    // entries such as "P" or "M" survive and anything else is reverted.
                    if (!am.Contains(str) && !pm.Contains(str))
                    {
                        UndoTextBoxChange(textBox, false);
                        return;
                    }
                    // A single letter is completed only when the two designators start with
                    // different letters, since otherwise one letter cannot tell them apart; with
                    // "AM" and "PM", "p" becomes "PM" with the caret at the end, while "m" matches
                    // neither start and is left as typed with the caret moved to its end.
                    if (text.Length == 1 && !am.StartsWith(pm.Substring(0, 1)))
                    {
                        if (am.StartsWith(str))
                            textBox.Text = CultureInfo.CurrentUICulture.DateTimeFormat.AMDesignator;
                        else if (pm.StartsWith(str))
                            textBox.Text = CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator;

                        textBox.SelectionStart = textBox.Text.Length;
                        textBox.SelectionLength = 0;
                    }

                    break;
            }
        }

        /// <summary>
        /// Reverts a rejected edit in one of two ways; callers pass trim only when the text is
        /// longer than two characters, since Substring(0, 2) needs at least two.
        /// </summary>
        private void UndoTextBoxChange(TextBox textBox, bool trim)
        {
            if (trim)
            {
                // Keeps the first two characters and puts the caret after them, so typing
                // continues at the end.
                textBox.Text = textBox.Text.Substring(0, 2);
                textBox.SelectionStart = 2;
                textBox.SelectionLength = 0;
            }
            else
            {
                // Pulls the bound source value back into the text box, which requires its Text to
                // be bound; selecting all lets the next keystroke replace it.
                textBox.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                textBox.SelectAll();
            }
        }
        private void HandleValueChanged(object oldValue, object newValue)
        {
            // Only the time of day is taken from the new value: a DateTime contributes its
            // TimeOfDay, a TimeSpan is used directly, and null or any other type counts as
            // midnight.
            TimeSpan time;
            if (newValue is DateTime)
                time = ((DateTime)newValue).TimeOfDay;
            else if (newValue is TimeSpan)
                time = ((TimeSpan)newValue);
            else
                time = new TimeSpan();

            // AmPm is written only in 12-hour mode, with hours 12 and later mapping to PM.
            if (!Is24Hour)
                AmPm = time.Hours >= 12 ? CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator : CultureInfo.CurrentUICulture.DateTimeFormat.AMDesignator;
            // Converts to the 12-hour display: 15:30:05 gives PM, Hours 3, Minutes 30, Seconds 5;
            // 12:10 gives PM with Hours 12, and 00:10 gives AM with Hours 0. In 24-hour mode the
            // hour is copied as is.
            Hours = !Is24Hour && time.Hours > 12 ? time.Hours - 12 : time.Hours;
            Minutes = time.Minutes;
            Seconds = time.Seconds;

            // Each assignment above also passes through OnPropertyChanged and UpdateValue, so
            // Value may be rebuilt during the split before this event is raised.
            this.OnValueChanged();
        }
        /// <summary>
        /// Rebuilds Value from the four parts, converting the 12-hour display back to a 24-hour
        /// hour.
        /// </summary>
        private void UpdateValue()
        {
            int hours = this.Hours;
            var minutes = this.Minutes;
            var seconds = this.Seconds;

            // The PM test is an exact string match with the culture's designator; for example
            // Hours 3 with PM gives 15, and Hours 12 with PM stays 12.
            if (!Is24Hour && AmPm == CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator && hours < 12)
                hours += 12;

            // If any part is out of range, for example Minutes set to 75 through the uncoerced
            // property, Value is left unchanged.
            if (hours >= 0 && hours < 24 && minutes >= 0 && minutes < 60 && seconds >= 0 && seconds < 60)
            {
                // The rebuilt value keeps the current Value's type: a TimeSpan stays a TimeSpan, a
                // DateTime keeps its date and gets the new time, and null or another type becomes
                // today's local date at the given time.
                switch (Value)
                {
                    case TimeSpan time:
                        Value = new TimeSpan(hours, minutes, seconds);
                        break;
                    case DateTime date:
                        Value = new DateTime(date.Year, date.Month, date.Day, hours, minutes, seconds);
                        break;
                    default:
                        var now = DateTime.Now;
                        Value = new DateTime(now.Year, now.Month, now.Day, hours, minutes, seconds);
                        break;
                }
            }
        }
        /// <summary>
        /// Steps the focused part up by one with wraparound and no carry into other parts: Hours
        /// goes 12 to 0 in 12-hour mode or 23 to 0 in 24-hour mode, Minutes and Seconds go 59 to 0,
        /// and AmPm toggles; the parameter is ignored and only fits the command signature.
        /// </summary>
        private void IncrementFocused(object param = null)
        {
            var dependencyProperty = GetFocusedProperty();
            if (dependencyProperty == HoursProperty)
                Hours = !Is24Hour ? (Hours < 12 ? Hours + 1 : 0) : (Hours < 23 ? Hours + 1 : 0);
            else if (dependencyProperty == MinutesProperty)
                Minutes = Minutes < 59 ? Minutes + 1 : 0;
            else if (dependencyProperty == SecondsProperty)
                Seconds = Seconds < 59 ? Seconds + 1 : 0;
            else if (dependencyProperty == AmPmProperty)
                AmPm = (AmPm == CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator) ?
                    CultureInfo.CurrentUICulture.DateTimeFormat.AMDesignator : CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator;

            // Reselects the focused text box after the step so the next typed digits replace the
            // whole field.
            var textbox = Keyboard.FocusedElement as TextBox;
            if(textbox == null)
                return;

            textbox.SelectAll();
        }
        /// <summary>
        /// Steps the focused part down by one with wraparound: Hours goes 0 to 12 in 12-hour mode
        /// or 0 to 23 in 24-hour mode, Minutes and Seconds go 0 to 59, and AmPm toggles.
        /// </summary>
        private void DecrementFocused(object param = null)
        {
            var dependencyProperty = GetFocusedProperty();
            if (dependencyProperty == HoursProperty)
                Hours = !Is24Hour ? (Hours > 0 ? Hours - 1 : 12) : (Hours > 0 ? Hours - 1 : 23);
            if (dependencyProperty == MinutesProperty)
                Minutes = Minutes > 0 ? Minutes - 1 : 59;
            if (dependencyProperty == SecondsProperty)
                Seconds = Seconds > 0 ? Seconds - 1 : 59;
            else if (dependencyProperty == AmPmProperty)
                AmPm = (AmPm == CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator) ?
                    CultureInfo.CurrentUICulture.DateTimeFormat.AMDesignator : CultureInfo.CurrentUICulture.DateTimeFormat.PMDesignator;
            var textbox = Keyboard.FocusedElement as TextBox;
            if (textbox == null)
                return;

            textbox.SelectAll();
        }
        private bool CanIncrementFocused(object param)
        {
            // Returns true regardless of state, so the spin button commands are always available.
            return true;
        }
        private bool CanDecrementFocused(object param)
        {
            return true;
        }

        /// <summary>
        /// Marks the double click handled, shows the pressed visual state and runs the button's
        /// command one more time; the sender must be a RepeatButton with a Command, which
        /// OnApplyTemplate sets before attaching this handler.
        /// </summary>
        private static void HandleButtonDoubleClick(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
            var button = (RepeatButton)sender;

            VisualStateManager.GoToState(button, "MouseDown", true);

            var command = button.Command;
            if (!command.CanExecute(button.CommandParameter))
                return;

            command.Execute(button.CommandParameter);
        }
        private DependencyProperty GetFocusedProperty()
        {
            // Maps the focused element's Name to its part property, so the template's text boxes
            // must be named Hours, Minutes, Seconds and AmPm; any other name yields null and
            // stepping then changes nothing. The focused element must be a FrameworkElement, since
            // its Name is read directly.
            var control = Keyboard.FocusedElement as FrameworkElement;
            switch (control.Name)
            {
                case "Hours":
                    return HoursProperty;
                case "Minutes":
                    return MinutesProperty;
                case "Seconds":
                    return SecondsProperty;
                case "AmPm":
                    return AmPmProperty;
                default:
                    return null;
            }
        }
    }

    /// <summary>
    /// The toggle button behavior.
    /// </summary>
    public static class ToggleButtonBehavior
    {
        /// <summary>
        /// The intercept click property.
        /// </summary>
        public static readonly DependencyProperty InterceptClickProperty =
            DependencyProperty.RegisterAttached(
                "InterceptClick",
                typeof(bool),
                typeof(ToggleButtonBehavior),
                new UIPropertyMetadata(
                    false,
                    (s, e) =>
                    {
                        // Setting true subscribes the mouse handler and setting false unsubscribes
                        // it; the callback runs only when the value actually changes, so setting
                        // true twice does not add the handler twice, and the cast means the
                        // property may only be set on a ToggleButton.
                        var toggleButton = (ToggleButton)s;
                        if ((bool)e.NewValue)
                            toggleButton.PreviewMouseLeftButtonDown += ToggleButton_PreviewMouseLeftButtonDown;
                        else 
                            toggleButton.PreviewMouseLeftButtonDown -= ToggleButton_PreviewMouseLeftButtonDown;
                    }));

        /// <summary>
        /// The get intercept click.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <returns>
        /// The <see cref="bool"/>.
        /// </returns>
        public static bool GetInterceptClick(ToggleButton obj)
        {
            // The accessors take a ToggleButton, which limits where the attached property can be
            // used from XAML.
            return (bool)obj.GetValue(InterceptClickProperty);
        }

        /// <summary>
        /// The set intercept click.
        /// </summary>
        /// <param name="obj">
        /// The obj.
        /// </param>
        /// <param name="value">
        /// The value.
        /// </param>
        public static void SetInterceptClick(ToggleButton obj, bool value)
        {
            obj.SetValue(InterceptClickProperty, value);
        }

        #region Methods

        /// <summary>
        /// The toggle button_ preview mouse left button down.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The e.
        /// </param>
        private static void ToggleButton_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Flips IsChecked as soon as the button is pressed and marks the event handled, so the
            // toggle happens on press rather than through the button's own click; an indeterminate
            // null stays null because negating a null bool? gives null.
            var toggleButton = (ToggleButton)sender;
            toggleButton.IsChecked = !toggleButton.IsChecked;
            e.Handled = true;
        }

        #endregion
    }

    /// <summary>
    /// The TransitionAnimation provider base class.
    /// </summary>
    public abstract class TransitionAnimation2DProvider : TransitionAnimationProvider
    {
        #region Properties

        /// <summary>
        /// Gets or sets the ActiveStoryboard.
        /// </summary>
        protected Storyboard ActiveStoryboard { get; set;}
        #endregion

        #region Methods

        /// <summary>
        /// Prepares a storyboard for animating an entering view.
        /// </summary>
        /// <param name="target">The target to animate.</param>
        /// <param name="flags">Custom transition animation flags.</param>
        /// <returns>Return the prepared storyboard.</returns>
        public override Storyboard PrepareEnteringViewStoryboard(UIElement target, TransitionAnimationFlags flags=TransitionAnimationFlags.None)
        {
            // Each prepare method stores the storyboard it returns in ActiveStoryboard, which
            // Animate later starts, so a prepare call must come before each Animate call and the
            // latest one wins.
            this.ActiveStoryboard = this.GetEnteringViewStoryboard(target, flags);
            return this.ActiveStoryboard;
        }

        /// <summary>
        /// Prepares a storyboard for animating a leaving view.
        /// </summary>
        /// <param name="target">The target to animate.</param>
        /// <param name="flags">Custom transition animation flags.</param>
        /// <returns>Return the prepared storyboard.</returns>
        public override Storyboard PrepareLeavingViewStoryboard(UIElement target, TransitionAnimationFlags flags = TransitionAnimationFlags.None)
        {
            this.ActiveStoryboard = this.GetLeavingViewStoryboard(target, flags);
            return this.ActiveStoryboard;
        }

        /// <summary>
        /// Prepares a storyboard for animating an entering view and a leaving view simultaneously.
        /// </summary>
        /// <param name="targetEntering">The target entering view to animate.</param>
        /// <param name="targetLeaving">The target leaving view to animate.</param>
        /// <param name="flags">Custom transition animation flags.</param>
        /// <returns>Return the prepared storyboard.</returns>
        public override Storyboard PrepareSimultaneousStoryboard(UIElement targetEntering, UIElement targetLeaving, TransitionAnimationFlags flags = TransitionAnimationFlags.None)
        {
            // A subclass can return null from GetSimultaneousStoryboard to fall back to animating
            // only the entering view.
            this.ActiveStoryboard = this.GetSimultaneousStoryboard(targetEntering, targetLeaving, flags);

            if (this.ActiveStoryboard != null)
                return this.ActiveStoryboard;
            else
                return this.PrepareEnteringViewStoryboard(targetEntering, flags);
        }

        /// <summary>
        /// Animates the prepared storyboard.
        /// </summary>
        public override void Animate()
        {
            // Subscribes to completion before starting, then begins the storyboard against
            // Container.
            this.ActiveStoryboard.Completed += new EventHandler(this.HandleStoryboardCompleted);
            this.ActiveStoryboard.Begin(this.Container);
        }

        private void HandleStoryboardCompleted(object sender, EventArgs e)
        {
            // Detaching with a new delegate works because delegates for the same instance and
            // method compare equal; ActiveStoryboard is cleared before OnAnimationComplete,
            // leaving the provider ready for the next prepare call.
            this.ActiveStoryboard.Completed -= new EventHandler(this.HandleStoryboardCompleted);
            this.ActiveStoryboard = null;
            this.OnAnimationComplete();
        }

        /// <summary>
        /// Gets a new storyboard for animating an entering view.
        /// </summary>
        /// <param name="target">The target entering view to animate.</param>
        /// <param name="flags">Custom transition animation flags.</param>
        /// <returns>Return the prepared storyboard.</returns>
        protected abstract Storyboard GetEnteringViewStoryboard(UIElement target, TransitionAnimationFlags flags = TransitionAnimationFlags.None);

        /// <summary>
        /// Gets a new storyboard for animating a leaving view.
        /// </summary>
        /// <param name="target">The target leaving view to animate.</param>
        /// <param name="flags">Custom transition animation flags.</param>
        /// <returns>Return the prepared storyboard.</returns>
        protected abstract Storyboard GetLeavingViewStoryboard(UIElement target, TransitionAnimationFlags flags = TransitionAnimationFlags.None);

        /// <summary>
        /// Gets a new storyboard for animating an entering view and a leaving view simultaneously.
        /// </summary>
        /// <param name="targetEntering">The target entering view to animate.</param>
        /// <param name="targetLeaving">The target leaving view to animate.</param>
        /// <param name="flags">Custom transition animation flags.</param>
        /// <returns>Return the prepared storyboard.</returns>
        protected abstract Storyboard GetSimultaneousStoryboard(UIElement targetEntering, UIElement targetLeaving, TransitionAnimationFlags flags = TransitionAnimationFlags.None);
        
        #endregion
    }
}
