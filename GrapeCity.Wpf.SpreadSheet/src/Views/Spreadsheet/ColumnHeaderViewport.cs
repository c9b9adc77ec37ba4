/*
 * Lays out the column header strip of a sheet view as a HeaderViewport backed by the header sheet
 * itself, spanning all of its rows. It supplies ColumnHeaderViewportData for the data. It can hide
 * or reshow header text for a range of columns on the last visible header row. It gives the
 * selection and merged-content layers extra height equal to the bottom border, so those layers
 * cover that border.
 */
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal sealed class ColumnHeaderViewport : HeaderViewport
    {
        internal override ViewportType ViewportType => ViewportType.ColumnHeader;

        public ColumnHeaderViewport(BelnoRex sheet, SpreadsheetPane spreadsheetPane, GrapeCity.Spreadsheet.Worksheet worksheet) : base(sheet, spreadsheetPane, worksheet.ColumnHeader, true)
        {
            // Worksheet here is the column header sheet handed to the base, so Row2 covers every
            // header row; with three header rows it becomes 2.
            this.Row2 = this.Worksheet.RowCount - 1;
        }

        internal override ViewportData CreateViewportData()
        {
            return new ColumnHeaderViewportData(this.Worksheet, this.Spread, this.BorderLayoutEngine);
        }

        internal void HideColumnHeaderText(int columnModelIndex, int columnModelIndex2)
        {
            ColumnHeaderCellsContentLayer headerCellsContentLayer = (ColumnHeaderCellsContentLayer)this.CellsContentLayer;
            // Column indexes are mapped through the cell viewport's column layout rather than the
            // header's own, and nothing is hidden if none of the range maps to a view index.
            if (!this.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetViewIndexes(ref columnModelIndex, ref columnModelIndex2))
                return;
            int index = 0;
            int index1 = this.Worksheet.RowCount - 1;
            if (!this.Spread.LayoutData.GetRowLayoutModel(this.ViewportType).GetViewIndexes(ref index, ref index1))
                return;
            // After mapping, index1 is the last visible header row, and only that row's text is
            // hidden.
            headerCellsContentLayer.HideColumnHeader(index1, columnModelIndex, columnModelIndex2);
        }

        internal void ShowColumnHeaderText()
        {
            ColumnHeaderCellsContentLayer headerCellsContentLayer = (ColumnHeaderCellsContentLayer)this.CellsContentLayer;
            int index = 0;
            int index1 = this.Worksheet.RowCount - 1;
            if (!this.Spread.LayoutData.GetRowLayoutModel(this.ViewportType).GetViewIndexes(ref index, ref index1))
                return;
            headerCellsContentLayer.ShowColumnHeader(index1);
        }

        private protected override void MeasureLayers(Size layerSize)
        {
            foreach (UILayer child in this.Children)
            {
                if (child is HeaderSelectionLayer || child is MergedCellsContentLayer)
                {
                    // A layer 20 high with a bottom border of 1 is measured 21 high; ShapesLayer
                    // is not measured here but is still arranged in ArrangeLayers.
                    Size availableSize = new Size(layerSize.Width, layerSize.Height + this.BorderThickness.Bottom);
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
                    Rect rect = new Rect(finalRect.X, finalRect.Y, finalRect.Width, finalRect.Height + this.BorderThickness.Bottom);
                    child.Arrange(rect);
                }
                else
                    child.Arrange(finalRect);
            }
        }
    }
}
