/*
 * Edits a formula-based conditional format. An existing rule's formula is shown with a leading
 * "=". The typed text is checked against the active sheet relative to the active cell. A
 * FormulaRuleData is then built from the text after CfRuleData.CorrectValue adjusts it for the
 * sheet and the rule's references.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Windows;
using System.Windows.Input;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Interaction logic for NewFormulaRuleControl.xaml
    /// </summary>
    partial class NewFormulaRuleControl : BaseRuleControl
    {
        public NewFormulaRuleControl() : this(null, null, null)
        {

        }

        public NewFormulaRuleControl(BelnoRex spreadSheet, FormulaRuleData rule, Reference[] references)
            : base(spreadSheet, rule, references)
        {
            InitializeComponent();
            InitResource();
            if (rule != null)
            {
                string formula = rule._formula;
                // A stored formula such as "A1>5" is displayed as "=A1>5"; one that already starts
                // with "=" is shown unchanged.
                if (!formula.StartsWith("="))
                {
                    formula = "=" + formula;
                }
                textBoxFormula.Text = formula;
            }
        }

        void InitResource()
        {
            formulaLb.Content = ResourceManagers.ConditionalFormatting.GetString("NewFormulaRule_String");
        }

        internal override ICfRuleData CreateRuleInternal()
        {
            // The raw text box content goes through CorrectValue as a formula value before being
            // stored in the new rule.
            string text = CfRuleData.CorrectValue(_spreadSheet.ActiveSheet, _references, this.textBoxFormula.Text, CfValueType.Formula);
            FormulaRuleData data = new FormulaRuleData(text);

            return data;
        }

        protected internal override bool ValidateValueInternal(bool showMessageValid)
        {
            string text = this.textBoxFormula.Text;
            Worksheet activeSheet = _spreadSheet.ActiveSheet;
            // The active cell is the base position for the check, so relative references are
            // interpreted from that cell.
            activeSheet.View.GetActiveCell(out int row, out int column);
            if (ValidateValue(_spreadSheet.ActiveSheet, text, row, column, showMessageValid))
            {
                return true;
            }

            // Focus returns to the formula box only when messages are shown, so silent validation
            // leaves focus where it is.
            if (showMessageValid)
            {
                this.textBoxFormula.Focus();
            }

            return false;
        }

        private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (e.NewFocus == this)
            {
                this.textBoxFormula.Focus();
                e.Handled = true;
            }
        }

        bool ValidateValue(Worksheet worksheet, string formula, int baseRow, int baseColumn, bool showMessageValid)
        {
            try
            {
                // Text without a leading "=" is checked as a plain cell value, and so is null or
                // empty text. For example, "A1>5" is checked as CellValue and "=A1>5" as Formula.
                CfValueType valueType = CfValueType.CellValue;
                if (!string.IsNullOrEmpty(formula) && formula.StartsWith("="))
                {
                    valueType = CfValueType.Formula;
                }

                SpreadsheetHelper.CheckValidFormula(worksheet, formula, baseRow, baseColumn, valueType, FormatConditionType.Expression, true);
            }
            catch (Exception ex)
            {
                // Any exception from CheckValidFormula counts as invalid; its message is shown
                // only when requested.
                if (showMessageValid)
                {
                    MessageBox.Show(ex.Message.ToString(), BaseRuleFormatControl.DESIGNER_CAPTION, MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                return false;
            }
            return true;
        }
    }
}
