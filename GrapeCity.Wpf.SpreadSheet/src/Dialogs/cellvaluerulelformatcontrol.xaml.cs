/*
 * Builds the conditional-formatting panel for rules that compare a cell's value against one or two
 * entered values. The constructor stores the operator and then runs the setup steps in order:
 * resource texts, operator-specific layout, suggested starting values taken from the selected
 * ranges, and the style combo box. Before the rule can be built, ValidateValueInternal checks the
 * text boxes. ExecuteInternal then turns the operator, the entered values and the chosen style
 * into a CellValueRuleData. Only Between and NotBetween use the second text box; every other
 * operator reads just the first.
 */
using GrapeCity.CalcEngine;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using GrapeCity.Wpf.SpreadSheet.UI;
using System;
using System.Linq;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using WpfBorder = System.Windows.Controls.Border;
using WpfButton = System.Windows.Controls.Button;
using WpfCanvas = System.Windows.Controls.Canvas;
using WpfColor = System.Windows.Media.Color;
using WpfComboBox = System.Windows.Controls.ComboBox;
using WpfDataGrid = System.Windows.Controls.DataGrid;

using ResourceManager = GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.ConditionalFormatting;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class CellValueRuleFormatControl : BaseRuleFormatControl
    {
        /// <summary>
        /// Set once by the constructor, which assigns it before Init, so the layout and value setup
        /// see the requested operator and not this default.
        /// </summary>
        FormatConditionOperator _ruleOperator = FormatConditionOperator.Between;

        public CellValueRuleFormatControl(
            BelnoRex spread, Reference[] ranges, FormatConditionOperator ruleOperator)
            : base(spread, ranges)
        {
            InitializeComponent();

            _ruleOperator = ruleOperator;

            // Init has to run after InitializeComponent, because each of its steps writes to named
            // controls that come from the markup.
            Init();
        }

        void Init()
        {
            InitResources();
            // Runs after InitResources, so the description it picks replaces the Between text set
            // there; for NotBetween, NotEqualTo and the two "or equal" operators the description
            // ends up empty.
            InitUI();
            InitCellValuesTextBox();

            InitComboBoxStyle(comboBoxStyleInfos);

            this.Loaded += CellValueRuleFormatControl_Loaded;

            _activeControl = textBoxCell1;
        }

        private void InitResources()
        {
            this.textBlockAnd.Text = ResourceManager.GetString("NewCellValueRule_And");
            this.textBlockDescription.Text = ResourceManager.GetString("ConditionalFormatDialog_Between_Description");
            this.withTextBlock.Text = ResourceManager.GetString("CellValueRuleFormatControl_With");
        }

        private void CellValueRuleFormatControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Setup that needs the control to be in place waits for the Loaded event and is not
            // done in the constructor.
            window.AttachFormulaControlEvents(this);

            textBoxCell1.FormulaAsRelative = false;
            textBoxCell1.Focus();
            // Selecting the suggested value lets the user type over it at once.
            textBoxCell1.SelectAll();

            textBoxCell2.FormulaAsRelative = false;
        }

        FormatConditionOperator RuleOperator
        {
            get { return _ruleOperator; }
        }

        void InitUI()
        {
            if (RuleOperator != FormatConditionOperator.Between && RuleOperator != FormatConditionOperator.NotBetween)
            {
                textBlockAnd.Visibility = Visibility.Collapsed;
                textBoxCell2.Visibility = Visibility.Collapsed;
                // With the "and" label and the second box collapsed, the first box spans three
                // columns and fills the row.
                Grid.SetColumnSpan(textBoxCell1, 3);
            }
            switch (RuleOperator)
            {
                case FormatConditionOperator.Between: textBlockDescription.Text = ResourceManager.GetString("ConditionalFormatDialog_Between_Description"); break;
                case FormatConditionOperator.NotBetween: textBlockDescription.Text = ""; break;
                case FormatConditionOperator.EqualTo: textBlockDescription.Text = ResourceManager.GetString("FormatCellsDialog_EqualTo_Description"); break;
                case FormatConditionOperator.NotEqualTo: textBlockDescription.Text = ""; break;
                case FormatConditionOperator.GreaterThan: textBlockDescription.Text = ResourceManager.GetString("FormatCellsDialog_GreaterThan_Description"); break;
                case FormatConditionOperator.LessThan: textBlockDescription.Text = ResourceManager.GetString("FormatCellsDialog_LessThan_Description"); break;
                case FormatConditionOperator.GreaterThanOrEqualTo: textBlockDescription.Text = ""; break;
                case FormatConditionOperator.LessThanOrEqualTo: textBlockDescription.Text = ""; break;
            }
        }

        /// <summary>
        /// Proposes starting values from the numbers in the selected ranges. If there are no
        /// numbers, or max or min comes back as an error or blank, it returns early and the boxes
        /// keep their current text.
        /// </summary>
        void InitCellValuesTextBox()
        {
            var worksheet = _spreaSheet.ActiveSheet;
            var option = GrapeCity.CalcEngine.AggregateOption.Number;
            var ranges = _ranges;
            int n = ranges.Length;
            var areas = new GrapeCity.CalcEngine.RangeReference[n];
            for (int i = 0; i < n; i++)
            {
                var r = ranges[i];
                areas[i] = new GrapeCity.CalcEngine.RangeReference(r.Row, r.Column, r.Row2, r.Column2);
            }

            IPrimitiveValue count = worksheet.Aggregate(AggregateFunction.Count, areas, option);
            // The count has to be a Number greater than zero; without this, Max and Min over a
            // selection with no numbers would have nothing to suggest from.
            if (count.ValueType != PrimitiveValueType.Number || (double)count.GetValue(null, false) <= 0) { return; }

            IPrimitiveValue max = worksheet.Aggregate(AggregateFunction.Max, areas, option);
            if (max.ValueType == PrimitiveValueType.Error || max.ValueType == PrimitiveValueType.Blank) { return; }

            IPrimitiveValue min = worksheet.Aggregate(AggregateFunction.Min, areas, option);
            if (min.ValueType == PrimitiveValueType.Error || min.ValueType == PrimitiveValueType.Blank) { return; }

            double minValue = (double)min.GetValue(null, false);
            double maxValue = (double)max.GetValue(null, false);
            if (RuleOperator == FormatConditionOperator.Between || RuleOperator == FormatConditionOperator.NotBetween)
            {
                // The two bounds lie a quarter of the way in from each end of the data. With min 0
                // and max 100, firstBound is 0/4 + 300/4 = 75 and secondBound is 0 + 100/4 = 25,
                // shown rounded to whole numbers as "75" and "25".
                var firstBound = minValue / 4 + (3 * maxValue) / 4;
                var secondBound = (3 * minValue) / 4 + maxValue / 4;
                textBoxCell1.Text = firstBound.ToString("#0");
                textBoxCell2.Text = secondBound.ToString("#0");
            }
            else
            {
                // For single-value operators the midpoint is formatted with the number format of
                // the first cell of the first range. With min 0 and max 100 it formats 50.
                NumberFormat format = worksheet.GetNumberFormat(areas[0].Row, areas[0].Column);
                var formatter = format.GetFormatter(worksheet.Workbook, worksheet.Workbook.WorkbookSet.Culture);
                double avg = (minValue + maxValue) / 2;
                textBoxCell1.Text = formatter.Format(avg, FormatOptions.None).Text;
            }
        }

        /// <summary>
        /// Returns false instead of throwing. Any exception from the formula check counts as
        /// invalid, and its message is shown only when showMessageInvalid is set.
        /// </summary>
        bool ValidateValue(Worksheet worksheet, string formula, int baseRow, int baseColumn, bool showMessageInvalid)
        {
            try
            {
                CfValueType valueType = CfValueType.Number;
                // Text that starts with "=" is checked as a formula; anything else, empty text
                // included, is checked as a number.
                if (!string.IsNullOrEmpty(formula) && formula.StartsWith("="))
                {
                    valueType = CfValueType.Formula;
                }
                SpreadsheetHelper.CheckValidFormula(worksheet, formula, baseRow, baseColumn, valueType, FormatConditionType.CellValue, true);
            }
            catch (Exception ex)
            {
                if (showMessageInvalid)
                {
                    System.Windows.MessageBox.Show(
                        ex.Message.ToString(),
                        DESIGNER_CAPTION,
                        MessageBoxButton.OK,
                        MessageBoxImage.Error);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks the first box, and the second box only for Between and NotBetween. The top-left
        /// cell of all ranges is the base for relative references. With no ranges it returns false.
        /// When messages are shown, focus goes to the box that failed.
        /// </summary>
        protected internal override bool ValidateValueInternal(bool showMessageInvalid)
        {
            if (_ranges != null && _ranges.Length > 0)
            {
                Workbook book = (Workbook)(_spreaSheet.Workbook);
                Worksheet sheet = book.ActiveSheet;
                int baseRow, baseColumn;
                ArrayHelper.FindTopLeft(_ranges, out baseRow, out baseColumn);

                var text1 = textBoxCell1.Text.Trim();
                if (ValidateValue(sheet, text1, baseRow, baseColumn, showMessageInvalid))
                {
                    if (RuleOperator == FormatConditionOperator.Between || RuleOperator == FormatConditionOperator.NotBetween)
                    {
                        var text2 = textBoxCell2.Text.Trim();
                        if (ValidateValue(sheet, text2, baseRow, baseColumn, showMessageInvalid))
                        {
                            return true;
                        }
                        else if (showMessageInvalid)
                        {
                            textBoxCell2.Focus();
                        }
                    }
                    else
                    {
                        return true;
                    }
                }
                else if (showMessageInvalid)
                {
                    textBoxCell1.Focus();
                }
            }
            return false;
        }

        /// <summary>
        /// Both values are passed to CorrectValue with the Formula value type, whatever the entered
        /// text looks like.
        /// </summary>
        internal override void ExecuteInternal(out ICfRuleData rule)
        {
            var ret = new CellValueRuleData(FormatConditionType.CellValue);

            ret._operator = _ruleOperator;

            ret._value1 = CfRuleData.CorrectValue(_spreaSheet.ActiveSheet, _ranges, textBoxCell1.Text, CfValueType.Formula);

            // For single-value operators _value2 is never assigned, so it keeps whatever
            // CellValueRuleData starts with.
            if (RuleOperator == FormatConditionOperator.Between || RuleOperator == FormatConditionOperator.NotBetween)
            {
                ret._value2 = CfRuleData.CorrectValue(_spreaSheet.ActiveSheet, _ranges, textBoxCell2.Text, CfValueType.Formula);
            }

            ret.Format = GetStyleFormat();

            rule = ret;
        }
    }
}
