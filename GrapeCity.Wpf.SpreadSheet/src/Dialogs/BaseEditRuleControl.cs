/*
 * Base WPF control for conditional-format rule editors: it keeps the spreadsheet, rule data and
 * references given at construction, and converts between text and CfValue. The explicit
 * IRuleControl.CreateRule calls ValidateValueInternal first and reaches ExecuteInternal only when
 * validation passes. The base versions accept any input and produce a null rule, so derived
 * editors override both to do real work.
 */
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal class BaseEditRuleControl : System.Windows.Controls.UserControl, IRuleControl
    {
        internal BelnoRex _spreadSheet;
        internal ICfRuleData _ruleData;
        internal Reference[] _referens;

        public BaseEditRuleControl(BelnoRex spreadSheet, ICfRuleData rule, Reference[] referens)
            : this()
        {
            _spreadSheet = spreadSheet;
            _ruleData = rule;
            _referens = referens;
        }

        /// <summary>
        /// Formula values are rendered through the workbook's formula engine, and the listed
        /// numeric and keyword types through Value.GetText. Any other value type returns an empty
        /// string.
        /// </summary>
        internal static string CfValue2String(BelnoRex spredSheet, CfValue cfvalue)
        {
            var value = string.Empty;
            switch (cfvalue.ValueType)
            {
                case CfValueType.Formula:
                    value = cfvalue.GetFormula(((Workbook)spredSheet.Workbook).FormulaEngine);
                    break;
                case CfValueType.Number:
                case CfValueType.Min:
                case CfValueType.Max:
                case CfValueType.Percent:
                case CfValueType.Percentile:
                case CfValueType.Error:
                case CfValueType.NoData:
                    value = cfvalue.Value.GetText(null, true);
                    break;
            }
            return value;
        }

        internal CfValue GetCfValue(string text, CfValueType scaleType)
        {
            return GetCfValue((Workbook)_spreadSheet.Workbook, text, scaleType);
        }

        /// <summary>
        /// Number, Percentile and Percent parse the text with double.TryParse under the current
        /// culture, so "50" with Percent gives CfValue.FromPercent(50). Formula text is passed to
        /// the engine unparsed. A failed parse or any other type returns a default CfValue.
        /// </summary>
        internal static CfValue GetCfValue(Workbook workbook, string text, CfValueType scaleType)
        {
            double result;
            switch (scaleType)
            {
                case CfValueType.Number:
                    if (double.TryParse(text, out result))
                    {
                        return CfValue.FromPrimitiveValue(result, CfValueType.Number);
                    }
                    break;
                case CfValueType.Percentile:
                    if (double.TryParse(text, out result))
                    {
                        return CfValue.FromPercentile(result);
                    }
                    break;
                case CfValueType.Percent:
                    if (double.TryParse(text, out result))
                    {
                        return CfValue.FromPercent(result);
                    }
                    break;
                case CfValueType.Formula:
                    var engine = workbook.FormulaEngine;
                    return CfValue.FromFormula(text, CfValueType.Formula, engine);
            }
            return new CfValue();
        }

        /// <summary>
        /// Alpha, red, green and blue are copied channel for channel.
        /// </summary>
        internal Color ToGcColor(System.Windows.Media.Color color)
        {
            return Color.FromArgb(color.A, color.R, color.G, color.B);
        }

        public BaseEditRuleControl()
        {
        }

        internal virtual void ExecuteInternal(out ICfRuleData ruleData)
        {
            ruleData = null;
        }

        protected internal virtual bool ValidateValueInternal(bool showMessageValid)
        {
            return true;
        }

        /// <summary>
        /// On failed validation, rule stays null and the result is false. A true result can still
        /// carry a null rule if ExecuteInternal is not overridden.
        /// </summary>
        bool IRuleControl.CreateRule(out ICfRuleData rule, bool showMessageValid)
        {
            rule = null;
            if (this.ValidateValueInternal(showMessageValid))
            {
                this.ExecuteInternal(out rule);
                return true;
            }
            return false;
        }
    }
}
