/*
 * Provides a dialog page that edits a DateTimeCellType across General, Appearance, Spin, Fields,
 * Watermark and IME tabs. The typed constructor fills the captions, loads enum choices into the
 * combo boxes, stores the cell type in _this, builds the two field-set editors and then copies
 * every property into the controls. ValidateValue later checks the date range, then writes the
 * control state back onto that same _this instance, which Value returns. Loading must follow
 * InitComonents because the combo selections are matched against the enum items it supplies. The
 * blackout-dates button is the only step that works on the cell type outside ValidateValue.
 */
using System;
using System.Linq;
using System.Windows;
using System.ComponentModel;

using GrapeCity.Wpf.SpreadSheet.CellType.Editors;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
  /// <summary>
  /// Interaction logic for DateTimeCellTypeControl.xaml
  /// </summary>
  [DesignTimeVisible(false)]
  partial class DateTimeCellTypeControl : ICellTypeValidateSupportControl
  {
    #region Constructor

    /// <summary>
    /// Builds only the XAML tree. _this stays null, so Value returns null and the Init methods,
    /// which all read _this, are not run.
    /// </summary>
    public DateTimeCellTypeControl()
    {
      InitializeComponent();
    }

    public DateTimeCellTypeControl(DateTimeCellType type)
    {
      InitializeComponent();

      InitText();
      InitComonents();
      _this = type;

      InitDateFormatEditor();
      InitDateDisplayFormatEditor();

      InitValue();
    }

    /// <summary>
    /// Fills each combo box with the full value list of its enum. InitValue then selects the
    /// current boxed enum value from these items, and ValidateValue casts SelectedItem back to the
    /// same enum.
    /// </summary>
    private void InitComonents()
    {
      tabActionComboBox.ItemsSource = Enum.GetValues(typeof(TabAction));
      firstDayOfWeekComboBox.ItemsSource = Enum.GetValues(typeof(Editors.DayOfWeek));

      editModeComboBox.ItemsSource = Enum.GetValues(typeof(EditMode));
      highlightTextComboBox.ItemsSource = Enum.GetValues(typeof(HighlightText));

      fieldsEditModeComboBox.ItemsSource = Enum.GetValues(typeof(FieldsEditMode));
    }

    /// <summary>
    /// Wraps the FieldSet property of DateTimeCellType, typed as DateFieldSet, in a
    /// PropertyEditorValue for dateFormatEditor. A null FieldSet is passed on as null.
    /// ValidateValue reads the edited value back from this same PropertyValue object.
    /// </summary>
    private void InitDateFormatEditor()
    {
      PropertyEditorValue info = new PropertyEditorValue(new PropertyBinding(new NamedType(typeof(DateTimeCellType), "DateTimeCellType"), typeof(DateFieldSet), "FieldSet"));
      if (_this.FieldSet == null)
      {
        info.Value = null;
      }
      else
      {
        info.Value = _this.FieldSet;
      }
      this.dateFormatEditor.PropertyValue = info;
    }

    /// <summary>
    /// Same pattern as InitDateFormatEditor, but for DisplayFieldSet with type DateDisplayFieldSet,
    /// bound to dateDisplayFormatEditor.
    /// </summary>
    private void InitDateDisplayFormatEditor()
    {
      PropertyEditorValue info = new PropertyEditorValue(new PropertyBinding(new NamedType(typeof(DateTimeCellType), "DateTimeCellType"), typeof(DateDisplayFieldSet), "DisplayFieldSet"));
      if (_this.DisplayFieldSet == null)
      {
        info.Value = null;
      }
      else
      {
        info.Value = _this.DisplayFieldSet;
      }
      this.dateDisplayFormatEditor.PropertyValue = info;
    }

    #endregion

    #region Init Strings

    /// <summary>
    /// Sets every tab header, group box header, label and radio caption from SR resource keys. Some
    /// keys are shared, such as CellTypeDialog_Other and the CellButtonVisibility captions, so the
    /// drop-down and spin radio groups show the same wording.
    /// </summary>
    private void InitText()
    {
      #region BEGIN_Tab_General
      generalTabItem.Header = SR.GetString("CellTypeDialog_General");
      dateRangeGroupBox.Header = SR.GetString("CellTypeDialog_DateTime_General_DateRange");
      maxValueLabel.Content = SR.GetString("CellTypeDialog_General_MaxValue");
      minValueLabel.Content = SR.GetString("CellTypeDialog_General_MinValue");
      recommendedValueGroupBox.Header = SR.GetString("CellTypeDialog_RecommendedValue");
      showRecommendedValueCheckBox.Content = SR.GetString("CellTypeDialog_DateTime_General_showRecommendedValue");
      recommendedValueLabel.Content = SR.GetString("CellTypeDialog_RecommendedValue");
      dropDownGroupBox.Header = SR.GetString("CellTypeDialog_DropDown");
      allowDropDownOpenCheckBox.Content = SR.GetString("CellTypeDialog_AllowDropDownOpen");
      autoOpenDropDownCheckBox.Content = SR.GetString("CellTypeDialog_AutoOpenDropDown");
      dropDownButtonVisibilityLabel.Content = SR.GetString("CellTypeDialog_DropDownButtonVisibility");
      dropDownAlwaysShowRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_AlwaysShow");
      dropDownNotShowRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_NotShow");
      dropDownShowInEditorRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_ShowInEditor");
      gOtherGroupBox.Header = SR.GetString("CellTypeDialog_Other");
      exitOnLastCharCheckBox.Content = SR.GetString("CellTypeDialog_ExitOnLastChar");
      isReadOnly.Content = SR.GetString("CellTypeDialog_IsReadOnly");
      tabActionLabel.Content = SR.GetString("CellTypeDialog_DateTime_General_TabAction");
      editModeLabel.Content = SR.GetString("CellTypeDialog_EditMode");
      firstDayOfWeekLabel.Content = SR.GetString("CellTypeDialog_DateTime_General_FirstDayOfWeek");
      highlightTextLabel.Content = SR.GetString("CellTypeDialog_DateTime_General_HighlightText");
      #endregion

      #region BEGIN_Tab_Appearance
      appearanceTabItem.Header = SR.GetString("CellTypeDialog_Appearance");
      selectionGroupBox.Header = SR.GetString("CellTypeDialog_Selection");
      selectionOpacityLabel.Content = SR.GetString("CellTypeDialog_SelectionOpacity");
      selectionBrushLabel.Content = SR.GetString("CellTypeDialog_SelectionBrush");
      displayGroupBox.Header = SR.GetString("CellTypeDialog_Display");
      promptCharLabel.Content = SR.GetString("CellTypeDialog_DateTime_Appearance_PromptChar");
      textTrimmingLabel.Content = SR.GetString("CellTypeDialog_TextTrimming");
      textTrimmingNoneRadio.Content = SR.GetString("CellTypeDialog_TextTrimming_None");
      textTrimmingCharacterEllipsisRadio.Content = SR.GetString("CellTypeDialog_TextTrimming_CharacterEllipsis");
      textTrimmingWordEllipsisRadio.Content = SR.GetString("CellTypeDialog_TextTrimming_WordEllipsis");
      showLiteralsLabel.Content = SR.GetString("CellTypeDialog_DateTime_Appearance_ShowLiterals");
      showLiteralsAlwaysRadio.Content = SR.GetString("CellTypeDialog_ShowLiterals_Always");
      showLiteralsPostDisplayRadio.Content = SR.GetString("CellTypeDialog_ShowLiterals_PostDisplay");
      showLiteralsPreDisplayRadio.Content = SR.GetString("CellTypeDialog_ShowLiterals_PreDisplay");
      aOtherGroupBox.Header = SR.GetString("CellTypeDialog_Other");
      isTodayHighlightedCheckBox.Content = SR.GetString("CellTypeDialog_DateTime_Appearance_IsTodayHighlighted");
      blackoutDatesLabel.Content = SR.GetString("CellTypeDialog_DateTime_Appearance_BlackoutDates");
      #endregion

      #region BEGIN_Tab_Spin
      spinTabItem.Header = SR.GetString("CellTypeDialog_Spin");
      spinSettingGroupBox.Header = SR.GetString("CellTypeDialog_Spin_SpinSetting");
      allowSpinCheckBox.Content = SR.GetString("CellTypeDialog_AllowSpin");
      spinAllowWrapCheckBox.Content = SR.GetString("CellTypeDialog_Spin_SpinAllowWrap");
      spinnButtonVisibilityLabel.Content = SR.GetString("CellTypeDialog_Spin_SpinButtonVisibility");
      spinButtonAlwaysShowRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_AlwaysShow");
      spinButtonNotShowRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_NotShow");
      spinButtonShowInEditorRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_ShowInEditor");
      spinModeLabel.Content = SR.GetString("CellTypeDialog_SpinMode");
      spinModeFieldRadio.Content = SR.GetString("CellTypeDialog_DateSpinMode_Field");
      spinModeValueRadio.Content = SR.GetString("CellTypeDialog_DateSpinMode_Value");

      spinValueGroupBox.Header = SR.GetString("CellTypeDialog_Spin_SpinValue");
      incrementLabel.Content = SR.GetString("CellTypeDialog_Spin_Increment");
      incrementValueLabel.Content = SR.GetString("CellTypeDialog_Spin_IncrementValue");
      #endregion

      #region BEGIN_Tab_Fields
      fieldsTabItem.Header = SR.GetString("CellTypeDialog_Fields");
      fieldsSettingGroupBox.Header = SR.GetString("CellTypeDialog_DateTime_Fields_FieldsSetting");
      fieldsEditModeLabel.Content = SR.GetString("CellTypeDialog_DateTime_Fields_FieldsEditMode");
      defaultActiveFieldIndexLabel.Content = SR.GetString("CellTypeDialog_DateTime_Fields_DefaultActiveFieldIndex");
      displayFieldsTabItem.Header = SR.GetString("CellTypeDialog_DisplayFields");
      #endregion

      #region BEGIN_Tab_Watermark
      watermarkTabItem.Header = SR.GetString("CellTypeDialog_Watermark");
      editWatermarkGroupBox.Header = SR.GetString("CellTypeDialog_Watermark_EditWatermark");
      EnullLabel.Content = SR.GetString("CellTypeDialog_Watermark_Null");
      eNullForegroundLabel.Content = SR.GetString("CellTypeDialog_Watermark_NullForeground");
      eEmptyEraLabel.Content = SR.GetString("CellTypeDialog_DateTime_Watermark_EmptyEra");
      eEmptyEraForegroundLabel.Content = SR.GetString("CellTypeDialog_DateTime_Watermark_EmptyEraForeground");

      dispalyWatermarkGroupBox.Header = SR.GetString("CellTypeDialog_Watermark_DisplayWatermark");
      dNullLabel.Content = SR.GetString("CellTypeDialog_Watermark_Null");
      dNullForegroundLabel.Content = SR.GetString("CellTypeDialog_Watermark_NullForeground");
      dEmptyEraLabel.Content = SR.GetString("CellTypeDialog_DateTime_Watermark_EmptyEra");
      dEmptyEraForegroundLabel.Content = SR.GetString("CellTypeDialog_DateTime_Watermark_EmptyEraForeground");
      #endregion

      // The IME tab only needs its header here. Its contents are reached through imeUserControl in
      // InitValue and ValidateValue.
      this.iMETabItem.Header = SR.GetString("CellTypeDialog_IME");
    }

    #endregion

    #region Init Value and Value
    
    /// <summary>
    /// Copies each DateTimeCellType property into its control, tab by tab. An enum that is shown as
    /// a radio group is mapped by a switch. If a value has no matching case, no radio in that group
    /// is checked, and ValidateValue then leaves that property unchanged.
    /// </summary>
    private void InitValue()
    {
      #region BEGIN_Tab_General

      maxValue.Value = _this.MaxDate;
      minValue.Value = _this.MinDate;
      showRecommendedValueCheckBox.IsChecked = _this.ShowRecommendedValue;
      recommendedValue.Value = _this.RecommendedValue;

      allowDropDownOpenCheckBox.IsChecked = _this.AllowDropDownOpen;
      autoOpenDropDownCheckBox.IsChecked = _this.AutoOpenDropDown;

      switch (_this.DropDownButtonVisibility)
      {
        case CellButtonVisibility.AlwaysShow:
          dropDownAlwaysShowRadio.IsChecked = true;
          break;
        case CellButtonVisibility.NotShow:
          dropDownNotShowRadio.IsChecked = true;
          break;
        case CellButtonVisibility.ShowInEditor:
          dropDownShowInEditorRadio.IsChecked = true;
          break;
      }

      exitOnLastCharCheckBox.IsChecked = _this.ExitOnLastChar;
      isReadOnly.IsChecked = _this.IsReadOnly;

      tabActionComboBox.SelectedItem = _this.TabAction;
      firstDayOfWeekComboBox.SelectedItem = _this.FirstDayOfWeek;

      editModeComboBox.SelectedItem = _this.EditMode;
      highlightTextComboBox.SelectedItem = _this.HighlightText;
      #endregion

      #region BEGIN_Tab_Appearance

      // NaN opacity is shown as an empty box (null). ValidateValue maps an empty box back to NaN,
      // so an unset opacity survives a round trip.
      selectionOpacity.Value = double.IsNaN(_this.SelectionOpacity) ? (decimal?)null : (decimal)_this.SelectionOpacity;

      // Only one character is shown. ValidateValue likewise keeps only the first character typed,
      // so "ab" becomes 'a'.
      promptCharTextBox.Text = _this.PromptChar.ToString();

      switch (_this.TextTrimming)
      {
        case TextTrimming.None:
          textTrimmingNoneRadio.IsChecked = true;
          break;
        case TextTrimming.CharacterEllipsis:
          textTrimmingCharacterEllipsisRadio.IsChecked = true;
          break;
        case TextTrimming.WordEllipsis:
          textTrimmingWordEllipsisRadio.IsChecked = true;
          break;
      }

      switch (_this.ShowLiterals)
      {
        case ShowLiterals.Always:
          showLiteralsAlwaysRadio.IsChecked = true;
          break;
        case ShowLiterals.PostDisplay:
          showLiteralsPostDisplayRadio.IsChecked = true;
          break;
        case ShowLiterals.PreDisplay:
          showLiteralsPreDisplayRadio.IsChecked = true;
          break;
      }

      isTodayHighlightedCheckBox.IsChecked = _this.IsTodayHighlighted;

      #endregion

      #region BEGIN_Tab_Spin
      allowSpinCheckBox.IsChecked = _this.AllowSpin;
      spinAllowWrapCheckBox.IsChecked = _this.SpinAllowWrap;
      switch (_this.SpinButtonVisibility)
      {
        case CellButtonVisibility.AlwaysShow:
          spinButtonAlwaysShowRadio.IsChecked = true;
          break;
        case CellButtonVisibility.NotShow:
          spinButtonNotShowRadio.IsChecked = true;
          break;
        case CellButtonVisibility.ShowInEditor:
          spinButtonShowInEditorRadio.IsChecked = true;
          break;
      }
      switch (_this.SpinMode)
      {
        case DateSpinMode.Field:
          spinModeFieldRadio.IsChecked = true;
          break;
        case DateSpinMode.Value:
          spinModeValueRadio.IsChecked = true;
          break;
      }

      spinIncrement.Value = _this.SpinIncrement;
      // Formats the increment as "days hh:mm:ss". For example, 1 day, 2 h, 3 min and 4 s gives "1
      // 02:03:04". ValidateValue splits on space and colon to rebuild it, so this layout and that
      // parser must stay in step. Milliseconds are not shown and are lost on save.
      spinIncrementValue.Text = string.Format("{0} {1:00}:{2:00}:{3:00}",
        _this.SpinIncrementValue.Days,
        _this.SpinIncrementValue.Hours,
        _this.SpinIncrementValue.Minutes,
        _this.SpinIncrementValue.Seconds);
      #endregion

      #region BEGIN_Tab_Fields

      this.fieldsEditModeComboBox.SelectedItem = _this.FieldsEditMode;
      this.defaultActiveFieldIndex.Value = _this.DefaultActiveFieldIndex;

      #endregion

      #region BEGIN_Tab_Watermark
      this.editNullTextBox.Text = _this.WatermarkNull;
      this.editEmptyEraTextBox.Text = _this.WatermarkEmptyEra;

      this.displayNullTextBox.Text = _this.WatermarkDisplayNull;
      this.displayEmptyEraTextBox.Text = _this.WatermarkDisplayEmptyEra;
      #endregion

      #region BEGIN_Tab_Ime
      // Exactly one of the enable or disable buttons is checked, chosen by IsInputMethodEnabled.
      // ValidateValue reads back only the enable button.
      if (_this.IsInputMethodEnabled)
      {
        imeUserControl.InputMethodEnableButton.IsChecked = true;
      }
      else
      {
        imeUserControl.InputMehtodDisableButton.IsChecked = true;
      }

      if (_this.IsInputMethodEnabled)
      {
        imeUserControl.InputMethodEnableButton.IsChecked = true;
      }
      else
      {
        imeUserControl.InputMehtodDisableButton.IsChecked = true;
      }
      switch (_this.ImeState)
      {
        case System.Windows.Input.InputMethodState.Off:
          imeUserControl.ImeStateOffButton.IsChecked = true;
          break;
        case System.Windows.Input.InputMethodState.On:
          imeUserControl.ImeStateOnButton.IsChecked = true;
          break;
        case System.Windows.Input.InputMethodState.DoNotCare:
          imeUserControl.ImeStateDoNotCareButton.IsChecked = true;
          break;
      }
      // Only the first InputScope name is shown. A null scope or an empty scope leaves the combo
      // unselected.
      if (_this.InputScope != null && _this.InputScope.Names.Count > 0)
      {
        imeUserControl.inputScopeCombo.SelectedItem = (_this.InputScope.Names[0] as System.Windows.Input.InputScopeName).NameValue;
      }
      // Each item's Name is parsed as an ImeConversionModeValues member name. The item is selected
      // when the current mode contains that flag, so every set flag maps to its own list entry.
      for (int i = 0; i < imeUserControl.conversionModeList.Items.Count; i++)
      {
        FlagEnumItem item = imeUserControl.conversionModeList.Items[i] as FlagEnumItem;
        System.Windows.Input.ImeConversionModeValues flag = (System.Windows.Input.ImeConversionModeValues)Enum.Parse(typeof(System.Windows.Input.ImeConversionModeValues), item.Name);

        if (_this.ImeConversionMode.HasFlag(flag))
        {
          item.IsSelected = true;
        }
      }
      // Item 0 of sentenceModeList stands for None. The loop below starts at 1 because HasFlag
      // with a zero flag is always true, so None would otherwise be ticked alongside real flags.
      if (_this.ImeSentenceMode == System.Windows.Input.ImeSentenceModeValues.None)
      {
        (imeUserControl.sentenceModeList.Items[0] as FlagEnumItem).IsSelected = true;
      }
      else
      {
        for (int i = 1; i < imeUserControl.sentenceModeList.Items.Count; i++)
        {
          FlagEnumItem item = imeUserControl.sentenceModeList.Items[i] as FlagEnumItem;
          System.Windows.Input.ImeSentenceModeValues flag = (System.Windows.Input.ImeSentenceModeValues)Enum.Parse(typeof(System.Windows.Input.ImeSentenceModeValues), item.Name);

          if (_this.ImeSentenceMode.HasFlag(flag))
          {
            item.IsSelected = true;
          }
        }
      }
      #endregion
    }

    /// <summary>
    /// The cell type being edited. It is the instance given to the constructor, and ValidateValue
    /// writes into it directly.
    /// </summary>
    DateTimeCellType _this;
    /// <summary>
    /// Returns the same cell type instance, with whatever ValidateValue has already written. The
    /// caller gets the edited object itself, not a new one.
    /// </summary>
    public object Value
    {
      get { return _this; }
    }
    #endregion

    #region Validate Value

    /// <summary>
    /// Returns false, with nothing written, only when both dates are present and the maximum is
    /// earlier than the minimum. Otherwise it writes every control back onto _this and returns
    /// true.
    /// </summary>
    public bool ValidateValue()
    {
      // This is a lifted comparison of nullable values, so it is false when either box is empty.
      // An empty bound therefore passes and is then saved as DateTime.MinValue below.
      if (this.maxValue.Value < this.minValue.Value)
      {
        MessageBox.Show(SR.GetString("CellTypeDialog_Number_Message_MinValue"), SR.GetString("SpreadMessageBox_Caption"),
                 MessageBoxButton.OK, MessageBoxImage.Error);
        return false;
      }

      // An empty date box is stored as DateTime.MinValue, both for the range limits and for the
      // recommended value.
      _this.MaxDate = this.maxValue.Value != null ? this.maxValue.Value.Value : DateTime.MinValue;
      _this.MinDate = this.minValue.Value != null ? this.minValue.Value.Value : DateTime.MinValue;
      _this.ShowRecommendedValue = showRecommendedValueCheckBox.IsChecked.GetValueOrDefault();
      _this.RecommendedValue = this.recommendedValue.Value != null ? this.recommendedValue.Value.Value : DateTime.MinValue;

      _this.AllowDropDownOpen = allowDropDownOpenCheckBox.IsChecked.GetValueOrDefault();
      _this.AutoOpenDropDown = autoOpenDropDownCheckBox.IsChecked.GetValueOrDefault();

      // Each radio group is read in order, and the first checked radio wins. If none is checked,
      // the property keeps its previous value.
      if (dropDownAlwaysShowRadio.IsChecked.GetValueOrDefault())
      {
        _this.DropDownButtonVisibility = CellButtonVisibility.AlwaysShow;
      }
      else if (dropDownNotShowRadio.IsChecked.GetValueOrDefault())
      {
        _this.DropDownButtonVisibility = CellButtonVisibility.NotShow;
      }
      else if (dropDownShowInEditorRadio.IsChecked.GetValueOrDefault())
      {
        _this.DropDownButtonVisibility = CellButtonVisibility.ShowInEditor;
      }

      _this.ExitOnLastChar = exitOnLastCharCheckBox.IsChecked.GetValueOrDefault();
      _this.IsReadOnly = isReadOnly.IsChecked.GetValueOrDefault();

      // These are unboxing casts of SelectedItem, so they rely on the combo boxes holding values
      // of exactly these enum types, as set by InitComonents.
      _this.TabAction = (TabAction)tabActionComboBox.SelectedItem;
      _this.FirstDayOfWeek = (Editors.DayOfWeek)firstDayOfWeekComboBox.SelectedItem;

      _this.EditMode = (EditMode)editModeComboBox.SelectedItem;
      _this.HighlightText = (HighlightText)highlightTextComboBox.SelectedItem;

      _this.SelectionOpacity = this.selectionOpacity.Value != null ? (double)this.selectionOpacity.Value : double.NaN;

      // A non-empty text stores its first character. An empty text does not assign a char.
      // Instead, PromptChar is set through SetValue with null.
      if (!string.IsNullOrEmpty(this.promptCharTextBox.Text))
      {
        _this.PromptChar = promptCharTextBox.Text[0];
      }
      else
      {
        _this.SetValue("PromptChar", null);
      }

      if (textTrimmingNoneRadio.IsChecked.GetValueOrDefault())
      {
        _this.TextTrimming = TextTrimming.None;
      }
      else if (textTrimmingCharacterEllipsisRadio.IsChecked.GetValueOrDefault())
      {
        _this.TextTrimming = TextTrimming.CharacterEllipsis;
      }
      else if (textTrimmingWordEllipsisRadio.IsChecked.GetValueOrDefault())
      {
        _this.TextTrimming = TextTrimming.WordEllipsis;
      }

      if (showLiteralsAlwaysRadio.IsChecked.GetValueOrDefault())
      {
        _this.ShowLiterals = ShowLiterals.Always;
      }
      else if (showLiteralsPostDisplayRadio.IsChecked.GetValueOrDefault())
      {
        _this.ShowLiterals = ShowLiterals.PostDisplay;
      }
      else if (showLiteralsPreDisplayRadio.IsChecked.GetValueOrDefault())
      {
        _this.ShowLiterals = ShowLiterals.PreDisplay;
      }

      _this.IsTodayHighlighted = isTodayHighlightedCheckBox.IsChecked.GetValueOrDefault();

      _this.AllowSpin = allowSpinCheckBox.IsChecked.GetValueOrDefault();
      _this.SpinAllowWrap = spinAllowWrapCheckBox.IsChecked.GetValueOrDefault();

      if (spinButtonAlwaysShowRadio.IsChecked.GetValueOrDefault())
      {
        _this.SpinButtonVisibility = CellButtonVisibility.AlwaysShow;
      }
      else if (spinButtonNotShowRadio.IsChecked.GetValueOrDefault())
      {
        _this.SpinButtonVisibility = CellButtonVisibility.NotShow;
      }
      else if (spinButtonShowInEditorRadio.IsChecked.GetValueOrDefault())
      {
        _this.SpinButtonVisibility = CellButtonVisibility.ShowInEditor;
      }

      if (spinModeFieldRadio.IsChecked.GetValueOrDefault())
      {
        _this.SpinMode = DateSpinMode.Field;
      }
      else if (spinModeValueRadio.IsChecked.GetValueOrDefault())
      {
        _this.SpinMode = DateSpinMode.Value;
      }

      // An empty spin increment is saved as 0. DefaultActiveFieldIndex below follows the same
      // rule.
      _this.SpinIncrement = this.spinIncrement.Value != null ? (int)this.spinIncrement.Value : 0;
      // Splits "d hh:mm:ss" on spaces and colons and turns each token into an int, with any token
      // that does not parse becoming 0. For example, "1 02:03:04" gives [1, 2, 3, 4].
      int[] numberArray = this.spinIncrementValue.Text.Split(" :".ToCharArray()).Select(
         delegate(string s)
         {
           int value;
           if (int.TryParse(s, out value))
             return value;
           return 0;
         }).ToArray();
      // Fewer than four tokens make the indexing throw. The TimeSpan constructor throws if the
      // total is out of range. Either way the catch stores a zero increment, and extra tokens
      // beyond four are ignored.
      try
      {
        _this.SpinIncrementValue = new TimeSpan(numberArray[0], numberArray[1], numberArray[2], numberArray[3]);
      }
      catch
      {
        _this.SpinIncrementValue = new TimeSpan(0);
      }

      _this.FieldsEditMode = (FieldsEditMode)this.fieldsEditModeComboBox.SelectedItem;
      _this.DefaultActiveFieldIndex = this.defaultActiveFieldIndex.Value != null ? (int)this.defaultActiveFieldIndex.Value : 0;

      // ApplySettings is called before the value is read, so the editor's pending edits are pushed
      // into PropertyValue first. FieldSet is then assigned only when the result differs by
      // object.Equals, so an unchanged set is not reassigned.
      this.dateFormatEditor.ApplySettings();
      if (!object.Equals(_this.FieldSet, this.dateFormatEditor.PropertyValue.Value))
      {
        _this.FieldSet = (DateFieldSet)dateFormatEditor.PropertyValue.Value;
      }

      this.dateDisplayFormatEditor.ApplySettings();
      if (!object.Equals(_this.DisplayFieldSet, this.dateDisplayFormatEditor.PropertyValue.Value))
      {
        _this.DisplayFieldSet = (DateDisplayFieldSet)dateDisplayFormatEditor.PropertyValue.Value;
      }

      // An empty watermark box is stored as null rather than as an empty string. The same rule
      // applies to all four watermark texts.
      _this.WatermarkNull = string.IsNullOrEmpty(this.editNullTextBox.Text) ? null : this.editNullTextBox.Text;
      _this.WatermarkEmptyEra = string.IsNullOrEmpty(this.editEmptyEraTextBox.Text) ? null : this.editEmptyEraTextBox.Text;
      _this.WatermarkDisplayNull = string.IsNullOrEmpty(this.displayNullTextBox.Text) ? null : this.displayNullTextBox.Text;
      _this.WatermarkDisplayEmptyEra = string.IsNullOrEmpty(this.displayEmptyEraTextBox.Text) ? null : this.displayEmptyEraTextBox.Text;

      _this.IsInputMethodEnabled = imeUserControl.InputMethodEnableButton.IsChecked.GetValueOrDefault();
      // The IME state radios are checked in DoNotCare, On, Off order. If none is checked, ImeState
      // is left as it was.
      if (imeUserControl.ImeStateDoNotCareButton.IsChecked.GetValueOrDefault())
      {
        _this.ImeState = System.Windows.Input.InputMethodState.DoNotCare;
      }
      else if (imeUserControl.ImeStateOnButton.IsChecked.GetValueOrDefault())
      {
        _this.ImeState = System.Windows.Input.InputMethodState.On;
      }
      else if (imeUserControl.ImeStateOffButton.IsChecked.GetValueOrDefault())
      {
        _this.ImeState = System.Windows.Input.InputMethodState.Off;
      }

      // A new InputScope is assigned only when an item is selected. With no selection, the
      // existing InputScope is kept, not cleared.
      System.Windows.Input.InputScope inputScope = new System.Windows.Input.InputScope();
      if (imeUserControl.inputScopeCombo.SelectedIndex != -1)
      {
        inputScope.Names.Add(new System.Windows.Input.InputScopeName((System.Windows.Input.InputScopeNameValue)imeUserControl.inputScopeCombo.SelectedItem));
        _this.InputScope = inputScope;
      }

      // The mode is reset to zero before OR-ing in each selected item's parsed flag. Deselected
      // flags are therefore dropped rather than kept from the old value.
      _this.ImeConversionMode = (System.Windows.Input.ImeConversionModeValues)0;
      for (int i = 0; i < imeUserControl.conversionModeList.Items.Count; i++)
      {
        FlagEnumItem item = imeUserControl.conversionModeList.Items[i] as FlagEnumItem;
        if (item.IsSelected)
        {
          _this.ImeConversionMode |= ((System.Windows.Input.ImeConversionModeValues)Enum.Parse(
            typeof(System.Windows.Input.ImeConversionModeValues),
            item.Name));
        }
      }
      // Starts from None and ORs in every selected item, including item 0. Because None is zero,
      // having it ticked adds nothing to the result.
      _this.ImeSentenceMode = System.Windows.Input.ImeSentenceModeValues.None;
      for (int i = 0; i < imeUserControl.sentenceModeList.Items.Count; i++)
      {
        FlagEnumItem item = imeUserControl.sentenceModeList.Items[i] as FlagEnumItem;
        if (item.IsSelected)
        {
          _this.ImeSentenceMode |= ((System.Windows.Input.ImeSentenceModeValues)Enum.Parse(
            typeof(System.Windows.Input.ImeSentenceModeValues),
            item.Name));
        }
      }
      return true;
    }
    #endregion

    #region Event
    /// <summary>
    /// Passes the cell type's BlackoutDates collection to a CollectionDialog and shows it modally.
    /// Nothing is read back here and ValidateValue is not involved, so this step works on the cell
    /// type outside the date-range check.
    /// </summary>
    private void blackoutDates_Click(object sender, RoutedEventArgs e)
    {
      CollectionDialog dlg = new CollectionDialog();
      dlg.Title = "BlackoutDates";
      dlg.Collection = this._this.BlackoutDates;
      dlg.ShowDialog();
    }

    #endregion
  }
}
