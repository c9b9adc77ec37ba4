/*
 * Edits a top/bottom N rule whose direction and percent mode are fixed at construction. Those two
 * settings choose the description and the "with" text, and the numeric box starts at 10 and steps
 * by 1. Validation limits the count to 1–100 in percent mode and 1–1000 otherwise before deferring
 * to the base check. ExecuteInternal builds the rule from the count and the selected style format.
 * Typed input is filtered to digits.
 */
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using UI = GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class Top10RuleFormatControl : BaseRuleFormatControl
    {
        private StyleFormat customFormat;

        private bool _isPercent;

        private TopBottom _topBottom;

        internal Top10RuleFormatControl(BelnoRex spreaSheet, GrapeCity.Spreadsheet.Reference[] ranges,
            bool isPercent, TopBottom topBottom) : base(spreaSheet, ranges)
        {
            this._isPercent = isPercent;
            this._topBottom = topBottom;
            this.InitializeComponent();
            this.InitResource();
            this.Init();
            this.customFormat = StyleFormat.Empty;
        }

        private void InitResource()
        {
            if (this._topBottom == TopBottom.Top)
            {
                this.textBlockDescription.Text = UI.ResourceManagers.ConditionalFormatting.GetString("Top10Rule_BlockDescription");
            }
            else
            {
                this.textBlockDescription.Text = UI.ResourceManagers.ConditionalFormatting.GetString("Bottom10Rule_BlockDescription");
            }
            this.textBlockWith.Text = this._isPercent
                ? UI.ResourceManagers.ConditionalFormatting.GetString("Top10Rule_With")
                : UI.ResourceManagers.ConditionalFormatting.GetString("CellValueRuleFormatControl_With");
        }

        private void Init()
        {
            this.numericUpDown.Format = "0";
            this.numericUpDown.Value = 10;
            this.numericUpDown.Increment = 1;
            this.InitComboBoxStyle(this.comboBoxStyleInfos);
        }

        internal override void ExecuteInternal(out ICfRuleData rule)
        {
            // The nullable count is cast to int, truncating any fraction toward zero; for example,
            // 12.7 becomes 12.
            var ruleValue = new TopBotomRuleData(this._topBottom, this._isPercent, (int)this.numericUpDown.Value.Value);
            ruleValue.Format = this.GetStyleFormat();
            rule = ruleValue;
        }

        protected internal override bool ValidateValueInternal(bool showMessageInvalid)
        {
            // A missing value fails in both modes. A count of 150 fails in percent mode but passes
            // as a plain count.
            if ((this._isPercent == true)
                && (this.numericUpDown.Value == null || this.numericUpDown.Value < 1
                || this.numericUpDown.Value > 100))
            {
                MessageBox.Show(GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ConditionalFormatting.GetString("ConditionalFormatting.Warning.Between1And100"), GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }
            else if ((this._isPercent == false)
                && (this.numericUpDown.Value == null || this.numericUpDown.Value < 1
                || this.numericUpDown.Value > 1000))
            {
                MessageBox.Show(GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ConditionalFormatting.GetString("ConditionalFormatting.Warning.Between1And1000"), GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return false;
            }

            // Range checks come first, so the base check runs only on an in-range count.
            return base.ValidateValueInternal(showMessageInvalid);
        }

        /// <summary>
        /// Marking the event handled blocks the typed chunk whenever it holds any non-digit, so a
        /// minus sign or decimal point cannot be typed.
        /// </summary>
        private void numericUpDown_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            e.Handled = !this.IsTextAllowed(e.Text);
        }

        private bool IsTextAllowed(string text)
        {
            // Matches any run of non-digits. Empty text has no match and is therefore allowed.
            var regex = new Regex("[^0-9]+");
            return !(regex.IsMatch(text));
        }
    }
}
