/*
 * Rejects a null value during WPF binding validation, checking the converted value and also
 * running when the target is first updated from the source; any non-null value passes.
 */
using System.Globalization;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Prevents null values from being set on a property.
    /// </summary>
    public class NotNullValidationRule : ValidationRule
    {
        public NotNullValidationRule()
        {
            this.ValidatesOnTargetUpdated = true;
            // Runs after the binding's converter, so text that converts to null fails here even
            // when the raw input was non-empty.
            this.ValidationStep = ValidationStep.ConvertedProposedValue;
        }

        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value != null)
                return ValidationResult.ValidResult;

            return new ValidationResult(false, "A value is required.");
        }
    }
}
