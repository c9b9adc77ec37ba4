/*
 * Hosts the top-level outline groups for one pane and clips them to its bounds. Measure gives each
 * group the visible part of its range along the axis and room for every outline level across it.
 * Arrange places each group relative to the pane's first row or column, minus the viewport's pane
 * offset. It passes its own final size down as the visible size that the groups use to clip their
 * painting.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    internal sealed class OutlineGroupContainer : System.Windows.Controls.Panel
    {
        public OutlineGroupContainer(Outline outline)
        {
            _outline = outline;
            ClipToBounds = true;
        }
        private Outline _outline;

        protected override Size MeasureOverride(Size availableSize)
        {
            var columnsOutline = _outline.IsHorizonal;
            // One strip per level plus one: a maximum level of 2 with a button 16 high measures
            // children 48 across.
            var levels = _outline.MaxOutlineLevel + 1;
            var children = base.Children;
            var childrenCount = children.Count;
            for (var i = 0; i < childrenCount; i++)
            {
                var child = (OutlineGroup)children[i];
                int index2 = child.Index2;
                var buttonSize = _outline.ButtonSize;
                var layoutData = _outline.Spread.LayoutData;
                var pane = _outline.Pane;
                if (columnsOutline)
                {
                    var columnsLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
                    int lastModelColumnIndex = columnsLayoutModel.Count - 1;
                    int viewIndex2 = pane.GetViewportColumn2();
                    int index = Math.Max(child.Index, columnsLayoutModel.GetLeftColumnViewIndex(pane.PaneColumn));
                    int viewIndex = Math.Min(child.Index2, viewIndex2);
                    if (index <= viewIndex)
                    {
                        double width = Math.Abs(columnsLayoutModel.GetSize(index, viewIndex));
                        // A group whose end lies beyond the last item gets one extra button
                        // length, so a summary button past the end still fits.
                        if (index2 > lastModelColumnIndex) width += buttonSize.Width;
                        child.Measure(new Size(width, buttonSize.Height * levels));
                    }
                }
                else
                {
                    var rowColumnLayoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
                    int lastModelRowIndex = rowColumnLayoutModel.Count - 1;
                    int viewIndex2 = pane.GetViewportRow2();
                    int index = Math.Max(child.Index, rowColumnLayoutModel.GetTopRowViewIndex(pane.PaneRow));
                    int viewIndex = Math.Min(child.Index2, viewIndex2);
                    if (index <= viewIndex)
                    {
                        double height = Math.Abs(rowColumnLayoutModel.GetSize(index, viewIndex));
                        if (index2 > lastModelRowIndex) height += buttonSize.Height;
                        child.Measure(new Size(buttonSize.Width * levels, height));
                    }
                }
            }
            // Returns availableSize unchanged, whatever the groups ask for.
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            var pane = (Pane)_outline.Parent;
            var layoutData = _outline.Spread.LayoutData;
            var worksheet = layoutData.Worksheet;
            var layoutManager = worksheet.LayoutManager;

            // ButtonSize.Width is used as the level step for both rows and columns.
            double size = _outline.ButtonSize.Width;
            var viewport = ((SpreadsheetPane)pane).Viewport;
            var children = base.Children;
            var childrenCount = children.Count;
            var top = viewport.PaneOffsetY;
            var left = viewport.PaneOffsetX;
            if (_outline.IsHorizonal)
            {
                var columnLayoutModel = layoutData.GetColumnLayoutModel(ViewportType.Cell);
                bool columnSummaryAtEnd = worksheet.Outline.SummaryColumn == SummaryColumn.Right;
                var paneColumn = layoutManager.GetPaneColumn(pane.PaneColumn);
                // The pane's first model column is converted to a view index; if it has none, the
                // complement gives the next position, as in OutlineGroup.ConvertToViewIndexes.
                paneColumn = columnLayoutModel.GetViewIndex(paneColumn);
                if (paneColumn < 0) paneColumn = ~paneColumn;
                double x = 0;
                for (var i = 0; i < childrenCount; i++)
                {
                    var child = (OutlineGroup)children[i];
                    var lower = Math.Max(child.Index, paneColumn);
                    // A group that starts before the pane's first column is clamped to it and
                    // placed at 0.
                    var left2 = x + columnLayoutModel.GetDistance(paneColumn, lower);
                    // In a pane after the first, a group starting right at the pane edge is pushed
                    // in by the margin, matching the width that OutlineGroup subtracts for its
                    // children.
                    if (columnSummaryAtEnd && child.Index == paneColumn && pane.PaneColumn > 0)
                    {
                        left2 += Outline.MARGIN_LEVELBUTTON_OUTLINE_GROUP;
                    }
                    var desiredSize = child.DesiredSize;
                    // Level 1 sits at 0 across the axis. The viewport's PaneOffsetX is subtracted
                    // so the groups scroll with the pane.
                    child.ArrangeInternal(new Rect(left2 - left, (child.Level - 1) * size, desiredSize.Width, desiredSize.Height), finalSize);
                }
            }
            else
            {
                var rowLayoutModel = layoutData.GetRowLayoutModel(ViewportType.Cell);
                bool rowSummaryAtEnd = (worksheet.Outline.SummaryRow == SummaryRow.Down);
                var paneRow = layoutManager.GetPaneRow(pane.PaneRow);
                paneRow = rowLayoutModel.GetViewIndex(paneRow);
                if (paneRow < 0) paneRow = ~paneRow;
                double y = 0;
                for (var i = 0; i < childrenCount; i++)
                {
                    var child = (OutlineGroup)children[i];
                    var lower = Math.Max(child.Index, paneRow);
                    var top2 = y + rowLayoutModel.GetDistance(paneRow, lower);
                    if (rowSummaryAtEnd && child.Index == paneRow && pane.PaneRow > 0)
                    {
                        top2 += Outline.MARGIN_LEVELBUTTON_OUTLINE_GROUP;
                    }
                    var desiredSize = child.DesiredSize;
                    // Level 1 sits at 0 across the axis, and PaneOffsetY is subtracted so the
                    // groups scroll with the pane.
                    child.ArrangeInternal(new Rect((child.Level - 1) * size, top2 - top, desiredSize.Width, desiredSize.Height), finalSize);
                }
            }
            return finalSize;
        }
    }
}
