// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.HeaderResizer (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class HeaderResizer : global::System.Windows.FrameworkElement
    {
        internal HeaderResizer(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.HeaderViewport viewport, bool arg1, int arg2, bool resizable, bool isOnTopMergedLayer, bool resizable2) { }
        public int Index { get; set; }
        public int ResizeIndex { get; set; }
        public double PrevSize { get; set; }
    }
}
