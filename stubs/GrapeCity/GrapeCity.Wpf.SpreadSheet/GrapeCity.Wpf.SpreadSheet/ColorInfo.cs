// Stand-in for GrapeCity.Wpf.SpreadSheet.ColorInfo (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public class ColorInfo
    {
        public object _container;
        public void Attach(global::GrapeCity.Wpf.SpreadSheet.IColorContainer arg0, int arg1) { }
        public global::GrapeCity.Spreadsheet.Color ConvertTo() => default!;
    }
}
