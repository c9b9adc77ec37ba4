/*
 * Provides the editing panel for a two- or three-color scale conditional-format rule, with a type
 * combo, a value box and a color picker for the minimum, the optional midpoint and the maximum,
 * plus a live preview. The constructor fills the type combos and color pickers with defaults, then
 * copies an existing rule's settings over them. Type selection handlers write a default value into
 * the matching text box, and color handlers push each picked color into the preview.
 * ValidateValueInternal checks the typed values against the active sheet, and ExecuteInternal
 * reads the controls back into a new ColorScaleCfRuleData.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Color = System.Windows.Media.Color;

using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Controls;

using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Formulas;


namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// NewColorScaleRuleControl.xaml 的交互逻辑
    /// </summary>
    partial class NewColorScaleRuleControl : BaseEditRuleControl
    {
        /// <summary>
        /// Backing field for IsThreeColor; it controls whether the midpoint row and the midpoint
        /// color are shown and saved.
        /// </summary>
        private bool _isThreeColor;
        /// <summary>
        /// Set only when the user picks a maximum color, so that switching to three colors does not
        /// replace that choice with the default.
        /// </summary>
        private bool isMaxColorChanged;

        /// <summary>
        /// Localized captions are read once, when the type is first used, and shared by all
        /// instances; the same caption objects serve all three type combos.
        /// </summary>
        private static readonly string LowestValueScaleType = ResourceManagers.ConditionalFormatting.GetString("CellValueRule_LowestValue");
        private static readonly string NumberScaleType = ResourceManagers.ConditionalFormatting.GetString("CellValueRule_Number");
        private static readonly string PercentScaleType = ResourceManagers.ConditionalFormatting.GetString("CellValueRule_Percent");
        private static readonly string FormulaScaleType = ResourceManagers.ConditionalFormatting.GetString("CellValueRule_Formula");
        private static readonly string PercentileScaleType = ResourceManagers.ConditionalFormatting.GetString("CellValueRule_Percentile");
        private static readonly string HighestValueScaleType = ResourceManagers.ConditionalFormatting.GetString("CellValueRule_HighestValue");
        /// <summary>
        /// The two bracketed captions are not combo items; they are written into a disabled value
        /// box when the lowest or highest value type is selected.
        /// </summary>
        private static readonly string LowestValueBracketsScaleType = ResourceManagers.ConditionalFormatting.GetString("CellValueRule_LowestValueBrackets");
        private static readonly string HighestValueBracketsScaleType = ResourceManagers.ConditionalFormatting.GetString("CellValueRule_HighestValueBrackets");

        /// <summary>
        /// Parameterless form, used for example by the XAML designer; it passes null for the sheet,
        /// rule and references and selects two colors.
        /// </summary>
        public NewColorScaleRuleControl() : this(null, null, false, null)
        { }

        /// <summary>
        /// When scaleRule is given, its IsThreeColor wins over the isThreeColor argument. The order
        /// of steps matters: named elements exist only after InitializeComponent, combo items must
        /// exist before InitUIValues selects values, and the default colors from InitColorCombo are
        /// applied first so that InitUIValues can replace them with the rule's colors.
        /// </summary>
        public NewColorScaleRuleControl(GrapeCity.Wpf.SpreadSheet.BelnoRex spreadSheet, ColorScaleCfRuleData scaleRule, bool isThreeColor, GrapeCity.Spreadsheet.Reference[] references)
            : base(spreadSheet, scaleRule, references)
        {
            InitializeComponent();
            InitResource();

            if (scaleRule != null)
            {
                isThreeColor = scaleRule.IsThreeColor;
            }

            this._isThreeColor = isThreeColor;
            // Set directly instead of through the IsThreeColor setter, because that setter also
            // resets the middle and maximum colors.
            this.gridMiddle.Visibility = isThreeColor ? Visibility.Visible : Visibility.Collapsed;
            this.colorPreviewControl.IsThreeColor = isThreeColor;

            InitTypesCombo();
            InitColorCombo();
            InitUIValues();
        }

        private void InitResource()
        {
            this.minTb.Text = ResourceManagers.ConditionalFormatting.GetString("StatusBar_Minimum_Title");
            this.typeLb.Content = ResourceManagers.ConditionalFormatting.GetString("NewDataBar_Type");
            this.valueLb.Content = ResourceManagers.ConditionalFormatting.GetString("NewColorScaleRule_Value");
            this.colorLb.Content = ResourceManagers.ConditionalFormatting.GetString("FormatCellsDialog_Font_Color");
            this.midTb.Text = ResourceManagers.ConditionalFormatting.GetString("NewColorScaleRule_MidPoint");
            this.maxTb.Text = ResourceManagers.ConditionalFormatting.GetString("StatusBar_Maximum_Title");
            this.previewLb.Content = ResourceManagers.ConditionalFormatting.GetString("Preview");
        }

        private void NewColorScaleRuleControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void InitTypesCombo()
        {
            InitMinTypesCombo();
            InitMidTypesCombo();
            InitMaxTypesCombo();
        }

        /// <summary>
        /// Runs after the combos are filled. With no rule, it selects the lowest and highest value
        /// types and the percentile midpoint.
        /// </summary>
        private void InitUIValues()
        {
            InitMinUIValues();
            InitMiddleUIValues();
            InitMaxUIValues();
            InitColorPreviewControlValue();
        }

        /// <summary>
        /// The type is selected before the text is written because the selection change runs
        /// ComboMinTypes_SelectionChanged, which overwrites the box with a default; writing the
        /// text afterwards keeps the rule's own value.
        /// </summary>
        private void InitMinUIValues()
        {
            var scaleRule = (ColorScaleCfRuleData)this._ruleData;
            if (scaleRule != null)
            {
                // For the Min type no stored value is copied; the handler shows the bracketed
                // caption in a disabled box instead.
                if (scaleRule._minType != CfValueType.Min)
                {
                    this.comboMinTypes.SelectedValue = scaleRule._minType;
                    this.textBoxMinValue.Text = scaleRule._minValue;
                }
                else
                {
                    this.comboMinTypes.SelectedValue = CfValueType.Min;
                }

                this.comboColorMin.SelectedColor = scaleRule._minColor;
            }
            else
            {
                comboMinTypes.SelectedValue = CfValueType.Min;
            }
        }

        /// <summary>
        /// The rule's midpoint is copied only for a three-color rule. Otherwise Percentile is
        /// selected here, replacing the Percent default chosen in InitMidTypesCombo.
        /// </summary>
        private void InitMiddleUIValues()
        {
            var scaleRule = (ColorScaleCfRuleData)this._ruleData;
            if (scaleRule != null && scaleRule.IsThreeColor)
            {
                this.comboMiddleTypes.SelectedValue = scaleRule._middleType;
                this.textBoxMiddleValue.Text = scaleRule._middleValue;
                this.comboColorMiddle.SelectedColor = scaleRule._middleColor;
            }
            else
            {
                this.comboMiddleTypes.SelectedValue = CfValueType.Percentile;
            }
        }

        private void InitMaxUIValues()
        {
            var scaleRule = (ColorScaleCfRuleData)this._ruleData;
            if (scaleRule != null)
            {
                if (scaleRule._maxType != CfValueType.Max)
                {
                    this.comboMaxTypes.SelectedValue = scaleRule._maxType;
                    this.textBoxMaxValue.Text = scaleRule._maxValue;
                }
                else
                {
                    this.comboMaxTypes.SelectedValue = CfValueType.Max;
                }

                this.comboColorMax.SelectedColor = scaleRule._maxColor;
            }
            else
            {
                comboMaxTypes.SelectedValue = CfValueType.Max;
            }
        }
        /// <summary>
        /// A picker with no selected color falls back to red, yellow and green in the preview. The
        /// midpoint color is always set, even when the preview shows two colors.
        /// </summary>
        private void InitColorPreviewControlValue()
        {
            this.colorPreviewControl.IsThreeColor = this.IsThreeColor;
            this.colorPreviewControl.MinValueColor = this.comboColorMin.SelectedColor != null ?
                                                    this.comboColorMin.GetSelectedColor() : Colors.Red;

            this.colorPreviewControl.MiddleValueColor = this.comboColorMiddle.SelectedColor != null ?
                                                    this.comboColorMiddle.GetSelectedColor() : Colors.Yellow;

            this.colorPreviewControl.MaxValueColor = this.comboColorMax.SelectedColor != null ?
                                                    this.comboColorMax.GetSelectedColor() : Colors.Green;

        }
        #region MinTypes
        /// <summary>
        /// Offers lowest value, number, percent, formula and percentile. No item is selected here;
        /// InitMinUIValues makes the first selection.
        /// </summary>
        private void InitMinTypesCombo()
        {
            this.comboMinTypes.Items.Add(new CfValueTypeItem(LowestValueScaleType, CfValueType.Min));
            this.comboMinTypes.Items.Add(new CfValueTypeItem(NumberScaleType, CfValueType.Number));
            this.comboMinTypes.Items.Add(new CfValueTypeItem(PercentScaleType, CfValueType.Percent));
            this.comboMinTypes.Items.Add(new CfValueTypeItem(FormulaScaleType, CfValueType.Formula));
            this.comboMinTypes.Items.Add(new CfValueTypeItem(PercentileScaleType, CfValueType.Percentile));

            this.comboMinTypes.DisplayMemberPath = "Text";
            this.comboMinTypes.SelectedValuePath = "CfValueType ";
            this.comboMinTypes.SelectionChanged += ComboMinTypes_SelectionChanged;
        }

        /// <summary>
        /// Writes a starting value for the chosen type, for example 10 for Percentile. Only the Min
        /// type disables the box, since it needs no value.
        /// </summary>
        private void ComboMinTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedType = (this.comboMinTypes.SelectedItem as CfValueTypeItem).CfValueType;

            if (selectedType == CfValueType.Min)
            {
                this.textBoxMinValue.Text = LowestValueBracketsScaleType;
                this.textBoxMinValue.IsEnabled = false;
            }
            else if (selectedType == CfValueType.Number || selectedType == CfValueType.Percent)
            {
                this.textBoxMinValue.IsEnabled = true;
                this.textBoxMinValue.Text = "0";
            }
            else if (selectedType == CfValueType.Percentile)
            {
                this.textBoxMinValue.IsEnabled = true;
                this.textBoxMinValue.Text = "10";
            }
            else if (selectedType == CfValueType.Formula)
            {
                this.textBoxMinValue.IsEnabled = true;
                this.textBoxMinValue.Text = "";
            }
        }
        #endregion

        #region MiddleTypes
        /// <summary>
        /// The midpoint combo has no lowest or highest value item, so its value box is never
        /// disabled. The handler is attached before Percent is selected, so that selection already
        /// writes 50 into the box.
        /// </summary>
        private void InitMidTypesCombo()
        {
            this.comboMiddleTypes.Items.Add(new CfValueTypeItem(NumberScaleType, CfValueType.Number));
            this.comboMiddleTypes.Items.Add(new CfValueTypeItem(PercentScaleType, CfValueType.Percent));
            this.comboMiddleTypes.Items.Add(new CfValueTypeItem(FormulaScaleType, CfValueType.Formula));
            this.comboMiddleTypes.Items.Add(new CfValueTypeItem(PercentileScaleType, CfValueType.Percentile));

            this.comboMiddleTypes.DisplayMemberPath = "Text";
            this.comboMiddleTypes.SelectedValuePath = "CfValueType ";
            this.comboMiddleTypes.SelectionChanged += ComboMiddleTypes_SelectionChanged;
            this.comboMiddleTypes.SelectedValue = CfValueType.Percent;
        }

        /// <summary>
        /// Both Percent and Percentile start at 50, the center of their range; Number starts at 0
        /// and Formula starts empty.
        /// </summary>
        private void ComboMiddleTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedType = (this.comboMiddleTypes.SelectedItem as CfValueTypeItem).CfValueType;

            if (selectedType == CfValueType.Number)
            {
                this.textBoxMiddleValue.Text = "0";
            }
            else if (selectedType == CfValueType.Percent)
            {
                this.textBoxMiddleValue.Text = "50";
            }
            else if (selectedType == CfValueType.Percentile)
            {
                this.textBoxMiddleValue.Text = "50";
            }
            else if (selectedType == CfValueType.Formula)
            {
                this.textBoxMiddleValue.Text = "";
            }
        }
        #endregion

        #region MaxTypes
        /// <summary>
        /// Mirrors the minimum combo, except that the highest value item replaces the lowest value
        /// item.
        /// </summary>
        private void InitMaxTypesCombo()
        {
            this.comboMaxTypes.Items.Add(new CfValueTypeItem(HighestValueScaleType, CfValueType.Max));
            this.comboMaxTypes.Items.Add(new CfValueTypeItem(NumberScaleType, CfValueType.Number));
            this.comboMaxTypes.Items.Add(new CfValueTypeItem(PercentScaleType, CfValueType.Percent));
            this.comboMaxTypes.Items.Add(new CfValueTypeItem(FormulaScaleType, CfValueType.Formula));
            this.comboMaxTypes.Items.Add(new CfValueTypeItem(PercentileScaleType, CfValueType.Percentile));

            this.comboMaxTypes.DisplayMemberPath = "Text";
            this.comboMaxTypes.SelectedValuePath = "CfValueType ";
            this.comboMaxTypes.SelectionChanged += ComboMaxTypes_SelectionChanged;
        }

        /// <summary>
        /// The starting values mirror the minimum side toward the top, for example 100 for Percent
        /// and 90 for Percentile where the minimum gets 0 and 10.
        /// </summary>
        private void ComboMaxTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedType = (this.comboMaxTypes.SelectedItem as CfValueTypeItem).CfValueType;

            if (selectedType == CfValueType.Max)
            {
                this.textBoxMaxValue.Text = HighestValueBracketsScaleType;
                this.textBoxMaxValue.IsEnabled = false;
            }
            else if (selectedType == CfValueType.Number)
            {
                this.textBoxMaxValue.IsEnabled = true;
                this.textBoxMaxValue.Text = "0";
            }
            else if (selectedType == CfValueType.Percent)
            {
                this.textBoxMaxValue.IsEnabled = true;
                this.textBoxMaxValue.Text = "100";
            }
            else if (selectedType == CfValueType.Percentile)
            {
                this.textBoxMaxValue.IsEnabled = true;
                this.textBoxMaxValue.Text = "90";
            }
            else if (selectedType == CfValueType.Formula)
            {
                this.textBoxMaxValue.IsEnabled = true;
                this.textBoxMaxValue.Text = "";
            }
        }
        #endregion

        /// <summary>
        /// The pickers are first attached to the spreadsheet. The three-color default runs from
        /// (248,105,107) through (255,235,132) to (99,190,123); the two-color default runs from
        /// (255,113,40) to (255,239,156), and the midpoint still gets a value for a later switch to
        /// three colors.
        /// </summary>
        private void InitColorCombo()
        {
            this.comboColorMin.AttachSpread(this._spreadSheet, false);
            this.comboColorMiddle.AttachSpread(this._spreadSheet, false);
            this.comboColorMax.AttachSpread(this._spreadSheet, false);

            if (_isThreeColor)
            {
                this.comboColorMin.SelectedColor = Spreadsheet.Color.FromArgb(248, 105, 107);
                this.comboColorMiddle.SelectedColor = Spreadsheet.Color.FromArgb(255, 235, 132);
                this.comboColorMax.SelectedColor = Spreadsheet.Color.FromArgb(99, 190, 123);
            }
            else
            {
                this.comboColorMin.SelectedColor = Spreadsheet.Color.FromArgb(255, 113, 40);
                this.comboColorMiddle.SelectedColor = Spreadsheet.Color.FromArgb(Colors.Yellow.R, Colors.Yellow.G, Colors.Yellow.B);
                this.comboColorMax.SelectedColor = Spreadsheet.Color.FromArgb(255, 239, 156);
            }

            // Handlers are attached after the defaults are assigned, so the default colors do not
            // count as a user change of the maximum color.
            this.comboColorMin.SelectedColorChanged += ComboColor_SelectedColorChanged;
            this.comboColorMiddle.SelectedColorChanged += ComboColor_SelectedColorChanged;
            this.comboColorMax.SelectedColorChanged += ComboColor_SelectedColorChanged;
        }

        /// <summary>
        /// One handler serves all three pickers and uses the sender to choose which preview color
        /// to update.
        /// </summary>
        private void ComboColor_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            if (sender == this.comboColorMin)
            {
                this.colorPreviewControl.MinValueColor = this.comboColorMin.GetSelectedColor();
            }
            else if (sender == this.comboColorMiddle)
            {
                this.colorPreviewControl.MiddleValueColor = this.comboColorMiddle.GetSelectedColor();
            }
            else if (sender == this.comboColorMax)
            {
                this.colorPreviewControl.MaxValueColor = this.comboColorMax.GetSelectedColor();
                this.isMaxColorChanged = true;
            }
        }

        /// <summary>
        /// Changes take effect only when the value differs, which shows or hides the midpoint row
        /// and updates the preview.
        /// </summary>
        public bool IsThreeColor
        {
            get { return _isThreeColor; }
            set
            {
                if (_isThreeColor != value)
                {
                    this.gridMiddle.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                    this.colorPreviewControl.IsThreeColor = value;

                    this._isThreeColor = value;

                    // Switching to three colors resets the midpoint color to (255,235,132). The
                    // maximum becomes (99,190,123) only for a new rule whose maximum color the
                    // user has not picked, because the two-color default maximum would otherwise
                    // remain at the top of the scale.
                    if (this._isThreeColor)
                    {
                        this.comboColorMiddle.SelectedColor = Spreadsheet.Color.FromArgb(255, 235, 132);

                        if (this._ruleData == null && !this.isMaxColorChanged)
                        {
                            this.comboColorMax.SelectedColor = Spreadsheet.Color.FromArgb(99, 190, 123);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The new rule is assigned to the out parameter first and then filled in. The midpoint
        /// fields are set only in three-color mode; otherwise they keep whatever the
        /// ColorScaleCfRuleData constructor gives them.
        /// </summary>
        internal override void ExecuteInternal(out ICfRuleData rule)
        {
            var scaleRule = new ColorScaleCfRuleData(this.IsThreeColor);
            rule = scaleRule;

            scaleRule._minColor = this.comboColorMin.GetGCSelectedColor();
            scaleRule._maxColor = this.comboColorMax.GetGCSelectedColor();

            // Each value text goes through CfRuleData.CorrectValue together with the active sheet,
            // _referens and the selected type, so the stored value is the corrected one and not
            // the raw text.
            scaleRule._minValue = CfRuleData.CorrectValue(this._spreadSheet.ActiveSheet, this._referens, this.textBoxMinValue.Text, (CfValueType)this.comboMinTypes.SelectedValue);
            scaleRule._maxValue = CfRuleData.CorrectValue(this._spreadSheet.ActiveSheet, this._referens, this.textBoxMaxValue.Text, (CfValueType)this.comboMaxTypes.SelectedValue);

            scaleRule._minType = (CfValueType)this.comboMinTypes.SelectedValue;
            scaleRule._maxType = (CfValueType)this.comboMaxTypes.SelectedValue;

            if (IsThreeColor)
            {
                scaleRule._middleColor = this.comboColorMiddle.GetGCSelectedColor();
                scaleRule._middleValue = CfRuleData.CorrectValue(this._spreadSheet.ActiveSheet, this._referens, this.textBoxMiddleValue.Text, (CfValueType)this.comboMiddleTypes.SelectedValue);
                scaleRule._middleType = (CfValueType)this.comboMiddleTypes.SelectedValue;
            }
        }

        /// <summary>
        /// Checks the minimum, then the midpoint (three colors only), then the maximum, and stops
        /// at the first failure. When showMessageValid is true, the exception message is shown and
        /// the failing box is focused; in either case it returns false.
        /// </summary>
        internal protected override bool ValidateValueInternal(bool showMessageValid)
        {
            var workSheet = this._spreadSheet.ActiveSheet;
            CfValueType minType = (CfValueType)this.comboMinTypes.SelectedValue;
            int row, column;
            // Formulas are checked relative to the top-left cell of _referens, so a relative
            // reference typed in a box is read from that cell.
            ArrayHelper.FindTopLeft(this._referens, out row, out column);
            // Types that carry no user value (Min, Max, AutoMin, AutoMax) are not checked.
            if (minType != CfValueType.Min && minType != CfValueType.Max && minType != CfValueType.AutoMin && minType != CfValueType.AutoMax)
            {
                //validate
                try
                {
                    SpreadsheetHelper.CheckValidFormula(workSheet, this.textBoxMinValue.Text, row, column, minType, FormatConditionType.None, true);
                }
                catch (Exception e)
                {
                    if (showMessageValid)
                    {
                        MessageBox.Show(e.Message.ToString(), BaseRuleFormatControl.DESIGNER_CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
                        this.textBoxMinValue.Focus();
                    }
                    return false;
                }
            }
            CfValueType middleType = (CfValueType)this.comboMiddleTypes.SelectedValue;
            // In two-color mode the hidden midpoint box is never checked, so its leftover text
            // cannot block saving.
            if (this.IsThreeColor && middleType != CfValueType.Min && middleType != CfValueType.Max && middleType != CfValueType.AutoMin && middleType != CfValueType.AutoMax)
            {
                try
                {
                    SpreadsheetHelper.CheckValidFormula(workSheet, this.textBoxMiddleValue.Text, row, column, (CfValueType)this.comboMiddleTypes.SelectedValue, FormatConditionType.None, true);
                }
                catch (Exception e)
                {
                    if (showMessageValid)
                    {
                        MessageBox.Show(e.Message.ToString(), BaseRuleFormatControl.DESIGNER_CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
                        this.textBoxMiddleValue.Focus();
                    }
                    return false;
                }
            }
            CfValueType maxType = (CfValueType)this.comboMaxTypes.SelectedValue;
            if (maxType != CfValueType.Min && maxType != CfValueType.Max && maxType != CfValueType.AutoMin && maxType != CfValueType.AutoMax)
            {
                try
                {
                    SpreadsheetHelper.CheckValidFormula(workSheet, this.textBoxMaxValue.Text, row, column, (CfValueType)this.comboMaxTypes.SelectedValue, FormatConditionType.None, true);
                }
                catch (Exception e)
                {
                    if (showMessageValid)
                    {
                        MessageBox.Show(e.Message.ToString(), BaseRuleFormatControl.DESIGNER_CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
                        this.textBoxMaxValue.Focus();
                    }
                    return false;
                }
            }
            // Reached only when every checked value passed CheckValidFormula without throwing.
            return true;
        }
    }
}
