/*
 * Edits a top/bottom rank rule with a Top/Bottom combo, a rank text box and a percentage check
 * box. The fields are prefilled from an existing rule or default to Top 10. Validation parses the
 * rank and accepts 1 to 1000, showing a warning and refocusing the box only when asked.
 * CreateRuleInternal then builds a fresh rule from the three inputs. It relies on the base
 * CreateRule having run that validation first, because it parses the rank with int.Parse.
 */
using System.Windows;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using ConditionalFormatting = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ConditionalFormatting;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class NewTopBottomRuleControl : BaseRuleControl
    {
        /// <summary>
        /// Combo item that pairs a TopBottom value with its display text. The combo shows Text and
        /// uses TopBottom as the selected value.
        /// </summary>
        private class ToBottomValueItem
        {
            public TopBottom TopBottom { get; set; }

            public string Text { get; set; }

            public ToBottomValueItem(TopBottom topBottom, string text)
            {
                this.TopBottom = topBottom;
                this.Text = text;
            }

            private TopBottom _topBottom;
        }

        /// <summary>
        /// Upper bound for the rank: "1000" passes, while "1001", "0" and "-5" fail.
        /// </summary>
        private const int MAXVALUE = 1000;

        public NewTopBottomRuleControl() : this(null /*spreadSheet*/, null /*top10Rule*/, null /*references*/)
        {
        }

        public NewTopBottomRuleControl(BelnoRex spreadSheet, TopBotomRuleData top10Rule, Reference[] references)
            : base(spreadSheet, top10Rule, references)
        {
            this.InitializeComponent();
            this.InitResource();
            this.InitComboTop10ConditionType();
            this.Loaded += this.NewTopBottomRuleControl_Loaded;
        }

        private void InitResource()
        {
            topBottomRuleLb.Content = ConditionalFormatting.GetString("NewTopBottomRule_FormatLable");
            checkBoxPercentage.Content =
                ConditionalFormatting.GetString("NewTopBottomRuleControl.lblPercentage");
        }

        private void NewTopBottomRuleControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void InitComboTop10ConditionType()
        {
            this.comboTop10ConditionType.Items.Add(new ToBottomValueItem(TopBottom.Top,
                ConditionalFormatting.GetString("NewTopBottomRuleControl.Top")));
            this.comboTop10ConditionType.Items.Add(new ToBottomValueItem(TopBottom.Bottom,
                ConditionalFormatting.GetString("NewTopBottomRuleControl.Bottom")));
            // These paths let SelectedValue be set and read as a TopBottom, which
            // CreateRuleInternal casts back.
            this.comboTop10ConditionType.DisplayMemberPath = "Text";
            this.comboTop10ConditionType.SelectedValuePath = "TopBottom";
            var oldRule = this._rule as TopBotomRuleData;
            if ((oldRule != null))
            {
                // Selects the item whose TopBottom equals the stored type. Rank and percent mode
                // are restored alongside it.
                this.comboTop10ConditionType.SelectedValue = oldRule._type;
                this.textBoxRank.Text = oldRule._rank.ToString();
                if ((oldRule._isPercent == true))
                {
                    this.checkBoxPercentage.IsChecked = true;
                }
            }
            else
            {
                this.comboTop10ConditionType.SelectedIndex = 0;
                this.textBoxRank.Text = "10";
            }
        }

        protected internal override bool ValidateValueInternal(bool showMessageValid)
        {
            int rank;
            // Non-numeric or empty text fails the parse and is rejected the same way as an
            // out-of-range rank.
            bool validInteger = int.TryParse(this.textBoxRank.Text, out rank);
            int maxValue = MAXVALUE;
            if ((this.checkBoxPercentage.IsChecked.Value == true))
            {
                maxValue = MAXVALUE;
            }
            if (((validInteger == false)
                 || ((rank < 1)
                     || (rank > maxValue))))
            {
                // The warning and refocus happen only when messages are requested; otherwise the
                // method just returns false.
                if ((showMessageValid != false))
                {
                    var messageString = ConditionalFormatting.GetString("NewTopBottomRule_Msg1");
                    DesignerDialogHelper.ShowWarningDialog(messageString);
                    this.textBoxRank.Focus();
                }
                return false;
            }
            return true;
        }

        internal override ICfRuleData CreateRuleInternal()
        {
            // A null IsChecked, the indeterminate state, counts as not percent.
            bool isPercent = this.checkBoxPercentage.IsChecked.HasValue
                ? this.checkBoxPercentage.IsChecked.Value
                : false;
            // A plain Parse is used because this is reached only after validation accepted the
            // same text.
            int rank = int.Parse(this.textBoxRank.Text);
            int value = rank;
            var ruleValue = new TopBotomRuleData((TopBottom)this.comboTop10ConditionType.SelectedValue,
                isPercent, value);
            return ruleValue;
        }

        /// <summary>
        /// When focus lands on the control itself, it is moved to the Top/Bottom combo.
        /// </summary>
        private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if ((e.NewFocus != this))
            {
                return;
            }
            this.comboTop10ConditionType.Focus();
            e.Handled = true;
        }
    }
}
