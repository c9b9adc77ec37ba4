// Stand-in for the missing members of GrapeCity.Wpf.SpreadSheet.Controls.Primitives.EditorNumericInput, a partial class of GrapeCity.Wpf.SpreadSheet: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    partial class EditorNumericInput
    {
        public bool IsNumeric(string text) => default!;
        public string GetMeasureString() => default!;
        public string GetRenderString() => default!;
        public global::System.Windows.Media.Brush ForegroundDisabled { get; set; }
    }
}
