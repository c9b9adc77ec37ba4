/*
 * Lets the user choose whether a conditional format marks duplicate or unique values. The combo
 * box is filled in a fixed order and then preselected from an existing DuplicateRuleData.
 * CreateRuleInternal maps the selected index back to a DupeUnique value to build a new
 * DuplicateRuleData.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using System.Windows.Controls;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for NewDuplicateValuesFormatControl.xaml
    /// </summary>
    partial class NewDuplicateValuesFormatControl : BaseRuleControl
    {
        public NewDuplicateValuesFormatControl() : this(null, null, null)
        {
        }

        public NewDuplicateValuesFormatControl(BelnoRex spreadSheet, DuplicateRuleData rule, Reference[] references)
            : base(spreadSheet, rule, references)
        {
            InitializeComponent();
            InitResource();
            // Runs after InitializeComponent, which creates comboUniqueRules, so the combo exists
            // before items are added and a selection is made.
            InitUniqueRulesCombo();
        }

        void InitResource()
        {
            formatLb.Content = ResourceManagers.ConditionalFormatting.GetString("NewDuplicateValueFormat_FormatAll"); ;
            valueTb.Text = ResourceManagers.ConditionalFormatting.GetString("NewDuplicateValueFormat_ValuesInTheSelectedRange"); ;
        }

        private void InitUniqueRulesCombo()
        {
            // The order of these two Add calls defines the index mapping: 0 is Duplicate and 1 is
            // Unique, as used below and in CreateRuleInternal.
            comboUniqueRules.Items.Add(ResourceManagers.ConditionalFormatting.GetString("NewDuplicateValueRule_Duplicate"));
            comboUniqueRules.Items.Add(ResourceManagers.ConditionalFormatting.GetString("NewDuplicateValueRule_Unique"));
            // With no existing rule, or one of another type, Duplicate (index 0) is preselected.
            DuplicateRuleData rule = this._rule as DuplicateRuleData;
            if (rule != null)
            {
                comboUniqueRules.SelectedIndex = ((rule._dupeUnique == DupeUnique.Duplicate ? 0 : 1));
            }
            else
                comboUniqueRules.SelectedIndex = 0;
        }

        private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Only focus landing on the control itself is redirected to the combo box; focus
            // moving to a child passes through untouched.
            if (e.NewFocus == this)
            {
                this.comboUniqueRules.Focus();
                e.Handled = true;
            }
        }

        internal override ICfRuleData CreateRuleInternal()
        {
            // Any index other than 0, including -1 for no selection, yields Unique.
            DupeUnique dupeUnique = comboUniqueRules.SelectedIndex == 0 ? DupeUnique.Duplicate : DupeUnique.Unique;

            DuplicateRuleData data = new DuplicateRuleData(dupeUnique);
            return data;
        }

        /// <summary>
        /// Accepts any selection.
        /// </summary>
        public bool ValidateRule()
        {
            return true;
        }
    }
}
