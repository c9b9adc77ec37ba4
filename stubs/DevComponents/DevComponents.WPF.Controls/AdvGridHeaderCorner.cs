// Stand-in for DevComponents.WPF.Controls.AdvGridHeaderCorner (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class AdvGridHeaderCorner : global::System.Windows.Controls.Control
    {
    }
}
