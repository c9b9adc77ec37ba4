// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.AdvTabularControlPanel (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class AdvTabularControlPanel : global::System.Windows.Controls.VirtualizingPanel
    {
        public double AvailableHeight { get; set; }
        public double AvailableWidth { get; set; }
        protected internal virtual double BringIntoView(global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnDefinition column) => 0;
        internal double BringIntoView(global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnDefinition column, double presenterOffset, global::System.Windows.Controls.ScrollViewer scrollViewer) => 0;
    }
}
