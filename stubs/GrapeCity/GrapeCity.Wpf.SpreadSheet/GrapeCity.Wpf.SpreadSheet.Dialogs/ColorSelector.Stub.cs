// Stand-in for the missing members of GrapeCity.Wpf.SpreadSheet.Dialogs.ColorSelector, a partial class of GrapeCity.Wpf.SpreadSheet: declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    partial class ColorSelector
    {
        public global::GrapeCity.Wpf.SpreadSheet.Dialogs.ColorPickerControl colorPicker { get; set; }
        internal void InitializeComponent() { }
    }
}
