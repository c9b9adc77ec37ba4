// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.IconHelper (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class IconHelper
    {
        public static void RemoveIcon(global::System.Windows.Window dialog) { }
    }
}
