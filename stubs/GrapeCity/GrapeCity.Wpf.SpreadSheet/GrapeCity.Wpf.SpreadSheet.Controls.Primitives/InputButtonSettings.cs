// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.Primitives.InputButtonSettings (class), a type of GrapeCity.Wpf.SpreadSheet that no part of 014 holds (compiled into 014's assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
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
