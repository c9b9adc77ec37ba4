// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.NameManager.DuplicateValuesFormatControl (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs.NameManager
{
    public class DuplicateValuesFormatControl : global::System.Windows.Controls.UserControl, global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl
    {
        public DuplicateValuesFormatControl(global::System.Windows.Controls.Control spread, global::GrapeCity.Spreadsheet.Reference[] refrencsArr) { }
        void global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.AttachToDialogWindow(global::GrapeCity.Wpf.SpreadSheet.Dialogs.DesignerDialogBase dialog) { }
        bool global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.Execute() => default!;
        void global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.OnClosing() { }
        bool global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.ValidateValue() => default!;
        void global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.OnShown() { }
        global::System.Windows.Input.ICommand global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.Command { get => default!; set { } }
        object global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.Value { get => default!; set { } }
    }
}
