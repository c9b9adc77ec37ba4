// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.SpreadScrollBar (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class SpreadScrollBar : global::System.Windows.Controls.Primitives.ScrollBar
    {
        public void SetValueInternal(double columnIndex) { }
        public bool IsHorizontal { get; set; }
        public int PaneIndex { get; set; }
        public bool IsThumbDragging { get; set; }
        public bool IgnoreChanged { get; set; }
        public SpreadScrollBar(int pcsIndex) { }
    }
}
