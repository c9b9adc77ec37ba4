/*
 * Provides the editor for conditional formatting rules that compare cell values, match text, test
 * dates or test for blanks and errors, and turns the user's choices into a CellValueRuleData. The
 * constructor fills every combo box with localized item objects. It then loads any existing rule
 * into the controls, and the rule-type combo's handler shows the matching input panel.
 * ValidateValueInternal checks the entered values against the active sheet before
 * CreateRuleInternal reads the same controls back into a new rule. Both rely on comboRuleTypes'
 * SelectedValue being set, which InitUIValues always does.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.UI;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
	/// <summary>
	/// Interaction logic for NewCellValueContainsRuleControl.xaml
	/// </summary>
	internal partial class NewCellValueContainsRuleControl : BaseRuleControl
	{
		/// <summary>
		/// Tracks the one input panel currently shown so the next rule-type change can collapse it.
		/// It is null when the selected type (blanks or errors) needs no extra input.
		/// </summary>
		private Panel _currentVisibleRuleTypesPanel;

		/// <summary>
		/// Chains to the main constructor with null spread, rule and references. A null rule makes
		/// InitUIValues fall back to the default selections.
		/// </summary>
		public NewCellValueContainsRuleControl() : this(null, null, null)
		{

		}

		/// <summary>
		/// The order matters here. Combos are filled before any SelectedValue is assigned, and the
		/// rule-type handler is attached before InitUIValues runs. Setting the rule type while
		/// loading values therefore fires the handler and reveals the matching panel.
		/// </summary>
		public NewCellValueContainsRuleControl(BelnoRex spread, CellValueRuleData rule, GrapeCity.Spreadsheet.Reference[] reference) : base(spread, rule, reference)
		{
			this.InitializeComponent();
			InitResource();
			//init first control
			_currentVisibleRuleTypesPanel = this.panelCellValue;
			InitRuleTypesCombo();
			//init comparison operator combo
			InitComparisonOperatorCombo();
			//init text comparison operator combo
			InitTextComparisonOperatorCombo();
			//init date occurring combo
			InitDateOccurringCombo();

			// Attached only after the items exist, so filling the combo raises no panel switching.
			comboRuleTypes.SelectionChanged += ComboRuleTypes_SelectionChanged;
			InitUIValues();
		}
		/// <summary>
		/// Loads the localized label captions for the "format only cells with" label and the "and"
		/// separator shown between two values.
		/// </summary>
		private void InitResource()
		{
			formatLb.Content = ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_FormatOnlyCellsWith");
			textBlockAnd.Text = ResourceManagers.ConditionalFormatting.GetString("NewCellValueRule_And");
		}

		#region Init UI Combo
		/// <summary>
		/// Pairs a localized caption with a condition type. DisplayMemberPath shows Text and
		/// SelectedValuePath exposes Type, so SelectedValue can be set or read as a
		/// FormatConditionType.
		/// </summary>
		class CellValueRuleTypeItem
		{
			public CellValueRuleTypeItem(string text, GrapeCity.Spreadsheet.FormatConditionType type)
			{
				this.Text = text;
				this.Type = type;
			}
			public string Text { get; set; }
			public GrapeCity.Spreadsheet.FormatConditionType Type { get; set; }
		}
		/// <summary>
		/// The order of these seven items is significant. ComboRuleTypes_SelectionChanged switches
		/// on SelectedIndex, so index 0 must stay CellValue, index 1 ContainsText and index 2
		/// TimePeriod. Reordering them would show the wrong panel.
		/// </summary>
		private void InitRuleTypesCombo()
		{

			this.comboRuleTypes.Items.Add(new CellValueRuleTypeItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_CellValue"),
				GrapeCity.Spreadsheet.FormatConditionType.CellValue));
			this.comboRuleTypes.Items.Add(new CellValueRuleTypeItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_SpecificText"),
				GrapeCity.Spreadsheet.FormatConditionType.ContainsText));
			this.comboRuleTypes.Items.Add(new CellValueRuleTypeItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_DatesOccurring"),
				GrapeCity.Spreadsheet.FormatConditionType.TimePeriod));
			this.comboRuleTypes.Items.Add(new CellValueRuleTypeItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_Blanks"),
				GrapeCity.Spreadsheet.FormatConditionType.ContainsBlanks));
			this.comboRuleTypes.Items.Add(new CellValueRuleTypeItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_NoBlanks"),
				GrapeCity.Spreadsheet.FormatConditionType.NotContainsBlanks));
			this.comboRuleTypes.Items.Add(new CellValueRuleTypeItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_Errors"),
				GrapeCity.Spreadsheet.FormatConditionType.ContainsErrors));
			this.comboRuleTypes.Items.Add(new CellValueRuleTypeItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_NoErrors"),
				GrapeCity.Spreadsheet.FormatConditionType.NotContainsErrors));

			this.comboRuleTypes.DisplayMemberPath = "Text";
			this.comboRuleTypes.SelectedValuePath = "Type";
		}

        /// <summary>
        /// Copies an existing rule into the controls, or picks default selections when there is
        /// none.
        /// </summary>
        private void InitUIValues()
        {
            // A rule that is not a CellValueRuleData yields null here and is treated like no rule
            // at all.
            var rule = _rule as CellValueRuleData;
            if (rule != null)
            {
                switch (rule._CfType)
                {
                    case FormatConditionType.CellValue:
                        this.comboRuleTypes.SelectedValue = FormatConditionType.CellValue;
                        this.comboComparisonOperator.SelectedValue = rule._operator;
                        this.textBoxCellValue1.Text = rule._value1;
                        this.textBoxCellValue2.Text = rule._value2;
                        break;
                    // These four types need no further input, so only the type is selected. The
                    // selection handler then hides every panel.
                    case FormatConditionType.ContainsBlanks:
                    case FormatConditionType.NotContainsBlanks:
                    case FormatConditionType.ContainsErrors:
                    case FormatConditionType.NotContainsErrors:
                        this.comboRuleTypes.SelectedValue = rule._CfType;
                        break;
                    case FormatConditionType.ContainsText:
                        this.comboRuleTypes.SelectedValue = FormatConditionType.ContainsText;
                        this.comboTextComparisonOperator.SelectedValue = rule.textOperator;
                        this.textBoxCellText.Text = rule._value1;
                        break;
                    case FormatConditionType.TimePeriod:
                        this.comboRuleTypes.SelectedValue = FormatConditionType.TimePeriod;
                        this.comboDateOccurring.SelectedValue = rule.dateOperator;
                        break;
                    // Any other condition type falls back to the cell-value layout. The other
                    // combos keep the index 0 that their Init methods set.
                    default:
                        this.comboRuleTypes.SelectedValue = FormatConditionType.CellValue;
                        break;
                }
            }
            else
            {
                // With no rule, every combo starts at its first item. For comparisons that is
                // Between, which shows both value boxes.
                this.comboRuleTypes.SelectedValue = FormatConditionType.CellValue;
                this.comboDateOccurring.SelectedIndex = 0;
                this.comboTextComparisonOperator.SelectedIndex = 0;
                this.comboComparisonOperator.SelectedIndex = 0;
            }
        }
		/// <summary>
		/// Collapses the previously shown panel first, then shows the one for the new index. For
		/// example, index 4 (no blanks) hits the default branch, so every panel stays hidden and
		/// the tracked panel becomes null.
		/// </summary>
		private void ComboRuleTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (_currentVisibleRuleTypesPanel != null)
			{
				_currentVisibleRuleTypesPanel.Visibility = Visibility.Collapsed;
			}
			switch (this.comboRuleTypes.SelectedIndex)
			{
				case 0://cell value
					this.panelCellValue.Visibility = Visibility.Visible;
					_currentVisibleRuleTypesPanel = this.panelCellValue;
					break;
				case 1://specific text
					this.panelText.Visibility = Visibility.Visible;
					_currentVisibleRuleTypesPanel = this.panelText;
					break;
				case 2://dates occurring
					this.panelDateOccurring.Visibility = Visibility.Visible;
					_currentVisibleRuleTypesPanel = this.panelDateOccurring;
					break;
				default:
					_currentVisibleRuleTypesPanel = null;
					break;
			}
		}
		#endregion

		#region ValidateValue & CreateRule
		/// <summary>
		/// Returns true when the inputs needed by the selected rule type parse against the active
		/// sheet. Formulas are checked relative to the active cell. When showMessageValid is set,
		/// the first failing box receives focus and an error message is shown. Types other than
		/// CellValue and ContainsText need no text and always pass.
		/// </summary>
		protected internal override bool ValidateValueInternal(bool showMessageValid)
		{
			FormatConditionType ruleType = (FormatConditionType)this.comboRuleTypes.SelectedValue;
			var worksheet = _spreadSheet.ActiveSheet;
			int activeRow, activeCol;
			// The active cell serves as the base row and column, so relative references in a typed
			// formula resolve against it.
			worksheet.View.GetActiveCell(out activeRow, out activeCol);
			switch (ruleType)
			{
				case FormatConditionType.CellValue:
					FormatConditionOperator conditionOperator = (FormatConditionOperator)this.comboComparisonOperator.SelectedValue;
					// Between and NotBetween need both values. The second is checked only after
					// the first passes, and focus goes to whichever box failed first.
					if (conditionOperator == FormatConditionOperator.Between || conditionOperator == FormatConditionOperator.NotBetween)
					{
						if (ValidateValue(worksheet, this.textBoxCellValue1.Text, activeRow, activeCol,
							showMessageValid))
						{
							if (ValidateValue(worksheet, this.textBoxCellValue2.Text, activeRow, activeCol,
							showMessageValid))
							{
								return true;
							}
							else
							{
								if (showMessageValid)
								{
									this.textBoxCellValue2.Focus();
								}
							}
						}
						else
						{
							if (showMessageValid)
							{
								this.textBoxCellValue1.Focus();
							}
						}
					}
					else if (conditionOperator >= FormatConditionOperator.EqualTo &&
						 conditionOperator <= FormatConditionOperator.LessThanOrEqualTo)
					{
						if (ValidateValue(worksheet, this.textBoxCellValue1.Text, activeRow, activeCol,
							showMessageValid))
						{
							return true;
						}
						else
						{
							if (showMessageValid)
							{
								this.textBoxCellValue1.Focus();
							}
						}
					}
					return false;
				// The text to match goes through the same formula check as a cell value, using the
				// active cell as its base.
				case FormatConditionType.ContainsText:
					if (ValidateValue(worksheet, this.textBoxCellText.Text, activeRow, activeCol,
							showMessageValid))
					{
						return true;
					}
					else
					{
						if (showMessageValid)
						{
							this.textBoxCellText.Focus();
						}
					}
					return false;
				default:
					return true;
			}
		}

		/// <summary>
		/// Treats input starting with "=" as a formula and anything else, including empty input, as
		/// a number. It then asks SpreadsheetHelper.CheckValidFormula to validate it. Any exception
		/// counts as invalid. The exception's message is shown to the user only when
		/// showMessageValid is set, and false is returned either way.
		/// </summary>
		private bool ValidateValue(GrapeCity.Spreadsheet.Worksheet worksheet, string formula, int baseRow, int baseColumn, bool showMessageValid)
		{
			try
			{
				GrapeCity.Spreadsheet.CfValueType valueType = CfValueType.Number;
				if (!string.IsNullOrEmpty(formula) && formula.StartsWith("="))
				{
					valueType = CfValueType.Formula;
				}
				SpreadsheetHelper.CheckValidFormula(worksheet, formula, baseRow, baseColumn, valueType, FormatConditionType.CellValue,
					true);
			}
			catch (Exception ex)
			{
				if (showMessageValid)
				{
					MessageBox.Show(ex.Message.ToString(), BaseRuleFormatControl.DESIGNER_CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
				}
				return false;
			}
			return true;
		}
		/// <summary>
		/// Builds a new rule of the selected type from the current control state.
		/// ValidateValueInternal is expected to have passed first, because the casts of
		/// SelectedValue assume each combo has a selection.
		/// </summary>
		internal override ICfRuleData CreateRuleInternal()
		{
			var type = (FormatConditionType)this.comboRuleTypes.SelectedValue;
			var rule = new CellValueRuleData(type);
			var workbook = (Workbook)(this._spreadSheet.Workbook);
			switch (type)
			{
				case FormatConditionType.CellValue:
					rule._operator = (FormatConditionOperator)this.comboComparisonOperator.SelectedValue;
					// Both value boxes are passed through CfRuleData.CorrectValue as formulas
					// against the active sheet and the target references. The second value is
					// stored even when the operator needs only one.
					rule._value1 = CfRuleData.CorrectValue(_spreadSheet.ActiveSheet, _references, this.textBoxCellValue1.Text, CfValueType.Formula);
					rule._value2 = CfRuleData.CorrectValue(_spreadSheet.ActiveSheet, _references, this.textBoxCellValue2.Text, CfValueType.Formula);
					break;
				case FormatConditionType.ContainsText:
					this.comboRuleTypes.SelectedValue = FormatConditionType.ContainsText;
					rule.textOperator = (GrapeCity.Spreadsheet.ContainsOperator)this.comboTextComparisonOperator.SelectedValue;
					// The text is stored as typed, without the correction applied to cell values.
					rule._value1 = this.textBoxCellText.Text;
					break;
				case FormatConditionType.TimePeriod:
					rule.dateOperator = (TimePeriods)this.comboDateOccurring.SelectedValue;
					break;
				// Blank and error types carry no operands, so the type given to the constructor is
				// all they need.
				default:
					break;
			}
			return rule;
		}
		#endregion
		#region Init, Get ComparisonOperatior

		/// <summary>
		/// Pairs a localized caption with a comparison operator. SelectedValuePath "Operator" makes
		/// SelectedValue yield the FormatConditionOperator.
		/// </summary>
		class CellValueComparisonOperatorItem
		{
			public CellValueComparisonOperatorItem(string text, GrapeCity.Spreadsheet.FormatConditionOperator comparisonOperator)
			{
				this.Text = text;
				this.Operator = comparisonOperator;
			}
			public string Text { get; set; }
			public GrapeCity.Spreadsheet.FormatConditionOperator Operator { get; set; }
		}
		/// <summary>
		/// Reads the operator from the selected item object rather than SelectedValue, so it
		/// requires an item to be selected.
		/// </summary>
		private GrapeCity.Spreadsheet.FormatConditionOperator RuleOperator
		{
			get
			{
				return (this.comboComparisonOperator.SelectedItem as CellValueComparisonOperatorItem).Operator;
			}
		}
		/// <summary>
		/// Lists Between and NotBetween first, so the default SelectedIndex 0 means Between. The
		/// handler is attached before that assignment so the initial layout of the value boxes gets
		/// applied.
		/// </summary>
		private void InitComparisonOperatorCombo()
		{
			this.comboComparisonOperator.Items.Add(new CellValueComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("CellValueRule_Between"),
				GrapeCity.Spreadsheet.FormatConditionOperator.Between));
			this.comboComparisonOperator.Items.Add(new CellValueComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("CellValueRule_NotBetween"),
				GrapeCity.Spreadsheet.FormatConditionOperator.NotBetween));
			this.comboComparisonOperator.Items.Add(new CellValueComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("CellValueRule_EqualTo"),
				GrapeCity.Spreadsheet.FormatConditionOperator.EqualTo));
			this.comboComparisonOperator.Items.Add(new CellValueComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("CellValueRule_NotEqualTo"),
				GrapeCity.Spreadsheet.FormatConditionOperator.NotEqualTo));
			this.comboComparisonOperator.Items.Add(new CellValueComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("CellValueRule_GreaterThan"),
				GrapeCity.Spreadsheet.FormatConditionOperator.GreaterThan));
			this.comboComparisonOperator.Items.Add(new CellValueComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("CellValueRule_LessThan"),
				GrapeCity.Spreadsheet.FormatConditionOperator.LessThan));
			this.comboComparisonOperator.Items.Add(new CellValueComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("CellValueRule_GreaterThanOrEqualTo"),
				GrapeCity.Spreadsheet.FormatConditionOperator.GreaterThanOrEqualTo));
			this.comboComparisonOperator.Items.Add(new CellValueComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("CellValueRule_LessThanOrEqualTo"),
				GrapeCity.Spreadsheet.FormatConditionOperator.LessThanOrEqualTo));

			this.comboComparisonOperator.DisplayMemberPath = "Text";
			this.comboComparisonOperator.SelectedValuePath = "Operator";
			comboComparisonOperator.SelectionChanged += ComboComparisonOperator_SelectionChanged;
			comboComparisonOperator.SelectedIndex = 0;
		}
		/// <summary>
		/// Rearranges the value row in a Grid. For Between or NotBetween, the first box takes one
		/// column, "and" sits in column 1 and the second box in column 2. For any other operator,
		/// the extra elements are collapsed and the first box spans three columns to fill the row.
		/// </summary>
		private void ComboComparisonOperator_SelectionChanged(object sender, SelectionChangedEventArgs e)
		{
			if (this.RuleOperator == FormatConditionOperator.Between || this.RuleOperator == FormatConditionOperator.NotBetween)
			{
				this.textBlockAnd.Visibility = Visibility.Visible;
				this.textBoxCellValue2.Visibility = Visibility.Visible;
				System.Windows.Controls.Grid.SetColumn(this.textBlockAnd, 1);
				System.Windows.Controls.Grid.SetColumn(this.textBoxCellValue2, 2);

				System.Windows.Controls.Grid.SetColumnSpan(textBoxCellValue1, 1);
			}
			else
			{
				this.textBlockAnd.Visibility = Visibility.Collapsed;
				this.textBoxCellValue2.Visibility = Visibility.Collapsed;
				System.Windows.Controls.Grid.SetColumnSpan(textBoxCellValue1, 3);
			}
		}
		#endregion

		#region Init, Get TextComparisonOperatior

		/// <summary>
		/// Pairs a localized caption with a ContainsOperator. SelectedValuePath "Operator" lets
		/// SelectedValue be cast directly to that enum.
		/// </summary>
		class CellTextComparisonOperatorItem
		{
			public CellTextComparisonOperatorItem(string text, GrapeCity.Spreadsheet.ContainsOperator comparisonOperator)
			{
				this.Text = text;
				this.Operator = comparisonOperator;
			}
			public string Text { get; set; }
			public GrapeCity.Spreadsheet.ContainsOperator Operator { get; set; }
		}
		/// <summary>
		/// Casts SelectedValue directly, so a combo with no selection cannot be read here.
		/// </summary>
		private GrapeCity.Spreadsheet.ContainsOperator TextRuleOperator
		{
			get
			{
				return (GrapeCity.Spreadsheet.ContainsOperator)this.comboTextComparisonOperator.SelectedValue;
			}
		}
		/// <summary>
		/// Fills the four text-match choices and selects the first, "containing", as the default.
		/// </summary>
		private void InitTextComparisonOperatorCombo()
		{
			this.comboTextComparisonOperator.Items.Add(new CellTextComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_Containing"),
				GrapeCity.Spreadsheet.ContainsOperator.Containing));
			this.comboTextComparisonOperator.Items.Add(new CellTextComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_NotContaining"),
				GrapeCity.Spreadsheet.ContainsOperator.NotContaining));
			this.comboTextComparisonOperator.Items.Add(new CellTextComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_BeginningWith"),
				GrapeCity.Spreadsheet.ContainsOperator.BeginningWith));
			this.comboTextComparisonOperator.Items.Add(new CellTextComparisonOperatorItem(ResourceManagers.ConditionalFormatting.GetString("NewCellValueContainsRule_EndingWith"),
				GrapeCity.Spreadsheet.ContainsOperator.EndingWith));
			this.comboTextComparisonOperator.DisplayMemberPath = "Text";
			this.comboTextComparisonOperator.SelectedValuePath = "Operator";
			comboTextComparisonOperator.SelectedIndex = 0;
		}
		#endregion

		#region Init, Get DateOccurring

		/// <summary>
		/// Exposes the chosen time period by casting the combo's SelectedValue. It relies on the
		/// DateOperator value path set in InitDateOccurringCombo.
		/// </summary>
		public TimePeriods DateOccurringType
		{
			get
			{
				return (TimePeriods)this.comboDateOccurring.SelectedValue;
			}
		}
		/// <summary>
		/// Lists the ten time periods in display order and preselects the first, Yesterday. The
		/// value path "DateOperator" must name the property on DateOperatorItem that holds the
		/// TimePeriods value, or SelectedValue will not resolve.
		/// </summary>
		private void InitDateOccurringCombo()
		{
			this.comboDateOccurring.Items.Add(new DateOperatorItem(ResourceManagers.ConditionalFormatting.GetString("DateOccurringFormatDialog_Yesterday"),
				GrapeCity.Spreadsheet.TimePeriods.Yesterday));
			this.comboDateOccurring.Items.Add(new DateOperatorItem(ResourceManagers.ConditionalFormatting.GetString("DateOccurringFormatDialog_Today"),
				GrapeCity.Spreadsheet.TimePeriods.Today));
			this.comboDateOccurring.Items.Add(new DateOperatorItem(ResourceManagers.ConditionalFormatting.GetString("DateOccurringFormatDialog_Tomorrow"),
				GrapeCity.Spreadsheet.TimePeriods.Tomorrow));
			this.comboDateOccurring.Items.Add(new DateOperatorItem(ResourceManagers.ConditionalFormatting.GetString("DateOccurringFormatDialog_InTheLast7Days"),
				GrapeCity.Spreadsheet.TimePeriods.Last7Days));
			this.comboDateOccurring.Items.Add(new DateOperatorItem(ResourceManagers.ConditionalFormatting.GetString("DateOccurringFormatDialog_LastWeek"),
				GrapeCity.Spreadsheet.TimePeriods.LastWeek));
			this.comboDateOccurring.Items.Add(new DateOperatorItem(ResourceManagers.ConditionalFormatting.GetString("DateOccurringFormatDialog_ThisWeek"),
				GrapeCity.Spreadsheet.TimePeriods.ThisWeek));
			this.comboDateOccurring.Items.Add(new DateOperatorItem(ResourceManagers.ConditionalFormatting.GetString("DateOccurringFormatDialog_NextWeek"),
				GrapeCity.Spreadsheet.TimePeriods.NextWeek));
			this.comboDateOccurring.Items.Add(new DateOperatorItem(ResourceManagers.ConditionalFormatting.GetString("DateOccurringFormatDialog_LastMonth"),
				GrapeCity.Spreadsheet.TimePeriods.LastMonth));
			this.comboDateOccurring.Items.Add(new DateOperatorItem(ResourceManagers.ConditionalFormatting.GetString("DateOccurringFormatDialog_ThisMonth"),
				GrapeCity.Spreadsheet.TimePeriods.ThisMonth));
			this.comboDateOccurring.Items.Add(new DateOperatorItem(ResourceManagers.ConditionalFormatting.GetString("DateOccurringFormatDialog_NextMonth"),
				GrapeCity.Spreadsheet.TimePeriods.NextMonth));
			this.comboDateOccurring.DisplayMemberPath = "Text";
			this.comboDateOccurring.SelectedValuePath = "DateOperator";
			comboDateOccurring.SelectedIndex = 0;

		}
		#endregion

		/// <summary>
		/// When keyboard focus would land on the control itself, it is redirected to the rule-type
		/// combo. The event is marked handled so the control does not keep the focus.
		/// </summary>
		private void UserControl_PreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (e.NewFocus == this)
			{
				//Go to first control
				this.comboRuleTypes.Focus();
				e.Handled = true;
			}
		}
	}
}
