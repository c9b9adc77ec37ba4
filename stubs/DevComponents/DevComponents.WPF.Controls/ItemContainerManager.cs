// Stand-in for DevComponents.WPF.Controls.ItemContainerManager (class) of the DevComponents WPF controls: declarations written from their callers in the report designer's copy of the controls; not the controls themselves.
namespace DevComponents.WPF.Controls
{
    public abstract class ItemContainerManager
    {
        public global::System.Windows.FrameworkElement ContainerFromIndex(int index, bool create) => default!;
        public global::System.Windows.FrameworkElement ContainerFromItem(object item, bool create) => default!;
        public int IndexFromContainer(global::System.Windows.FrameworkElement container) => default!;
        protected virtual void PrepareItemContainer(global::System.Windows.FrameworkElement container, object item) { }
        public int IndexFromItem(object item) => default!;
        public object ItemFromIndex(int i) => default!;
        public global::System.Collections.Generic.IEnumerable<global::System.Windows.FrameworkElement> RealizedContainers { get; set; }
        public global::System.Collections.Generic.IEnumerable<global::System.Windows.FrameworkElement> VisibleContainers { get; set; }
        public int ItemCount { get; set; }
    }
}
