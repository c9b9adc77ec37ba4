/*
 * Edits a number display field set through a dialog with five pattern text boxes: the digit
 * format, plus a positive and a negative prefix and suffix. OnLoaded builds the rows, fills the
 * sign boxes from a copy of the current value, and puts a NumberCellType into the first cell of a
 * preview workbook. UpdatePattern builds a field set from the five box texts by calling a
 * five-argument non-public constructor of the property's type, and shows it in the preview.
 * SummitPattern runs the same build and stores the result as the property value. The context menu
 * buttons and the sample list both write into the same five boxes, matched by the pattern names
 * Digit, PositivePrefix, PositiveSuffix, NegativePrefix and NegativeSuffix. The sign boxes are
 * created only in OnLoaded; ClearPatternInputs guards against their absence, while the other
 * methods read them directly.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using Border = System.Windows.Controls.Border;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    /// <summary>
    /// Represents an editor dialog for specifying display config in formatted format.
    /// </summary>
    [DesignTimeVisible(false)]
    public class NumberDisplayFormatEditorDialog : IMFormatEditorDialog
    {
        /// <summary>
        /// One menu per sign text box. InitializeFormatContextMenu replaces all four of them,
        /// together with the inherited digit menu, on every button click.
        /// </summary>
        private ContextMenu _formatSignPrefixContextMenu;
        private ContextMenu _formatSignSuffixContextMenu;
        private ContextMenu _formatSign2PrefixContextMenu;
        private ContextMenu _formatSign2SuffixContextMenu;
        /// <summary>
        /// The four sign pattern inputs, null until OnLoaded creates them. Their texts follow the
        /// digit format in the field set constructor's arguments, in the order positive prefix,
        /// positive suffix, negative prefix, negative suffix.
        /// </summary>
        private TextBox _formatSignPrefixTextBox;
        private TextBox _formatSignSuffixTextBox;
        private TextBox _formatSign2PrefixTextBox;
        private TextBox _formatSign2SuffixTextBox;
        /// <summary>
        /// The row each label captions is set by layout in OnLoaded: _signPrefixLabel stands beside
        /// the digit box, _signSuffixLabel beside the positive prefix box, _sign2PrefixLabel beside
        /// the positive suffix box, _sign2SuffixLabel beside the negative prefix box, and
        /// _negativeSuffixLabel beside the negative suffix box.
        /// </summary>
        private TextBlock _signPrefixLabel;
        private TextBlock _signSuffixLabel;
        private TextBlock _sign2PrefixLabel;
        private TextBlock _sign2SuffixLabel;
        private TextBlock _negativeSuffixLabel;
        /// <summary>
        /// Buttons 1 to 4 open the menus of the positive prefix, positive suffix, negative prefix
        /// and negative suffix boxes. OnContextMenuButtonClick tells them apart by reference.
        /// </summary>
        private Button _contextMenuButton1;
        private Button _contextMenuButton2;
        private Button _contextMenuButton3;
        private Button _contextMenuButton4;
        /// <summary>
        /// Cell type shown in the preview cell. It stays null when OnLoaded finds no PropertyValue,
        /// and UpdatePattern then skips the preview step.
        /// </summary>
        private NumberCellType _numberCellType;

        /// <summary>
        /// The fully qualified name selects the SR class of the Editors namespace for the dialog
        /// caption.
        /// </summary>
        internal override string Title { get { return GrapeCity.Wpf.SpreadSheet.CellType.Editors.SR.GetString("SetNumberDisplayFormatDialog"); } }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            patternGroupBox.Header = SR.GetString("NumberDisplayFormatEditor_SampleGroupBox");

            _signPrefixLabel = CreateTextBlock();
            _signSuffixLabel = CreateTextBlock();
            _formatSignPrefixTextBox = CreateTextBox(false);
            _contextMenuButton1 = CreateButton(false);
            _sign2PrefixLabel = CreateTextBlock();
            _formatSignSuffixTextBox = CreateTextBox(false);
            _contextMenuButton2 = CreateButton(false);
            _sign2SuffixLabel = CreateTextBlock();
            _formatSign2PrefixTextBox = CreateTextBox(false);
            _contextMenuButton3 = CreateButton(false);
            _negativeSuffixLabel = CreateTextBlock();
            _formatSign2SuffixTextBox = CreateTextBox(false);
            _contextMenuButton4 = CreateButton(false);

            _signPrefixLabel.Text = SR.GetString("NumberFormat_lblDigit");
            _signSuffixLabel.Text = SR.GetString("NumberFormat_lblPositivePrefix");
            _sign2PrefixLabel.Text = SR.GetString("NumberFormat_lblPositiveSuffix");
            _sign2SuffixLabel.Text = SR.GetString("NumberFormat_lblNegativePrefix");
            _negativeSuffixLabel.Text = SR.GetString("NumberFormat_lblNegativeSuffix");

            //Fill the sign patterns from the current value
            if (PropertyValue != null && PropertyValue.Value != null)
            {
                // The first and last display fields are lifted out into the sign text boxes only
                // when they are NumberSignDisplayField instances; a set whose ends are other field
                // types leaves the sign boxes empty. The fields are read from a copy, so the
                // current value keeps its sign fields when the dialog is closed without saving.
                var displayFieldSet = NumberCellType.CloneDisplayFieldSet(PropertyValue.Value as NumberDisplayFieldSet);
                var displayFields = displayFieldSet?.DisplayFields;
                if (displayFields != null && displayFields.Count > 0)
                {
                    // Both prefix boxes come from this one leading field, its PositivePattern and
                    // its NegativePattern.
                    var prefixField = displayFields[0] as NumberSignDisplayField;
                    if (prefixField != null)
                    {
                        _formatSignPrefixTextBox.Text = prefixField.PositivePattern;
                        _formatSign2PrefixTextBox.Text = prefixField.NegativePattern;
                        // RemoveAt changes only the copy, so after this block the copy holds
                        // only the fields between the sign fields.
                        displayFields.RemoveAt(0);
                    }
                }
                // This check runs on the list after the prefix may have been removed. With a set
                // holding a single NumberSignDisplayField, the first block removes it, the count
                // drops to 0, and only the prefix boxes get filled.
                if (displayFields != null && displayFields.Count > 0)
                {
                    var suffixField = displayFields[displayFields.Count - 1] as NumberSignDisplayField;
                    if (suffixField != null)
                    {
                        _formatSignSuffixTextBox.Text = suffixField.PositivePattern;
                        _formatSign2SuffixTextBox.Text = suffixField.NegativePattern;
                        displayFields.RemoveAt(displayFields.Count - 1);
                    }
                }
            }

            //Digit's Format
            var signPreviewLayoutGrid = new Grid();
            // Digit row: caption, a star column for the format box, the menu button and the error
            // indicator. This grid gets no Grid.Row or Grid.Column, so it lands in row 0, column 0
            // of formatLayoutGrid.
            signPreviewLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            signPreviewLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            signPreviewLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            signPreviewLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            _signPrefixLabel.SetValue(Grid.RowProperty, 0);
            _signPrefixLabel.SetValue(Grid.ColumnProperty, 0);
            _signPrefixLabel.Margin = new Thickness(0, 0, 5, 0);
            _formatTextBox.SetValue(Grid.ColumnProperty, 1);
            _formatTextBox.Margin = new Thickness(0);
            contextMenuButton.SetValue(Grid.ColumnProperty, 2);
            contextMenuButton.Margin = new Thickness(6, 0, 6, 0);
            ErrorIndicator.SetValue(Grid.ColumnProperty, 3);
            ErrorIndicator.Margin = new Thickness(25, 0, 0, 0);

            // An empty Border shares the star column with the text box. Binding the box's Width to
            // the border's ActualWidth makes the box take the width the column is laid out with.
            Border formatSignPrefixBorder = new Border();
            formatSignPrefixBorder.SetValue(Grid.ColumnProperty, 1);
            signPreviewLayoutGrid.Children.Add(formatSignPrefixBorder);
            _formatTextBox.SetBinding(WidthProperty, new Binding { Path = new PropertyPath("ActualWidth"), Source = formatSignPrefixBorder });
            signPreviewLayoutGrid.Children.Add(_signPrefixLabel);
            signPreviewLayoutGrid.Children.Add(_formatTextBox);
            signPreviewLayoutGrid.Children.Add(contextMenuButton);
            signPreviewLayoutGrid.Children.Add(ErrorIndicator);
            formatLayoutGrid.Children.Add(signPreviewLayoutGrid);

            //Positive PrefixLabel's Format
            var formatSignPrefixLayoutGrid = new Grid();
            // Positive prefix row, at row 1, column 0 of formatLayoutGrid. All four sign rows use
            // a fixed 95 caption column, so their captions line up, and a trailing 15 column.
            formatSignPrefixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95) });
            formatSignPrefixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            formatSignPrefixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            formatSignPrefixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            formatSignPrefixLayoutGrid.Margin = new Thickness(0, 8, 0, 0);
            formatSignPrefixLayoutGrid.SetValue(Grid.RowProperty, 1);
            formatSignPrefixLayoutGrid.SetValue(Grid.ColumnProperty, 0);
            _signSuffixLabel.SetValue(Grid.RowProperty, 0);
            _signSuffixLabel.SetValue(Grid.ColumnProperty, 0);
            _signSuffixLabel.Margin = new Thickness(0, 0, 2, 0);
            _formatSignPrefixTextBox.SetValue(Grid.ColumnProperty, 1);
            _formatSignPrefixTextBox.Margin = new Thickness(0);
            _contextMenuButton1.SetValue(Grid.ColumnProperty, 2);
            _contextMenuButton1.Margin = new Thickness(6, 0, 6, 0);

            // This border lives in the positive prefix row but also sizes the negative prefix box
            // further down, so the two boxes share one width.
            var formatSign2PrefixBorder = new Border();
            formatSign2PrefixBorder.SetValue(Grid.RowProperty, 0);
            formatSign2PrefixBorder.SetValue(Grid.ColumnProperty, 1);
            formatSignPrefixLayoutGrid.Children.Add(formatSign2PrefixBorder);
            _formatSignPrefixTextBox.SetBinding(WidthProperty, new Binding { Path = new PropertyPath("ActualWidth"), Source = formatSign2PrefixBorder });
            formatSignPrefixLayoutGrid.Children.Add(_signSuffixLabel);
            formatSignPrefixLayoutGrid.Children.Add(_formatSignPrefixTextBox);
            formatSignPrefixLayoutGrid.Children.Add(_contextMenuButton1);

            formatLayoutGrid.Children.Add(formatSignPrefixLayoutGrid);

            //Positive SuffixLabel's Format
            var formatSignSuffixLayoutGrid = new Grid();
            // Positive suffix row, at row 1, column 2, next to the positive prefix row.
            formatSignSuffixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95) });
            formatSignSuffixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            formatSignSuffixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            formatSignSuffixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            formatSignSuffixLayoutGrid.Margin = new Thickness(0, 8, 0, 0);
            formatSignSuffixLayoutGrid.SetValue(Grid.RowProperty, 1);
            formatSignSuffixLayoutGrid.SetValue(Grid.ColumnProperty, 2);
            _sign2PrefixLabel.SetValue(Grid.RowProperty, 0);
            _sign2PrefixLabel.SetValue(Grid.ColumnProperty, 0);
            _sign2PrefixLabel.Margin = new Thickness(0, 0, 2, 0);
            _formatSignSuffixTextBox.SetValue(Grid.ColumnProperty, 1);
            _formatSignSuffixTextBox.Margin = new Thickness(0);
            _contextMenuButton2.SetValue(Grid.ColumnProperty, 2);
            _contextMenuButton2.Margin = new Thickness(6, 0, 6, 0);

            // Sizes both the positive suffix box and, further down, the negative suffix box.
            var formatSignSuffixBorder = new Border();
            formatSignSuffixBorder.SetValue(Grid.ColumnProperty, 1);
            formatSignSuffixLayoutGrid.Children.Add(formatSignSuffixBorder);
            _formatSignSuffixTextBox.SetBinding(WidthProperty, new Binding { Path = new PropertyPath("ActualWidth"), Source = formatSignSuffixBorder });
            formatSignSuffixLayoutGrid.Children.Add(_sign2PrefixLabel);
            formatSignSuffixLayoutGrid.Children.Add(_formatSignSuffixTextBox);
            formatSignSuffixLayoutGrid.Children.Add(_contextMenuButton2);
            formatLayoutGrid.Children.Add(formatSignSuffixLayoutGrid);

            //Negative PrefixLabel's Format
            var formatSign2PrefixLayoutGrid = new Grid();
            // Negative prefix row, at row 2, column 0. It has no border of its own and borrows the
            // width measured in the positive prefix row.
            formatSign2PrefixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95) });
            formatSign2PrefixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            formatSign2PrefixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            formatSign2PrefixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            formatSign2PrefixLayoutGrid.Margin = new Thickness(0, 8, 0, 0);
            formatSign2PrefixLayoutGrid.SetValue(Grid.RowProperty, 2);
            formatSign2PrefixLayoutGrid.SetValue(Grid.ColumnProperty, 0);
            _sign2SuffixLabel.SetValue(Grid.RowProperty, 0);
            _sign2SuffixLabel.SetValue(Grid.ColumnProperty, 0);
            _sign2SuffixLabel.Margin = new Thickness(0, 0, 2, 0);
            _formatSign2PrefixTextBox.SetValue(Grid.ColumnProperty, 1);
            _formatSign2PrefixTextBox.Margin = new Thickness(0);
            _contextMenuButton3.SetValue(Grid.ColumnProperty, 2);
            _contextMenuButton3.Margin = new Thickness(6, 0, 6, 0);
            //Binding _formatSign2PrefixTextBox width
            _formatSign2PrefixTextBox.SetBinding(WidthProperty, new Binding { Path = new PropertyPath("ActualWidth"), Source = formatSign2PrefixBorder });
            formatSign2PrefixLayoutGrid.Children.Add(_sign2SuffixLabel);
            formatSign2PrefixLayoutGrid.Children.Add(_formatSign2PrefixTextBox);
            formatSign2PrefixLayoutGrid.Children.Add(_contextMenuButton3);

            formatLayoutGrid.Children.Add(formatSign2PrefixLayoutGrid);

            //Negative SuffixLabel's Format
            var formatSign2SuffixLayoutGrid = new Grid();
            // Negative suffix row, at row 2, column 2, borrowing the width measured in the
            // positive suffix row.
            formatSign2SuffixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95) });
            formatSign2SuffixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            formatSign2SuffixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            formatSign2SuffixLayoutGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(15) });
            formatSign2SuffixLayoutGrid.Margin = new Thickness(0, 8, 0, 0);
            formatSign2SuffixLayoutGrid.SetValue(Grid.RowProperty, 2);
            formatSign2SuffixLayoutGrid.SetValue(Grid.ColumnProperty, 2);
            _negativeSuffixLabel.SetValue(Grid.RowProperty, 0);
            _negativeSuffixLabel.SetValue(Grid.ColumnProperty, 0);
            _negativeSuffixLabel.Margin = new Thickness(0, 0, 2, 0);
            _formatSign2SuffixTextBox.SetValue(Grid.ColumnProperty, 1);
            _formatSign2SuffixTextBox.Margin = new Thickness(0);
            _contextMenuButton4.SetValue(Grid.ColumnProperty, 2);
            _contextMenuButton4.Margin = new Thickness(6, 0, 6, 0);
            //Binding _formatSign2SuffixTextBox width
            _formatSign2SuffixTextBox.SetBinding(WidthProperty, new Binding { Path = new PropertyPath("ActualWidth"), Source = formatSignSuffixBorder });
            formatSign2SuffixLayoutGrid.Children.Add(_negativeSuffixLabel);
            formatSign2SuffixLayoutGrid.Children.Add(_formatSign2SuffixTextBox);
            formatSign2SuffixLayoutGrid.Children.Add(_contextMenuButton4);

            formatLayoutGrid.Children.Add(formatSign2SuffixLayoutGrid);

            //Create cell type for preview
            Type numberDisplayFieldSetType = null;
            // The property type is only checked for presence here; the cell type created below
            // does not take it.
            if (PropertyValue != null)
            {
                numberDisplayFieldSetType = PropertyValue._bridge.PropertyInfo.PropertyType;
            }

            if (numberDisplayFieldSetType != null)
            {
                _numberCellType = new NumberCellType()
                {
                    DropDownButtonVisibility = CellButtonVisibility.NotShow
                };

                // Cell [0, 0] of the active sheet is the single preview cell. Its decimal zero
                // value gives the format a number to show from the start.
                PreviewControl.Workbook.ActiveSheet.Cells[0, 0].CellType = _numberCellType;
                PreviewControl.Workbook.ActiveSheet.Cells[0, 0].Value = 0m;
            }

        }

        protected override void UpdatePattern(string pattern)
        {
            // Stops any edit running in the preview control before its cell type is changed below.
            BuiltInCommands.StopEditing.Execute(null, PreviewControl);
            try
            {
                if (_numberCellType != null)
                {
                    // The field set is built by reflection: the non-public instance constructors
                    // of the property's type are scanned, and one taking five arguments is called
                    // with the five box texts. If several have five parameters, the last one found
                    // wins; if none has, the instance stays null and null is assigned.
                    Type fType = PropertyValue._bridge.PropertyType;
                    ConstructorInfo[] cCtors = fType.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance);
                    object numberDisplayFieldsetInstance = null;
                    for (int i = 0; i < cCtors.Length; i++)
                    {
                        // An exception thrown inside the constructor reaches the catch below
                        // wrapped in a TargetInvocationException, as Invoke does for any
                        // constructor.
                        if (cCtors[i].GetParameters().Length == 5)
                            numberDisplayFieldsetInstance = cCtors[i].Invoke(new object[] { _formatTextBox.Text, _formatSignPrefixTextBox.Text, _formatSignSuffixTextBox.Text, _formatSign2PrefixTextBox.Text, _formatSign2SuffixTextBox.Text });
                    }
                    // The set is written through the public DisplayFieldSet property found by
                    // name. UpdateProperties is then called on the cell type, and the preview
                    // control is refreshed.
                    _numberCellType.GetType().GetProperty("DisplayFieldSet").SetValue(_numberCellType, numberDisplayFieldsetInstance);
                    _numberCellType.UpdateProperties();
                    PreviewControl.Refresh();
                }
                // Reached only when every step above succeeded, including when there is no preview
                // cell type. HasFormatError is what SummitPattern checks before saving.
                HideErrorIcon();
                HasFormatError = false;
            }
            catch (Exception e)
            {
                // Any failure from building the set or refreshing the preview goes to the base
                // handler. HasFormatError is left to that handler.
                UpdateWhenReceiveException(e);
            }

        }

        internal override void ClearPatternInputs()
        {
            // The base call clears the inherited inputs. The sign boxes are null-checked because
            // they exist only after OnLoaded.
            base.ClearPatternInputs();
            if (_formatSignPrefixTextBox != null)
            {
                _formatSignPrefixTextBox.Text = string.Empty;
            }
            if (_formatSignSuffixTextBox != null)
            {
                _formatSignSuffixTextBox.Text = string.Empty;
            }
            if (_formatSign2PrefixTextBox != null)
            {
                _formatSign2PrefixTextBox.Text = string.Empty;
            }
            if (_formatSign2SuffixTextBox != null)
            {
                _formatSign2SuffixTextBox.Text = string.Empty;
            }
        }

        protected override void OnContextMenuButtonClick(object sender, RoutedEventArgs e)
        {
            ContextMenu contextMenu = null;
            // The menus are rebuilt before every open, so each click gets a fresh ContextMenu
            // whose IsOpen starts false and is set to true by the toggle below.
            InitializeFormatContextMenu();
            // The sender is matched by reference against the five buttons. A sender that is none
            // of them leaves contextMenu null, and nothing opens.
            if (sender == contextMenuButton)
            {
                contextMenu = _formatContextMenu;
            }
            else if (sender == _contextMenuButton1)
            {
                contextMenu = _formatSignPrefixContextMenu;
            }
            else if (sender == _contextMenuButton2)
            {
                contextMenu = _formatSignSuffixContextMenu;
            }
            else if (sender == _contextMenuButton3)
            {
                contextMenu = _formatSign2PrefixContextMenu;
            }
            else if (sender == _contextMenuButton4)
            {
                contextMenu = _formatSign2SuffixContextMenu;
            }

            if (contextMenu != null)
            {
                // The menu opens to the right of the button that was clicked.
                contextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Right;
                contextMenu.PlacementTarget = sender as UIElement;
                contextMenu.IsOpen = !contextMenu.IsOpen;
            }
        }

        protected override void InitializeFormatContextMenu()
        {
            _formatContextMenu = new ContextMenu();
            _formatSignPrefixContextMenu = new ContextMenu();
            _formatSignSuffixContextMenu = new ContextMenu();
            _formatSign2PrefixContextMenu = new ContextMenu();
            _formatSign2SuffixContextMenu = new ContextMenu();

            // Definitions are matched by exact Name. A definition with any other name is ignored,
            // and a menu whose name is missing from the definitions stays empty.
            foreach (var pattern in FormatSettingEditor.Definition.PatternDefinitions)
            {
                if (pattern.Name == "Digit")
                {
                    // Each call pairs one menu with the text box of the same pattern name.
                    PatternMenuBuilder.AddGroupMenus(_formatContextMenu, pattern, _formatTextBox);
                }
                else if (pattern.Name == "PositivePrefix")
                {
                    PatternMenuBuilder.AddGroupMenus(_formatSignPrefixContextMenu, pattern, _formatSignPrefixTextBox);
                }
                else if (pattern.Name == "PositiveSuffix")
                {
                    PatternMenuBuilder.AddGroupMenus(_formatSignSuffixContextMenu, pattern, _formatSignSuffixTextBox);
                }
                else if (pattern.Name == "NegativePrefix")
                {
                    PatternMenuBuilder.AddGroupMenus(_formatSign2PrefixContextMenu, pattern, _formatSign2PrefixTextBox);
                }
                else if (pattern.Name == "NegativeSuffix")
                {
                    PatternMenuBuilder.AddGroupMenus(_formatSign2SuffixContextMenu, pattern, _formatSign2SuffixTextBox);
                }
            }
        }

        protected override string GetFormatSettingSource()
        {
            // Returns the NumberDisplayFormatSetting resource string, which the base class takes
            // as the source of the format settings and samples.
            return SR.GetString("NumberDisplayFormatSetting");
        }

        protected override void OnPatternSelectionChanged(SelectionChangedEventArgs e)
        {
            FormatSample sample = null;
            FormatSetting setting = FormatSettingEditor;
            // SelectedIndex is used directly as an index into Samples, so the list view items must
            // match the sample order. A cleared selection gives -1 and leaves the text boxes as they are.
            if (patternListView.SelectedIndex < 0)
            {
                return;
            }
            sample = setting.Samples[patternListView.SelectedIndex];
            // The loop stops at the shorter of the two lists. A sample with three names and two
            // values sets only the first two named boxes. A name matching no case is skipped, and
            // boxes the sample does not name keep their text.
            for (int i = 0; i < sample.PatternNames.Count && i < sample.PatternValues.Count; i++)
            {
                var newText = sample.PatternValues[i];
                switch (sample.PatternNames[i])
                {
                    case "Digit":
                        _formatTextBox.Text = newText;
                        break;
                    case "PositivePrefix":
                        _formatSignPrefixTextBox.Text = newText;
                        break;
                    case "PositiveSuffix":
                        _formatSignSuffixTextBox.Text = newText;
                        break;
                    case "NegativePrefix":
                        _formatSign2PrefixTextBox.Text = newText;
                        break;
                    case "NegativeSuffix":
                        _formatSign2SuffixTextBox.Text = newText;
                        break;
                }
            }
        }

        protected override void SummitPattern()
        {
            // Runs the preview build first. On success it clears HasFormatError, which decides
            // whether anything is saved.
            UpdatePattern("");
            // With an empty digit box nothing is saved and PropertyValue keeps its old value, even
            // if the sign boxes hold text.
            if (!HasFormatError && !string.IsNullOrEmpty(_formatTextBox.Text))
            {
                // Builds the set the same way UpdatePattern does, storing null when no
                // five-parameter constructor exists. Unlike in UpdatePattern, an exception here is
                // not caught in this method.
                Type fType = PropertyValue._bridge.PropertyType;
                ConstructorInfo[] cCtors = fType.GetConstructors(BindingFlags.NonPublic | BindingFlags.Instance);
                object numberDisplayFieldsetInstance = null;
                for (int i = 0; i < cCtors.Length; i++)
                {
                    if (cCtors[i].GetParameters().Length == 5)
                        numberDisplayFieldsetInstance = cCtors[i].Invoke(new object[] { _formatTextBox.Text, _formatSignPrefixTextBox.Text, _formatSignSuffixTextBox.Text, _formatSign2PrefixTextBox.Text, _formatSign2SuffixTextBox.Text });
                }
                // The saved value is a new instance built from the text boxes; it replaces the
                // original set, which OnLoaded left untouched.
                PropertyValue.Value = numberDisplayFieldsetInstance;
            }
        }
    }
}
