/*
 * Routes mouse-driven cell selection on a spreadsheet layer to a selection adapter: starting,
 * continuing and finishing mouse processing each pass the ConsumerInfo to the matching adapter
 * method. Whether scrolling is allowed depends on the adapter's recorded start row and column. On
 * each auto-scroll tick, DoScrollTick picks the viewport to measure, sets info.CurrentRow and
 * CurrentColumn to the edge it scrolls toward, and then continues the selection with that info.
 * The cursor and the after-last-row and after-last-column checks are also left to the adapter.
 */
using System.Windows;
using System.Windows.Input;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;

internal class SelectionLayerConsumer : InteractionConsumer
{
    protected UILayer _selectionLayer;

    protected SelectionAdapterBase _adapter;

    /// <summary>
    /// Horizontal auto-scroll is allowed only while the adapter holds a non-negative start column;
    /// the vertical check below uses the start row.
    /// </summary>
    internal override bool IsAllowHorizontalScroll
    {
        get
        {
            return _adapter._startCellSelectingColumn >= 0;
        }
    }

    internal override bool IsAllowVerticalScroll
    {
        get
        {
            return _adapter._startCellSelectingRow >= 0;
        }
    }

    internal sealed override bool IsAutoShowTopLeftViewport => true;

    internal Worksheet Worksheet => _selectionLayer.Viewport.Spread.ActiveSheet;

    public SelectionLayerConsumer(UILayer selectionLayer, SelectionAdapterBase adapter)
    {
        _selectionLayer = selectionLayer;
        _adapter = adapter;
    }

    /// <summary>
    /// The three mouse phases below keep no state of their own, so the adapter must see Start, then
    /// Continue, then Stop in that order.
    /// </summary>
    protected override void FinishMouseProcessingCore(ConsumerInfo consumerInfo)
    {
        _adapter.StopCellSelecting(consumerInfo);
    }

    protected override void ProcessingMouseCore(ConsumerInfo consumerInfo)
    {
        _adapter.ContinueCellSelecting(consumerInfo);
    }

    protected override void StartMouseProcessingCore(ConsumerInfo consumerInfo)
    {
        _adapter.StartCellSelecting(consumerInfo);
    }

    internal override void DoScrollTick(ConsumerInfo info)
    {
        Viewport viewport = _selectionLayer.Viewport;
        // When Row is -2, the row and column range is recomputed from the current render size
        // before anything reads it.
        if (viewport.Row == -2)
        {
            viewport.UpdateRowColumn(viewport.RenderSize);
        }
        Worksheet worksheet = viewport.Worksheet;
        if (worksheet.View.FreezePanes)
        {
            // With frozen panes, index 1 is taken on an axis only when that axis has more than one
            // pane. For example, frozen rows alone give vertical count 2 and horizontal count 1,
            // which selects pane (1,0).
            int paneRow = ((worksheet.LayoutManager.GetVerticalPaneCount() > 1) ? 1 : 0);
            int paneColumn = ((worksheet.LayoutManager.GetHorizontalPaneCount() > 1) ? 1 : 0);
            viewport = ((SpreadsheetPane)viewport.Spread.GetPane(paneRow, paneColumn)).Viewport;
        }
        bool freezePanes = worksheet.View.FreezePanes;
        Size renderSize = viewport.RenderSize;
        if (info.IncreaseRows > 0)
        {
            LayoutModel rowLayoutModel = viewport.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            // When ShowNewRow is set, CurrentRow is left unchanged while scrolling down.
            if (!viewport.ShowNewRow)
            {
                double height = renderSize.Height;
                bool lastRowIncluded = false;
                if ((freezePanes && viewport.PaneRow == 1) || !freezePanes)
                {
                    int row = viewport.Row2;
                    // Row2 counts as included when rows Row..Row2 are taller than the render
                    // height or Row2 is the model's last row. For rows 10..20, a total of 420 in a
                    // 400-high view gives 20; a total of 380 with more rows after gives 19.
                    if (rowLayoutModel.GetSize(viewport.Row, viewport.Row2) > height || row == rowLayoutModel.Count - 1)
                    {
                        lastRowIncluded = true;
                    }
                }
                info.CurrentRow = (lastRowIncluded ? viewport.Row2 : (viewport.Row2 - 1));
            }
        }
        else if (info.IncreaseRows < 0)
        {
            // Scrolling up inside the frozen top pane takes the row from the mouse position. If
            // the pointer is above this viewport, the position is re-measured against pane row 0
            // of the same column.
            if (worksheet.View.FreezePanes && viewport.PaneRow == 0)
            {
                Viewport viewport2;
                Point position = Mouse.GetPosition(viewport);
                if (position.Y < 0.0)
                {
                    viewport2 = ((SpreadsheetPane)viewport.Spread.GetPane(0, viewport.PaneColumn)).Viewport;
                    position = Mouse.GetPosition(viewport2);
                }
                else
                {
                    viewport2 = viewport;
                }
                info.CurrentRow = viewport2.GetCurrentRow(position);
            }
            else
            {
                // Otherwise the first visible row is used, or, when Row is -2, the view index of
                // the pane's starting row.
                info.CurrentRow = ((viewport.Row == -2) ? viewport.Spread.LayoutData.GetRowLayoutModel(viewport.ViewportType).GetViewIndex(worksheet.LayoutManager.GetPaneRow(viewport.PaneRow)) : viewport.Row);
            }
        }
        // Columns mirror the row logic but have no ShowNewRow exception.
        if (info.IncreaseColumns > 0)
        {
            double width = renderSize.Width;
            LayoutModel columnLayoutModel = viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            bool lastColumnIncluded = false;
            if ((freezePanes && viewport.PaneColumn == 1) || !freezePanes)
            {
                int column = viewport.Column2;
                if (columnLayoutModel.GetSize(viewport.Column, viewport.Column2) > width || column == columnLayoutModel.Count - 1)
                {
                    lastColumnIncluded = true;
                }
            }
            info.CurrentColumn = (lastColumnIncluded ? viewport.Column2 : (viewport.Column2 - 1));
        }
        else if (info.IncreaseColumns < 0)
        {
            if (worksheet.View.FreezePanes && viewport.PaneColumn == 0)
            {
                Viewport viewport3;
                Point position2 = Mouse.GetPosition(viewport);
                if (position2.X < 0.0)
                {
                    viewport3 = ((SpreadsheetPane)viewport.Spread.GetPane(viewport.PaneRow, 0)).Viewport;
                    position2 = Mouse.GetPosition(viewport3);
                }
                else
                {
                    viewport3 = viewport;
                }
                info.CurrentColumn = viewport3.GetCurrentColumn(position2);
            }
            else
            {
                info.CurrentColumn = ((viewport.Row == -2) ? viewport.Spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType).GetViewIndex(worksheet.LayoutManager.GetPaneColumn(viewport.PaneColumn)) : viewport.Column);
            }
        }
        // This runs on every tick, even when neither increase is nonzero, so CurrentRow and
        // CurrentColumn keep whatever the caller set.
        _adapter.ContinueCellSelecting(info);
    }

    internal override Cursor GetCursor()
    {
        Cursor cursor = _adapter.GetCursor();
        return cursor ?? null;
    }

    protected internal sealed override bool IsAllowAfterLastColumn()
    {
        return _adapter.IsAllowAfterLastColumn();
    }

    protected internal sealed override bool IsAllowAfterLastRow()
    {
        return _adapter.IsAllowAfterLastRow();
    }
}
