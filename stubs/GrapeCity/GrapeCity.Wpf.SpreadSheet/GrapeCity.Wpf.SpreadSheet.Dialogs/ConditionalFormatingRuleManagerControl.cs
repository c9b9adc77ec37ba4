// Stand-in for GrapeCity.Wpf.SpreadSheet.Dialogs.ConditionalFormatingRuleManagerControl (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    public class ConditionalFormatingRuleManagerControl : global::System.Windows.Controls.UserControl, global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl
    {
        public ConditionalFormatingRuleManagerControl(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread) { }
        public void UpdateItem(int index, global::GrapeCity.Wpf.SpreadSheet.Dialogs.ICfRuleData arg1) { }
        void global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.AttachToDialogWindow(global::GrapeCity.Wpf.SpreadSheet.Dialogs.DesignerDialogBase dialog) { }
        bool global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.Execute() => default!;
        void global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.OnClosing() { }
        bool global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.ValidateValue() => default!;
        void global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.OnShown() { }
        global::System.Windows.Input.ICommand global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.Command { get => default!; set { } }
        object global::GrapeCity.Wpf.SpreadSheet.Dialogs.IDialogControl.Value { get => default!; set { } }
    }
}
