// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal interface IDialogControl
    {
        double ActualWidth { get; }
        void AttachToDialogWindow(global::GrapeCity.Wpf.SpreadSheet.Dialogs.DesignerDialogBase dialog);
        bool Execute();
        void OnClosing();
        bool ValidateValue();
        void OnShown();
        global::System.Windows.Input.ICommand Command { get; set; }
        object Value { get; set; }
    }
}
