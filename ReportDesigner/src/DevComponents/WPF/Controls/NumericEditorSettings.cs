/*
 * Holds numeric editor options as change-notifying properties and keeps a
 * NumericRangeValidationRule in the inherited ValidationRules collection in step with
 * EnforceMinMax, MinValue and MaxValue. Turning enforcement on adds the rule once and copies the
 * bounds into it. Turning it off removes the rule. A bound change while enforcement is on updates
 * the existing rule. Each setter returns early on an unchanged value, so neither a notification
 * nor a rule update happens then.
 */
using System;
using System.Linq;
using System.Windows.Controls;

namespace DevComponents.WPF.Controls
{
    public class NumericEditorSettings : EditorSettings
    {
        public override System.Windows.Style GetEditorStyle (System.Windows.FrameworkElement element)
        {
            // A style from the base settings takes priority over the default numeric style.
            return base.GetEditorStyle(element) ?? element.TryFindResource(EditingContentControl.DefaultNumericEditorStyleKey) as System.Windows.Style;
        }

        public bool EnforceMinMax
        {
            get { return _EnforceMinMax; }
            set
            {
                if (value == _EnforceMinMax) return;

                _EnforceMinMax = value;
                // The rule collection is brought up to date before listeners hear of the change.
                this.EnsureValidationRule();

                this.OnPropertyChanged("EnforceMinMax");
            }
        }

        public int RepeatDelay
        {
            get { return _RepeatDelay; }
            set
            {
                if (_RepeatDelay == value) return;

                _RepeatDelay = value;
                this.OnPropertyChanged("RepeatDelay");
            }
        }

        public int RepeatInterval
        {
            get { return _RepeatInterval; }
            set
            {
                if (value == _RepeatInterval) return;

                _RepeatInterval = value;
                this.OnPropertyChanged("RepeatInterval");
            }
        }

        public double MinValue
        {
            get { return _MinValue; }
            set
            {
                // Changing MinValue or MaxValue here updates the range rule while EnforceMinMax
                // is on.
                if (_MinValue == value) return;

                this._MinValue = value;
                if (_EnforceMinMax) this.EnsureValidationRule();
                this.OnPropertyChanged("MinValue");
            }
        }

        public double MaxValue
        {
            get { return _MaxValue; }
            set
            {
                if (value == _MaxValue) return;

                _MaxValue = value;
                if (_EnforceMinMax) this.EnsureValidationRule();
                this.OnPropertyChanged("MaxValue");
            }
        }

        public double Precision
        {
            get { return _Precision; }
            set
            {
                // Because NaN never equals itself, assigning NaN while the value is NaN is not
                // treated as unchanged and still raises the notification.
                if (value == _Precision) return;

                _Precision = value;
                this.OnPropertyChanged("Precision");
            }
        }

        public double Increment
        {
            get { return _Increment; }
            set
            {
                if (_Increment == value) return;

                _Increment = value;
                this.OnPropertyChanged("Increment");
            }
        }

        private void EnsureValidationRule()
        {
            // Only the first range rule found is updated or removed, so the collection keeps at
            // most one rule added by this class.
            var numericRangeValidationRule = ValidationRules.OfType<NumericRangeValidationRule>().FirstOrDefault();

            if (_EnforceMinMax)
            {
                // Add The rule if it isn't already in place
                if (numericRangeValidationRule == null)
                {
                    numericRangeValidationRule = new NumericRangeValidationRule();
                    ValidationRules.Add(numericRangeValidationRule);
                }

                numericRangeValidationRule.Minimum = MinValue;
                numericRangeValidationRule.Maximum = MaxValue;
            }
            else
            {
                // Remove the rule if it is already in place
                if (numericRangeValidationRule == null)
                    return;

                ValidationRules.Remove(numericRangeValidationRule);
            }
        }

        private bool _EnforceMinMax;
        /// <summary>
        /// Same repeat timing as the property-grid descriptor: a delay setting of 1 gives 500 ms.
        /// </summary>
        private int _RepeatDelay = (int)System.Windows.SystemParameters.KeyboardDelay * 250 + 250;
        private int _RepeatInterval = (int)Math.Floor(1000.0 / (System.Windows.SystemParameters.KeyboardSpeed + 2.5));
        /// <summary>
        /// Infinite bounds let a newly added range rule accept every finite number until the bounds
        /// are set.
        /// </summary>
        private double _MinValue = double.NegativeInfinity;
        private double _MaxValue = double.PositiveInfinity;
        private double _Precision = double.NaN;
        private double _Increment = double.NaN;
    }
}
