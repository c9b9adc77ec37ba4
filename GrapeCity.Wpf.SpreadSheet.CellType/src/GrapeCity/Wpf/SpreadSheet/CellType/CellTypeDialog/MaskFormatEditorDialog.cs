/*
 * Edits the mask format of a mask cell with a preview in a one-cell workbook. OnLoaded lays the
 * format text box, the pattern-menu button and the error indicator out in a three-column row, then
 * installs a mask cell type in cell [0,0]. UpdatePattern builds a format object from the text box,
 * applies it to the cell type and also writes the cell type's FieldSet straight into
 * PropertyValue.Value. SummitPattern then stores the text in PropertyValue.FormatSetting when no
 * error is pending.
 */
using System;
using System.Text;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class MaskFormatEditorDialog : CellType.CellTypeDialog.IMFormatEditorDialog
    {
        /// <summary>
        /// Mask cell type in the preview cell; it is created only when OnLoaded finds the edited
        /// property's type.
        /// </summary>
        private GrapeCity.Wpf.SpreadSheet.CellType.MaskCellType _cellType;

        internal override string Title
        {
            get
            {
                return Editors.SR.GetString("SetMaskFormatDialog");
            }
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
            patternGroupBox.Header = Editors.SR.GetString("MaskFormatEditor_SampleGroupBox");

            Grid gridFormatAndButton = new Grid();
            gridFormatAndButton.ColumnDefinitions.Add(new ColumnDefinition());
            gridFormatAndButton.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            gridFormatAndButton.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });

            _formatTextBox.SetValue(Grid.ColumnProperty, 0);
            _formatTextBox.Margin = new Thickness(0);

            contextMenuButton.SetValue(Grid.ColumnProperty, 1);
            contextMenuButton.Margin = new Thickness(6, 0, 6, 0);

            ErrorIndicator.SetValue(Grid.ColumnProperty, 2);
            ErrorIndicator.Margin = new Thickness(25, 0, 0, 0);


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
                // No value is put in the preview cell, so it starts empty.
                _cellType = new GrapeCity.Wpf.SpreadSheet.CellType.MaskCellType();
                PreviewControl.Workbook.ActiveSheet.Cells[0, 0].CellType = _cellType;
            }
        }
        protected override void UpdatePattern(string pattern)
        {
            BuiltInCommands.StopEditing.Execute(null, this.PreviewControl);

            // An empty pattern leaves the text box as it is, and the field set is built from the
            // box text below. So UpdatePattern("") with "abc" in the box rebuilds the "abc" mask.
            if (pattern != _formatTextBox.Text && !string.IsNullOrEmpty(pattern))
            {
                _formatTextBox.Text = pattern;
            }
            try
            {
                var t = PropertyValue.FormatSettingDefinition.PropertyType;
                var startup = t.GetConstructor(new[] { typeof(string) });
                var fieldSet = startup.Invoke(new object[] { _formatTextBox.Text });

                _cellType.GetType().GetProperty("FieldSet").SetValue(_cellType, fieldSet, null);
                // While flag is set, the first successful build is overridden by the property's
                // current value. The flag is then cleared, so later updates use the typed pattern.
                if (flag)
                {
                    _cellType.GetType().GetProperty("FieldSet").SetValue(_cellType, PropertyValue.Value, null);
                    flag = false;
                }
                _cellType.UpdateProperties();
                // Every successful update pushes the cell type's FieldSet back into
                // PropertyValue.Value, not only the final commit.
                this.PropertyValue.Value = _cellType.FieldSet;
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
            // Built and anchored to the right of the clicked button on the first click; later
            // clicks only toggle it.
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
            // The first definition named Pattern fills the menu; without one, the menu opens
            // empty.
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
            return Editors.SR.GetString("MaskFormatSetting");
        }

        /// <summary>
        /// Sets FormatSetting only when no error is pending and the box has text;
        /// PropertyValue.Value was already updated by UpdatePattern.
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

        /// <summary>
        /// Defaults to false; UpdatePattern reads it and clears it after use.
        /// </summary>
        private bool flag;
    }
}
