/*
 * Lets the user edit a number held in the untyped Value, by typing into a templated text box or by
 * stepping it with up and down repeat buttons. Stepping reads Value as a double, adds or subtracts
 * Increment (derived when left NaN), clamps it to Minimum or Maximum and converts it back to
 * ValueType. Typed text is committed on Enter or when the text box loses focus, and is kept as the
 * raw string if it doesn't parse. Every Value change first fixes ValueType from the first numeric
 * value seen, then renders the text through ValueFormat and raises ValueChanged.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace DevComponents.WPF.Controls
{
    [DesignTimeVisible(false)]
    public class NumericSpinner : Control
    {
        public static readonly ComponentResourceKey ValueOutOfRangeExceptionStringKey;
        // TemplatePart
        private TextBox _TextBox;
        public static readonly RoutedEvent ValueChangedEvent;
        public static readonly DependencyProperty ButtonVisibilityProperty;
        public static readonly DependencyProperty DelayProperty;
        public static readonly DependencyProperty IncrementProperty;
        public static readonly DependencyProperty IntervalProperty;
        public static readonly DependencyProperty IsTextBoxReadOnlyProperty;
        public static readonly DependencyProperty MaximumProperty;
        public static readonly DependencyProperty MinimumProperty;
        public static readonly DependencyProperty NullValueDisplayStringProperty;
        public static readonly DependencyProperty PrecisionProperty;
        public static readonly DependencyProperty RejectNonNumericCharactersProperty;
        public static readonly DependencyProperty RepeatButtonStyleProperty;
        public static readonly DependencyProperty RepeatIntervalProperty;
        public static readonly DependencyProperty TextBoxStyleProperty;
        public static readonly DependencyProperty ValueProperty;
        public static readonly DependencyProperty ValueFormatProperty;
        public static readonly DependencyProperty ValueTypeProperty;

        static NumericSpinner() {
            ValueOutOfRangeExceptionStringKey = new ComponentResourceKey(typeof(NumericSpinner), "ValueOutOfRangeExceptionStringKey");
            // Bubbles, so an ancestor can handle ValueChanged from many spinners in one place.
            ValueChangedEvent = EventManager.RegisterRoutedEvent("ValueChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumericSpinner));
            ButtonVisibilityProperty = DependencyProperty.Register(nameof(ButtonVisibility), typeof(Visibility), typeof(NumericSpinner), new UIPropertyMetadata(Visibility.Visible));
            // Maps the system keyboard delay setting (0 to 3) to 250 to 1000 ms, e.g. setting 1
            // gives 500 ms.
            DelayProperty = DependencyProperty.Register(nameof(Delay), typeof(int), typeof(NumericSpinner), new UIPropertyMetadata(SystemParameters.KeyboardDelay * 250 + 250));
            // NaN means unset: EnsureIncrement derives a step on first use and writes it back
            // here.
            IncrementProperty = DependencyProperty.Register(nameof(Increment), typeof(double), typeof(NumericSpinner), new UIPropertyMetadata(double.NaN));
            IntervalProperty = DependencyProperty.Register(nameof(Interval), typeof(double), typeof(NumericSpinner), new UIPropertyMetadata(double.NaN));
            IsTextBoxReadOnlyProperty = DependencyProperty.Register(nameof(IsTextBoxReadOnly), typeof(bool), typeof(NumericSpinner), new UIPropertyMetadata(false, (s, e) => { ((NumericSpinner)s).HandleIsTextBoxReadOnlyChanged((bool)e.NewValue); }));
            MaximumProperty = DependencyProperty.Register(nameof(Maximum), typeof(double), typeof(NumericSpinner), new UIPropertyMetadata(double.PositiveInfinity));
            MinimumProperty = DependencyProperty.Register(nameof(Minimum), typeof(double), typeof(NumericSpinner), new UIPropertyMetadata(double.NegativeInfinity));
            NullValueDisplayStringProperty = DependencyProperty.Register(nameof(NullValueDisplayString), typeof(string), typeof(NumericSpinner), new UIPropertyMetadata(null));
            // When no ValueFormat is set, a non-negative finite Precision becomes a fixed-point
            // format, e.g. Precision 2 gives "F2", so 12.5 shows as "12.50". An existing
            // ValueFormat is left alone, so later Precision changes don't replace it.
            PrecisionProperty = DependencyProperty.Register(nameof(Precision), typeof(double), typeof(NumericSpinner), new UIPropertyMetadata(double.NaN, (s, e) => {
                double d = (double)e.NewValue;
                if(double.IsNaN(d) || double.IsInfinity(d))
                    return;
                NumericSpinner spinner = (NumericSpinner)s;
                if(spinner.ValueFormat == null && d >= 0)
                    spinner.ValueFormat = "F" + d.ToString();
            }));
            RejectNonNumericCharactersProperty = DependencyProperty.Register(nameof(RejectNonNumericCharacters), typeof(bool), typeof(NumericSpinner), new UIPropertyMetadata(true));
            RepeatButtonStyleProperty = DependencyProperty.Register(nameof(RepeatButtonStyle), typeof(Style), typeof(NumericSpinner), new UIPropertyMetadata(null));
            // Maps the keyboard repeat speed setting to a period in ms: speed 31 gives floor(1000
            // / 33.5) = 29 ms, and speed 0 gives 400 ms.
            RepeatIntervalProperty = DependencyProperty.Register(nameof(RepeatInterval), typeof(int), typeof(NumericSpinner), new UIPropertyMetadata((int)Math.Floor(1000.0 / (SystemParameters.KeyboardSpeed + 2.5))));
            TextBoxStyleProperty = DependencyProperty.Register(nameof(TextBoxStyle), typeof(Style), typeof(NumericSpinner), new UIPropertyMetadata(null));
            // Value is untyped so it can hold any numeric type, or the raw text when typing
            // doesn't parse. It binds two-way by default, so bound sources receive both steps and
            // typed edits.
            ValueProperty = DependencyProperty.Register(nameof(Value), typeof(object), typeof(NumericSpinner), new FrameworkPropertyMetadata((s, e) => { ((NumericSpinner)s).HandleValueChanged(e.OldValue, e.NewValue); }) { BindsTwoWayByDefault = true });
            ValueFormatProperty = DependencyProperty.Register(nameof(ValueFormat), typeof(string), typeof(NumericSpinner), new UIPropertyMetadata(null));
            ValueTypeProperty = DependencyProperty.Register(nameof(ValueType), typeof(Type), typeof(NumericSpinner), new UIPropertyMetadata(null));
            // Points the implicit style lookup at this type, so the default style keyed by
            // NumericSpinner in the theme supplies the template.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(NumericSpinner), new FrameworkPropertyMetadata(typeof(NumericSpinner)));
        }

        public event RoutedEventHandler ValueChanged {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>
        /// Wires the template parts it finds by name, and skips any part that is missing. Each
        /// button gets a command whose CanExecute disables it at the bound. The display is
        /// refreshed at the end because Value changes made before the template existed had no text
        /// box to write to.
        /// </summary>
        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            RepeatButton upButton = GetTemplateChild("UpButton") as RepeatButton;
            RepeatButton downButton = GetTemplateChild("DownButton") as RepeatButton;
            _TextBox = GetTemplateChild("TextBox") as TextBox;

            if(upButton != null) {
                upButton.Command = new RelayCommand(IncreaseCommandExecuted, IncreaseCommandCanExecute, null);
                upButton.PreviewMouseDoubleClick += HandleButtonDoubleClick;
            }

            if(downButton != null) {
                downButton.Command = new RelayCommand(DecreaseCommandExecuted, DecreaseCommandCanExecute, null);
                downButton.PreviewMouseDoubleClick += HandleButtonDoubleClick;
            }

            if(_TextBox == null)
                return;

            _TextBox.KeyDown += HandleTextBoxKeyDown;
            _TextBox.LostFocus += HandleTextBoxLostFocus;
            _TextBox.GotFocus += HandleTextBoxGotFocus;
            _TextBox.PreviewTextInput += HandleTextBoxTextInput;
            _TextBox.TextChanged += HandleTextBoxTextChanged;
            UpdateDisplayFromValue(Value);
        }

        /// <summary>
        /// Each setter uses SetCurrentValue, which changes the effective value without replacing a
        /// binding or style setter on the property, so two-way bindings survive steps and typed
        /// edits.
        /// </summary>
        public Visibility ButtonVisibility {
            get { return (Visibility)GetValue(ButtonVisibilityProperty); }
            set { SetCurrentValue(ButtonVisibilityProperty, value); }
        }

        public int Delay {
            get { return (int)GetValue(DelayProperty); }
            set { SetCurrentValue(DelayProperty, value); }
        }

        public double Increment {
            get { return (double)GetValue(IncrementProperty); }
            set { SetCurrentValue(IncrementProperty, value); }
        }

        public double Interval {
            get { return (double)GetValue(IntervalProperty); }
            set { SetCurrentValue(IntervalProperty, value); }
        }

        public bool IsTextBoxReadOnly {
            get { return (bool)GetValue(IsTextBoxReadOnlyProperty); }
            set { SetCurrentValue(IsTextBoxReadOnlyProperty, value); }
        }

        public double Maximum {
            get { return (double)GetValue(MaximumProperty); }
            set { SetCurrentValue(MaximumProperty, value); }
        }

        public double Minimum {
            get { return (double)GetValue(MinimumProperty); }
            set { SetCurrentValue(MinimumProperty, value); }
        }

        public string NullValueDisplayString {
            get { return (string)GetValue(NullValueDisplayStringProperty); }
            set { SetCurrentValue(NullValueDisplayStringProperty, value); }
        }

        public double Precision {
            get { return (double)GetValue(PrecisionProperty); }
            set { SetCurrentValue(PrecisionProperty, value); }
        }

        public bool RejectNonNumericCharacters {
            get { return (bool)GetValue(RejectNonNumericCharactersProperty); }
            set { SetCurrentValue(RejectNonNumericCharactersProperty, value); }
        }

        public Style RepeatButtonStyle {
            get { return (Style)GetValue(RepeatButtonStyleProperty); }
            set { SetCurrentValue(RepeatButtonStyleProperty, value); }
        }

        public int RepeatInterval {
            get { return (int)GetValue(RepeatIntervalProperty); }
            set { SetCurrentValue(RepeatIntervalProperty, value); }
        }

        public Style TextBoxStyle {
            get { return (Style)GetValue(TextBoxStyleProperty); }
            set { SetCurrentValue(TextBoxStyleProperty, value); }
        }

        public object Value {
            get { return GetValue(ValueProperty); }
            set { SetCurrentValue(ValueProperty, value); }
        }

        public string ValueFormat {
            get { return (string)GetValue(ValueFormatProperty); }
            set { SetCurrentValue(ValueFormatProperty, value); }
        }

        public Type ValueType {
            get { return (Type)GetValue(ValueTypeProperty); }
            set { SetCurrentValue(ValueTypeProperty, value); }
        }

        /// <summary>
        /// Runs after the display has been updated; an override that skips the base call stops the
        /// routed event from being raised.
        /// </summary>
        protected virtual void OnValueChanged() {
            RaiseEvent(new RoutedEventArgs(ValueChangedEvent, this));
        }

        /// <summary>
        /// Marking the double click handled keeps it from reaching the parent. Because of that, the
        /// button's command is run here once more, after a CanExecute check, and the pressed visual
        /// state is set by hand.
        /// </summary>
        private static void HandleButtonDoubleClick(object sender, MouseButtonEventArgs e) {
            e.Handled = true; // Do not allow the double clicks to propegate to the parent control
            RepeatButton button = (RepeatButton)sender;
            VisualStateManager.GoToState(button, "MouseDown", true);
            ICommand buttonCommand = button.Command;
            if(!buttonCommand.CanExecute(button.CommandParameter))
                return;
            buttonCommand.Execute(button.CommandParameter);
        }

        private void IncreaseCommandExecuted(object param) {
            double oldValue = GetValueAsDouble();
            double increment = EnsureIncrement();
            // E.g. Value 9.5, Increment 1 and Maximum 10: 10.5 is clamped to 10. A null Value
            // steps from 0.
            double newValue = Math.Min(Maximum, oldValue + increment);
            // Snaps floating residue to zero: stepping 0.3 down by 0.1 three times leaves about
            // -2.8E-17, which is below 1E-05 * 0.1, so 0 is stored.
            if(Math.Abs(newValue) < 1E-05 * increment)
                newValue = 0;
            // Converts back so Value keeps its numeric type, e.g. an int 5 steps to 6.0 and is
            // stored as int 6.
            if(ValueType != null)
                Value = Convert.ChangeType(newValue, ValueType, System.Globalization.CultureInfo.CurrentUICulture);
            else
                Value = newValue;
        }

        private bool IncreaseCommandCanExecute(object param) {
            try {
                double value = GetValueAsDouble();
                // Disables the up button at Maximum and whenever Value can't be read as a number,
                // such as unparsed text left by UpdateValueFromText. Any exception also disables
                // it.
                return !double.IsNaN(value) && value < Maximum;
            }
            catch {
                return false;
            }
        }

        private void DecreaseCommandExecuted(object param) {
            double oldValue = GetValueAsDouble();
            double increment = EnsureIncrement();
            double newValue = Math.Max(Minimum, oldValue - increment);
            if(Math.Abs(newValue) < 1E-05 * increment)
                newValue = 0;
            if(ValueType != null)
                Value = Convert.ChangeType(newValue, ValueType, System.Globalization.CultureInfo.CurrentUICulture);
            else
                Value = newValue;
        }

        private bool DecreaseCommandCanExecute(object param) {
            try {
                double value = GetValueAsDouble();
                // Mirrors the up check: the down button is disabled at Minimum or when Value isn't
                // numeric.
                return !double.IsNaN(value) && value > Minimum;
            }
            catch {
                return false;
            }
        }

        private double GetValueAsDouble() {
            object value = Value;
            // A null Value reads as 0, so the buttons stay enabled and stepping starts from 0.
            if(value == null) {
                return 0;
            }
            try {
                // Conversion failures, such as text that doesn't parse as a double in the current
                // culture, come back as NaN, which the CanExecute checks treat as disabled.
                return (double)Convert.ChangeType(value, typeof(double));
            }
            catch {
                return double.NaN;
            }
        }

        /// <summary>
        /// Returns Increment, or derives one when it is NaN: 1 with no ValueType (not stored), 1
        /// for integral types or an unbounded range, and otherwise a two-hundredth of the range,
        /// e.g. Minimum 0 and Maximum 50 give 0.25.
        /// </summary>
        private double EnsureIncrement() {
            double increment = Increment;
            if(double.IsNaN(increment)) {
                Type valueType = ValueType;
                if(valueType == null)
                    return 1;

                if(valueType.IsNumericIntegral())
                    increment = 1;
                else if(Minimum <= double.NegativeInfinity || Maximum >= double.PositiveInfinity)
                    increment = 1;
                else
                    increment = (Maximum - Minimum) / 200.0;
                // Stored so the derivation runs only once; later changes to Minimum or Maximum
                // don't recompute it.
                Increment = increment;
            }
            return increment;
        }

        /// <summary>
        /// Fixes ValueType from the runtime type of the first non-null value that IsNumeric
        /// accepts. Once set it is not changed here, so later values of other types are shown
        /// unformatted.
        /// </summary>
        private void EnsureValueType(object value) {
            if(ValueType != null || value == null)
                return;
            Type valueType = value.GetType();
            if(!valueType.IsNumeric())
                return;
            ValueType = valueType;
        }

        private void HandleValueChanged(object oldValue, object newValue) {
            // Order matters: ValueType must be set before UpdateDisplayFromValue compares against
            // it, and ValueChanged listeners then see the refreshed text.
            EnsureValueType(newValue);
            UpdateDisplayFromValue(newValue);
            OnValueChanged();
        }

        private void HandleIsTextBoxReadOnlyChanged(bool newIsReadOnly) {
            // When the text box becomes editable, it is made the focused element of this control's
            // focus scope.
            if(!newIsReadOnly)
                FocusManager.SetFocusedElement(this, _TextBox);
        }

        private void HandleTextBoxGotFocus(object sender, RoutedEventArgs e) {
            // Selects the whole text only when the caret sits at the start with no selection, so
            // an existing selection or caret position is kept.
            if(!IsTextBoxReadOnly && _TextBox.SelectionStart == 0 && _TextBox.SelectionLength == 0)
                _TextBox.SelectAll();
        }

        private void HandleTextBoxLostFocus(object sender, RoutedEventArgs e) {
            // Commits the typed text when focus leaves; Enter does the same in
            // HandleTextBoxKeyDown.
            UpdateValueFromText(_TextBox.Text);
        }

        private void HandleTextBoxKeyDown(object sender, KeyEventArgs e) {
            if(e.Key != Key.Return && e.Key != Key.Return)
                return;
            UpdateValueFromText(_TextBox.Text);
        }

        private void HandleTextBoxTextInput(object sender, TextCompositionEventArgs e) {
            if(!this.RejectNonNumericCharacters)
                return;

            // Checks the text as it would be with the typed characters appended at the end,
            // whatever the caret position. Marking the event handled drops the input.
            string newText = _TextBox.Text + e.Text;
            if(string.IsNullOrEmpty(newText))
                return;
            e.Handled = !newText.IsNumber(ValueType);
        }

        /// <summary>
        /// Catches text that bypasses PreviewTextInput, such as paste or programmatic sets, and
        /// clears it when it is not a number. The NullValueDisplayString shown for a null Value is
        /// kept.
        /// </summary>
        private void HandleTextBoxTextChanged(object sender, TextChangedEventArgs e) {
            if(!RejectNonNumericCharacters || _TextBox.Text.IsNumber(ValueType) || (Value == null && _TextBox.Text == NullValueDisplayString))
                return;

            _TextBox.Text = string.Empty;
        }

        /// <summary>
        /// Unparseable text is stored as the string itself. Value's type then differs from
        /// ValueType, so the display shows it unformatted. The NullValueDisplayString left as shown
        /// for a null Value keeps Value null.
        /// </summary>
        private void UpdateValueFromText(string text) {
            if(Value == null && text == NullValueDisplayString)
                return;
            // A non-null result from ToNumber is stored and goes through HandleValueChanged, which
            // re-renders it. E.g. with ValueType double and ValueFormat F2, typing 3.14159 stores
            // the full double and shows 3.14.
            object newValue = text.ToNumber(ValueType);
            if(newValue != null)
                Value = newValue;
            else
                Value = text;
        }

        /// <summary>
        /// Uses the first rendering that matches: null shows NullValueDisplayString. A value whose
        /// runtime type isn't ValueType (such as stored raw text), or an empty ValueFormat, shows
        /// ToString. A format containing {0} is a composite format, e.g. "{0} px" gives "12 px".
        /// Otherwise ValueFormat is a numeric format string applied in the UI culture.
        /// </summary>
        private void UpdateDisplayFromValue(object value) {
            if(_TextBox == null)
                return;

            if(value == null) {
                _TextBox.Text = NullValueDisplayString;
                return;
            }
            if(value.GetType() != ValueType) {
                _TextBox.Text = value.ToString();
                return;
            }
            string format = ValueFormat;
            if(string.IsNullOrWhiteSpace(format)) {
                _TextBox.Text = value.ToString();
                return;
            }

            if(format.Contains("{0}")) {
                _TextBox.Text = string.Format(format, value);
                return;
            }
            // Integral values are widened to long so integer-only formats such as "D3" work, e.g.
            // 7 shows as "007". Other types go through double.
            if(ValueType.IsNumericIntegral()) {
                long integer = Convert.ToInt64(value, System.Globalization.CultureInfo.CurrentUICulture);
                _TextBox.Text = integer.ToString(format, System.Globalization.CultureInfo.CurrentUICulture);
                return;
            }
            double doubleValue = Convert.ToDouble(value, System.Globalization.CultureInfo.CurrentUICulture);
            _TextBox.Text = doubleValue.ToString(format, System.Globalization.CultureInfo.CurrentUICulture);
        }
    }
}
