// Stand-in for DevComponents.WpfEditors.Primitives.EditorUpDownButton (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors.Primitives
{
    public class EditorUpDownButton : global::System.Windows.Controls.Control
    {
    }
}
