// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.ViewEngine (class), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Implements IViewEngine explicitly, so callers reach these members only through that
    /// interface; in this stub the two Update methods and RefreshDataValidationLayer do nothing,
    /// and every other member returns its type's default.
    /// </summary>
    public class ViewEngine : global::GrapeCity.Wpf.SpreadSheet.Views.IViewEngine
    {
        void global::GrapeCity.Wpf.SpreadSheet.Views.IViewEngine.UpdatePaneWidth(global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData layoutData, int paneColumn, double actualWidth) { }
        void global::GrapeCity.Wpf.SpreadSheet.Views.IViewEngine.UpdatePaneHeight(global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData layoutData, int paneRow, double actualHeight) { }
        int global::GrapeCity.Wpf.SpreadSheet.Views.IViewEngine.GetVisibleCount(global::GrapeCity.Wpf.SpreadSheet.BelnoRex arg0, int paneIndex, bool isHorizontal) => default!;
        global::GrapeCity.Wpf.SpreadSheet.Controls.Pane global::GrapeCity.Wpf.SpreadSheet.Views.IViewEngine.CreatePane(global::GrapeCity.Wpf.SpreadSheet.Controls.PaneType type, int paneRow, int paneColumn, global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread) => default!;
        void global::GrapeCity.Wpf.SpreadSheet.Views.IViewEngine.RefreshDataValidationLayer(global::GrapeCity.Wpf.SpreadSheet.Controls.Pane pane, bool tooltipOnly) { }
        global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData global::GrapeCity.Wpf.SpreadSheet.Views.IViewEngine.GetOrCreateLayoutData(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Spreadsheet.Worksheet worksheet) => default!;
        double global::GrapeCity.Wpf.SpreadSheet.Views.IViewEngine.CalculateViewportHeight(global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData layoutData, int viewRow, double actualHeight) => default!;
        double global::GrapeCity.Wpf.SpreadSheet.Views.IViewEngine.CalculateViewportWidth(global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData layoutData, int viewColumn, double actualWidth) => default!;
    }
}
