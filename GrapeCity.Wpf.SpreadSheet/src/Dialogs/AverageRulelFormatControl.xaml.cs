/*
 * Builds the dialog panel for an above-average or below-average conditional formatting rule. The
 * constructor stores the direction, then fills the range and description labels from resources and
 * loads the style combo box. ExecuteInternal turns the direction and the chosen style into an
 * AverageRuleData, and validation always passes because the panel has no value to check.
 */
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class AverageRuleFormatControl : BaseRuleFormatControl
    {
        private bool _isAbove;

        public AverageRuleFormatControl(BelnoRex spread, Reference[] ranges,bool isAbove):base(spread,ranges)
        {
            // InitializeComponent must run before InitUI, because InitUI writes to the text blocks
            // and combo box that it creates.
            InitializeComponent();
            this._isAbove = isAbove;
            this._ranges = ranges;
            InitUI();
        }

        private void InitUI()
        {
            this.textBlockRanges.Text = ResourceManagers.ConditionalFormatting.GetString("ConditionalFormat_AverageRuleRange");
            this.textBlockDescription.Text = this._isAbove?ResourceManagers.ConditionalFormatting.GetString("AverageRuleFormat.Above"):ResourceManagers.ConditionalFormatting.GetString("AverageRuleFormat.Below");
            this.InitComboBoxStyle(this.comboBoxStyleInfos);
        }

        internal override void ExecuteInternal(out ICfRuleData rule)
        {
            AverageRuleData r = new AverageRuleData(_isAbove ? AboveBelow.Above : AboveBelow.Below);
            r.Format = this.GetStyleFormat();
            rule = r;
        }

        internal protected override bool ValidateValueInternal(bool showMessageInvalid)
        {
            return true;
        }
    }
}
