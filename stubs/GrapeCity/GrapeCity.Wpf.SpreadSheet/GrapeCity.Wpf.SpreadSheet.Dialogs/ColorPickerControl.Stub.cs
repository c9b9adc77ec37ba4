// Stand-in for the missing members of GrapeCity.Wpf.SpreadSheet.Dialogs.ColorPickerControl, a partial class of GrapeCity.Wpf.SpreadSheet: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    partial class ColorPickerControl
    {
        public T GetParentOrSelf<T>() => default!;
        public void Initialize(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, object[] items, bool standardColorsVisibility = true, int colorsPerRow = 10, double buttonWidth = 0, double buttonHeight = 0, double columnSpacing = 0, double rowSpacing = 0, string noColorButtonText = null, double noColorButtonHeight = 0, bool hasWebColors = true, bool hasHSLButton = true, bool isStandardPalette = true, object customItemSource = null) { }
        public event global::System.EventHandler OnColorSelected;
    }
}
