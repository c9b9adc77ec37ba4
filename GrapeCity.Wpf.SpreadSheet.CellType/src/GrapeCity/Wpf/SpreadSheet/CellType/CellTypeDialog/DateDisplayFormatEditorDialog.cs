/*
 * Edits the display format of a date cell and previews it live. OnLoaded lays the format text box,
 * the pattern-menu button and the error indicator out in one three-column row. It then puts a
 * date-time cell type, showing the current time, into cell [0,0] of the preview workbook.
 * UpdatePattern turns each pattern string into an instance of the format setting's property type,
 * assigns it to that cell type's DisplayFieldSet and refreshes the preview, or hands the exception
 * to UpdateWhenReceiveException. SummitPattern copies the text box back to
 * PropertyValue.FormatSetting only if the last update left HasFormatError false.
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
    public class DateDisplayFormatEditorDialog : CellType.CellTypeDialog.IMFormatEditorDialog
    {
        /// <summary>
        /// Preview cell type. It exists only when OnLoaded found a property type, and UpdatePattern
        /// reconfigures it on every pattern change.
        /// </summary>
        private GrapeCity.Wpf.SpreadSheet.CellType.DateTimeCellType _cellType;
        protected override void OnLoaded()
        {
            base.OnLoaded();
            patternGroupBox.Header = Editors.SR.GetString("DateDisplayFormatEditor_SampleGroupBox");
            
            Grid gridFormatAndButton = new Grid();
            gridFormatAndButton.ColumnDefinitions.Add(new ColumnDefinition());
            gridFormatAndButton.ColumnDefinitions.Add(new ColumnDefinition(){Width = GridLength.Auto});
            gridFormatAndButton.ColumnDefinitions.Add(new ColumnDefinition(){Width = GridLength.Auto});

            _formatTextBox.SetValue(Grid.ColumnProperty, 0);
            _formatTextBox.Margin = new Thickness(0);

            contextMenuButton.SetValue(Grid.ColumnProperty, 1);
            contextMenuButton.Margin = new Thickness(6, 0, 6, 0);

            ErrorIndicator.SetValue(Grid.ColumnProperty, 2);
            ErrorIndicator.Margin = new Thickness(25, 0, 0, 0);

            // The empty border shares the star-sized column 0 with the text box; binding the box
            // width to the border's ActualWidth makes the box follow the column width instead of
            // sizing to its text.
            Border border = new Border();
            border.SetValue(Grid.ColumnProperty, 0);
            
            gridFormatAndButton.Children.Add(border);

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
                // Hiding the drop-down button leaves only the formatted value in the preview cell.
                _cellType = new GrapeCity.Wpf.SpreadSheet.CellType.DateTimeCellType() { DropDownButtonVisibility = GrapeCity.Wpf.SpreadSheet.CellType.CellButtonVisibility.NotShow };
                PreviewControl.Workbook.ActiveSheet.Cells[0, 0].CellType = _cellType;
                // date 
                PreviewControl.Workbook.ActiveSheet.Cells[0, 0].Value = DateTime.Now;
            }
        }

        internal override string Title
        {
            get
            {
                return Editors.SR.GetString("SetDateDisplayFormatDialog");
            }
        }
        protected override void UpdatePattern(string pattern)
        {
            BuiltInCommands.StopEditing.Execute(null, this.PreviewControl);

            // Writing only a differing pattern avoids reassigning the box when the pattern came
            // from the box itself.
            if (_formatTextBox != null && pattern != _formatTextBox.Text)
            {
                _formatTextBox.Text = pattern;
            }
            try
            {
                // GetConstructor yields null when the type has no public string constructor, so
                // Invoke then throws. That, a parse failure (wrapped in TargetInvocationException)
                // or a missing DisplayFieldSet property all end in the catch.
                var t = PropertyValue.FormatSettingDefinition.PropertyType;
                var startup = t.GetConstructor(new[] { typeof(string) });
                var displayFieldSet = startup.Invoke(new object[] { pattern });
                _cellType.GetType().GetProperty("DisplayFieldSet").SetValue(_cellType, displayFieldSet, null);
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
            // The menu is built and anchored to the right of the clicked button on the first click
            // only; every click then toggles it.
            if (_formatContextMenu == null)
            {
                InitializeFormatContextMenu();

                _formatContextMenu.Placement = PlacementMode.Right;
                _formatContextMenu.PlacementTarget = sender as UIElement;
            }

            _formatContextMenu.IsOpen = !_formatContextMenu.IsOpen;
        }
        protected override void InitializeFormatContextMenu()
        {
            _formatContextMenu = new ContextMenu();

            PatternDefinition pd = null;
            // Menu groups come from the first pattern definition named Pattern; if none exists,
            // the menu stays empty.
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
            return Editors.SR.GetString("DateDisplayFormatSetting");
        }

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
