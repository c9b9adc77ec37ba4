// Stand-in for DevComponents.WPF.Controls.AdvTreeNode (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public class AdvTreeNode : global::DevComponents.WPF.Controls.AdvRowControl, global::DevComponents.WPF.Controls.IItemsControl
    {
        global::DevComponents.WPF.Controls.ItemsCollection _items;
        public global::DevComponents.WPF.Controls.ItemsCollection Items => _items ??= new global::DevComponents.WPF.Controls.ItemsCollection(this);
        public bool HasItems => Items.Count > 0;
        public global::System.Windows.Controls.Panel ItemsHost { get; set; }
        public bool IsItemItsOwnContainer(object item) => item is AdvTreeNode;
        public global::System.Windows.FrameworkElement GetContainerForItem(object item) => new AdvTreeNode();
        public void PrepareContainer(global::System.Windows.FrameworkElement container, object item) { }
        public void ClearContainer(global::System.Windows.FrameworkElement container) { }
        /// <summary>
        /// Collapse and ExpandToLevel do nothing in this stub and leave IsExpanded as it was, while
        /// the control changes the node's expansion.
        /// </summary>
        public void Collapse(bool deep) { }
        public bool CanUserCollapse { get; set; }
        public bool CellSelect { get; set; }
        public global::System.Windows.FrameworkElement Expander { get; set; }
        public void ExpandToLevel(int level) { }
        public int HeaderHeight { get; set; }
        public int HierarchyLevel { get; set; }
        public static readonly global::System.Windows.ComponentResourceKey HorizontalRootLinePenKey = new global::System.Windows.ComponentResourceKey(typeof(AdvTreeNode), "HorizontalRootLinePenKey");
        public double Indent { get; set; }
        public void InvalidateSelectionBoxState() { }
        public bool IsExpanded { get; set; }
        public global::DevComponents.WPF.Controls.ItemContainerManager ItemContainerManager { get; set; }
        public global::DevComponents.WPF.Controls.AdvTreeNode ParentNode { get; set; }
        public global::DevComponents.WPF.Controls.AdvTree ParentTree { get; set; }
        public global::System.Windows.FrameworkElement SelectionBoxContainer { get; set; }
        public double TreeIndent { get; set; }
        public static readonly global::System.Windows.ComponentResourceKey VerticalRootLinePenKey = new global::System.Windows.ComponentResourceKey(typeof(AdvTreeNode), "VerticalRootLinePenKey");
        public global::DevComponents.WPF.Controls.AdvTreeNodeInheritsColumnsMode InheritsColumns { get; set; }
        /// <summary>
        /// Always false in this stub, without looking at the columns, unlike the control.
        /// </summary>
        public bool VerifyHasCellData(global::DevComponents.WPF.Controls.ColumnDefinitionCollection columnDefinitions) => default!;
    }
}
