// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.ResizingLine (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class ResizingLine : global::System.Windows.FrameworkElement
    {
        public double X { get; set; }
        public double Y { get; set; }
    }
}
