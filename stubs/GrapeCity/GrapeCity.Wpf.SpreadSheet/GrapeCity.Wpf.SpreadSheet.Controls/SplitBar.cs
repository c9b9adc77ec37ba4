// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.SplitBar (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class SplitBar : global::System.Windows.UIElement
    {
        public SplitBar(global::GrapeCity.Wpf.SpreadSheet.BelnoRex arg0, int i, bool arg2, bool arg3) { }
    }
}
