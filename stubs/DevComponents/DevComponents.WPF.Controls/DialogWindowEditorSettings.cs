// Stand-in for DevComponents.WPF.Controls.DialogWindowEditorSettings (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class DialogWindowEditorSettings : global::DevComponents.WPF.Controls.EditorSettings
    {
        public bool CreateNewIfNull { get; set; }
        public global::System.Windows.DataTemplate DialogWindowContentTemplate { get; set; }
        public global::System.Windows.Style DialogWindowStyle { get; set; }
        public string DialogWindowTitle { get; set; }
    }
}
