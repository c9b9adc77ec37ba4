// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ContextualLayer (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class ContextualLayer : global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.UILayer
    {
        internal ContextualLayer(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Viewport viewport) : base(viewport) { }
        public override void Draw(global::GrapeCity.Wpf.SpreadSheet.PaintingContext context, int row, int column, int row2, int column2, global::System.Windows.Size availableSize) { }
        public override void Scroll(global::GrapeCity.Wpf.SpreadSheet.PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = default) { }
        public override void Clear(int row, int column, int row2, int column2) { }
    }
}
