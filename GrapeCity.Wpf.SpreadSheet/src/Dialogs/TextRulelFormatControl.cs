/*
 * Edits a text-matching conditional format. The operator (contains, does not contain, begins with
 * or ends with) is fixed at construction and chooses the description. The user types the text and
 * picks a format from a style combo. The text box is prefilled from the active cell when that cell
 * holds a string. Validation checks the trimmed text against the active sheet, using the top-left
 * corner of the target ranges as its base cell, and treats text starting with '=' as a formula.
 * ExecuteInternal then builds a CellValue rule that carries the operator, the trimmed text and the
 * chosen format.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using ConditionalFormatting = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ConditionalFormatting;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class TextRulelFormatControl : BaseRuleFormatControl
    {
        private ContainsOperator _ruleOperator = ContainsOperator.Contains;

        public TextRulelFormatControl(BelnoRex spread, ContainsOperator ruleOperator, Reference[] ranges)
            : base(spread, ranges)
        {
            this.InitializeComponent();
            this.InitResoucre();
            // Must be set before Init, because InitUI picks the description from it.
            this._ruleOperator = ruleOperator;
            this.Init();
            this.Loaded += this.TextRulelFormatControl_Loaded;
            this._activeControl = textBoxCell;
        }

        private void InitResoucre()
        {
            // Default description, which InitUI then replaces according to the operator.
            this.textBlockDescription.Text = ConditionalFormatting.GetString("FormatCells_ThatContainTheText");
            this.withBlock.Text = ConditionalFormatting.GetString("Top10Rule_BlockText");
        }

        /// <summary>
        /// Focus is set once the control is loaded, since a WPF element cannot take keyboard focus
        /// before it is in a visible tree.
        /// </summary>
        private void TextRulelFormatControl_Loaded(object sender, RoutedEventArgs e)
        {
            this.window.AttachFormulaControlEvents(this);
            this.textBoxCell.FormulaAsRelative = false;
            this.textBoxCell.Focus();
        }

        private void Init()
        {
            this.InitUI();
            this.InitComboBoxStyle(this.comboBoxStyleInfos);
            this.InitCellValuesTextBox();
        }

        /// <summary>
        /// Each of the four operators has its own description; any other value keeps the default
        /// text set in InitResoucre.
        /// </summary>
        private void InitUI()
        {
            var ruleOperator = this._ruleOperator;
            if (ruleOperator == ContainsOperator.BeginsWith)
            {
                this.textBlockDescription.Text = ConditionalFormatting.GetString("FormatCells_ThatBeginWithTheText");
                return;
            }
            if (ruleOperator == ContainsOperator.Contains)
            {
                this.textBlockDescription.Text = ConditionalFormatting.GetString("FormatCells_ThatContainTheText");
                return;
            }
            if (ruleOperator == ContainsOperator.NotContains)
            {
                this.textBlockDescription.Text =
                    ConditionalFormatting.GetString("FormatCells_ThatDoNotContainTheText");
                return;
            }
            if (ruleOperator != ContainsOperator.EndsWith)
            {
                return;
            }
            this.textBlockDescription.Text = ConditionalFormatting.GetString("FormatCells_ThatEndWithTheText");
        }

        private void InitCellValuesTextBox()
        {
            int activeRow;
            int activeColumn;
            this._spreaSheet.ActiveSheet.View.GetActiveCell(out activeRow, out activeColumn);
            // A -1 row or column means there is no active cell. Only string values are copied, and
            // the cell's Text is used rather than its Value.
            if ((activeRow != -1)
                && ((activeColumn != -1)
                    && (this._spreaSheet.ActiveSheet.Cells[activeRow, activeColumn].Value is string)))
            {
                this.textBoxCell.Text = this._spreaSheet.ActiveSheet.Cells[activeRow, activeColumn].Text;
            }
        }

        /// <summary>
        /// Any exception from CheckValidFormula counts as invalid, and its message is shown only
        /// when requested. For example, "=A1" is checked as a formula, while "abc" is checked with
        /// the Number value type.
        /// </summary>
        private bool ValidateValue(Worksheet worksheet, string formula, int baseRow, int baseColumn,
            bool showMessageInvalid)
        {
            try
            {
                var valueType = CfValueType.Number;
                if (string.IsNullOrEmpty(formula) == false
                    && formula.StartsWith("="))
                {
                    valueType = CfValueType.Formula;
                }
                SpreadsheetHelper.CheckValidFormula(worksheet, formula, baseRow, baseColumn, valueType,
                    FormatConditionType.CellValue, true);
            }
            catch (Exception ex)
            {
                if ((showMessageInvalid != false))
                {
                    MessageBox.Show(ex.Message.ToString(), DESIGNER_CAPTION, MessageBoxButton.OK,
                        MessageBoxImage.Hand);
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// Without target ranges there is no base cell, so validation fails with no message.
        /// </summary>
        protected internal override bool ValidateValueInternal(bool showMessageInvalid)
        {
            if ((this._ranges != null) && (this._ranges.Length != 0))
            {
                var workBook = (Workbook)this._spreaSheet.Workbook;
                var sheet = workBook.ActiveSheet;
                int baseRow,
                    baseColumn;
                // The top-left cell of all ranges supplies the base row and column for the check.
                ArrayHelper.FindTopLeft(this._ranges, out baseRow, out baseColumn);

                var value = this.textBoxCell.Text.Trim();
                if (this.ValidateValue(sheet, value, baseRow, baseColumn, showMessageInvalid))
                {
                    return true;
                }
                if (showMessageInvalid)
                {
                    this.textBoxCell.Focus();
                }
                return false;
            }
            return false;
        }

        internal override void ExecuteInternal(out ICfRuleData rule)
        {
            var ruleValue = new CellValueRuleData(FormatConditionType.CellValue);
            ruleValue.textOperator = this._ruleOperator;
            // Trimmed the same way as during validation, so the stored text is exactly what was
            // checked.
            ruleValue._value1 = this.textBoxCell.Text.Trim();
            ruleValue.Format = this.GetStyleFormat();
            rule = ruleValue;
        }
    }
}
