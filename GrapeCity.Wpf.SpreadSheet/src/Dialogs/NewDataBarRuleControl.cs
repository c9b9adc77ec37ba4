/*
 * Edits a data bar conditional format rule in a WPF control. The constructor fills the min/max
 * type combos, the fill, border and direction lists and the color pickers, then loads either the
 * values of a given DatabarCfRuleData or defaults when none is passed. Selection and color
 * handlers keep a preview control in step with each choice. The negative-value and axis options
 * live in a separate DataBarNegativeSetting control that is shown in its own modal dialog.
 * ValidateValueInternal checks the min and max text against the sheet, and ExecuteInternal reads
 * every widget back into a new DatabarCfRuleData.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using GrapeCity.Spreadsheet;
using static GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers;

using Color = GrapeCity.Spreadsheet.Color;
using Colors = System.Windows.Media.Colors;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class NewDataBarRuleControl : BaseEditRuleControl
    {
        /// <summary>
        /// Holds the negative-value and axis choices. One instance is created per control and is
        /// reused each time the axis dialog opens, so choices made there persist and are later read
        /// by ExecuteInternal.
        /// </summary>
        private DataBarNegativeSetting _negativeSetting;
        /// <summary>
        /// Its GridColumnWidth is compared with this control's first grid column on Loaded, so both
        /// layouts share the same label column width.
        /// </summary>
        internal NewRuleBasedOnCellValuesControl control;


        /// <summary>
        /// 创建新的规则
        /// </summary>
        public NewDataBarRuleControl()
            : this(null, null, null)
        {

        }
        /// <summary>
        /// A null dataBarRule means a new rule: every Init step then falls back to its defaults
        /// instead of copying rule fields.
        /// </summary>
        public NewDataBarRuleControl(BelnoRex spreadSheet, DatabarCfRuleData dataBarRule, Reference[] references)
            : base(spreadSheet, dataBarRule, references)
        {
            InitializeComponent();
            InitResource();

            // Must be created before the Init calls, because borderOption_SelectionChanged, fired
            // while InitUIValues sets the border index, touches _negativeSetting.
            _negativeSetting = new DataBarNegativeSetting(spreadSheet);
            // The combo SelectionChanged handlers are attached here, before InitUIValues selects
            // values, so selecting a type first writes that type's default text and
            // InitMin/MaxUIValues can then overwrite it with the stored value.
            InitTypesCombo();
            InitPositiveSetting();
            InitColorCombo();
            InitUIValues();
            // Runs after InitUIValues because it reads borderOption.SelectedIndex, which
            // InitPostiveValus sets. Run earlier, the index would still be -1 and the negative
            // border buttons would start disabled.
            InitNegativeControlSetting();
            axisSetting.Click += axisSetting_Click;
            Loaded += NewIconSetRuleControl_Loaded;
        }

        /// <summary>
        /// Runs on Loaded because ActualWidth is only set after layout. For example, if this column
        /// is 80 and the shared width is 120, the column is widened to 120; if this column is 150,
        /// the shared width becomes 150.
        /// </summary>
        private void NewIconSetRuleControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (grid1.ColumnDefinitions[0].ActualWidth < control.GridColumnWidth)
            {
                grid1.ColumnDefinitions[0].Width = new GridLength(control.GridColumnWidth);
            }
            else
            {
                control.GridColumnWidth = grid1.ColumnDefinitions[0].ActualWidth;
            }
        }

        private void InitResource()
        {
            showBarOnlyChx.Content = ConditionalFormatting.GetString("NewDataBar_ShowBarOnly");
            typeLb.Content = ConditionalFormatting.GetString("NewDataBar_Type");
            valueLb.Content = ConditionalFormatting.GetString("NewDataBar_Values");
            minTb.Text = ConditionalFormatting.GetString("StatusBar_Minimum_Title");
            maxTb.Text = ConditionalFormatting.GetString("StatusBar_Maximum_Title");
            barAppearanceTb.Text = ConditionalFormatting.GetString("NewDataBar_BarAppearance");
            fillLb.Content = ConditionalFormatting.GetString("FormatCellsDialog_Fill_TabHeader");
            colorLb1.Content = ConditionalFormatting.GetString("NewDataBar_Color");
            borderLb.Content = ConditionalFormatting.GetString("FormatCellsDialog_Border_TabHeader");
            colorLb2.Content = ConditionalFormatting.GetString("NewDataBar_BorderColor");
            axisSetting.Content = ConditionalFormatting.GetString("NewDataBar_NegativeValueAndAxis");
            barDirectionLb.Content = ConditionalFormatting.GetString("NewDataBar_BarDirection");
            previewLb.Content = ConditionalFormatting.GetString("FormatCellsDialog_Font_Preview");
            // The resource must hold a boxed double, or the unboxing cast throws.
            fillType.Width = (double)ConditionalFormatting.GetObject("NewDataBarRuleControl.fillType.Width");
            directionCombo.Width = (double)ConditionalFormatting.GetObject("NewDataBarRuleControl.directionCombo.Width");
        }
        private void NewDataBarRuleControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void InitTypesCombo()
        {
            InitMinTypesCombo();
            InitMaxTypesCombo();
        }

        /// <summary>
        /// Item order matters: InitMaxUIValues uses index 5 for the Automatic entry, and selecting
        /// by value relies on SelectedValuePath naming the CfValueType property of each item.
        /// </summary>
        private void InitMaxTypesCombo()
        {
            comboMaxTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_HighestValue"), CfValueType.Max));
            comboMaxTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_Number"), CfValueType.Number));
            comboMaxTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_Percent"), CfValueType.Percent));
            comboMaxTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_Formula"), CfValueType.Formula));
            comboMaxTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_Percentile"), CfValueType.Percentile));
            comboMaxTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_Automatic"), CfValueType.AutoMax));

            comboMaxTypes.DisplayMemberPath = "Text";
            comboMaxTypes.SelectedValuePath = "CfValueType";
            comboMaxTypes.SelectionChanged += ComboMaxTypes_SelectionChanged;
        }

        /// <summary>
        /// Mirrors InitMaxTypesCombo, with Min in place of Max and AutoMin as the sixth entry at
        /// index 5.
        /// </summary>
        private void InitMinTypesCombo()
        {
            comboMinTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_LowestValue"), CfValueType.Min));
            comboMinTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_Number"), CfValueType.Number));
            comboMinTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_Percent"), CfValueType.Percent));
            comboMinTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_Formula"), CfValueType.Formula));
            comboMinTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_Percentile"), CfValueType.Percentile));
            comboMinTypes.Items.Add(new CfValueTypeItem(ConditionalFormatting.GetString("CellValueRule_Automatic"), CfValueType.AutoMin));

            comboMinTypes.DisplayMemberPath = "Text";
            comboMinTypes.SelectedValuePath = "CfValueType";
            comboMinTypes.SelectionChanged += ComboMinTypes_SelectionChanged;
        }

        /// <summary>
        /// The list indexes carry meaning elsewhere. In fillType, 0 is solid and 1 is gradient. In
        /// borderOption, 0 is no border and 1 is solid. directionCombo indexes are cast straight to
        /// and from DatabarDirection, so its item order must match that enum's numeric values.
        /// </summary>
        private void InitPositiveSetting()
        {
            fillType.Items.Add(ConditionalFormatting.GetString("NewDataBarRule_SolidFill"));
            fillType.Items.Add(ConditionalFormatting.GetString("NewDataBarRule_GradientFill"));
            fillType.SelectionChanged += fillType_SelectionChanged;

            borderOption.Items.Add(ConditionalFormatting.GetString("NewDataBarRule_NoBorder"));
            borderOption.Items.Add(ConditionalFormatting.GetString("NewDataBarRule_SolidBorder"));
            borderOption.SelectionChanged += borderOption_SelectionChanged;

            directionCombo.Items.Add(ConditionalFormatting.GetString("NewDataBarRuleControl_ContextString"));
            directionCombo.Items.Add(ConditionalFormatting.GetString("NewDataBarRule_LeftToRight"));
            directionCombo.Items.Add(ConditionalFormatting.GetString("NewDataBarRule_RightToLeft"));
            directionCombo.SelectionChanged += direction_SelectionChanged;
        }

        private void InitUIValues()
        {
            // The checkbox shows the inverse of _showValue: a rule that hides cell values appears
            // as "show bar only" checked.
            DatabarCfRuleData cf = _ruleData as DatabarCfRuleData;
            if (cf != null)
            {
                showBarOnlyChx.IsChecked = !cf._showValue;
            }
            InitMinUIValues();
            InitMaxUIValues();
            InitPostiveValus();
            InitColorPreviewControlValue();
        }
        private void InitMinUIValues()
        {
            DatabarCfRuleData cf = _ruleData as DatabarCfRuleData;
            if (cf != null)
            {
                // Setting SelectedValue fires ComboMinTypes_SelectionChanged, which writes the
                // type's default or placeholder text. The next lines replace that text only for
                // types that carry a user value.
                comboMinTypes.SelectedValue = cf._minValueType;
                if (!(cf._minValueType == CfValueType.AutoMin || cf._minValueType == CfValueType.Min))
                {
                    textBoxMinValue.Text = cf._minValue;
                }
            }
            else
            {
                // Index 5 is the sixth item added by InitMinTypesCombo, the AutoMin entry, which
                // is the new-rule default.
                comboMinTypes.SelectedIndex = 5;
            }
            
        }
        private void InitMaxUIValues()
        {
            DatabarCfRuleData cf = _ruleData as DatabarCfRuleData;
            if (cf != null)
            {
                comboMaxTypes.SelectedValue = cf._maxValueType;
                if (!(cf._maxValueType == CfValueType.AutoMax || cf._maxValueType == CfValueType.Max))
                {
                    textBoxMaxValue.Text = cf._maxValue;
                }
            }
            else
            {
                // Index 5 selects the AutoMax entry, the sixth item added by InitMaxTypesCombo.
                comboMaxTypes.SelectedIndex = 5;
            }
        }
        /// <summary>
        /// Copies the rule's negative fill, negative border and axis settings onto the radio
        /// buttons and color pickers of _negativeSetting. Without a rule, it defaults to a red
        /// negative fill, a border the same as the positive one, and an automatic black axis.
        /// </summary>
        private void InitNegativeControlSetting()
        {
            bool showBorder = (borderOption.SelectedIndex == 1);
            DatabarCfRuleData cf = _ruleData as DatabarCfRuleData;
            if (cf != null)
            {
                if (cf._negativeColorType == DatabarNegativeColorType.Color)
                {
                    _negativeSetting.fillColorButton.IsChecked = true;
                }
                else
                {
                    _negativeSetting.usePositiveColorButton.IsChecked = true;
                }
                // The fill color is copied whichever fill radio is checked, so switching radios
                // later in the dialog still shows the stored color.
                _negativeSetting.fillColorDiaglog.SelectedColor = cf._negativeFillColor;

                if (cf._negativeBorderColorType == DatabarNegativeColorType.Color)
                {
                    _negativeSetting.borderColorButton.IsChecked = true;
                    _negativeSetting.usePositiveBorderColorButton.IsChecked = false;
                }
                else
                {
                    _negativeSetting.borderColorButton.IsChecked = false;
                    _negativeSetting.usePositiveBorderColorButton.IsChecked = true;
                }
                _negativeSetting.borderColorDiaglog.SelectedColor = cf._negativeBorderColor;
                // Any axis position other than Auto or MiddleCell is shown as "none".
                if (cf._axisPosition == DatabarAxisPosition.Auto)
                {
                    _negativeSetting.axisAuto.IsChecked = true;
                }
                else if (cf._axisPosition == DatabarAxisPosition.MiddleCell)
                {
                    _negativeSetting.axisMid.IsChecked = true;
                }
                else
                {
                    _negativeSetting.axisNone.IsChecked = true;
                }
                _negativeSetting.axisColorDiaglog.SelectedColor = cf._axisColor;
            }
            else
            {
                _negativeSetting.fillColorButton.IsChecked = true;
                // Colors.Red's RGB channels are converted into a spreadsheet Color, so the default
                // negative fill matches WPF's red.
                _negativeSetting.fillColorDiaglog.SelectedColor = Color.FromArgb(Colors.Red.R, Colors.Red.G, Colors.Red.B);
                _negativeSetting.usePositiveColorButton.IsChecked = false;
                _negativeSetting.borderColorButton.IsChecked = false;
                _negativeSetting.usePositiveBorderColorButton.IsChecked = true;
                _negativeSetting.axisAuto.IsChecked = true;
                _negativeSetting.axisColorDiaglog.SelectedColor = Color.FromArgb(Colors.Black.R, Colors.Black.G, Colors.Black.B);
            }

            // The negative border choices are usable only while the positive bar has a border;
            // borderOption_SelectionChanged keeps these flags current afterwards.
            _negativeSetting.borderColorButton.IsEnabled = showBorder;
            // The negative border color picker is enabled only when its own radio is checked,
            // independent of the border option.
            _negativeSetting.borderColorDiaglog.IsEnabled = _negativeSetting.borderColorButton.IsChecked.Value;
            _negativeSetting.usePositiveBorderColorButton.IsEnabled = showBorder;
        }
        private void InitColorCombo()
        {
            // Both pickers are attached to the spreadsheet before any color is set. Each
            // SelectedColorChanged handler is attached before its color is assigned, so the
            // assignment also updates the preview.
            fillColor.AttachSpread(_spreadSheet, false);
            borderColor.AttachSpread(_spreadSheet, false);
            fillColor.SelectedColorChanged += ComboColor_SelectedColorChanged;
          
            DatabarCfRuleData cf = _ruleData as DatabarCfRuleData;
            if (cf != null )
            {
                var data = cf._barColor;
                fillColor.SelectedColor = data;
                // directionCombo already has its SelectionChanged handler from
                // InitPositiveSetting, so this also updates the preview direction.
                directionCombo.SelectedIndex = (int)cf._direction;
               
            }
            else
            {
                // Default bar fill color for a new rule.
                fillColor.SelectedColor = Color.FromArgb(0x63, 0x8e, 0xc6);              
            }

            borderColor.SelectedColorChanged += borderColor_SelectedColorChanged;
            if (cf != null)
            {
                var data = cf._borderColor;
                borderColor.SelectedColor = data;               
            }
            else
            {
                borderColor.SelectedColor = Color.FromArgb(Colors.Black.R, Colors.Black.G, Colors.Black.B);
            }
           
         }

        /// <summary>
        /// Selects fill type, border option and direction from the rule. Anything other than
        /// Gradient or Border, and a missing rule, falls back to index 0, giving a solid fill and
        /// no border.
        /// </summary>
        private void InitPostiveValus()
        {
            DatabarCfRuleData cf = _ruleData as DatabarCfRuleData;
            if (cf != null && cf._barFillType == DatabarFillType.Gradient)
            {
                fillType.SelectedIndex = 1;
                previewControl.IsGradient = true;
            }
            else
            {
                fillType.SelectedIndex = 0;
                previewControl.IsGradient = false;
            }
            if (cf != null && cf._borderType == DatabarBorderType.Border)
            {
                borderOption.SelectedIndex = 1;
                // Enabled explicitly because setting SelectedIndex raises no SelectionChanged when
                // the index already has that value.
                borderColor.IsEnabled = true;
            }
            else
            {
                borderOption.SelectedIndex = 0;
                borderColor.IsEnabled = false;
            }
            if (cf != null)
            {
                directionCombo.SelectedIndex = (int)cf._direction;
            }
            else
            {
                directionCombo.SelectedIndex = 0;
            }
        }
        /// <summary>
        /// Sets the preview colors directly so it matches the pickers even when assigning a color
        /// raised no change event.
        /// </summary>
        private void InitColorPreviewControlValue()
        {
            previewControl.BarColor = fillColor.GetSelectedColor();
            previewControl.BorderColor = borderColor.GetSelectedColor();
        }
        private void direction_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The index is cast through byte into DatabarDirection. For example, index 2, the
            // right-to-left item, becomes the enum value 2.
            previewControl.BarDirection = (DatabarDirection)(byte)directionCombo.SelectedIndex;
        }

        private void borderOption_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Index 1 is the solid border item. The same flag drives the positive border picker,
            // the negative border buttons in _negativeSetting and the preview.
            bool showBorder = (borderOption.SelectedIndex == 1);
            borderColor.IsEnabled = showBorder;
            _negativeSetting.borderColorButton.IsEnabled = showBorder;
            _negativeSetting.usePositiveBorderColorButton.IsEnabled = showBorder;

            if (borderOption.SelectedIndex == 1)
            {
                previewControl.ShowBorder = true;
            }
            else
            {
                previewControl.ShowBorder = false;
            }
        }

        private void fillType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (fillType.SelectedIndex == 0)
            {
                previewControl.IsGradient = false;
            }
            else
            {
                previewControl.IsGradient = true;
            }
        }

        /// <summary>
        /// Selecting a type also resets the value box. Auto and lowest show a placeholder text and
        /// lock the box. Number and Percent reset it to 0, Percentile to 10, and Formula to empty,
        /// so a value typed for one type is discarded on switch.
        /// </summary>
        private void ComboMinTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The cast relies on every item being a CfValueTypeItem, as InitMinTypesCombo adds
            // them.
            var cfType = (comboMinTypes.SelectedItem as CfValueTypeItem).CfValueType;
            if (cfType == CfValueType.AutoMin || cfType == CfValueType.AutoMax)
            {
                textBoxMinValue.Text = ConditionalFormatting.GetString("NewDataBarRule_Automatic1");
                textBoxMinValue.IsEnabled = false;
            }
            else if (cfType == CfValueType.Min)
            {
                textBoxMinValue.Text = ConditionalFormatting.GetString("NewDataBarRule_LowestValue1");
                textBoxMinValue.IsEnabled = false;
            }
            else if (cfType == CfValueType.Number || cfType == CfValueType.Percent)
            {
                textBoxMinValue.IsEnabled = true;

                textBoxMinValue.Text = "0";
            }
            else if (cfType == CfValueType.Percentile)
            {
                textBoxMinValue.IsEnabled = true;

                textBoxMinValue.Text = "10";
            }
            else if (cfType == CfValueType.Formula)
            {
                textBoxMinValue.IsEnabled = true;

                textBoxMinValue.Text = "";
            }
        }

        /// <summary>
        /// Same as the min handler, but with max defaults: Number 0, Percent 100, Percentile 90.
        /// This pairs with the min defaults of 0, 0 and 10 to give a full range.
        /// </summary>
        private void ComboMaxTypes_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cfType = (comboMaxTypes.SelectedItem as CfValueTypeItem).CfValueType;
            if (cfType == CfValueType.AutoMin || cfType == CfValueType.AutoMax)
            {
                textBoxMaxValue.Text = ConditionalFormatting.GetString("NewDataBarRule_Automatic1");
                textBoxMaxValue.IsEnabled = false;
            }
            else if (cfType == CfValueType.Max)
            {
                textBoxMaxValue.Text = ConditionalFormatting.GetString("NewDataBarRule_HighestValue1");
                textBoxMaxValue.IsEnabled = false;
            }
            else if (cfType == CfValueType.Number)

            {
                textBoxMaxValue.IsEnabled = true;

                textBoxMaxValue.Text = "0";
            }
            else if (cfType == CfValueType.Percent)

            {
                textBoxMaxValue.IsEnabled = true;

                textBoxMaxValue.Text = "100";
            }
            else if (cfType == CfValueType.Percentile)

            {
                textBoxMaxValue.IsEnabled = true;

                textBoxMaxValue.Text = "90";
            }
            else if (cfType == CfValueType.Formula)
            {
                textBoxMaxValue.IsEnabled = true;

                textBoxMaxValue.Text = "";
            }
        }

        private void borderColor_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            previewControl.BorderColor = borderColor.GetSelectedColor();
        }

        private void ComboColor_SelectedColorChanged(object sender, RoutedEventArgs e)
        {
            previewControl.BarColor = fillColor.GetSelectedColor();
        }

        /// <summary>
        /// Hides this control's window while the modal negative and axis dialog is open, then shows
        /// it again. The dialog hosts the shared _negativeSetting instance, so edits made there are
        /// kept.
        /// </summary>
        private void axisSetting_Click(object sender, RoutedEventArgs e)
        {
            Window window = Window.GetWindow(this);
            window?.Hide();
            DesignerDialog dialog = new DesignerDialog(true);
            dialog.DialogControl = this._negativeSetting;
            dialog.Title = ConditionalFormatting.GetString("NewDataBarRule_NegativeValueAndAxisSettings");
            // The dialog is owned by the spreadsheet's window, since this control's own window is
            // hidden at this point.
            dialog.Owner = Window.GetWindow(_spreadSheet);
            ((IDialog)dialog).ShowDialog(double.NaN, double.NaN);
            window?.Show();
        }

        /// <summary>
        /// Builds a new DatabarCfRuleData from the current widget state rather than changing the
        /// rule passed to the constructor, and hands it back through the out parameter.
        /// </summary>
        internal override void ExecuteInternal(out ICfRuleData rule)
        {
            var cf = new DatabarCfRuleData();
            bool isGradient = fillType.SelectedIndex == 1 ? true : false;
            bool showBorder = borderOption.SelectedIndex == 1;
            DatabarDirection direction = (DatabarDirection)(byte)directionCombo.SelectedIndex;

            Color fillColorLocal = GetColor(fillColor.GetGCSelectedColor());
            Color borderColorLocal = GetColor(borderColor.GetGCSelectedColor());

            Color negativeFillColor = GetColor(_negativeSetting.fillColorDiaglog.GetGCSelectedColor());
            bool? negativeFillColorButton = _negativeSetting.fillColorButton.IsChecked;

            Color negativeBorderColor = GetColor(_negativeSetting.borderColorDiaglog.GetGCSelectedColor());
            bool? negativeBorderColorButton = _negativeSetting.borderColorButton.IsChecked;

            // Axis position priority is middle, then none, then Auto for anything else.
            DatabarAxisPosition axisPosition = DatabarAxisPosition.Auto;
            if (_negativeSetting.axisMid.IsChecked.Value)
            {
                axisPosition = DatabarAxisPosition.MiddleCell;
            }
            else if (_negativeSetting.axisNone.IsChecked.Value)
            {
                axisPosition = DatabarAxisPosition.None;
            }
            else
            {
                axisPosition = DatabarAxisPosition.Auto;
            }
            Color axisColor = GetColor(_negativeSetting.axisColorDiaglog.GetGCSelectedColor());

            // The raw text is passed with the active sheet, the references and the chosen type to
            // CfRuleData.CorrectValue, and its result is stored. Placeholder text for auto, lowest
            // and highest types goes through the same call.
            cf._minValue = CfRuleData.CorrectValue(_spreadSheet.ActiveSheet, _referens, textBoxMinValue.Text, (CfValueType)comboMinTypes.SelectedValue);
            cf._minValueType = (CfValueType)comboMinTypes.SelectedValue;
            cf._maxValue = CfRuleData.CorrectValue(_spreadSheet.ActiveSheet, _referens, textBoxMaxValue.Text, (CfValueType)comboMaxTypes.SelectedValue);
            cf._maxValueType = (CfValueType)comboMaxTypes.SelectedValue;

            cf._barColor = fillColorLocal;

            // An indeterminate (null) checkbox counts as unchecked, so cell values stay shown.
            cf._showValue = showBarOnlyChx.IsChecked.HasValue ? !(showBarOnlyChx.IsChecked.Value) : true;
            cf._barFillType = isGradient ? DatabarFillType.Gradient : DatabarFillType.Solid;
            cf._borderType = showBorder ? DatabarBorderType.Border : DatabarBorderType.None;
            cf._direction = direction;
            cf._borderColor = borderColorLocal;

            cf._negativeBorderColor = negativeBorderColor;
            cf._negativeFillColor = negativeFillColor;
            // Only an explicit true selects a custom negative color. False or null maps to
            // SameAsPositive, and the same rule applies to the border on the next line.
            cf._negativeColorType = (negativeFillColorButton.HasValue && negativeFillColorButton.Value) ? DatabarNegativeColorType.Color : DatabarNegativeColorType.SameAsPositive;
            cf._negativeBorderColorType = (negativeBorderColorButton.HasValue && negativeBorderColorButton.Value) ? DatabarNegativeColorType.Color : DatabarNegativeColorType.SameAsPositive;
            cf._axisPosition = axisPosition;
            cf._axisColor = axisColor;

            rule = cf;
        }
        /// <summary>
        /// The top-left cell of the references is the anchor row and column for checking each
        /// value. The min value is checked before the max value, and the first failure returns
        /// false. It shows the exception message and focuses the box at fault only when
        /// showMessageValid is true, so a bad min hides any max error until fixed.
        /// </summary>
        protected internal override bool ValidateValueInternal(bool showMessageValid)
        {
            Worksheet sheet = _spreadSheet.ActiveSheet;
            CfValueType minType = (CfValueType)comboMinTypes.SelectedValue;
            int row, column;
            ArrayHelper.FindTopLeft(_referens, out row, out column);
            try
            {
                SpreadsheetHelper.CheckValidFormula(sheet, textBoxMinValue.Text, row, column, minType, FormatConditionType.None, true);
            }
            catch (Exception ex)
            {
                if (showMessageValid)
                {
                    MessageBox.Show(ex.Message.ToString(), BaseRuleFormatControl.DESIGNER_CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
                    textBoxMinValue.Focus();
                }
                return false;
            }
            try
            {
                SpreadsheetHelper.CheckValidFormula(sheet, textBoxMaxValue.Text, row, column, (CfValueType)comboMaxTypes.SelectedValue, FormatConditionType.None, true);
            }
            catch (Exception ex)
            {
                if (showMessageValid)
                {
                    MessageBox.Show(ex.Message.ToString(), BaseRuleFormatControl.DESIGNER_CAPTION, MessageBoxButton.OK, MessageBoxImage.Error);
                    textBoxMaxValue.Focus();
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Turns a picker result into a spreadsheet Color. A WPF media Color is converted by
        /// ToGcColor, a spreadsheet Color passes through unchanged, and anything else, including
        /// null, gives Color.Empty.
        /// </summary>
        private Color GetColor(object color)
        {
            if (color is System.Windows.Media.Color)
            {
                var c = (System.Windows.Media.Color)color;
                return ToGcColor(c);
            }
            else if (color is Color)
            {
                var c = (Color)color;
                return c;
            }
            return Color.Empty;
        }
    }
}
