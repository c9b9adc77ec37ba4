// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.Primitives.InputButtonSettings (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    public class InputButtonSettings
    {
        internal global::GrapeCity.Wpf.SpreadSheet.Controls.Primitives.InputBaseControl Parent { get; set; }
        public global::System.Windows.UIElement ButtonReference { get; set; }
        public int DisplayPosition { get; set; }
    }
}
