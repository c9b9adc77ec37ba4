// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.FormatCellsControl (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    /// <summary>
    /// Constructors in this stub ignore their arguments, and NumberFormat returns null. The
    /// explicit IDialogControl members do nothing: Execute and ValidateValue return false, Command
    /// and Value read as null, and their setters drop what they are given. The auto-properties,
    /// such as StyleFormat and the four views, do keep what is assigned.
    /// </summary>
    public class FormatCellsControl : global::System.Windows.Controls.UserControl, global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl
    {
        public bool? IsMergedCell { get; set; }
        public global::GrapeCity.Spreadsheet.StyleFormat StyleFormat { get; set; }
        public FormatCellsControl(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Spreadsheet.IRange range, global::GrapeCity.Spreadsheet.StyleFormat styleFormat, object numFmtCategory, object cellValue, bool isFontTabOnly = default) { }
        public FormatCellsControl(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Spreadsheet.IRange range, global::GrapeCity.Spreadsheet.StyleFormat styleFormat, global::GrapeCity.Wpf.SpreadSheet.Dialogs.FormatCellsTabs activeTab, object cellValue = default, bool isTable = default) { }
        public FormatCellsControl(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Spreadsheet.StyleFormat styleFormat) { }
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.INumberFormatView NumberFormatView { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.IFontView FontView { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.IBorderView BorderView { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.IFillView FillView { get; set; }
        internal static global::GrapeCity.Wpf.SpreadSheet.Dialogs.FormatCellsControl NumberFormat(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Spreadsheet.StyleFormat styleFormat, object value) => default!;
        public FormatCellsControl(global::GrapeCity.Wpf.SpreadSheet.BelnoRex arg0, global::GrapeCity.Spreadsheet.IRange selection, global::GrapeCity.Spreadsheet.StyleFormat customStyleFormat, global::GrapeCity.Wpf.SpreadSheet.Dialogs.FormatCellsTabs number, bool arg4, object arg5, bool arg6, bool arg7) { }
        void global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.AttachToDialogWindow(global::GrapeCity.Wpf.SpreadSheet.Dialogs.DesignerDialogBase dialog) { }
        bool global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.Execute() => default!;
        void global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.OnClosing() { }
        bool global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.ValidateValue() => default!;
        void global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.OnShown() { }
        global::System.Windows.Input.ICommand global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.Command { get => default!; set { } }
        object global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.Value { get => default!; set { } }
    }
}
