// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvTabularControl (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class AdvTabularControl : global::System.Windows.Controls.ItemsControl, global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.IColumnsOwner
    {
        public global::System.Windows.Controls.ScrollViewer ScrollViewer { get; set; }
        public object ItemsHost { get; set; }
        public global::System.Collections.Generic.IEnumerable<global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.PinnedColumnsSeparator> GetVisuals<T>() => default!;
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvTableVirtualization VirtualizingMode { get; set; }
        public bool SuppressCellVirtualization { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnDefinitionCollection ColumnDefinitions { get; set; }
    }
}
