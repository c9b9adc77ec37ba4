// Stand-in for GrapeCity.Wpf.SpreadSheet.Controls.Primitives.EditorElement (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    public class EditorElement : global::System.Windows.Controls.Control
    {
        internal global::GrapeCity.Wpf.SpreadSheet.Controls.Primitives.EditorNumericInput EditorNumericInput { get; set; }
    }
}
