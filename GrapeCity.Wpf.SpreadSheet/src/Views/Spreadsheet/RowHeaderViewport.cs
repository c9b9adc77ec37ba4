/*
 * Lays out the row header strip as a HeaderViewport backed by the row header sheet, spanning all
 * of its columns, and supplies RowHeaderViewportData. The selection and merged-content layers are
 * measured and arranged wider by the right border thickness so that they cover that border.
 */
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal sealed class RowHeaderViewport : HeaderViewport
    {
        internal override ViewportType ViewportType => ViewportType.RowHeader;

        public RowHeaderViewport(BelnoRex sheet, SpreadsheetPane spreadsheetPane, GrapeCity.Spreadsheet.Worksheet worksheet) : base(sheet, spreadsheetPane, worksheet.RowHeader, false)
        {
            // Worksheet is the row header sheet passed to the base, so Column2 is its last column
            // and the viewport covers every header column.
            this.Column2 = this.Worksheet.ColumnCount - 1;
        }

        internal override ViewportData CreateViewportData()
        {
            return new RowHeaderViewportData(this.Worksheet, this.Spread, this.BorderLayoutEngine);
        }

        private protected override void MeasureLayers(Size layerSize)
        {
            foreach (UILayer child in this.Children)
            {
                if (child is HeaderSelectionLayer || child is MergedCellsContentLayer)
                {
                    // A layer 40 wide with a right border of 1 is measured 41 wide; ShapesLayer is
                    // skipped when measuring yet still arranged at finalRect.
                    Size availableSize = new Size(layerSize.Width + this.BorderThickness.Right, layerSize.Height);
                    child.Measure(availableSize);
                }
                else if (!(child is ShapesLayer))
                    child.Measure(layerSize);
            }
        }

        private protected override void ArrangeLayers(Rect finalRect)
        {
            foreach (UILayer child in this.Children)
            {
                if (child is HeaderSelectionLayer || child is MergedCellsContentLayer)
                {
                    Rect rect = new Rect(finalRect.X, finalRect.Y, finalRect.Width + this.BorderThickness.Right, finalRect.Height);
                    child.Arrange(rect);
                }
                else
                    child.Arrange(finalRect);
            }
        }
    }
}
