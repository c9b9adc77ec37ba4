// Stand-in for DevComponents.WpfEditors.Primitives.EditorButton (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors.Primitives
{
    public class EditorButton : global::System.Windows.Controls.Button
    {
        public bool IsChecked { get; set; }
    }
}
