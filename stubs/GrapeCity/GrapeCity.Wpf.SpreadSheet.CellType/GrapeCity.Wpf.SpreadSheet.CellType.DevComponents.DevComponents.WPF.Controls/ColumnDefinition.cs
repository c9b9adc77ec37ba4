// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnDefinition (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class ColumnDefinition : global::System.Windows.DependencyObject
    {
        public global::System.Windows.Visibility GridLineVisibility { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnPin Pin { get; set; }
        public double PixelWidth { get; set; }
        public bool IsAutoSizing { get; set; }
        public global::System.Windows.Visibility Visibility { get; set; }
        public void RegisterWidthForAutoSize(double width) { }
        public bool IsColumnVirtualized { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnDefinitionCollection ParentCollection { get; set; }
    }
}
