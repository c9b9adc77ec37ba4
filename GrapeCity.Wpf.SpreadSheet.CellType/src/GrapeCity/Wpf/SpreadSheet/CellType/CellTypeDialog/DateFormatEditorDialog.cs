/*
 * Edits the FieldSet format of a date cell with a live preview in a one-cell workbook. OnLoaded
 * places the format text box, the pattern-menu button and the error indicator in a three-column
 * row. When the edited property has a type, it installs a date-time cell type holding the current
 * time in cell [0,0]. Each pattern passes through UpdatePattern, which constructs a format object
 * from the string, sets it as the cell type's FieldSet and redraws the preview, or reports the
 * exception. SummitPattern later stores the text box content in PropertyValue.FormatSetting.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class DateFormatEditorDialog : CellType.CellTypeDialog.IMFormatEditorDialog
    {
        /// <summary>
        /// Date-time cell type shown in the preview. It stays null unless OnLoaded finds the edited
        /// property's type, and UpdatePattern reconfigures it.
        /// </summary>
        private GrapeCity.Wpf.SpreadSheet.CellType.DateTimeCellType _cellType;
        internal override string Title
        {
            get
            {
                return Editors.SR.GetString("SetDateFormatDialog");
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            patternGroupBox.Header = Editors.SR.GetString("DateFormatEditor_SampleGroupBox");

            // Column 0 is star-sized and takes the leftover width; columns 1 and 2 shrink to the
            // button and the error indicator.
            Grid gridFormatAndButton = new Grid();
            gridFormatAndButton.ColumnDefinitions.Add(new ColumnDefinition());
            gridFormatAndButton.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridFormatAndButton.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            _formatTextBox.SetValue(Grid.ColumnProperty, 0);
            _formatTextBox.Margin = new Thickness(0);

            contextMenuButton.SetValue(Grid.ColumnProperty, 1);
            contextMenuButton.Margin = new Thickness(6, 0, 6, 0);

            ErrorIndicator.SetValue(Grid.ColumnProperty, 2);
            ErrorIndicator.Margin = new Thickness(30, 0, 0, 0);

            Border border = new Border();
            border.SetValue(Grid.ColumnProperty, 0);

            gridFormatAndButton.Children.Add(border);

            // Bound to the width of the empty border in the same column, so the text box matches
            // the column rather than its content.
            _formatTextBox.SetBinding(WidthProperty, new Binding("ActualWidth") { Source = border });

            gridFormatAndButton.Children.Add(_formatTextBox);
            gridFormatAndButton.Children.Add(contextMenuButton);
            gridFormatAndButton.Children.Add(ErrorIndicator);

            formatLayoutGrid.Children.Add(gridFormatAndButton);

            Type fieldType = null;
            if (PropertyValue != null)
            {
                fieldType = PropertyValue.FormatSettingDefinition.FieldInfo.PropertyType;
            }
            if (fieldType != null)
            {
                _cellType = new GrapeCity.Wpf.SpreadSheet.CellType.DateTimeCellType() { DropDownButtonVisibility = GrapeCity.Wpf.SpreadSheet.CellType.CellButtonVisibility.NotShow };
                PreviewControl.Workbook.ActiveSheet.Cells[0, 0].CellType = _cellType;
                // date 
                PreviewControl.Workbook.ActiveSheet.Cells[0, 0].Value = DateTime.Now;
            }
        }
        protected override void UpdatePattern(string pattern)
        {
            // Any open edit in the preview grid is ended before the cell type behind it is
            // reconfigured.
            BuiltInCommands.StopEditing.Execute(null, this.PreviewControl);

            if (_formatTextBox != null && pattern != _formatTextBox.Text)
            {
                _formatTextBox.Text = pattern;
            }
            try
            {
                // The property type needs a public constructor taking one string. Without it,
                // startup is null and Invoke throws; like a rejected pattern, this lands in the
                // catch before FieldSet is touched, so the preview cell keeps its previous
                // FieldSet.
                var t = PropertyValue.FormatSettingDefinition.PropertyType;
                var startup = t.GetConstructor(new[] { typeof(string) });
                var fieldSet = startup.Invoke(new object[] { pattern });
                _cellType.GetType().GetProperty("FieldSet").SetValue(_cellType, fieldSet, null);
                _cellType.UpdateProperties();
                PreviewControl.Refresh();
                HideErrorIcon();
                HasFormatError = false;
            }
            catch (Exception e)
            {
                UpdateWhenReceiveException(e);
            }
        }
        protected override void OnContextMenuButtonClick(object sender, RoutedEventArgs e)
        {
            if (_formatContextMenu == null)
            {
                InitializeFormatContextMenu();

                _formatContextMenu.Placement = PlacementMode.Right;
                _formatContextMenu.PlacementTarget = sender as UIElement;
            }

            // Toggling IsOpen lets the same button both open and close the menu.
            _formatContextMenu.IsOpen = !_formatContextMenu.IsOpen;
        }
        protected override void InitializeFormatContextMenu()
        {
            _formatContextMenu = new ContextMenu();

            PatternDefinition pd = null;
            foreach (PatternDefinition d in FormatSettingEditor.Definition.PatternDefinitions)
            {
                if (d.Name == "Pattern")
                {
                    pd = d;
                    break;
                }
            }
            if (pd != null)
                PatternMenuBuilder.AddGroupMenus(_formatContextMenu, pd, _formatTextBox);
        }

        protected override String GetFormatSettingSource()
        {
            return Editors.SR.GetString("DateFormatSetting");
        }

        /// <summary>
        /// Does nothing while HasFormatError is set or the box is empty, so an invalid or blank
        /// pattern never reaches FormatSetting.
        /// </summary>
        protected override void SummitPattern()
        {
            if (!HasFormatError)
            {
                if (!string.IsNullOrEmpty(this._formatTextBox.Text))
                {
                    this.PropertyValue.FormatSetting = this._formatTextBox.Text;
                }
            }
        }
    }
}
