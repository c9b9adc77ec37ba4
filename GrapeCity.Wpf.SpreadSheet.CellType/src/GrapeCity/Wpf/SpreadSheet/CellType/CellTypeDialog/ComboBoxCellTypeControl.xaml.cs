/*
 * Edits a ComboBoxCellType on a tabbed WPF dialog page. The constructor sets localized labels and
 * fills the value-type list. It then copies the cell type's properties into the controls through
 * LoadingCellProperty. ValidateValue goes the other way: it rejects a zero drop-down height or
 * width with a warning, otherwise writes the control states back into the same cell type object
 * and returns true, and Value hands that object out. Grid-line list boxes keep index 0 for
 * LineStyle.None and match the other styles by item Tag, while NaN sizes show as empty number
 * boxes and come back as NaN.
 */
#nullable disable
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    /// <summary>
    /// ComboboxCellTypeControl.xaml 的交互逻辑
    /// </summary>
    [DesignTimeVisible(false)]
    internal partial class ComboBoxCellTypeControl : UserControl, ICellTypeValidateSupportControl
    {
        /// <summary>
        /// The cell type being edited, shared by LoadingCellProperty, ValidateValue and Value; it
        /// is set only by the constructor that takes a cell type.
        /// </summary>
        ComboBoxCellType cellType;

        /// <summary>
        /// Builds only the visual tree; cellType stays null, so loading and ValidateValue are meant
        /// for the other constructor.
        /// </summary>
        public ComboBoxCellTypeControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The order matters: the value-type list must be filled before LoadingCellProperty sets
        /// its SelectedItem, and cellType must be assigned before LoadingCellProperty reads it.
        /// </summary>
        public ComboBoxCellTypeControl(ComboBoxCellType cell)
        {
            InitializeComponent();
            InitializeControlText();
            InitializeValueTypeComboBox();
            cellType = cell;
            LoadingCellProperty();
        }

        private void InitializeValueTypeComboBox()
        {
            // Enum.GetValues yields boxed enum values, so assigning cellType.ValueType as
            // SelectedItem matches by value, and ValidateValue can cast SelectedItem straight back
            // to ComboBoxValueType.
            valueTypeComboBox.ItemsSource = Enum.GetValues(typeof(ComboBoxValueType));
        }

        /// <summary>
        /// Sets all captions and headers from localized resource strings looked up by key through
        /// SR.GetString; it changes no editing state.
        /// </summary>
        private void InitializeControlText()
        {
            generalTab.Header = SR.GetString("CellTypeDialog_General");
            itemsSourceGroupBox.Header = SR.GetString("CellTypeDialog_ComboBox_General_ItemsSource");
            dropDownGroupBox.Header = SR.GetString("CellTypeDialog_DropDown");
            allowDropDownOpenCheckBox.Content = SR.GetString("CellTypeDialog_DropDown");
            allowDropDownOpenCheckBox.Content = SR.GetString("CellTypeDialog_AllowDropDownOpen");
            autoOpenDropDownCheckBox.Content = SR.GetString("CellTypeDialog_AutoOpenDropDown");
            dropDownButtonVisibilityLabel.Content = SR.GetString("CellTypeDialog_DropDownButtonVisibility");
            alwaysShowRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_AlwaysShow");
            notShowRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_NotShow");
            showInEditorRadio.Content = SR.GetString("CellTypeDialog_CellButtonVisibility_ShowInEditor");
            gOtherGroupBox.Header = SR.GetString("CellTypeDialog_Other");
            isEditableCheckBox.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_Other_IsEditable");
            isReadOnly.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_Other_IsReadOnly");
            isSelectableCheckBox.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_Other_IsSelectable");
            autoSelectCheckBox.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_Other_AutoSelect");
            autoSelectCaseSensitiveCheckBox.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_Other_IsAutoSelectCaseSensitive");
            staysOpenOnEditCheckBox.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_Other_StaysOpenOnEdit");
            valueTypeLabel.Content = SR.GetString("CellTypeDialog_ComboBox_General_ValueType");
            dOtherGroupBox.Header = SR.GetString("CellTypeDialog_Other");

            appearanceTab.Header = SR.GetString("CellTypeDialog_Appearance");
            gridLineGroupBox.Header = SR.GetString("CellTypeDialog_ComboBox_Appearance_GridLine");
            alternationGroupBox.Header = SR.GetString("CellTypeDialog_ComboBox_Appearance_Alternation");
            horizontalGridLineStyleLabel.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_HorizontalGridLineStyle");
            verticalGridLineStyleLabel.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_VerticalGridLineStyle");
            gorizontalGridLineBrushLabel.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_HorizontalGridLineBrush");
            verticalGridLineBrushLabel.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_VerticalGridLineBrush");
            itemBackgroundLabel.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_ItemBackground");
            alternatingItemBackgroundLabel.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_AlternatingItemBackground");
            alternationCountLabel.Content = SR.GetString("CellTypeDialog_ComboBox_Appearance_AlternationCount");

            dropDownTab.Header = SR.GetString("CellTypeDialog_DropDown");
            focusDropDownOnOpenCheckBox.Content = SR.GetString("CellTypeDialog_ComboBox_DropDown_FocusDropDownControlOnOpen");
            maxDropDownItemsLabel.Content = SR.GetString("CellTypeDialog_ComboBox_DropDown_MaxDropDownItems");
            dropDownWidthLabel.Content = SR.GetString("CellTypeDialog_ComboBox_DropDown_DropDownWidth");
            maxDropDownHeightLabel.Content = SR.GetString("CellTypeDialog_ComboBox_DropDown_MaxDropDownHeight");

            iMETabItem.Header = SR.GetString("CellTypeDialog_IME");
        }

        /// <summary>
        /// Selects the list item matching the grid-line style chosen by the list box's Tag
        /// ("HorizontalGridLineStyle" or "VerticalGridLineStyle"); any other Tag leaves the
        /// selection alone.
        /// </summary>
        private void InitialLineTipPanel(ListBox listBox)
        {
            string lineStyle;
            switch (listBox.Tag.ToString())
            {
                case "HorizontalGridLineStyle":
                    {
                        lineStyle = Enum.GetName(typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle), cellType.HorizontalGridLineStyle);
                        // Index 0 is the None entry, so None is selected by position instead of by
                        // Tag; GetLineStyle relies on the same convention when reading it back.
                        if (lineStyle.Equals("None"))
                        {
                            listBox.SelectedIndex = 0;
                            return;
                        }
                        for (int i = 0; i < listBox.Items.Count; i++)
                        {
                            ListBoxItem selectedLb = listBox.Items[i] as ListBoxItem;
                            // string.Equals(object) is true only when the item's Tag is a string
                            // with the same text as the enum name, e.g. a Tag of "Dash" for
                            // LineStyle.Dash if such an item exists; with no match the selection
                            // is left unchanged.
                            if (lineStyle.Equals(selectedLb.Tag))
                            {
                                listBox.SelectedIndex = i;
                                return;
                            }
                        }
                        break;
                    }
                case "VerticalGridLineStyle":
                    {
                        lineStyle = Enum.GetName(typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle), cellType.VerticalGridLineStyle);
                        if (lineStyle.Equals("None"))
                        {
                            listBox.SelectedIndex = 0;
                            return;
                        }
                        for (int i = 0; i < listBox.Items.Count; i++)
                        {
                            ListBoxItem selectedLb = listBox.Items[i] as ListBoxItem;
                            if (lineStyle.Equals(selectedLb.Tag))
                            {
                                listBox.SelectedIndex = i;
                                return;
                            }
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Reverses InitialLineTipPanel: index 0 maps to None, and any other selection is parsed
        /// from its item's Tag text into a LineStyle.
        /// </summary>
        private GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle GetLineStyle(ListBox listBox)
        {
            if (listBox.SelectedIndex == 0)
            {
                return GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle.None;
            }
            return (GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle)Enum.Parse(typeof(GrapeCity.Wpf.SpreadSheet.CellType.Editors.LineStyle), (listBox.SelectedItem as ListBoxItem).Tag.ToString());
        }

        /// <summary>
        /// Copies each edited property of cellType into its dialog control; ValidateValue writes
        /// the same properties back in roughly the same order.
        /// </summary>
        private void LoadingCellProperty()
        {
            // A null or empty Items list leaves the text box as designed, so no items are shown.
            if (cellType.Items != null && cellType.Items.Count > 0)
            {
                StringBuilder sb = new StringBuilder();
                foreach (var item in this.cellType.Items)
                {
                    // A null item still gets its own (empty) line, so each item keeps its line
                    // position.
                    if (item != null)
                    {
                        sb.Append(item);
                    }
                    sb.AppendLine();
                }
                // Cuts off the final line break: items "a" and "b" build "a\r\nb\r\n" (length 6),
                // and Substring(0, 4) leaves "a\r\nb"; ValidateValue splits on the same
                // Environment.NewLine.
                itemsSourceTextBox.Text = sb.ToString().Substring(0, sb.Length - 2);
            }
            allowDropDownOpenCheckBox.IsChecked = cellType.AllowDropDownOpen;
            autoOpenDropDownCheckBox.IsChecked = cellType.AutoOpenDropDown;
            switch (cellType.DropDownButtonVisibility)
            {
                case CellButtonVisibility.AlwaysShow:
                    alwaysShowRadio.IsChecked = true;
                    break;
                case CellButtonVisibility.NotShow:
                    notShowRadio.IsChecked = true;
                    break;
                case CellButtonVisibility.ShowInEditor:
                    showInEditorRadio.IsChecked = true;
                    break;
            }
            isEditableCheckBox.IsChecked = cellType.IsEditable;
            staysOpenOnEditCheckBox.IsChecked = cellType.StaysOpenOnEdit;
            isReadOnly.IsChecked = cellType.IsReadOnly;
            isSelectableCheckBox.IsChecked = cellType.IsSelectable;
            autoSelectCheckBox.IsChecked = cellType.AutoSelect;
            autoSelectCaseSensitiveCheckBox.IsChecked = cellType.IsAutoSelectCaseSensitive;
            valueTypeComboBox.SelectedItem = cellType.ValueType;
            // lineStyle1 and vlineStyle1 are told apart only by their Tag values, which pick the
            // horizontal or vertical property.
            InitialLineTipPanel(lineStyle1);
            InitialLineTipPanel(vlineStyle1);
            alternationCount.Value = cellType.AlternationCount;
            focusDropDownOnOpenCheckBox.IsChecked = cellType.FocusDropDownControlOnOpen;
            maxDropDownItems.Text = cellType.MaxDropDownItems.ToString();
            // A NaN width is shown as an empty number box; ValidateValue turns an empty or zero
            // box back into NaN, so the value survives a load/save cycle.
            if (double.IsNaN(cellType.DropDownWidth))
            {
                dropDownWidth.Value = null;
            }
            else
            {
                dropDownWidth.Value = (decimal)cellType.DropDownWidth;
            }
            if (double.IsNaN(cellType.MaxDropDownHeight))
            {
                maxDropDownHeight.Value = null;
            }
            else
            {
                maxDropDownHeight.Value = (decimal)cellType.MaxDropDownHeight;
            }
            // The enable and disable options are separate buttons, so exactly one of them is
            // checked from the boolean.
            if (cellType.IsInputMethodEnabled)
            {
                imeUserControl.InputMethodEnableButton.IsChecked = true;
            }
            else
            {
                imeUserControl.InputMehtodDisableButton.IsChecked = true;
            }
            switch (cellType.ImeState)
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
            // Only the first name in the input scope is shown, as the combo's selected
            // InputScopeNameValue.
            if (cellType.InputScope != null && cellType.InputScope.Names.Count > 0)
            {
                imeUserControl.inputScopeCombo.SelectedItem = (cellType.InputScope.Names[0] as InputScopeName).NameValue;
            }
            // Every list item whose enum flag is contained in ImeConversionMode is selected; an
            // item's Name must match an ImeConversionModeValues member name for Enum.Parse to
            // succeed.
            for (int i = 0; i < imeUserControl.conversionModeList.Items.Count; i++)
            {
                FlagEnumItem item = imeUserControl.conversionModeList.Items[i] as FlagEnumItem;
                ImeConversionModeValues value = (ImeConversionModeValues)Enum.Parse(typeof(ImeConversionModeValues), item.Name);
                if (cellType.ImeConversionMode.HasFlag(value))
                {
                    item.IsSelected = true;
                }
            }
            // None is zero, and HasFlag(0) is true for any value, so None is handled on its own
            // and the loop below starts at 1 to keep item 0 from being selected for every mode.
            if (cellType.ImeSentenceMode == ImeSentenceModeValues.None)
            {
                (imeUserControl.sentenceModeList.Items[0] as FlagEnumItem).IsSelected = true;
            }
            else
            {
                for (int i = 1; i < imeUserControl.sentenceModeList.Items.Count; i++)
                {
                    FlagEnumItem item = imeUserControl.sentenceModeList.Items[i] as FlagEnumItem;
                    ImeSentenceModeValues value = (ImeSentenceModeValues)Enum.Parse(typeof(ImeSentenceModeValues), item.Name);
                    if (cellType.ImeSentenceMode.HasFlag(value))
                    {
                        item.IsSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the same object passed to the constructor; ValidateValue changes it in place, so
        /// callers read the edited result here after a true return.
        /// </summary>
        public object Value
        {
            get { return cellType; }
        }

        /// <summary>
        /// Draws a 1-pixel red outline with a transparent fill around the adorned element's desired
        /// size; used to flag an invalid max-items value.
        /// </summary>
        public class FrameAdorner : Adorner
        {
            public FrameAdorner(UIElement element)
              : base(element)
            { }
            protected override void OnRender(DrawingContext dc)
            {
                Rect adornedElementRect = new Rect(this.AdornedElement.DesiredSize);
                SolidColorBrush transparent = new SolidColorBrush(Colors.Transparent);
                Pen renderPen = new Pen(new SolidColorBrush(Colors.Red), 1.0);
                dc.DrawRectangle(transparent, renderPen, adornedElementRect);
            }
        }

        /// <summary>
        /// Marks a zero MaxDropDownItems with the red frame and removes all adorners once it is
        /// non-zero; a null Value does not equal 0 and takes the removal branch.
        /// </summary>
        private void maxDropDownItems_ValueChanged(object sender, RoutedEventArgs e)
        {
            var gc = sender as GcNumber;
            var adornerLayer = AdornerLayer.GetAdornerLayer(sender as GcNumber);
            if (gc.Value == 0)
            {
                if (adornerLayer != null)
                {
                    adornerLayer.Add(new FrameAdorner(sender as GcNumber));
                }
                // Leaving Handled false lets the routed ValueChanged event keep bubbling while the
                // value is zero; the non-zero branch sets it true to stop it.
                e.Handled = false;
            }
            else
            {
                if (adornerLayer != null)
                {
                    var adorners = adornerLayer.GetAdorners(sender as GcNumber);
                    if (adorners != null)
                    {
                        foreach (Adorner adorner in adorners)
                        {
                            adornerLayer.Remove(adorner);
                        }
                    }
                }
                gc.Value = gc.Value;
                e.Handled = true;
            }
        }

        public bool ValidateValue()
        {
            // Both checks run before anything is written, so a false return leaves cellType
            // unchanged; a null (empty) box is not equal to 0, passes, and is stored as NaN below.
            if (maxDropDownHeight.Value == 0)
            {
                MessageBox.Show(string.Format(SR.GetString("CellTypeDialog_ComboBox_InvalidMaxDropdownHeight"), "MaxDropDownHeight"), SR.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
                maxDropDownHeight.Focus();
                return false;
            }
            if (dropDownWidth.Value == 0)
            {
                MessageBox.Show(string.Format(SR.GetString("CellTypeDialog_ComboBox_InvalidMaxDropdownHeight"), "DropDownWidth"), SR.GetString("SpreadMessageBox_Caption"), MessageBoxButton.OK, MessageBoxImage.Warning);
                dropDownWidth.Focus();
                return false;
            }

            // Each line of the text box becomes one item, split on Environment.NewLine to match
            // how LoadingCellProperty joined them.
            string itemsString = itemsSourceTextBox.Text;
            if (!string.IsNullOrEmpty(itemsString))
            {
                if (cellType.ItemsSource != null)
                {
                    for (int i = cellType.Columns.Count - 1; i >= 0; i--)
                    {
                        if (cellType.Columns[i].IsAutoGenerated)
                        {
                            cellType.Columns.RemoveAt(i);
                        }
                    }
                    cellType.ItemsSource = null;
                }
                cellType.Items.Clear();
                string[] items = itemsString.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                foreach (string item in items)
                {
                    double d;
                    // Lines that parse as numbers are stored as doubles and the rest as strings,
                    // e.g. "a\r\n3" becomes "a" and 3.0; parsing uses the current culture, and an
                    // empty line is kept as an empty string.
                    if (double.TryParse(item, out d))
                    {
                        cellType.Items.Add(d);
                    }
                    else
                    {
                        cellType.Items.Add(item);
                    }
                }
            }
            else if (cellType.Items != null)
            {
                cellType.Items.Clear();
            }
            cellType.AllowDropDownOpen = allowDropDownOpenCheckBox.IsChecked.GetValueOrDefault();
            cellType.AutoOpenDropDown = autoOpenDropDownCheckBox.IsChecked.GetValueOrDefault();
            // The radio buttons are tested in this order; if none is checked,
            // DropDownButtonVisibility keeps its old value.
            if (alwaysShowRadio.IsChecked.GetValueOrDefault())
            {
                cellType.DropDownButtonVisibility = CellButtonVisibility.AlwaysShow;
            }
            else if (notShowRadio.IsChecked.GetValueOrDefault())
            {
                cellType.DropDownButtonVisibility = CellButtonVisibility.NotShow;
            }
            else if (showInEditorRadio.IsChecked.GetValueOrDefault())
            {
                cellType.DropDownButtonVisibility = CellButtonVisibility.ShowInEditor;
            }
            cellType.IsEditable = isEditableCheckBox.IsChecked.GetValueOrDefault();
            cellType.StaysOpenOnEdit = staysOpenOnEditCheckBox.IsChecked.GetValueOrDefault();
            cellType.IsReadOnly = isReadOnly.IsChecked.GetValueOrDefault();
            cellType.IsSelectable = isSelectableCheckBox.IsChecked.GetValueOrDefault();
            cellType.AutoSelect = autoSelectCheckBox.IsChecked.GetValueOrDefault();
            cellType.IsAutoSelectCaseSensitive = autoSelectCaseSensitiveCheckBox.IsChecked.GetValueOrDefault();
            cellType.ValueType = (ComboBoxValueType)valueTypeComboBox.SelectedItem;
            cellType.HorizontalGridLineStyle = GetLineStyle(lineStyle1);
            cellType.VerticalGridLineStyle = GetLineStyle(vlineStyle1);
            // An empty alternation count box is stored as 0.
            cellType.AlternationCount = (int)(alternationCount.Value ?? 0);
            cellType.FocusDropDownControlOnOpen = focusDropDownOnOpenCheckBox.IsChecked.GetValueOrDefault();
            // The max-items box must hold a value here, because reading .Value on an empty
            // nullable throws.
            cellType.MaxDropDownItems = (int)maxDropDownItems.Value.Value;
            // An empty or zero width is stored as NaN, which LoadingCellProperty shows again as an
            // empty box; e.g. 150 is stored as 150.0.
            cellType.DropDownWidth = dropDownWidth.Value == null || dropDownWidth.Value == 0 ? double.NaN : (double)dropDownWidth.Value.Value;
            // The height becomes null when empty or not positive and then NaN; e.g. 200 is stored
            // as 200.0 and an empty box as NaN.
            double? dropdownHeight = maxDropDownHeight.Value == null || maxDropDownHeight.Value <= 0 ? (double?)null : (double)maxDropDownHeight.Value;
            cellType.MaxDropDownHeight = dropdownHeight == null || dropdownHeight <= 0 ? double.NaN : dropdownHeight.Value;
            cellType.IsInputMethodEnabled = imeUserControl.InputMethodEnableButton.IsChecked.GetValueOrDefault();
            // Checked in the order DoNotCare, On, Off; with none checked, ImeState is left
            // unchanged.
            if (imeUserControl.ImeStateDoNotCareButton.IsChecked.GetValueOrDefault())
            {
                cellType.ImeState = InputMethodState.DoNotCare;
            }
            else if (imeUserControl.ImeStateOnButton.IsChecked.GetValueOrDefault())
            {
                cellType.ImeState = InputMethodState.On;
            }
            else if (imeUserControl.ImeStateOffButton.IsChecked.GetValueOrDefault())
            {
                cellType.ImeState = InputMethodState.Off;
            }
            // A new scope holding only the selected name is assigned only when the combo has a
            // selection; with no selection the cell type's existing InputScope stays as it was.
            var scope = new InputScope();
            if (imeUserControl.inputScopeCombo.SelectedIndex != -1)
            {
                scope.Names.Add(new InputScopeName((InputScopeNameValue)(imeUserControl.inputScopeCombo.SelectedItem)));
                cellType.InputScope = scope;
            }
            // The flags are rebuilt from zero by OR-ing each selected item's enum value, e.g.
            // items named Native and FullShape yield Native | FullShape.
            cellType.ImeConversionMode = 0;
            for (int i = 0; i < imeUserControl.conversionModeList.Items.Count; i++)
            {
                FlagEnumItem item = imeUserControl.conversionModeList.Items[i] as FlagEnumItem;
                if (item.IsSelected)
                {
                    cellType.ImeConversionMode |= (ImeConversionModeValues)Enum.Parse(typeof(ImeConversionModeValues), item.Name);
                }
            }
            // Rebuilt the same way; if only the None item at index 0 is selected, OR-ing zero
            // leaves the mode at None.
            cellType.ImeSentenceMode = 0;
            for (int i = 0; i < imeUserControl.sentenceModeList.Items.Count; i++)
            {
                FlagEnumItem item = imeUserControl.sentenceModeList.Items[i] as FlagEnumItem;
                if (item.IsSelected)
                {
                    cellType.ImeSentenceMode |= (ImeSentenceModeValues)Enum.Parse(typeof(ImeSentenceModeValues), item.Name);
                }
            }
            // True means every control state has been written into cellType, which Value now
            // returns.
            return true;
        }

    }
}
