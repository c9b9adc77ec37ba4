// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.HeaderSelectionLayer (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// In this stub both static checks always return false and set their out flag to false, and
    /// Draw, Scroll and Clear have empty bodies.
    /// </summary>
    internal class HeaderSelectionLayer : global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.UILayer
    {
        internal HeaderSelectionLayer(global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.HeaderViewport viewport, global::GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Viewport viewport2 = default) : base(viewport) { }
        internal static bool IsAnyCellInColumnSelected(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Spreadsheet.Worksheet owner, global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData layoutData, int viewColumn, bool arg4, out bool paintedWithoutEntireColumn) { paintedWithoutEntireColumn = false; return false; }
        internal static bool IsAnyCellInRowSelected(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Spreadsheet.Worksheet owner, global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData layoutData, int viewRow, bool arg4, out bool paintedWithoutEntireRow) { paintedWithoutEntireRow = false; return false; }
        public override void Draw(global::GrapeCity.Wpf.SpreadSheet.PaintingContext context, int row, int column, int row2, int column2, global::System.Windows.Size availableSize) { }
        public override void Scroll(global::GrapeCity.Wpf.SpreadSheet.PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = default) { }
        public override void Clear(int row, int column, int row2, int column2) { }
    }
}
