// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ItemContainerManager (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class ItemContainerManager
    {
        public ItemContainerManager(global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvTreeNode node) { }
        public virtual global::System.Windows.FrameworkElement ContainerFromItem(object item, bool create) => default!;
        protected virtual void OnContainerVirtualizing(global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ItemContainerEventArgs e) { }
        public int IndexFromItem(object item) => default!;
        public int ItemCount { get; set; }
        public object ContainerFromIndex(int index, bool create) => default!;
        public virtual bool IsVirtualizing { get; set; }
        public virtual object ItemFromContainer(global::System.Windows.FrameworkElement container) => default!;
        public global::System.Collections.Generic.IEnumerable<global::System.Windows.FrameworkElement> VisibleContainers { get; set; }
        public global::System.Collections.Generic.IEnumerable<global::System.Windows.FrameworkElement> HiddenContainers { get; set; }
        protected global::System.Windows.FrameworkElement HostContainer { get; set; }
    }
}
