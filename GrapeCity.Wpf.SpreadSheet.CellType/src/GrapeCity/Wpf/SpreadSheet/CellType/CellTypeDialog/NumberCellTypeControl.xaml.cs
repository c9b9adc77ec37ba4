/*
 * Edits a NumberCellType through a tabbed WPF form. The constructor that takes a cell localizes
 * every caption, fills the two enum combo boxes, keeps the cell, and then copies its properties
 * into the controls: first the two field-set editors, then everything else. ValidateValue goes the
 * other way. It rejects an inconsistent explicit number range with a message box; otherwise it
 * writes each control back onto that same cell instance, which Value then returns. The cell is
 * edited in place, and nothing is written to it when ValidateValue returns false. The "no limit"
 * check boxes map to the decimal.MaxValue and decimal.MinValue sentinels stored in the cell.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    /// <summary>
    /// Interaction logic for NumberCellTypeControl.xaml
    /// </summary>
    [System.ComponentModel.DesignTimeVisible(false)]
    internal partial class NumberCellTypeControl : UserControl, ICellTypeValidateSupportControl
    {
        /// <summary>
        /// Only builds the XAML tree: _cell stays null, captions keep their XAML text and the combo
        /// boxes have no items, so ValidateValue and the Initial methods depend on the other
        /// constructor.
        /// </summary>
        public NumberCellTypeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The cell being edited, shared by the Initial methods, ValidateValue and Value; it is the
        /// caller's own instance, not a copy.
        /// </summary>
        NumberCellType _cell;
        public NumberCellTypeControl(NumberCellType cell)
        {
            InitializeComponent();
            SetLanguageText();
            // The combo boxes need their items before InitialNumberControlValue sets SelectedItem,
            // so that the cell's enum values can be matched to an item.
            InitI();
            // Assigned before the Initial calls below, which all dereference it.
            _cell = cell;

            InitialFieldSetValue();
            InitialDisplayFieldSetValue();
            InitialNumberControlValue();
        }

        private void InitI()
        {
            // The items are the boxed enum values themselves, so SelectedItem can later be cast
            // straight back to ValueSignControl and EditMode.
            this.valueSignComboBox.ItemsSource = Enum.GetValues(typeof(ValueSignControl));
            this.editModeComboBox.ItemsSource = Enum.GetValues(typeof(EditMode));
        }

        /// <summary>
        /// Looks up each caption in the SR string table by key; the drop-down and spin radio groups
        /// share the same three visibility keys, and the edit and display watermark groups share
        /// the null and zero keys.
        /// </summary>
        private void SetLanguageText()
        {
            generalTab.Header = SR.GetString("CellTypeDialog_General");

            numberRangeGroup.Header = SR.GetString("CellTypeDialog_Number_NumberRange");
            maxValueLabel.Content = SR.GetString("CellTypeDialog_General_MaxValue");
            minValueLabel.Content = SR.GetString("CellTypeDialog_General_MinValue");
            maxValueCheckBox.Content = SR.GetString("CellTypeDialog_Number_DecimalMaxValue");
            minValueCheckBox.Content = SR.GetString("CellTypeDialog_Number_DecimalMinValue");

            recommendedValueGroup.Header = SR.GetString("CellTypeDialog_RecommendedValue");
            showRecommendedValueCheckBox.Content = SR.GetString("CellTypeDialog_ShowRecommendedValue");
            recommendedValueLabel.Content = SR.GetString("CellTypeDialog_RecommendedValue");

            dropDownGroup.Header = SR.GetString("CellTypeDialog_DropDown");
            allowDropDownOpenCheckBox.Content = SR.GetString("CellTypeDialog_AllowDropDownOpen");
            autoOpenDropDownCheckBox.Content = SR.GetString("CellTypeDialog_AutoOpenDropDown");
            dropDownButtonVisibilityLabel.Content = SR.GetString("CellTypeDialog_DropDownButtonVisibility");

            dpButton_AlwaysShow.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_AlwaysShow");
            dropDownNotShowButton.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_NotShow");
            dpButton_ShowInEditor.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_ShowInEditor");

            otherGroup.Header = SR.GetString("CellTypeDialog_Other");
            allowDeleteToNullCheckBox.Content = SR.GetString("CellTypeDialog_Number_AllowDeleteToNull");
            isReadOnly.Content = SR.GetString("CellTypeDialog_IsReadOnly");
            valueSignLabel.Content = SR.GetString("CellTypeDialog_Number_ValueSign");
            editModeLabel.Content = SR.GetString("CellTypeDialog_EditMode");

            appearanceTab.Header = SR.GetString("CellTypeDialog_Appearance");
            selectionGroup.Header = SR.GetString("CellTypeDialog_Selection");
            selectionBrushLabel.Content = SR.GetString("CellTypeDialog_SelectionBrush");
            selectionOpacityLabel.Content = SR.GetString("CellTypeDialog_SelectionOpacity");

            displayGroup.Header = SR.GetString("CellTypeDialog_Display");
            negativeForegroundLabel.Content = SR.GetString("CellTypeDialog_Number_NegativeForeground");
            textTrimmingLabel.Content = SR.GetString("CellTypeDialog_TextTrimming");
            textTrimmingNoneButton.Content = SR.GetString("CellTypeDialog_TextTrimming_None");
            tTrimming_CharacterEllipsis.Content = SR.GetString("CellTypeDialog_TextTrimming_CharacterEllipsis");
            tTrimming_WordEllipsis.Content = SR.GetString("CellTypeDialog_TextTrimming_WordEllipsis");

            spinTab.Header = SR.GetString("CellTypeDialog_Spin");
            spinSettingGroup.Header = SR.GetString("CellTypeDialog_Spin_SpinSetting");
            allowSpinCheckBox.Content = SR.GetString("CellTypeDialog_AllowSpin");
            spinAllowWrapCheckBox.Content = SR.GetString("CellTypeDialog_Spin_SpinAllowWrap");
            spBtVisibilityLabel.Content = SR.GetString("CellTypeDialog_Spin_SpinButtonVisibility");
            spButton_AlwaysShow.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_AlwaysShow");
            spinNotShowButton.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_NotShow");
            spButton_ShowInEditor.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_ShowInEditor");
            spinModeLabel.Content = SR.GetString("CellTypeDialog_SpinMode");
            spinModeFieldButton.Content = SR.GetString("CellTypeDialog_NumberSpinMode_Field");
            spinModeValueButton.Content = SR.GetString("CellTypeDialog_NumberSpinMode_Value");
            spinModeDigitsButton.Content = SR.GetString("CellTypeDialog_NumberSpinMode_Digits");
            spinValueGroup.Header = SR.GetString("CellTypeDialog_Spin_SpinValue");
            spinIncrementLabel.Content = SR.GetString("CellTypeDialog_Spin_Increment");
            spinIncrementValueLabel.Content = SR.GetString("CellTypeDialog_Spin_IncrementValue");

            fieldsTab.Header = SR.GetString("CellTypeDialog_Fields");
            displayFieldsTab.Header = SR.GetString("CellTypeDialog_DisplayFields");
            watermarkTab.Header = SR.GetString("CellTypeDialog_Watermark");
            editWatermarkGroup.Header = SR.GetString("CellTypeDialog_Watermark_EditWatermark");
            watermarkNullLabel.Content = SR.GetString("CellTypeDialog_Watermark_Null");
            watermarkNullForegroundLabel.Content = SR.GetString("CellTypeDialog_Watermark_NullForeground");
            watermarkZeroLabel.Content = SR.GetString("CellTypeDialog_Number_Zero");
            watermarkZeroForegroundLabel.Content = SR.GetString("CellTypeDialog_Number_ZeroForeground");
            displayWatermarkGroup.Header = SR.GetString("CellTypeDialog_Watermark_DisplayWatermark");
            watermarkDisplayNullLabel.Content = SR.GetString("CellTypeDialog_Watermark_Null");
            watermarkDisplayNullForegroundLabel.Content = SR.GetString("CellTypeDialog_Watermark_NullForeground");
            watermarkDisplayZeroLabel.Content = SR.GetString("CellTypeDialog_Number_Zero");
            watermarkDisplayZeroForegroundLabel.Content = SR.GetString("CellTypeDialog_Number_ZeroForeground");
        }

        private void InitialFieldSetValue()
        {
            // Wraps a binding that names the FieldSet property of NumberCellType as a
            // NumberFieldSet; Value carries the cell's current FieldSet, null included.
            PropertyEditorValue fieldSetValue = new PropertyEditorValue(new PropertyBinding(
                new NamedType(typeof(NumberCellType), "NumberCellType"),
                typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberFieldSet), "FieldSet"));
            if (_cell.FieldSet == null)
            {
                fieldSetValue.Value = null;
            }
            else
            {
                fieldSetValue.Value = _cell.FieldSet;
            }
            // The editor works on this PropertyEditorValue; ValidateValue later calls
            // ApplySettings and reads the field set back out of PropertyValue.Value.
            this.numberFormatEditor.PropertyValue = fieldSetValue;
        }

        private void InitialDisplayFieldSetValue()
        {
            PropertyEditorValue displayFieldSetValue = new PropertyEditorValue(new PropertyBinding(
                new NamedType(typeof(NumberCellType), "NumberCellType"),
                typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayFieldSet), "DisplayFieldSet"));
            if (_cell.DisplayFieldSet == null)
            {
                displayFieldSetValue.Value = null;
            }
            else
            {
                displayFieldSetValue.Value = _cell.DisplayFieldSet;
            }
            this.numberDisplayFormatEditor.PropertyValue = displayFieldSetValue;
        }

        private void InitialNumberControlValue()
        {
            // decimal.MaxValue is the "no upper limit" sentinel: the box is checked and the number
            // shows 0 instead of the huge sentinel. For example, MaxValue 100 leaves the box
            // unchecked and shows 100.
            if (_cell.MaxValue == decimal.MaxValue)
            {
                this.maxValueCheckBox.IsChecked = true;
                this.maxValueNumber.Value = 0;
            }
            else
            {
                this.maxValueCheckBox.IsChecked = false;
                this.maxValueNumber.Value = _cell.MaxValue;
            }
            // Mirrors the maximum: decimal.MinValue means "no lower limit", shown as a checked box
            // and 0.
            if (_cell.MinValue == decimal.MinValue)
            {
                this.minValueCheckBox.IsChecked = true;
                this.minValueNumber.Value = 0;
            }
            else
            {
                this.minValueCheckBox.IsChecked = false;
                this.minValueNumber.Value = _cell.MinValue;
            }
            showRecommendedValueCheckBox.IsChecked = _cell.ShowRecommendedValue;
            recommendedValue.Value = _cell.RecommendedValue;

            allowDropDownOpenCheckBox.IsChecked = _cell.AllowDropDownOpen;
            autoOpenDropDownCheckBox.IsChecked = _cell.AutoOpenDropDown;
            // Each enum switch checks exactly one radio button; a value outside the listed cases
            // leaves the group as the XAML set it.
            switch (_cell.DropDownButtonVisibility)
            {
                case CellButtonVisibility.AlwaysShow:
                    this.dpButton_AlwaysShow.IsChecked = true;
                    break;
                case CellButtonVisibility.NotShow:
                    this.dropDownNotShowButton.IsChecked = true;
                    break;
                case CellButtonVisibility.ShowInEditor:
                    this.dpButton_ShowInEditor.IsChecked = true;
                    break;
            }

            this.allowDeleteToNullCheckBox.IsChecked = _cell.AllowDeleteToNull;
            this.isReadOnly.IsChecked = _cell.IsReadOnly;

            // Works because InitI filled ItemsSource with the enum values, and boxed enum values
            // compare equal by value.
            this.valueSignComboBox.SelectedItem = _cell.ValueSign;
            this.editModeComboBox.SelectedItem = _cell.EditMode;


            // NaN in SelectionOpacity stands for "not set" and appears as an empty box;
            // ValidateValue maps an empty box back to NaN. For example, 0.5 shows as 0.5.
            this.selectionOpacity.Value = double.IsNaN(_cell.SelectionOpacity) ? (decimal?)null : (decimal)_cell.SelectionOpacity;
            switch (_cell.TextTrimming)
            {
                case System.Windows.TextTrimming.None:
                    textTrimmingNoneButton.IsChecked = true;
                    break;
                case System.Windows.TextTrimming.CharacterEllipsis:
                    tTrimming_CharacterEllipsis.IsChecked = true;
                    break;
                case System.Windows.TextTrimming.WordEllipsis:
                    tTrimming_WordEllipsis.IsChecked = true;
                    break;
            }
            this.allowSpinCheckBox.IsChecked = _cell.AllowSpin;
            this.spinAllowWrapCheckBox.IsChecked = _cell.SpinAllowWrap;
            switch (_cell.SpinButtonVisibility)
            {
                case CellButtonVisibility.AlwaysShow:
                    this.spButton_AlwaysShow.IsChecked = true;
                    break;
                case CellButtonVisibility.NotShow:
                    this.spinNotShowButton.IsChecked = true;
                    break;
                case CellButtonVisibility.ShowInEditor:
                    this.spButton_ShowInEditor.IsChecked = true;
                    break;
            }
            switch (_cell.SpinMode)
            {
                case NumberSpinMode.Field:
                    spinModeFieldButton.IsChecked = true;
                    break;
                case NumberSpinMode.Value:
                    spinModeValueButton.IsChecked = true;
                    break;
                case NumberSpinMode.Digits:
                    spinModeDigitsButton.IsChecked = true;
                    break;
            }
            // The spin numbers are shown as they are; ValidateValue maps an empty box back to 0.
            this.spinIncrement.Value = _cell.SpinIncrement;
            this.spinIncrementValue.Value = _cell.SpinIncrementValue;

            // A null watermark shows as an empty text box; ValidateValue stores empty text back as
            // null, so unset watermarks round-trip as null.
            this.watermarkNullTextBox.Text = _cell.WatermarkNull;
            this.watermarkZeroTextBox.Text = _cell.WatermarkZero;
            this.watermarkDisplayNullTextBox.Text = _cell.WatermarkDisplayNull;
            this.watermarkDisplayZeroTextBox.Text = _cell.WatermarkDisplayZero;
        }

        /// <summary>
        /// Returns the same instance given to the constructor; it reflects dialog edits only after
        /// ValidateValue has returned true.
        /// </summary>
        public object Value
        {
            get
            {
                return _cell;
            }
        }

        /// <summary>
        /// Validates the range and then commits every control onto _cell. The early false return
        /// happens before any assignment, so a rejected dialog leaves the cell as it was.
        /// </summary>
        public bool ValidateValue()
        {
            // The range is checked only when both limits are explicit. It fails if either box is
            // empty or max is below min: max 5, min 10 fails, while max 10, min 10 passes. An
            // indeterminate (null) IsChecked does not equal false, so it skips this check, yet
            // below it is treated as unchecked.
            if (maxValueCheckBox.IsChecked == false && minValueCheckBox.IsChecked == false
                && (maxValueNumber.Value == null || minValueNumber.Value == null || maxValueNumber.Value < minValueNumber.Value))
            {
                MessageBox.Show(SR.GetString("CellTypeDialog_Number_Message_MinValue"), SR.GetString("SpreadMessageBox_Caption"),
                    MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }

            // Checked writes the sentinel back, so a "no limit" setting survives a round trip
            // unchanged.
            if (maxValueCheckBox.IsChecked == true)
            {
                _cell.MaxValue = decimal.MaxValue;
            }
            else
            {
                // An empty box stores 0. This is reachable only when the minimum is "no limit" or
                // indeterminate, since the check above rejects empty boxes when both limits are
                // explicit.
                _cell.MaxValue = maxValueNumber.Value == null ? 0 : maxValueNumber.Value.Value;
            }
            if (minValueCheckBox.IsChecked == true)
            {
                _cell.MinValue = decimal.MinValue;
            }
            else
            {
                _cell.MinValue = minValueNumber.Value == null ? 0 : minValueNumber.Value.Value;
            }
            // Comparing with true turns the nullable IsChecked into a bool, so an indeterminate
            // check box counts as false; the same pattern is used for every flag below.
            _cell.ShowRecommendedValue = showRecommendedValueCheckBox.IsChecked == true;
            _cell.RecommendedValue = recommendedValue.Value == null ? 0 : recommendedValue.Value.Value;

            _cell.AllowDropDownOpen = allowDropDownOpenCheckBox.IsChecked == true;
            _cell.AutoOpenDropDown = autoOpenDropDownCheckBox.IsChecked == true;
            // The first checked radio button wins; if none is checked, DropDownButtonVisibility
            // keeps its previous value. The text-trimming, spin-visibility and spin-mode chains
            // below behave the same way.
            if (dpButton_AlwaysShow.IsChecked == true)
            {
                _cell.DropDownButtonVisibility = CellButtonVisibility.AlwaysShow;
            }
            else if (dropDownNotShowButton.IsChecked == true)
            {
                _cell.DropDownButtonVisibility = CellButtonVisibility.NotShow;
            }
            else if (dpButton_ShowInEditor.IsChecked == true)
            {
                _cell.DropDownButtonVisibility = CellButtonVisibility.ShowInEditor;
            }

            _cell.AllowDeleteToNull = allowDeleteToNullCheckBox.IsChecked == true;
            _cell.IsReadOnly = isReadOnly.IsChecked == true;

            // Unboxes the selected item. This requires a selection: a null SelectedItem cannot be
            // unboxed to an enum and throws.
            _cell.ValueSign = (ValueSignControl)this.valueSignComboBox.SelectedItem;
            _cell.EditMode = (EditMode)this.editModeComboBox.SelectedItem;

            // Reverses the mapping from loading: an empty box becomes NaN, and any other value is
            // converted from decimal to double.
            _cell.SelectionOpacity = selectionOpacity.Value == null ? double.NaN : (double)selectionOpacity.Value.Value;
            if (textTrimmingNoneButton.IsChecked == true)
            {
                _cell.TextTrimming = System.Windows.TextTrimming.None;
            }
            else if (tTrimming_CharacterEllipsis.IsChecked == true)
            {
                _cell.TextTrimming = System.Windows.TextTrimming.CharacterEllipsis;
            }
            else if (tTrimming_WordEllipsis.IsChecked == true)
            {
                _cell.TextTrimming = System.Windows.TextTrimming.WordEllipsis;
            }
            _cell.AllowSpin = allowSpinCheckBox.IsChecked == true;
            _cell.SpinAllowWrap = spinAllowWrapCheckBox.IsChecked == true;
            if (spButton_AlwaysShow.IsChecked == true)
            {
                _cell.SpinButtonVisibility = CellButtonVisibility.AlwaysShow;
            }
            else if (spinNotShowButton.IsChecked == true)
            {
                _cell.SpinButtonVisibility = CellButtonVisibility.NotShow;
            }
            else if (spButton_ShowInEditor.IsChecked == true)
            {
                _cell.SpinButtonVisibility = CellButtonVisibility.ShowInEditor;
            }
            if (spinModeFieldButton.IsChecked == true)
            {
                _cell.SpinMode = NumberSpinMode.Field;
            }
            else if (spinModeValueButton.IsChecked == true)
            {
                _cell.SpinMode = NumberSpinMode.Value;
            }
            else if (spinModeDigitsButton.IsChecked == true)
            {
                _cell.SpinMode = NumberSpinMode.Digits;
            }
            // The explicit decimal-to-int conversion truncates toward zero, so 2.7 is stored as 2;
            // an empty box stores 0.
            _cell.SpinIncrement = spinIncrement.Value == null ? 0 : (int)spinIncrement.Value.Value;
            _cell.SpinIncrementValue = spinIncrementValue.Value == null ? 0 : spinIncrementValue.Value.Value;

            // Each editor's ApplySettings is called before its PropertyValue.Value is read. The
            // "as" cast stores null when that value is null or is not a NumberFieldSet.
            this.numberFormatEditor.ApplySettings();
            _cell.FieldSet = this.numberFormatEditor.PropertyValue.Value as GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberFieldSet;
            this.numberDisplayFormatEditor.ApplySettings();
            // Same sequence for the display format; a value that is not a NumberDisplayFieldSet is
            // stored as null.
            _cell.DisplayFieldSet = this.numberDisplayFormatEditor.PropertyValue.Value as GrapeCity.Wpf.SpreadSheet.CellType.Editors.NumberDisplayFieldSet;

            // Empty text and null are both stored as null, matching how the load step shows null
            // as empty text.
            _cell.WatermarkNull = string.IsNullOrEmpty(watermarkNullTextBox.Text) ? null : watermarkNullTextBox.Text;
            _cell.WatermarkZero = string.IsNullOrEmpty(watermarkZeroTextBox.Text) ? null : watermarkZeroTextBox.Text;
            _cell.WatermarkDisplayNull = string.IsNullOrEmpty(watermarkDisplayNullTextBox.Text) ? null : watermarkDisplayNullTextBox.Text;
            _cell.WatermarkDisplayZero = string.IsNullOrEmpty(watermarkDisplayZeroTextBox.Text) ? null : watermarkDisplayZeroTextBox.Text;

            // Reached only after every property has been written, so true tells the caller that
            // Value now holds the dialog's settings.
            return true;
        }
    }
}
