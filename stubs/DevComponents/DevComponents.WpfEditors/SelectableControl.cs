// Stand-in for DevComponents.WpfEditors.SelectableControl (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WpfEditors
{
    public class SelectableControl : global::System.Windows.Controls.Control
    {
    }
}
