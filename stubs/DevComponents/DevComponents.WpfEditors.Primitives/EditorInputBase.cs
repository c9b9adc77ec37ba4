// Stand-in for DevComponents.WpfEditors.Primitives.EditorInputBase (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors.Primitives
{
    public class EditorInputBase : global::System.Windows.Controls.Control
    {
    }
}
