// Stand-in for DevComponents.WPF.Controls.AdvTreeItemContainerManager (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class AdvTreeItemContainerManager : global::DevComponents.WPF.Controls.TabularControlItemContainerManager
    {
        public AdvTreeItemContainerManager(global::DevComponents.WPF.Controls.AdvTree owner) { }
        public global::System.Collections.Generic.IEnumerable<global::DevComponents.WPF.Controls.AdvTreeNode> AllContainers { get; set; }
        public global::System.Collections.Generic.IEnumerable<global::DevComponents.WPF.Controls.AdvTreeNode> GetExpandedNodes(global::DevComponents.WPF.Controls.AdvTreeNode parent, bool deep) => default!;
        public int GetFlattenedIndexOf(global::DevComponents.WPF.Controls.AdvTreeNode node) => default!;
        public double GetFullExtent(global::DevComponents.WPF.Controls.AdvTreeNode parent) => default!;
        public int GetLogicalExtent() => default!;
        public global::DevComponents.WPF.Controls.AdvTreeNode GetNodeAtFlattenedIndex(int index, bool create) => default!;
        public void ResumeLayout() { }
        public void SuspendLayout() { }
        public global::System.Collections.Generic.IEnumerable<global::DevComponents.WPF.Controls.AdvTreeNode> VisibleTreeNodes { get; set; }
    }
}
