/*
 * Configures the property-grid editor for numeric values. It supplies the numeric editor style and
 * formats display text through a converter shared by every instance. Its increase and decrease
 * commands step the value by Increment, clamped to MinValue and MaxValue. It reports out-of-range
 * values through the property's validation callback. PrepareEditor must run before the commands
 * are used, because it stores the editor they read and write and records whether the property type
 * is an integer type. Increment is worked out once on first read, so it reflects the integer flag
 * and range at that moment.
 */
using System;
using System.Windows.Data;
using System.Windows.Input;
using DevComponents.WPF.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Provides the DataTemplate for editing value-types in the PropertyGrid.
    /// </summary>
    public class NumericEditorDescriptor : ValueTypeEditorDescriptor
    {
        /// <summary>
        /// double.MinValue marks the increment as not yet computed, so the Increment getter derives
        /// it on first read unless a value was assigned.
        /// </summary>
        private double _Increment = double.MinValue;

        public NumericEditorDescriptor()
        {
            // A negative precision means PrepareEditor derives no fixed-point format.
            Precision = -1;
            MinValue = double.MinValue;
            MaxValue = double.MaxValue;

            // Traced through the formulas: a keyboard delay setting of 1 gives 1*250+250 = 500 ms,
            // and a keyboard speed of 31 gives floor(1000/33.5) = 29 ms between repeats.
            RepeatDelay = (int)System.Windows.SystemParameters.KeyboardDelay * 250 + 250;
            RepeatInterval = (int)Math.Floor(1000.0 / (System.Windows.SystemParameters.KeyboardSpeed + 2.5));
            EnableInCellEditing = true;
            EnforceMinMax = true;
        }

        private PropertyGridEditor _Editor;
        private bool _IsInteger;

        public override System.Windows.Style GetEditorStyle(PropertyGridItem property)
        {
            return property.TryFindResource(PropertyGridEditor.DefaultNumericEditorStyleKey) as System.Windows.Style;
        }

        protected internal override void PrepareEditor(PropertyGridEditor editor)
        {
            _Editor = editor;

            // An explicit StringFormat wins; otherwise a precision of 2 becomes "F2".
            if (StringFormat == null && Precision >= 0)
            {
                StringFormat = "F" + Precision.ToString();
            }

            // The range message is wired into the property only when in-cell editing and min/max
            // enforcement are both on.
            if (EnableInCellEditing && EnforceMinMax)
            {
                var propertyGridProperty = editor.Property;
                if (propertyGridProperty != null)
                {
                    propertyGridProperty.ValidationCallback = PropertyValidationCallback;
                }
            }

            _IsInteger = GetIsInteger(editor.Property.PropertyType);

            base.PrepareEditor(editor);
        }

        /// <summary>
        /// One converter instance serves every descriptor because it reads the format settings from
        /// the descriptor of the property passed as the converter parameter.
        /// </summary>
        private static NumericEditorDescriptorValueToStringConverter _DefaultValueConverter;
        private ICommand _IncreaseCommand;
        private ICommand _DecreaseCommand;

        // The PropertyGridProperty gets passed to convert for PropertyGrid

        public override IValueConverter ToStringValueConverter
        {
            get
            {
                // The shared converter is installed only when no converter is already set, so one
                // assigned elsewhere is kept.
                if (_ValueConverter == null)
                {
                    if (_DefaultValueConverter == null)
                        _DefaultValueConverter = new NumericEditorDescriptorValueToStringConverter();

                    _ValueConverter = _DefaultValueConverter;
                }

                return base.ToStringValueConverter;
            }
        }

        private class NumericEditorDescriptorValueToStringConverter : EditorDescriptor.PropertyToStringValueConverter
        {
            public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var property = parameter as PropertyGridProperty;
                if (property != null)
                {
                    var desc = (NumericEditorDescriptor)property.EditorDescriptor;

                    if (value == null)
                        return desc.NullValueDisplayString;

                    if (!string.IsNullOrEmpty(desc.StringFormat))
                    {
                        // dynamic dispatches to the runtime numeric type's ToString(string); for
                        // example, 3.14159 with "F2" becomes "3.14".
                        return (string)((dynamic)value).ToString(desc.StringFormat);
                    }
                }

                return base.Convert(value, targetType, parameter, culture);
            }

            public override object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
            {
                var stringValue = value as string;

                // Text equal to the null display string converts back to null, mirroring Convert,
                // which shows that string for a null value.
                if (stringValue != null &&
                    parameter is PropertyGridProperty property &&
                    stringValue == ((ValueTypeEditorDescriptor)property.EditorDescriptor).NullValueDisplayString)
                {
                    return null;
                }

                return base.ConvertBack(value, targetType, parameter, culture);
            }
        }

        /// <summary>
        /// Controls whether values set can be outside the allowed Min/Max range.
        /// </summary>
        public bool EnforceMinMax { get; set; }

        /// <summary>
        /// Gets or sets the delay for beginning to repeat button actions.
        /// </summary>
        public int RepeatDelay { get; set; }

        /// <summary>
        /// Gets or sets the interval for repeating button actions.
        /// </summary>
        public int RepeatInterval { get; set; }

        public double MinValue { get; set; }

        public double MaxValue { get; set; }

        public double Precision { get; set; }

        public double Increment
        {
            get
            {
                // Integer types step by 1, as does an unbounded range; a double property with
                // MinValue 0 and MaxValue 100 steps by (100-0)/200 = 0.5.
                if (_Increment == double.MinValue)
                {
                    _Increment = _IsInteger
                        ? 1.0
                        : ((MinValue <= double.MinValue || MaxValue >= double.MaxValue)
                            ? 1.0
                            : (MaxValue - MinValue) / 200.0);
                }

                return _Increment;
            }
            set { _Increment = value; }
        }

        public Type RejectNonNumericValuesForType { get; set; }

        public ICommand IncreaseCommand
        {
            get
            {
                if (_IncreaseCommand == null)
                    _IncreaseCommand = new RelayCommand(IncreaseCommandExecuted, IncreaseCommandCanExecute, null);

                return _IncreaseCommand;
            }
            set { _IncreaseCommand = value; }
        }

        public ICommand DecreaseCommand
        {
            get
            {
                if (_DecreaseCommand == null)
                    _DecreaseCommand = new RelayCommand(DecreaseCommandExecuted, DecreaseCommandCanExecute, null);

                return _DecreaseCommand;
            }
            set { _DecreaseCommand = value; }
        }

        private void IncreaseCommandExecuted(object param)
        {
            // The sum is clamped to MaxValue and converted back to the property type; a value of
            // 99.8 with increment 0.5 and maximum 100 becomes 100.
            _Editor.Value = ConvertTo(_Editor.Property.PropertyType, Math.Min(MaxValue, Convert.ToDouble(_Editor.Value) + Increment));
        }

        private static object ConvertTo(Type type, object value)
        {
            // Convert.ChangeType cannot target Nullable<T> directly, so the underlying type is
            // used instead.
            if (type.IsNullable())
                type = Nullable.GetUnderlyingType(type);

            return Convert.ChangeType(value, type);
        }

        private bool IncreaseCommandCanExecute(object param)
        {
            // A value that cannot be converted to double disables the command instead of throwing.
            try
            {
                return Convert.ToDouble(_Editor.Value) < MaxValue;
            }
            catch
            {
                return false;
            }
        }

        private void DecreaseCommandExecuted(object param)
        {
            // The mirror of the increase step: the difference is clamped to MinValue before
            // conversion.
            _Editor.Value = ConvertTo(_Editor.Property.PropertyType, Math.Max(MinValue, Convert.ToDouble(_Editor.Value) - Increment));
        }

        private bool DecreaseCommandCanExecute(object param)
        {
            try
            {
                return Convert.ToDouble(_Editor.Value) > MinValue;
            }
            catch
            {
                return false;
            }
        }

        private bool GetIsInteger(Type propertyType)
        {
            var type = propertyType;
            if (type.IsNullable())
                type = Nullable.GetUnderlyingType(type);

            // Only these six types count as integers; any other type, such as ulong or sbyte, gets
            // the range-based increment.
            return
                type == typeof(int) || type == typeof(short) ||
                type == typeof(long) || type == typeof(uint) || type == typeof(ushort) || type == typeof(byte);
        }


        /// <summary>
        /// Each read builds a new delegate that compares against MinValue and MaxValue as they are
        /// at validation time. It returns null when the value is in range or cannot be converted,
        /// and an error message otherwise.
        /// </summary>
        private Func<PropertyGridProperty, string> PropertyValidationCallback =>
            p =>
            {
                double minimum = MinValue;
                double maximum = MaxValue;
                double number;
                try
                {
                    number = Convert.ToDouble(p.Value);
                }
                catch
                {
                    return null;
                }

                if (number < minimum)
                    return $"Value cannot be less than {minimum}";

                if (number > maximum)
                    return $"Value cannot be greater than {maximum}";

                return null;
            };
    }
}
