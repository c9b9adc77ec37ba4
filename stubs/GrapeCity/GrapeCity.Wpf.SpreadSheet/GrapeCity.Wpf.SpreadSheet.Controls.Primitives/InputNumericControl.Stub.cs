// Stand-in for the missing members of GrapeCity.Wpf.SpreadSheet.Controls.Primitives.InputNumericControl, a partial class of GrapeCity.Wpf.SpreadSheet: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Controls.Primitives
{
    partial class InputNumericControl
    {
        internal global::GrapeCity.Wpf.SpreadSheet.Controls.Primitives.EditorInputBase GetDefaultInputItem() => default!;
        internal int GetUpDownButtonInsertPosition() => default!;
        internal void ResetValue() { }
    }
}
