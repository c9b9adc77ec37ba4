// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes.IWpfGeometry (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    public interface IWpfGeometry
    {
        global::System.Windows.Media.Geometry GetGeometry();
        void DrawLineCap(global::System.Windows.Media.DrawingContext dc, global::GrapeCity.Drawing.Pen stroke, global::System.Windows.Media.Pen pen);
        void DrawEffects(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::System.Windows.Media.DrawingContext dc, global::System.Windows.Media.Geometry geo, global::GrapeCity.Drawing.Effects.Effect[] effects);
        global::System.Windows.Media.PathGeometry[] GetLineCompound(global::GrapeCity.Drawing.Pen pen, out double[] thicknessScale);
    }
}
