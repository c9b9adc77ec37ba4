using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using GrapeCity.Core;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;

namespace ReportDesign.Views
{
    /// <summary>
    /// One chart colour palette of the Change Colors gallery: a row of colour swatches, and the chart
    /// colour style that choosing it applies.
    /// </summary>
    internal class ChartColorPaletteControl : ContentControl
    {
        /// <summary>
        /// The chart colour style of the palette (compared with IChart.ChartColor).
        /// </summary>
        public int ChartColor { get; private set; }

        public void GenerateCollection(BelnoRex spread, SchemeColor[] schemeColors, int chartColor)
        {
            ChartColor = chartColor;
            var workbook = spread.Workbook;
            var colorManager = ((WorkbookBase)workbook).WorkbookSet.ColorManager;
            var row = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var schemeColor in schemeColors)
            {
                var color = colorManager.ToArgbColor(workbook, schemeColor);
                row.Children.Add(new Rectangle
                {
                    Width = 12,
                    Height = 12,
                    Margin = new Thickness(1, 0, 1, 0),
                    Fill = new SolidColorBrush(System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B))
                });
            }
            Content = row;
        }
    }
}
