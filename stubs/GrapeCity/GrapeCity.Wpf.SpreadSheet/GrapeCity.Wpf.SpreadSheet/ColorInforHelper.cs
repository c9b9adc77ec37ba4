// Stand-in for GrapeCity.Wpf.SpreadSheet.ColorInforHelper (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet
{
    public class ColorInforHelper
    {
        public static global::GrapeCity.Wpf.SpreadSheet.ColorInfo ToColorInfo(global::GrapeCity.Spreadsheet.Color color, global::GrapeCity.Spreadsheet.Workbook workbook, object arg2, int arg3) => default!;
    }
}
