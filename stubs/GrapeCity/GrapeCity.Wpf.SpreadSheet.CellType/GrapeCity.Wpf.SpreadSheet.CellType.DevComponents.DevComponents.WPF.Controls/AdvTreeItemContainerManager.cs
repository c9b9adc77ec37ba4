// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvTreeItemContainerManager (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class AdvTreeItemContainerManager
    {
        public void NotifyContainerVirtualizing(global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ItemContainerEventArgs e) { }
    }
}
