// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvTreeNode (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class AdvTreeNode : global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvRowControl
    {
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.IParentTree ParentTree { get; set; }
        public bool IsExpanded { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvTreeNodeItemContainerManager ItemContainerManager { get; set; }
        public static object HorizontalRootLinePenKey { get; set; }
        public static object VerticalRootLinePenKey { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.IExpander Expander { get; set; }
        public bool HasItems { get; set; }
        public int HeaderHeight { get; set; }
        public double Indent { get; set; }
        public object Item { get; set; }
    }
}
