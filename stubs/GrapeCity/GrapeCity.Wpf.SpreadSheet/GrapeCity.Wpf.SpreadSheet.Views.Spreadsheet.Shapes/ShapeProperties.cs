// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes.ShapeProperties (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    public class ShapeProperties
    {
        internal static global::GrapeCity.Drawing.TextFormat GetDefaultFont(global::GrapeCity.Wpf.SpreadSheet.UI.WpfWorkbook workbookInternal, object shapeProperties) => default!;
    }
}
