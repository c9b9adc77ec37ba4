/*
 * Keeps a nullable double Value that binds two-way by default. Coercion rounds and clamps every
 * value before it is stored. The change callback then rewrites Text and raises the bubbling
 * ValueChanged event. Typed text reaches Value only through CommitText, which runs on focus loss,
 * on Enter, and before an Up or Down step.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ReportDesign.Views
{
    /// <summary>
    /// A whole-number box kept between Minimum and Maximum: the text is read as the value when it
    /// loses focus or Enter is pressed, the Up and Down keys step the value by one, and ValueChanged
    /// is raised whenever the value changes. Text that is not a number leaves the value unchanged.
    /// </summary>
    internal class MySpinner : TextBox
    {
        /// <summary>
        /// CoerceValue runs before OnValueChanged. The change callback fires only when the coerced
        /// value differs from the current one.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(MySpinner),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double?>), typeof(MySpinner));

        /// <summary>
        /// Minimum and Maximum are plain properties, so changing them does not re-coerce the
        /// current Value.
        /// </summary>
        public double Minimum { get; set; } = double.MinValue;

        public double Maximum { get; set; } = double.MaxValue;

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        static object CoerceValue(DependencyObject d, object value)
        {
            var spinner = (MySpinner)d;
            var number = (double?)value;
            if (number == null)
                return null;
            // Rounds first, then clamps. With Minimum 1 and Maximum 10, 12.6 rounds to 13 and
            // clamps to 10. Math.Round rounds halves to even, so 2.5 gives 2 and 3.5 gives 4.
            return Math.Max(spinner.Minimum, Math.Min(spinner.Maximum, Math.Round(number.Value)));
        }

        static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var spinner = (MySpinner)d;
            // Uses the current culture, the same one CommitText parses with.
            spinner.Text = e.NewValue == null ? string.Empty : ((double)e.NewValue).ToString(CultureInfo.CurrentCulture);
            spinner.RaiseEvent(new RoutedPropertyChangedEventArgs<double?>((double?)e.OldValue, (double?)e.NewValue, ValueChangedEvent));
        }

        void CommitText()
        {
            // Empty or non-numeric text fails the parse and leaves Value as it is, including a
            // non-null value.
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out var number))
                Value = number;
            // The shown text follows the (coerced) value again.
            Text = Value == null ? string.Empty : Value.Value.ToString(CultureInfo.CurrentCulture);
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            // The pending text is committed before the base handling of focus loss runs.
            CommitText();
            base.OnLostKeyboardFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Enter:
                    CommitText();
                    // Marked handled so the Enter key goes no further.
                    e.Handled = true;
                    return;
                case Key.Up:
                case Key.Down:
                    CommitText();
                    // Committing first makes the step start from any text typed but not yet
                    // committed. A null value steps from Minimum. At Value 10 with Maximum 10, Up
                    // gives 11, which coerces back to 10, so no ValueChanged is raised.
                    Value = (Value ?? Minimum) + (e.Key == Key.Up ? 1 : -1);
                    e.Handled = true;
                    return;
            }
            // Every other key gets the normal TextBox handling.
            base.OnPreviewKeyDown(e);
        }
    }
}
