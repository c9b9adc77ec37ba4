// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.PinnedColumnsSeparator (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class PinnedColumnsSeparator : global::System.Windows.Controls.Control
    {
        public void Measure(global::System.Windows.Size arg0) { }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.IPinnedColumnsSeparatorDesiredSize DesiredSize { get; set; }
        public global::System.Windows.Media.TranslateTransform RenderTransform { get; set; }
        public global::System.Windows.Media.RectangleGeometry Clip { get; set; }
        public global::System.Windows.Visibility Visibility { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnPin Pin { get; set; }
    }
}
