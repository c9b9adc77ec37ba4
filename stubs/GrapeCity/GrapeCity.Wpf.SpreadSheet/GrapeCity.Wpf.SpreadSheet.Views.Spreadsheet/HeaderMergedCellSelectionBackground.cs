// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.HeaderMergedCellSelectionBackground (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    public class HeaderMergedCellSelectionBackground : global::System.Windows.UIElement
    {
        public HeaderMergedCellSelectionBackground(global::System.Windows.Controls.Panel vp, int viewRow, int viewColumn, bool isNotRowHeader, bool isSelected, global::System.Windows.Media.Brush arg5, global::System.Windows.Media.SolidColorBrush mergedCellSelectionBrush) { }
        public void SetIndex(int index) { }
    }
}
