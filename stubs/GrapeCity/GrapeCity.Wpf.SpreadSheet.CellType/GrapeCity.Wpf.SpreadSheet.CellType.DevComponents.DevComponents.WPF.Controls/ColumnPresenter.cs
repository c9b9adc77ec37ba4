// Stand-in for GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnPresenter (class), a type of the third-party control set that GrapeCity.Wpf.SpreadSheet.CellType carries a private copy of, missing from that copy (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet.CellType; not the library itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    public class ColumnPresenter : global::System.Windows.Controls.ContentControl
    {
        public static readonly global::System.Windows.RoutedEvent PinChangedEvent = global::System.Windows.EventManager.RegisterRoutedEvent("PinChanged", global::System.Windows.RoutingStrategy.Bubble, typeof(global::System.Windows.RoutedEventHandler), typeof(ColumnPresenter));
        public global::System.Windows.Visibility Visibility { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.IDesiredSize DesiredSize { get; set; }
        public byte HeaderHeight { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnDefinition ColumnDefinition { get; set; }
        public int AlternationIndex { get; set; }
        public static readonly global::System.Windows.DependencyProperty AlternationIndexProperty = global::System.Windows.DependencyProperty.RegisterAttached("AlternationIndex", typeof(object), typeof(global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnPresenter));
        public void Measure(global::System.Windows.Size arg0) { }
        public void Arrange(global::System.Windows.Rect arrange) { }
        public global::System.Windows.Media.RectangleGeometry Clip { get; set; }
        public global::GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls.ColumnsPresenter ParentColumns { get; set; }
    }
}
