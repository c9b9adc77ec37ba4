// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.IMFormatEditorDialog (class) of the maker's input-control library: the base of the format
// editor dialogs of the cell-type dialog, holding their shared parts (pattern text box, menu button, error mark, sample list and preview sheet).
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog
{
    public class IMFormatEditorDialog : global::System.Windows.Controls.UserControl
    {
        public IMFormatEditorDialog()
        {
            Loaded += (sender, e) => OnLoaded();
        }

        internal global::PropertyEditorValue PropertyValue { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.CellType.CellTypeDialog.FormatSetting FormatSettingEditor { get; set; }
        internal global::GrapeCity.Wpf.SpreadSheet.BelnoRex PreviewControl { get; set; }
        internal global::System.Windows.Controls.TextBox _formatTextBox = new global::System.Windows.Controls.TextBox();
        internal global::System.Windows.Controls.Button contextMenuButton = new global::System.Windows.Controls.Button();
        internal global::System.Windows.Controls.ContextMenu _formatContextMenu = new global::System.Windows.Controls.ContextMenu();
        internal global::System.Windows.Controls.Image ErrorIndicator { get; } = new global::System.Windows.Controls.Image { Visibility = global::System.Windows.Visibility.Collapsed };
        internal global::System.Windows.Controls.GroupBox patternGroupBox = new global::System.Windows.Controls.GroupBox();
        internal global::System.Windows.Controls.ListView patternListView = new global::System.Windows.Controls.ListView();
        internal global::System.Windows.Controls.Grid formatLayoutGrid = new global::System.Windows.Controls.Grid();
        internal global::System.Windows.Controls.Grid fieldsEditor = new global::System.Windows.Controls.Grid();

        internal virtual string Title { get; set; }
        internal bool HasFormatError { get; set; }

        protected virtual void OnLoaded() { }
        internal virtual void ClearFields() { }
        internal virtual void ClearPatternInputs() { }
        protected virtual void UpdatePattern(string pattern) { }
        protected virtual void OnContextMenuButtonClick(object sender, global::System.Windows.RoutedEventArgs e) { }
        protected virtual void InitializeFormatContextMenu() { }
        protected virtual string GetFormatSettingSource() => default;
        protected virtual void SummitPattern() { }
        protected virtual void OnPatternSelectionChanged(global::System.Windows.Controls.SelectionChangedEventArgs e) { }
        internal void ApplySettings() { }

        /// <summary>Shows the error mark with the message of the exception that the preview raised.</summary>
        internal void UpdateWhenReceiveException(global::System.Exception e)
        {
            HasFormatError = true;
            ErrorIndicator.ToolTip = e?.Message;
            ErrorIndicator.Visibility = global::System.Windows.Visibility.Visible;
        }

        internal void HideErrorIcon()
        {
            HasFormatError = false;
            ErrorIndicator.Visibility = global::System.Windows.Visibility.Collapsed;
        }

        internal global::System.Windows.Controls.TextBlock CreateTextBlock() => new global::System.Windows.Controls.TextBlock();
        internal global::System.Windows.Controls.TextBox CreateTextBox(bool readOnly) => new global::System.Windows.Controls.TextBox { IsReadOnly = readOnly };
        internal global::System.Windows.Controls.Button CreateButton(bool isDefault) => new global::System.Windows.Controls.Button { IsDefault = isDefault };
        internal global::System.Windows.Controls.TextBlock NewTextBlock() => CreateTextBlock();
        internal global::System.Windows.Controls.TextBox NewGcTextBox(bool readOnly) => CreateTextBox(readOnly);
        internal global::System.Windows.Controls.Button NewMenuButton(bool isDefault) => CreateButton(isDefault);
    }
}
