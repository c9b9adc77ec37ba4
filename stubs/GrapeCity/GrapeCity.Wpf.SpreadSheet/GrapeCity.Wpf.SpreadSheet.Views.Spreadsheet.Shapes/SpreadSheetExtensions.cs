// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes.SpreadSheetExtensions (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    public class SpreadSheetExtensions
    {
        public static global::System.Windows.Media.Color GetColor(global::GrapeCity.Wpf.SpreadSheet.SharedObjects sharedObjects, global::GrapeCity.Spreadsheet.Color drawingColor) => default!;
    }
}
