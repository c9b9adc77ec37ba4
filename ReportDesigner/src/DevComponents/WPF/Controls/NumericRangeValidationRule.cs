/*
 * Validates that a value converts to a double within an inclusive Minimum to Maximum range; null
 * passes, and an unconvertible value fails with a message asking for a number.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Enforces a numeric min/max range.
    /// </summary>
    public class NumericRangeValidationRule : ValidationRule
    {
        public NumericRangeValidationRule()
        {
            this.ValidatesOnTargetUpdated = true;
            Minimum = double.NegativeInfinity;
            Maximum = double.PositiveInfinity;
        }

        /// <summary>
        /// Unlike the parameterless constructor, this one leaves ValidatesOnTargetUpdated at its
        /// default.
        /// </summary>
        public NumericRangeValidationRule(double minimum, double maximum)
        {
            Minimum = minimum;
            Maximum = maximum;
        }

        public double Minimum { get; set; }
        public double Maximum { get; set; }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null)
                return ValidationResult.ValidResult;

            // A value that cannot be converted to double yields a failed result.
            double number;
            try
            {
                // This ChangeType overload parses strings with the current thread culture, not the
                // cultureInfo argument.
                number = (double)Convert.ChangeType(value, typeof(double));
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException)
            {
                return new ValidationResult(false, "Value must be a number");
            }

            // The bounds are inclusive; a value equal to Maximum or Minimum passes.
            if (number > Maximum)
                return new ValidationResult(false, $"Value cannot be greater than {Maximum}");

            if (number < Minimum)
                return new ValidationResult(false, $"Value cannot be less than {Minimum}");

            return ValidationResult.ValidResult;
        }
    }
}
