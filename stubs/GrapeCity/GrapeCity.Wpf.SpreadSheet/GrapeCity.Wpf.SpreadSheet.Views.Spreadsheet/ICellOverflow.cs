// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ICellOverflow (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public interface ICellOverflow
    {
        int ExtendColumn { get; set; }
        int ExtendColumn2 { get; set; }
        global::System.Windows.TextAlignment TextAlignment { get; }
        void Arrange(global::System.Windows.Rect arg0, double cellX, double cellWidth);
        global::System.Windows.Rect VisualRect { get; }
        global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.CellOverflow Overflow { get; set; }
        global::System.Windows.Size DesiredSize { get; set; }
        global::System.Windows.Thickness BorderThickness { get; set; }
    }
}
