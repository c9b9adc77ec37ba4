// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvRowControl (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class AdvRowControl : global::System.Windows.Controls.Control
    {
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvTabularControl ParentTable { get; set; }
        public bool IsConnected { get; set; }
        public global::System.Collections.Generic.IEnumerable<global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnDefinition> CellDefinitions { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvCellControl CreateCell() => default!;
    }
}
