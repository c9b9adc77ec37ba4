// Stand-in for members that GrapeCity.Wpf.SpreadSheet's own classes use but that none of its sources holds:
// the IDialogControl.Command and Value piece of the partial InsertChart, ShapesLayer.ZoomScaleIncludeDpi, UILayer.IsNotDraggingBorderPainted and Pane.Viewport (the viewport of a SpreadsheetPane).
#nullable disable
using System.Windows.Input;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal partial class InsertChart
    {
        public ICommand Command { get; set; }
        public object Value { get; set; }
    }
}

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal static class LayerExtensions
    {
        internal static double ZoomScaleIncludeDpi(this ShapesLayer layer) => layer.ZoomScale * VisualTreeHelper.GetDpi(layer).DpiScaleX;

        extension(UILayer layer)
        {
            internal bool IsNotDraggingBorderPainted => false;
        }

        extension(global::GrapeCity.Wpf.SpreadSheet.Controls.Pane pane)
        {
            internal Viewport Viewport => (pane as SpreadsheetPane)?.Viewport;
        }
    }
}
