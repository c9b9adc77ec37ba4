// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.ElementTreeHelper (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    public class ElementTreeHelper
    {
        internal static bool IsKeyboardFocusWithin(global::System.Windows.Controls.Control searchTextBox) => default!;
        public static bool IsFocused(global::System.Windows.Controls.Button oKButton) => default!;
    }
}
