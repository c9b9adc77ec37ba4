// Stand-in for GrapeCity.Wpf.SpreadSheet.Views.IViewEngine (interface), a type of GrapeCity.Wpf.SpreadSheet that none of its own sources holds (compiled into its assembly): declarations written from the callers in GrapeCity.Wpf.SpreadSheet; not the engine itself.
#nullable disable
namespace GrapeCity.Wpf.SpreadSheet.Views
{
    internal interface IViewEngine
    {
        void UpdatePaneWidth(global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData layoutData, int paneColumn, double actualWidth);
        void UpdatePaneHeight(global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData layoutData, int paneRow, double actualHeight);
        int GetVisibleCount(global::GrapeCity.Wpf.SpreadSheet.BelnoRex arg0, int paneIndex, bool isHorizontal);
        global::GrapeCity.Wpf.SpreadSheet.Controls.Pane CreatePane(global::GrapeCity.Wpf.SpreadSheet.Controls.PaneType type, int paneRow, int paneColumn, global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread);
        void RefreshDataValidationLayer(global::GrapeCity.Wpf.SpreadSheet.Controls.Pane pane, bool tooltipOnly);
        global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData GetOrCreateLayoutData(global::GrapeCity.Wpf.SpreadSheet.BelnoRex spread, global::GrapeCity.Spreadsheet.Worksheet worksheet = default);
        double CalculateViewportHeight(global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData layoutData, int viewRow, double actualHeight);
        double CalculateViewportWidth(global::GrapeCity.Wpf.SpreadSheet.Views.LayoutData layoutData, int viewColumn, double actualWidth);
    }
}
