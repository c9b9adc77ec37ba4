/*
 * Provides a dialog for editing a single text-format string, with the fields editor hidden.
 * OnLoaded places the format text box, menu button and error indicator in one row. When the edited
 * property has an owner type, it also puts a new instance of that type into the preview sheet.
 * UpdatePattern checks a pattern by assigning it to a throwaway GcTextBox, then copies it into the
 * text box and the preview's Format property. SummitPattern clears the property for an empty box,
 * or writes the text through TextValue when no error is pending. SamplePattern is a plain pair of
 * a pattern string and its description.
 */
using System;
using System.Data;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using GrapeCity.Wpf.SpreadSheet.CellTypeInternal;
using GrapeCity.Wpf.SpreadSheet.Chart.Common;
using GrapeCity.Wpf.SpreadSheet.Ribbon;
using GrapeCity.Wpf.SpreadSheet.UIAdorners;

namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    [System.ComponentModel.DesignTimeVisible(false)]
    public class TextFormatEditorDialog : IMFormatEditorDialog
    {
        #region Fields
        private string _originalFormat;
        private CellTypeBase _previewType;
        #endregion
      
        #region Constructor
        public TextFormatEditorDialog(object format)
        {
            // A format that is not a string becomes null.
            _originalFormat = format as string;
        }

        /// <summary>
        /// The parameterless form starts with an empty format, which OnLoaded does not copy into
        /// the box.
        /// </summary>
        public TextFormatEditorDialog()
            : this(string.Empty)
        {
        }
        #endregion

        #region Public Properties

        public string OriginalFormat
        {
            get
            {
                return _originalFormat;
            }

            // The preview is updated only when the new format is non-empty and OnLoaded has
            // already created _previewType; earlier assignments reach the box through OnLoaded
            // copying _originalFormat.
            set
            {
                if (_originalFormat != value)
                {
                    _originalFormat = value;
                    if (!string.IsNullOrEmpty(_originalFormat) && this._previewType != null)
                    {
                        this.UpdatePattern(_originalFormat);
                    }
                }
            }
        }


        internal override string Title
        {
            get
            {
                return SR.GetString("SetEditFormatDialog");
            }
        }

        #endregion

        #region Override Methods
        protected override void OnLoaded()
        {
            base.OnLoaded();
            this.patternGroupBox.Header = SR.GetString("EditFormatEditor_SampleGroupBox");

            // Don't need to show the fieldsEditor for Edit.
            this.fieldsEditor.Visibility = System.Windows.Visibility.Collapsed;

            var formatGrid = new Grid();
            formatGrid.ColumnDefinitions.Add(new ColumnDefinition());
            formatGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            formatGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = GridLength.Auto });
            // The Border shares column 0 with the text box, and the box's Width is bound to its
            // ActualWidth, so the box fills that star column.
            Border border = new Border();

            border.SetValue(Grid.ColumnProperty, 0);
            this._formatTextBox.SetValue(Grid.ColumnProperty, 0);
            this._formatTextBox.Margin = new Thickness(0);
            Binding widthBinding = new Binding("ActualWidth");
            widthBinding.Source = border;
            this._formatTextBox.SetBinding(FrameworkElement.WidthProperty, widthBinding);

            contextMenuButton.SetValue(Grid.ColumnProperty, 1);
            contextMenuButton.Margin = new Thickness(6, 0, 6, 0);

            ErrorIndicator.SetValue(Grid.ColumnProperty, 2);
            ErrorIndicator.Margin = new Thickness(25, 0, 0, 0);

            formatGrid.Children.Add(border);
            formatGrid.Children.Add(this._formatTextBox);
            formatGrid.Children.Add(contextMenuButton);
            formatGrid.Children.Add(ErrorIndicator);

            this.formatLayoutGrid.Children.Add(formatGrid);

            // A null PropertyValue leaves type null, and no preview cell type is created.
            var type = null as Type;
            if (this.PropertyValue != null)
            {
                type = this.PropertyValue.ParentProperty.Owner.TargetType;
            }

            if (type != null)
            {
                // The false argument is passed to the owner type's constructor; if the result is
                // not a CellTypeBase, _previewType is null.
                this._previewType = Activator.CreateInstance(type, false) as CellTypeBase;

                this.PreviewControl.Workbook.ActiveSheet.Cells[0, 0].CellType = this._previewType;
            }

            // Only a non-empty original format is copied into the box.
            if (!string.IsNullOrEmpty(_originalFormat))
            {
                this._formatTextBox.Text = _originalFormat;
            }
        }

        protected override void UpdatePattern(string pattern)
        {
            BuiltInCommands.StopEditing.Execute(null, this.PreviewControl);

            try
            {
                // Assigning Format to a throwaway GcTextBox is the validity check. An exception
                // reports the error and returns before the text box or the preview changes.
                var gctextBox = new GcTextBox();
                gctextBox.Format = pattern;
            }
            catch (Exception ex)
            {
                this.UpdateWhenReceiveException(ex);
                return;
            }

            if (this._formatTextBox != null)
            {
                // The box is written only when it differs, so a pattern that came from the box
                // itself is not written back.
                if (pattern != this._formatTextBox.Text)
                {
                    this._formatTextBox.Text = pattern;
                }
            }

            // Format is set by reflection on whatever concrete type _previewType has.
            this._previewType.GetType().GetProperty("Format").SetValue(this._previewType, pattern, null);
            (this.PreviewControl.Workbook.ActiveSheet.Cells[0].CellType as TextCellType).UpdateProperties();
            PreviewControl.Refresh();


            // Clears any earlier error only after the preview has taken the pattern.
            this.HideErrorIcon();
            this.HasFormatError = false;
        }

        protected override void OnContextMenuButtonClick(object sender, RoutedEventArgs e)
        {
            // The menu is built once, on the first click, and its placement target is fixed to
            // that first sender; later clicks only toggle it.
            if (this._formatContextMenu == null)
            {
                this.InitializeFormatContextMenu();
                this._formatContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                this._formatContextMenu.PlacementTarget = sender as UIElement;
            }

            this._formatContextMenu.IsOpen = !this._formatContextMenu.IsOpen;
        }

        protected override void InitializeFormatContextMenu()
        {
            this._formatContextMenu = new ContextMenu();
            PatternDefinition formatPattern = null;
            // Uses the first definition named Format; without one, the menu stays empty.
            foreach (var patternDefinition in this.FormatSettingEditor.Definition.PatternDefinitions)
            {
                if (patternDefinition.Name == "Format")
                {
                    formatPattern = patternDefinition;
                    break;
                }
            }

            if (formatPattern != null)
            {
                PatternMenuBuilder.AddGroupMenus(_formatContextMenu, formatPattern, this._formatTextBox);
            }
        }

        protected override string GetFormatSettingSource()
        {
            return SR.GetString("EditFormatSetting");
        }

        protected override void SummitPattern()
        {
            // An empty box clears the property regardless of HasFormatError; otherwise the text is
            // written only when the last check passed.
            if (string.IsNullOrEmpty(this._formatTextBox.Text))
            {
                this.PropertyValue.ClearValue();
            }
            else
            {
                if (!this.HasFormatError)
                {
                    this.PropertyValue.TextValue = this._formatTextBox.Text;
                }
            }
        }

        #endregion 
    }

    /// <summary>
    /// Mutable value type; a default instance has both strings null.
    /// </summary>
    public struct SamplePattern
    {
        private string _pattern;

        private string _description;

        public SamplePattern(string pattern, string description)
        {
            this._pattern = pattern;
            this._description = description;
        }

        public string Pattern { get => _pattern; set => _pattern = value; }
        public string Description { get => _description; set => _description = value; }
    }

}
