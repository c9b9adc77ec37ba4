// Stand-in for DevComponents.WPF.Controls.VirtualizingTreePanel (class) of the DevComponents WPF controls: the panel that hosts the tree's node containers, written from its callers in the report designer's copy of the controls.
namespace DevComponents.WPF.Controls
{
    public class VirtualizingTreePanel : global::System.Windows.Controls.StackPanel
    {
    }
}
