/*
 * Loads the settings of one mask cell type into the dialog's tabs and writes them back into the
 * same object. The constructor that takes a cell type sets the localized captions, keeps the
 * instance, fills the combo boxes with enum values, copies each property into its widget, and
 * wraps the field set for the mask format editor. ValidateValue reads every widget back into that
 * instance and returns true, and Value hands that same instance back. The combo box lists must be
 * filled before their SelectedItem is assigned, or no entry can match.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    /// <summary>
    /// Interaction logic for MaskCellTypeControl.xaml
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class MaskCellTypeControl : UserControl, ICellTypeValidateSupportControl
    {
        #region Fields

        /// <summary>
        /// Cell type being edited. Only the constructor that takes a cell type sets it; the loading
        /// methods read it and ValidateValue writes into it, so the dialog's edits land on the
        /// object passed in.
        /// </summary>
        private MaskCellType _maskCellType;

        #endregion

        #region Constructors
        /// <summary>
        /// Builds only the XAML tree. The field stays null and no widget is filled, so Value
        /// returns null here.
        /// </summary>
        public MaskCellTypeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order of these calls matters. InitializeComponent must create the named elements
        /// before anything touches them. The field must be set before the methods that read it.
        /// InitializeControlItemsSource must run before InitializeControlProperties so that the
        /// SelectedItem assignments find a matching list entry.
        /// </summary>
        public MaskCellTypeControl(MaskCellType maskCellType)
        {
            InitializeComponent();
            InitializeResources();
            this._maskCellType = maskCellType;
            InitializeControlItemsSource();
            InitializeControlProperties();
            // Runs last and only feeds maskFormatEditor, which no other widget depends on.
            InitializePropertyEditorValue();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each list holds the boxed values from Enum.GetValues. Selecting a boxed enum later
        /// matches by value equality. ValidateValue unboxes SelectedItem straight back to the same
        /// enum type, so each combo needs a selected entry of that type.
        /// </summary>
        private void InitializeControlItemsSource()
        {
            tabActionComboBox.ItemsSource = Enum.GetValues(typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.TabAction));
            editModeComboBox.ItemsSource = Enum.GetValues(typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditMode));
            highlightTextComboBox.ItemsSource = Enum.GetValues(typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.HighlightText));
        }

        /// <summary>
        /// Sets every caption from SR by resource key, so the XAML needs no literal text. Some keys
        /// are shared with other dialogs, and CellTypeDialog_Watermark_Null labels both the edit
        /// and the display watermark groups.
        /// </summary>
        private void InitializeResources()
        {
            generalTabItem.Header = SR.GetString("CellTypeDialog_General");
            recommendedValueGroupBox.Header = SR.GetString("CellTypeDialog_RecommendedValue");
            showRecommendedValueCheckBox.Content = SR.GetString("CellTypeDialog_ShowRecommendedValue");
            recommendedValueLabel.Content = SR.GetString("CellTypeDialog_RecommendedValue");
            gOtherGroupBox.Header = SR.GetString("CellTypeDialog_Other");
            exitOnLastCharCheckBox.Content = SR.GetString("CellTypeDialog_ExitOnLastChar");
            autoConvertCheckBox.Content = SR.GetString("CellTypeDialog_AutoConvert");
            isReadOnly.Content = SR.GetString("CellTypeDialog_IsReadOnly");
            useTextAsValueCheckBox.Content = SR.GetString("CellTypeDialog_Mask_General_UseTextAsValue");
            tabActionLabel.Content = SR.GetString("CellTypeDialog_DateTime_General_TabAction");
            editModeLabel.Content = SR.GetString("CellTypeDialog_EditMode");
            highlightTextLabel.Content = SR.GetString("CellTypeDialog_DateTime_General_HighlightText");
            appearanceTabItem.Header = SR.GetString("CellTypeDialog_Appearance");
            selectionGroupBox.Header = SR.GetString("CellTypeDialog_Selection");
            selectionOpacityLabel.Content = SR.GetString("CellTypeDialog_SelectionOpacity");
            displayGroupBox.Header = SR.GetString("CellTypeDialog_Display");
            promptCharLabel.Content = SR.GetString("CellTypeDialog_DateTime_Appearance_PromptChar");
            textTrimmingLabel.Content = SR.GetString("CellTypeDialog_TextTrimming");
            none.Content = SR.GetString("CellTypeDialog_TextTrimming_None");
            characterEllipsisRadio.Content = SR.GetString("CellTypeDialog_TextTrimming_CharacterEllipsis");
            wordEllipsisRadio.Content = SR.GetString("CellTypeDialog_TextTrimming_WordEllipsis");
            showLiteralsLabel.Content = SR.GetString("CellTypeDialog_DateTime_Appearance_ShowLiterals");
            alwaysShowLiteralsRadio.Content = SR.GetString("CellTypeDialog_ShowLiterals_Always");
            postDisplayLiteralsRadio.Content = SR.GetString("CellTypeDialog_ShowLiterals_PostDisplay");
            preDisplayLiteralsRadio.Content = SR.GetString("CellTypeDialog_ShowLiterals_PreDisplay");
            spinTabItem.Header = SR.GetString("CellTypeDialog_Spin");
            spinSettingGroupBox.Header = SR.GetString("CellTypeDialog_Spin_SpinSetting");
            allowSpinCheckBox.Content = SR.GetString("CellTypeDialog_AllowSpin");
            spinAllowWrapCheckBox.Content = SR.GetString("CellTypeDialog_Spin_SpinAllowWrap");
            spinnButtonVisibilityLabel.Content = SR.GetString("CellTypeDialog_Spin_SpinButtonVisibility");
            alwaysShowButtonRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_AlwaysShow");
            notShowButtonRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_NotShow");
            showInEditorButtonRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_ShowInEditor");
            spinValueGroupBox.Header = SR.GetString("CellTypeDialog_Spin_SpinValue");
            incrementLabel.Content = SR.GetString("CellTypeDialog_Spin_Increment");
            fieldsTabItem.Header = SR.GetString("CellTypeDialog_Fields");
            fieldsSettingGroupBox.Header = SR.GetString("CellTypeDialog_DateTime_Fields_FieldsSetting");
            DefaultActiveFieldIndexLabel.Content = SR.GetString("CellTypeDialog_DateTime_Fields_DefaultActiveFieldIndex");
            watermarkTabItem.Header = SR.GetString("CellTypeDialog_Watermark");
            editWatermarkGroupBox.Header = SR.GetString("CellTypeDialog_Watermark_EditWatermark");
            eNullLabel.Content = SR.GetString("CellTypeDialog_Watermark_Null");
            dispalyWatermarkGroupBox.Header = SR.GetString("CellTypeDialog_Watermark_DisplayWatermark");
            dNullLabel.Content = SR.GetString("CellTypeDialog_Watermark_Null");
            iMETabItem.Header = SR.GetString("CellTypeDialog_IME");
        }

        /// <summary>
        /// Binds the editor to MaskCellType.FieldSet through a PropertyEditorValue. A null field
        /// set is passed through as null. ValidateValue later compares the editor's Value with the
        /// cell's FieldSet to decide whether to write it back.
        /// </summary>
        private void InitializePropertyEditorValue()
        {
            PropertyEditorValue des = new PropertyEditorValue(new PropertyBinding(new NamedType(typeof(MaskCellType), "MaskCellType"), typeof(MaskFieldSet), "FieldSet"));
            if (_maskCellType.FieldSet == null)
            {
                des.Value = null;
            }
            else
            {
                des.Value = _maskCellType.FieldSet;
            }
            this.maskFormatEditor.PropertyValue = des;
        }

        /// <summary>
        /// Copies each cell type property into its widget. Enum-backed radio groups are handled by
        /// switches, and IME settings go into the nested imeUserControl.
        /// </summary>
        private void InitializeControlProperties()
        {
            this.showRecommendedValueCheckBox.IsChecked = this._maskCellType.ShowRecommendedValue;
            this.recommendedValueTextBox.Text = this._maskCellType.RecommendedValue;
            this.exitOnLastCharCheckBox.IsChecked = this._maskCellType.ExitOnLastChar;
            this.autoConvertCheckBox.IsChecked = this._maskCellType.AutoConvert;
            this.isReadOnly.IsChecked = this._maskCellType.IsReadOnly;
            this.useTextAsValueCheckBox.IsChecked = this._maskCellType.UseTextAsValue;

            this.tabActionComboBox.SelectedItem = this._maskCellType.TabAction;
            this.editModeComboBox.SelectedItem = this._maskCellType.EditMode;
            this.highlightTextComboBox.SelectedItem = this._maskCellType.HighlightText;
            // NaN stands for no opacity and becomes an empty numeric box (null). For example, 0.5
            // becomes 0.5m. ValidateValue maps null back to NaN.
            this.selectionOpacity.Value = double.IsNaN(this._maskCellType.SelectionOpacity) ? (decimal?)null : ((decimal)this._maskCellType.SelectionOpacity);
            // Shows the prompt character as a one-character string; ValidateValue reads back only
            // the first character.
            this.promptCharTextBox.Text = this._maskCellType.PromptChar.ToString();
            // A value with no matching case leaves every radio in the group unchecked.
            // ValidateValue then leaves that property unchanged, because none of its branches
            // fire.
            switch (this._maskCellType.TextTrimming)
            {
                case TextTrimming.None:
                    this.none.IsChecked = true;
                    break;
                case TextTrimming.CharacterEllipsis:
                    this.characterEllipsisRadio.IsChecked = true;
                    break;
                case TextTrimming.WordEllipsis:
                    this.wordEllipsisRadio.IsChecked = true;
                    break;
            }
            switch (this._maskCellType.ShowLiterals)
            {
                case GrapeCity.Wpf.SpreadSheet.CellType.Editors.ShowLiterals.Always:
                    this.alwaysShowLiteralsRadio.IsChecked = true;
                    break;
                case GrapeCity.Wpf.SpreadSheet.CellType.Editors.ShowLiterals.PostDisplay:
                    this.postDisplayLiteralsRadio.IsChecked = true;
                    break;
                case GrapeCity.Wpf.SpreadSheet.CellType.Editors.ShowLiterals.PreDisplay:
                    this.preDisplayLiteralsRadio.IsChecked = true;
                    break;
            }
            this.allowSpinCheckBox.IsChecked = this._maskCellType.AllowSpin;
            this.spinAllowWrapCheckBox.IsChecked = this._maskCellType.SpinAllowWrap;
            switch (this._maskCellType.SpinButtonVisibility)
            {
                case CellButtonVisibility.AlwaysShow:
                    this.alwaysShowButtonRadio.IsChecked = true;
                    break;
                case CellButtonVisibility.NotShow:
                    this.notShowButtonRadio.IsChecked = true;
                    break;
                case CellButtonVisibility.ShowInEditor:
                    this.showInEditorButtonRadio.IsChecked = true;
                    break;
            }
            // Both integer values are widened to decimal for the numeric editors. ValidateValue
            // casts them back to int.
            this.spinIncrement.Value = ((decimal)this._maskCellType.SpinIncrement);
            this.defaultActiveFieldIndex.Value = ((decimal)this._maskCellType.DefaultActiveFieldIndex);
            this.watermarkNullTextBox.Text = this._maskCellType.WatermarkNull;
            this.watermarkDisplayNullTextBox.Text = this._maskCellType.WatermarkDisplayNull;

            // A true or false flag maps onto one of two radio buttons, so exactly one is checked.
            if (this._maskCellType.IsInputMethodEnabled)
            {
                imeUserControl.InputMethodEnableButton.IsChecked = true;
            }
            else
            {
                imeUserControl.InputMehtodDisableButton.IsChecked = true;
            }
            if (this._maskCellType.IsInputMethodEnabled)
            {
                imeUserControl.InputMethodEnableButton.IsChecked = true;
            }
            else
            {
                imeUserControl.InputMehtodDisableButton.IsChecked = true;
            }
            // Maps each InputMethodState to its button. A value outside these three cases checks
            // no button.
            switch (_maskCellType.ImeState)
            {
                case InputMethodState.Off:
                    imeUserControl.ImeStateOffButton.IsChecked = true;
                    break;
                case InputMethodState.On:
                    imeUserControl.ImeStateOnButton.IsChecked = true;
                    break;
                case InputMethodState.DoNotCare:
                    imeUserControl.ImeStateDoNotCareButton.IsChecked = true;
                    break;
            }
            // Only the first name of the input scope is shown in the combo. A null scope or an
            // empty name list leaves the combo without a selection, and ValidateValue then keeps
            // the existing scope.
            if (_maskCellType.InputScope != null && _maskCellType.InputScope.Names.Count > 0)
            {
                imeUserControl.inputScopeCombo.SelectedItem = (_maskCellType.InputScope.Names[0] as InputScopeName).NameValue;
            }
            // Each list item's Name must parse as an ImeConversionModeValues member, or Enum.Parse
            // throws. An item is selected when the cell's mode contains its flag. For example, a
            // mode of Native|FullShape selects exactly the items named Native and FullShape. An
            // item whose flag value is zero would always be selected, because HasFlag(0) is true.
            for (int i = 0; i < imeUserControl.conversionModeList.Items.Count; i++)
            {
                var item = imeUserControl.conversionModeList.Items[i] as FlagEnumItem;
                var en = (ImeConversionModeValues)Enum.Parse(typeof(ImeConversionModeValues), item.Name);
                if (_maskCellType.ImeConversionMode.HasFlag(en))
                {
                    item.IsSelected = true;
                }
            }
            // None is zero, so HasFlag(None) is true for every mode. For that reason item 0 is
            // chosen only when the mode is exactly None, and the flag loop starts at 1 to skip it.
            if (_maskCellType.ImeSentenceMode == ImeSentenceModeValues.None)
            {
                (imeUserControl.sentenceModeList.Items[0] as FlagEnumItem).IsSelected = true;
            }
            else
            {
                for (int i = 1; i < imeUserControl.sentenceModeList.Items.Count; i++)
                {
                    var item = imeUserControl.sentenceModeList.Items[i] as FlagEnumItem;
                    var en = (ImeSentenceModeValues)Enum.Parse(typeof(ImeSentenceModeValues), item.Name);
                    if (_maskCellType.ImeSentenceMode.HasFlag(en))
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        #endregion

        #region ICellTypeValidateSupportControl

        /// <summary>
        /// Returns the instance held since construction. Its properties reflect the widgets only
        /// after ValidateValue has run.
        /// </summary>
        public object Value
        {
            get { return this._maskCellType; }
        }

        /// <summary>
        /// Writes every widget back into _maskCellType in place and returns true; there is no path
        /// that rejects the input. Values are written property by property, so a cast that throws
        /// part-way leaves the earlier properties already changed.
        /// </summary>
        public bool ValidateValue()
        {
            this._maskCellType.ShowRecommendedValue = this.showRecommendedValueCheckBox.IsChecked == true;
            this._maskCellType.RecommendedValue = this.recommendedValueTextBox.Text;
            this._maskCellType.ExitOnLastChar = this.exitOnLastCharCheckBox.IsChecked == true;
            this._maskCellType.IsReadOnly = this.isReadOnly.IsChecked == true;
            this._maskCellType.AutoConvert = this.autoConvertCheckBox.IsChecked == true;
            this._maskCellType.UseTextAsValue = this.useTextAsValueCheckBox.IsChecked == true;

            // Unboxes the selected items to their enum types. This requires a selection of the
            // matching type, which the lists filled from Enum.GetValues provide.
            this._maskCellType.TabAction = (GrapeCity.Wpf.SpreadSheet.CellType.Editors.TabAction)this.tabActionComboBox.SelectedItem;
            this._maskCellType.EditMode = (GrapeCity.Wpf.SpreadSheet.CellType.Editors.EditMode)this.editModeComboBox.SelectedItem;
            this._maskCellType.HighlightText = (GrapeCity.Wpf.SpreadSheet.CellType.Editors.HighlightText)this.highlightTextComboBox.SelectedItem;
            // Reverses the load mapping: an empty box becomes NaN, and 0.25m becomes 0.25.
            this._maskCellType.SelectionOpacity = this.selectionOpacity.Value == null ? double.NaN : (double)this.selectionOpacity.Value;
            // Only the first character is kept, so typing "ab" stores 'a'. An empty box sends null
            // through SetValue for PromptChar instead of assigning a character.
            if (!String.IsNullOrEmpty(this.promptCharTextBox.Text))
            {
                this._maskCellType.PromptChar = this.promptCharTextBox.Text[0];
            }
            else
            {
                this._maskCellType.SetValue("PromptChar", null);
            }
            // If no radio in the group is checked, TextTrimming keeps its previous value. The
            // ShowLiterals, SpinButtonVisibility and ImeState chains below behave the same way.
            if (this.none.IsChecked == true)
            {
                this._maskCellType.TextTrimming = TextTrimming.None;
            }
            else if (this.characterEllipsisRadio.IsChecked == true)
            {
                this._maskCellType.TextTrimming = TextTrimming.CharacterEllipsis;
            }
            else if (this.wordEllipsisRadio.IsChecked == true)
            {
                this._maskCellType.TextTrimming = TextTrimming.WordEllipsis;
            }
            if (this.alwaysShowLiteralsRadio.IsChecked == true)
            {
                this._maskCellType.ShowLiterals = GrapeCity.Wpf.SpreadSheet.CellType.Editors.ShowLiterals.Always;
            }
            else if (this.postDisplayLiteralsRadio.IsChecked == true)
            {
                this._maskCellType.ShowLiterals = GrapeCity.Wpf.SpreadSheet.CellType.Editors.ShowLiterals.PostDisplay;
            }
            else if (this.preDisplayLiteralsRadio.IsChecked == true)
            {
                this._maskCellType.ShowLiterals = GrapeCity.Wpf.SpreadSheet.CellType.Editors.ShowLiterals.PreDisplay;
            }
            this._maskCellType.AllowSpin = this.allowSpinCheckBox.IsChecked == true;
            this._maskCellType.SpinAllowWrap = this.spinAllowWrapCheckBox.IsChecked == true;
            if (this.alwaysShowButtonRadio.IsChecked == true)
            {
                this._maskCellType.SpinButtonVisibility = CellButtonVisibility.AlwaysShow;
            }
            else if (this.notShowButtonRadio.IsChecked == true)
            {
                this._maskCellType.SpinButtonVisibility = CellButtonVisibility.NotShow;
            }
            else if (this.showInEditorButtonRadio.IsChecked == true)
            {
                this._maskCellType.SpinButtonVisibility = CellButtonVisibility.ShowInEditor;
            }
            // An empty numeric box stores 0. The explicit decimal-to-int cast truncates toward
            // zero, so 2.7 becomes 2.
            this._maskCellType.SpinIncrement = this.spinIncrement.Value == null ? 0 : (int)this.spinIncrement.Value;
            this._maskCellType.DefaultActiveFieldIndex = this.defaultActiveFieldIndex.Value == null ? 0 : (int)this.defaultActiveFieldIndex.Value;
            // FieldSet is assigned only when object.Equals says the editor's value differs. The
            // as-cast turns anything that is not a MaskFieldSet into null.
            if (!object.Equals(this._maskCellType.FieldSet, maskFormatEditor.PropertyValue.Value))
            {
                this._maskCellType.FieldSet = maskFormatEditor.PropertyValue.Value as MaskFieldSet;
            }
            this._maskCellType.WatermarkNull = this.watermarkNullTextBox.Text;
            this._maskCellType.WatermarkDisplayNull = this.watermarkDisplayNullTextBox.Text;

            // IsInputMethodEnabled follows the enable button alone; the disable button's state is
            // not read.
            this._maskCellType.IsInputMethodEnabled = imeUserControl.InputMethodEnableButton.IsChecked == true;
            if (imeUserControl.ImeStateDoNotCareButton.IsChecked == true)
            {
                _maskCellType.ImeState = InputMethodState.DoNotCare;
            }
            else if (imeUserControl.ImeStateOnButton.IsChecked == true)
            {
                _maskCellType.ImeState = InputMethodState.On;
            }
            else if (imeUserControl.ImeStateOffButton.IsChecked == true)
            {
                _maskCellType.ImeState = InputMethodState.Off;
            }
            // A selection of -1 means nothing is chosen, and the existing InputScope stays as it
            // is. Otherwise the scope is replaced by a new one holding just the selected name,
            // which mirrors the load side reading only Names[0].
            if (imeUserControl.inputScopeCombo.SelectedIndex != -1)
            {
                var inputScope = new InputScope();
                inputScope.Names.Add(new InputScopeName((InputScopeNameValue)imeUserControl.inputScopeCombo.SelectedItem));
                this._maskCellType.InputScope = inputScope;
            }
            // Resets the mode to zero and then ORs in the flag of each selected item. For example,
            // selecting the Native and FullShape items yields Native|FullShape. Without the reset,
            // flags from the old value would survive after being deselected.
            this._maskCellType.ImeConversionMode = default(ImeConversionModeValues);
            for (int i = 0; i < imeUserControl.conversionModeList.Items.Count; i++)
            {
                var item = imeUserControl.conversionModeList.Items[i] as FlagEnumItem;
                if (item.IsSelected)
                {
                    this._maskCellType.ImeConversionMode |= (ImeConversionModeValues)Enum.Parse(typeof(ImeConversionModeValues), item.Name);
                }
            }
            // Starts from None and ORs in each selected flag. Selecting an item that parses to a
            // zero flag adds nothing, so choosing only that item leaves the mode None.
            this._maskCellType.ImeSentenceMode = ImeSentenceModeValues.None;
            for (int i = 0; i < imeUserControl.sentenceModeList.Items.Count; i++)
            {
                var item = imeUserControl.sentenceModeList.Items[i] as FlagEnumItem;
                if (item.IsSelected)
                {
                    this._maskCellType.ImeSentenceMode |= (ImeSentenceModeValues)Enum.Parse(typeof(ImeSentenceModeValues), item.Name);
                }
            }
            return true;
        }

        #endregion
    }
}
