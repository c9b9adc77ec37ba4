// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvCellControl (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class AdvCellControl : global::System.Windows.Controls.ContentControl
    {
        public object IndexInRow { get; set; }
        public bool IsConnected { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ICellDefinition CellDefinition { get; set; }
        public bool IsSelected { get; set; }
        public void Disconnect() { }
        public void Connect(global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvRowControl parentRow, global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnDefinition cellDef) { }
    }
}
