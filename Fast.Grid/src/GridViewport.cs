/*
 * Paints the grid's visible area: background, the body split into scrollable and frozen quadrants,
 * the column and row headers, the top-left corner, the current-cell border, freeze lines, drag
 * drop lines and a zoom overlay. OnRender converts device pixels to logical units by dividing by
 * the zoom, tells the layout engine the body size, asks it for the visible row and column range,
 * then calls the other render methods. Body, header and border passes run inside
 * PushRegion/PopRegion pairs that clip to one area and map logical coordinates to the screen. The
 * reusable sets and cache below are cleared at the start of the pass that fills them. Draw order
 * gives the layering: bodies, then headers and corner, then the current-cell border, then freeze
 * lines, drop lines and the overlay on top.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Fast.Grid.Viewers;
using Fast.Model;
using Fast.Wpf;

namespace Fast.Grid;

/// <summary>
/// Holds no grid data of its own; each render reads the model, layout engine, palette, selection,
/// zoom and scroll offsets from the owning GridControl.
/// </summary>
public sealed class GridViewport : FrameworkElement
{
    /// <summary>
    /// Source of all state drawn here; set once in the constructor.
    /// </summary>
    private readonly GridControl _grid;
    /// <summary>
    /// Merged ranges already painted in the current RenderBody call. The cell loop reaches a merge
    /// once per covered cell, and this set lets only the first visit paint it.
    /// </summary>
    private readonly HashSet<MergedRange> _drawnMerges = new();
    /// <summary>
    /// Header cells already painted in the current header pass, keyed by their top-left (row,
    /// column). Column and row header passes share it, and each clears it before use.
    /// </summary>
    private readonly HashSet<(int R, int C)> _drawnHeaderCells = new();
    /// <summary>
    /// Per-column answers from IsColumnEditableWhenActive, kept for one column-header pass so
    /// merged headers spanning shared columns don't ask again.
    /// </summary>
    private readonly Dictionary<int, bool> _editableColumnCache = new();

    public GridViewport(GridControl grid)
    {
        _grid = grid;
        // Clipping keeps cell content and lines from spilling outside the element. Focusable is
        // false, so this element does not take keyboard focus itself.
        ClipToBounds = true;
        SnapsToDevicePixels = true;
        Focusable = false;
    }

    protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
    {
        // The base call runs first, then the grid is told that the viewport size changed.
        base.OnRenderSizeChanged(sizeInfo);
        _grid.OnViewportSizeChanged();
    }

    protected override void OnRender(DrawingContext dc)
    {
        GridModel model = _grid.Model;
        GridLayoutEngine engine = _grid.Engine;
        ThemePalette palette = _grid.Palette;
        double z = _grid.Zoom;
        var full = new Rect(0, 0, ActualWidth, ActualHeight);
        // The background is filled before the size check, so even a degenerate viewport is
        // painted.
        dc.DrawRectangle(palette.Brush("GridBackground"), null, full);

        if (ActualWidth < 1 || ActualHeight < 1)
        {
            return;
        }

        // Header offsets in device (zoom-scaled) pixels.
        double headerX = engine.RowHeaderTotalWidth * z;
        // Example: with RowHeaderTotalWidth 40 and zoom 1.5, headerX is 60 device pixels and the
        // body starts 60 pixels from the left.
        double headerY = engine.HeaderHeight * z;
        var bodyRect = new Rect(headerX, headerY, Math.Max(0, ActualWidth - headerX), Math.Max(0, ActualHeight - headerY));

        // The engine works in logical units, so device sizes are divided by zoom. For example, a
        // 600 px wide body at zoom 2 is 300 logical units wide.
        engine.SetViewportWidthLogical(bodyRect.Width / z);
        engine.SetViewportHeightLogical(bodyRect.Height / z);

        int fixedRows = model.EffectiveFixedRows;
        int fixedCols = model.EffectiveFixedColumns;

        // Frozen band sizes (device px).
        double fixedW = engine.GetColX(fixedCols) * z;
        // GetColX(fixedCols) is the logical x where the first non-frozen column starts, which is
        // the total width of the frozen columns.
        double fixedH = engine.GetRowY(fixedRows) * z;
        // Clamp the frozen band to available body space when zoomed out.
        fixedW = Math.Min(fixedW, bodyRect.Width);
        fixedH = Math.Min(fixedH, bodyRect.Height);

        // Logical space left for scrollable columns and rows once the frozen bands are subtracted.
        // It becomes 0 when the frozen band fills the body.
        double visMaxWLog = Math.Max(0, (bodyRect.Width / z) - engine.GetColX(fixedCols));
        double visMaxHLog = Math.Max(0, (bodyRect.Height / z) - engine.GetRowY(fixedRows));

        (int firstRow, int lastRow, int firstCol, int lastCol) scrollable = engine.GetVisibleRange(_grid.ScrollX + engine.GetColX(fixedCols), _grid.ScrollY + engine.GetRowY(fixedRows), visMaxWLog, visMaxHLog);
        // The query above starts at the scroll offset plus the frozen band size, because
        // scrollable cells sit after the frozen ones in logical space. Example: frozen width 100
        // and ScrollX 250 give a visible range starting at logical x 350.
        int firstRow = scrollable.firstRow;
        int lastRow = scrollable.lastRow;
        int firstCol = scrollable.firstCol;
        int lastCol = scrollable.lastCol;

        // Clamping stops frozen rows and columns from being drawn a second time in the scrollable
        // quadrant.
        firstRow = Math.Max(firstRow, fixedRows);
        firstCol = Math.Max(firstCol, fixedCols);

        // All four quadrants share this origin. They differ only in clip rectangle, scroll offset
        // and row/column range.
        Point bodyOrigin = bodyRect.TopLeft;

        // Four quadrants.
        var scrollableBody = new Rect(bodyRect.X + fixedW, bodyRect.Y + fixedH,
            Math.Max(0, bodyRect.Width - fixedW), Math.Max(0, bodyRect.Height - fixedH));
        // Top band right of the frozen corner: it scrolls horizontally with ScrollX and stays put
        // vertically.
        var fixedRowsBand = new Rect(bodyRect.X + fixedW, bodyRect.Y,
            Math.Max(0, bodyRect.Width - fixedW), fixedH);
        // Left band below the frozen corner: it scrolls vertically only. The corner itself never
        // scrolls.
        var fixedColsBand = new Rect(bodyRect.X, bodyRect.Y + fixedH, fixedW, Math.Max(0, bodyRect.Height - fixedH));
        var fixedCorner = new Rect(bodyRect.X, bodyRect.Y, fixedW, fixedH);

        // Offsets of 0 on a frozen axis keep frozen cells at their own logical position. With
        // ScrollY 0, scrollable rows start at logical y GetRowY(fixedRows) and so land at screen y
        // fixedH below the body origin, directly under the frozen rows.
        RenderBody(dc, bodyOrigin, scrollableBody, _grid.ScrollX, _grid.ScrollY, firstRow, lastRow, firstCol, lastCol);
        if (fixedRows > 0)
        {
            RenderBody(dc, bodyOrigin, fixedRowsBand, _grid.ScrollX, 0, 0, fixedRows - 1, firstCol, lastCol);
        }
        if (fixedCols > 0)
        {
            RenderBody(dc, bodyOrigin, fixedColsBand, 0, _grid.ScrollY, firstRow, lastRow, 0, fixedCols - 1);
        }
        if (fixedRows > 0 && fixedCols > 0)
        {
            RenderBody(dc, bodyOrigin, fixedCorner, 0, 0, 0, fixedRows - 1, 0, fixedCols - 1);
        }

        // Column headers follow the same frozen/scrollable split as the body, so frozen headers
        // stay aligned with their columns while the rest scroll with ScrollX.
        if (fixedCols > 0)
        {
            RenderColumnHeaders(dc, new Rect(headerX, 0, fixedW, headerY), 0, 0, fixedCols - 1);
        }
        RenderColumnHeaders(dc, new Rect(headerX + fixedW, 0, Math.Max(0, bodyRect.Width - fixedW), headerY), _grid.ScrollX, firstCol, lastCol);

        if (fixedRows > 0)
        {
            RenderRowHeaders(dc, new Rect(0, headerY, headerX, fixedH), 0, 0, fixedRows - 1);
        }
        RenderRowHeaders(dc, new Rect(0, headerY + fixedH, headerX, Math.Max(0, bodyRect.Height - fixedH)), _grid.ScrollY, firstRow, lastRow);

        // Drawn in device coordinates after both header strips, covering the area where they meet.
        RenderCorner(dc, new Rect(0, 0, headerX, headerY));

        // The border is drawn once per quadrant after all bodies, so a current cell in any
        // quadrant gets a border clipped to that quadrant and drawn over the cell fills.
        RenderCurrentCellBorder(dc, bodyOrigin, scrollableBody, _grid.ScrollX, _grid.ScrollY);
        if (fixedRows > 0)
        {
            RenderCurrentCellBorder(dc, bodyOrigin, fixedRowsBand, _grid.ScrollX, 0);
        }
        if (fixedCols > 0)
        {
            RenderCurrentCellBorder(dc, bodyOrigin, fixedColsBand, 0, _grid.ScrollY);
        }
        if (fixedRows > 0 && fixedCols > 0)
        {
            RenderCurrentCellBorder(dc, bodyOrigin, fixedCorner, 0, 0);
        }

        // These overlays come last so they paint over cells, headers and borders.
        RenderFreezeLines(dc, bodyRect, fixedW, fixedH, fixedRows, fixedCols);
        RenderRowDropLine(dc);
        RenderColDropLine(dc);
        RenderZoomOverlay(dc);
    }

    private void RenderRowDropLine(DrawingContext dc)
    {
        // A null position means there is no drop line to show. Positions outside the element's
        // height are skipped as well.
        if (_grid.GetRowDropLineDeviceY() is not { } lineY)
        {
            return;
        }
        if (lineY < 0 || lineY > ActualHeight)
        {
            return;
        }
        Pen pen = _grid.Palette.Pen("SelectionColor", 2);
        dc.DrawLine(pen, new Point(0, lineY), new Point(ActualWidth, lineY));
    }

    private void RenderColDropLine(DrawingContext dc)
    {
        // Same rule as the row drop line, checked against the width.
        if (_grid.GetColDropLineDeviceX() is not { } lineX)
        {
            return;
        }
        if (lineX < 0 || lineX > ActualWidth)
        {
            return;
        }
        Pen pen = _grid.Palette.Pen("SelectionColor", 2);
        dc.DrawLine(pen, new Point(lineX, 0), new Point(lineX, ActualHeight));
    }

    /// <summary>
    /// Pushes three entries (clip, translate, scale), which PopRegion must pop. The clip is in
    /// device pixels; the transforms map logical drawing coordinates. Example: origin x 60, offset
    /// 100, zoom 2 puts logical x 150 at 60 + (150 − 100) × 2 = 160.
    /// </summary>
    private void PushRegion(DrawingContext dc, Point origin, Rect clipRect, double logicalOffsetX, double logicalOffsetY)
    {
        double z = _grid.Zoom;
        dc.PushClip(new RectangleGeometry(clipRect));
        // Screen = origin + (logical - offset) * z.
        dc.PushTransform(new TranslateTransform(origin.X - (logicalOffsetX * z), origin.Y - (logicalOffsetY * z)));
        dc.PushTransform(new ScaleTransform(z, z));
    }

    /// <summary>
    /// Pops the three entries pushed by PushRegion; any other pairing would unbalance the drawing
    /// context stack.
    /// </summary>
    private static void PopRegion(DrawingContext dc)
    {
        dc.Pop();
        dc.Pop();
        dc.Pop();
    }

    /// <summary>
    /// Draws one quadrant in logical coordinates: cell fills and viewer content, gridlines,
    /// selection fills and the text-block highlight. Empty ranges or zero-size clips return before
    /// anything is pushed.
    /// </summary>
    private void RenderBody(DrawingContext dc, Point origin, Rect clipRect, double offX, double offY, int firstRow, int lastRow, int firstCol, int lastCol)
    {
        if (lastRow < firstRow || lastCol < firstCol)
        {
            return;
        }
        if (clipRect.Width <= 0 || clipRect.Height <= 0)
        {
            return;
        }

        GridModel model = _grid.Model;
        GridLayoutEngine engine = _grid.Engine;
        ThemePalette palette = _grid.Palette;
        SelectionModel selection = _grid.Selection;
        double z = _grid.Zoom;

        PushRegion(dc, origin, clipRect, offX, offY);

        // Alternate rows use the theme's alternate color only when the config enables them;
        // otherwise both row brushes equal the background.
        FastColor bgColor = palette.GridColorOf("Background");
        FastColor altColor = model.Config.ShowAlternateRowColors ? palette.GridColorOf("AlternateRowBackground") : bgColor;
        if (model.Config.ShowAlternateRowColors && altColor == bgColor)
        {
            // Theme asked for alternate rows but supplied none; derive a subtle variant so the
            // feature is visible regardless of theme.
            double lum = ((0.299 * bgColor.R) + (0.587 * bgColor.G) + (0.114 * bgColor.B)) / 255.0;
            // A dark background is lightened and a light one darkened. Example: white
            // (255,255,255) has luminance 1.0 and is darkened by 0.04; (30,30,30) has about 0.12
            // and is lightened by 0.08.
            altColor = lum < 0.45 ? bgColor.Lighten(0.08) : bgColor.Darken(0.04);
        }
        var bgBrush = palette.BrushOf(bgColor);
        var altBrush = palette.BrushOf(altColor);
        // Thickness 1/z becomes one device pixel after the scale transform, so gridlines keep the
        // same width at any zoom.
        Pen gridPen = palette.Pen("BorderColor", 1.0 / z);
        // Cleared for each quadrant, so a merge crossing a freeze line is painted in each quadrant
        // it appears in, under that quadrant's clip.
        var drawn = _drawnMerges;
        drawn.Clear();

        for (int vr = firstRow; vr <= lastRow; vr++)
        {
            // Merges and cell looks are looked up by model row, while layout and banding use the
            // view row vr.
            int modelRow = model.ViewToModelRow(vr);
            for (int c = firstCol; c <= lastCol; c++)
            {
                MergedRange? merge = model.GetMergeAt(modelRow, c);
                Rect rect;
                int viewR = modelRow;
                int viewC = c;
                int viewRow = vr;
                // A merge is drawn once, as the full rectangle of its view range, at the first
                // visible covered cell the loop reaches. Its look comes from the merge's top-left
                // cell, and banding uses its top view row. When the view range can't be resolved,
                // the cell is drawn on its own.
                if (merge is { } m && model.TryGetMergeViewRange(m, out GridRange vw))
                {
                    if (!drawn.Add(m))
                    {
                        continue;
                    }
                    rect = engine.GetRangeRect(vw);
                    viewR = m.Row;
                    viewC = m.Column;
                    viewRow = vw.Top;
                }
                else
                {
                    rect = engine.GetCellRect(vr, c);
                }

                // Receives a model row together with a column.
                GridModel.CellLook look = model.Look(viewR, viewC);
                Brush? paint = IdentityColorPaint.FillBrush(look.Style, palette, look.ValueType, look.Value);
                // A fill from IdentityColorPaint wins. Otherwise banding by view-row parity
                // applies: view row 3 gets the alternate brush, and row 4 gets the background.
                Brush fill = paint ?? ((viewRow & 1) == 0 ? bgBrush : altBrush);
                dc.DrawRectangle(fill, null, rect);

                // Cells with a null value get only their fill. Otherwise the registry picks a
                // viewer by value type and value.
                if (look.Value is not null)
                {
                    // The row passed here is vr, the row being iterated, even when the rectangle
                    // is a merge's.
                    CellRenderContext cx = _grid.CreateRenderContext(viewR, viewC, look, vr);
                    _grid.Registry.ResolveViewer(cx.ValueType, look.Value).Render(dc, rect, cx);
                }
            }
        }

        // Gridlines. With merges, draw each segment only where its neighbour (across the line)
        // is not part of one merge; with no merges these are simple full lines.
        double xStart = engine.GetColX(firstCol);
        // Gridlines cover exactly the visible block: from the left edge of firstCol to the right
        // edge of lastCol, and likewise for rows.
        double xEnd = engine.GetColX(lastCol) + engine.GetColWidth(lastCol);
        double yStart = engine.GetRowY(firstRow);
        double yEnd = engine.GetRowY(lastRow) + engine.GetRowHeight(lastRow);

        // Running to lastCol + 1 draws the right edge of the last visible column too.
        for (int c = firstCol; c <= lastCol + 1; c++)
        {
            double x = engine.GetColX(c);
            // With no merges, no segment can be interrupted, so each line is drawn whole.
            if (model.Merges.Count == 0)
            {
                dc.DrawLine(gridPen, new Point(x, yStart), new Point(x, yEnd));
                continue;
            }

            // Walks down the line and leaves gaps where the merge left of the line also contains
            // the cell right of it. Example: a merge over columns 2–3 and rows 5–6 makes the line
            // at c = 3 run from yStart to the top of row 5, then resume from the bottom of row 6.
            double segStart = yStart;
            for (int rr = firstRow; rr <= lastRow; rr++)
            {
                int modelRow = model.ViewToModelRow(rr);
                // The outer edges (c = 0 and c = ColumnCount) are never treated as joined, so the
                // grid border always draws.
                bool joined = c > 0 && c < model.ColumnCount && model.GetMergeAt(modelRow, c - 1) is { } m && m.Contains(modelRow, c);
                double segTop = engine.GetRowY(rr);
                double segBottom = segTop + engine.GetRowHeight(rr);
                if (joined)
                {
                    if (segTop > segStart)
                    {
                        dc.DrawLine(gridPen, new Point(x, segStart), new Point(x, segTop));
                    }
                    segStart = segBottom;
                }
            }
            if (yEnd > segStart)
            {
                dc.DrawLine(gridPen, new Point(x, segStart), new Point(x, yEnd));
            }
        }

        // Horizontal lines use the same gap rule. A row boundary is joined when the merge at the
        // model row above also contains the model row below; both view rows are mapped, since view
        // order can differ from model order.
        for (int rr = firstRow; rr <= lastRow + 1; rr++)
        {
            double y = engine.GetRowY(rr);
            if (model.Merges.Count == 0)
            {
                dc.DrawLine(gridPen, new Point(xStart, y), new Point(xEnd, y));
                continue;
            }

            double segStart = xStart;
            for (int c = firstCol; c <= lastCol; c++)
            {
                bool joined = false;
                if (rr > 0 && rr < model.RowCount)
                {
                    int modelAbove = model.ViewToModelRow(rr - 1);
                    joined = model.GetMergeAt(modelAbove, c) is { } m && m.Contains(model.ViewToModelRow(rr), c);
                }
                double segLeft = engine.GetColX(c);
                double segRight = segLeft + engine.GetColWidth(c);
                if (joined)
                {
                    if (segLeft > segStart)
                    {
                        dc.DrawLine(gridPen, new Point(xStart + (segStart - xStart), y), new Point(segLeft, y));
                    }
                    segStart = segRight;
                }
            }
            if (xEnd > segStart)
            {
                dc.DrawLine(gridPen, new Point(segStart, y), new Point(xEnd, y));
            }
        }

        // Selection. Every range is filled with the selection color and the anchor range,
        // when it differs from the active range, with the anchor color on top.
        if (model.Config.ShowSelection && _grid.ShouldDrawSelectionChrome)
        {
            // Everything in this block is skipped unless the config shows selection and the grid
            // allows selection chrome.
            SolidColorBrush selBrush = palette.SelectionRangeBrush;
            SolidColorBrush anchorBrush = palette.SelectionAnchorBrush;
            GridRange activeRange = _grid.GetEffectiveRange(selection.Current);
            GridRange anchorRange = _grid.GetEffectiveRange(selection.Anchor);
            // Punch out the current cell wherever a selection range covers it, so the
            // current-cell border stays visible; only done when that border will be drawn.
            bool punchCurrentCell = _grid.IsEditing ? model.Config.ShowEditBorder : model.Config.ShowCurrentCell;
            // The cutout is made only when a current-cell or edit border will be drawn, matching
            // the conditions in RenderCurrentCellBorder.
            RectangleGeometry? currentCellGeo = punchCurrentCell
                ? new RectangleGeometry(engine.GetRangeRect(activeRange))
                : null;
            foreach (GridRange r in selection.Ranges)
            {
                // Ranges wholly outside the visible block are skipped; partly visible ones are
                // drawn in full and clipped by the region.
                if (r.Bottom < firstRow || r.Top > lastRow || r.Right < firstCol || r.Left > lastCol)
                {
                    continue;
                }
                Rect rect = engine.GetRangeRect(r);
                if (currentCellGeo is not null
                    && r.Contains(selection.Current.Row, selection.Current.Column))
                {
                    // Exclude leaves the range rectangle minus the current cell's rectangle.
                    var donut = Geometry.Combine(new RectangleGeometry(rect), currentCellGeo, GeometryCombineMode.Exclude, null);
                    dc.DrawGeometry(selBrush, null, donut);
                }
                else
                {
                    dc.DrawRectangle(selBrush, null, rect);
                }
            }
            // The anchor tint goes on top only when the anchor range differs from the active range
            // and overlaps the visible block.
            if (anchorRange != activeRange
                && anchorRange.Bottom >= firstRow && anchorRange.Top <= lastRow
                && anchorRange.Right >= firstCol && anchorRange.Left <= lastCol)
            {
                dc.DrawRectangle(anchorBrush, null, engine.GetRangeRect(anchorRange));
            }
        }

        // Called while the region is still pushed, so the highlight uses the same logical
        // coordinates and clip.
        RenderTextBlockSelection(dc, firstRow, lastRow, firstCol, lastCol);

        // Matches the PushRegion at the start of this method.
        PopRegion(dc);
    }

    /// <summary>
    /// Highlights the text span of a text-block selection in one column, row by row, over the part
    /// of its row range that is visible. It returns early when chrome is suppressed, there is no
    /// text block, or the block is outside the visible column or rows.
    /// </summary>
    private void RenderTextBlockSelection(DrawingContext dc, int firstRow, int lastRow, int firstCol, int lastCol)
    {
        if (!_grid.ShouldDrawSelectionChrome)
        {
            return;
        }
        TextBlockSelection? text = _grid.TextBlock;
        if (text is null)
        {
            return;
        }
        if (text.Column < firstCol || text.Column > lastCol)
        {
            return;
        }
        if (text.BottomRow < firstRow || text.TopRow > lastRow)
        {
            return;
        }
        ThemePalette palette = _grid.Palette;
        FastColor sel = _grid.Palette.GridColorOf("SelectionColor");
        // Alpha is set to 120 on the selection color, so the cell text stays visible through the
        // highlight.
        sel = sel with { A = 120 };
        SolidColorBrush brush = palette.BrushOf(sel);
        // Limits the loop to rows that are both in the text block and visible.
        int firstViewRow = Math.Max(text.TopRow, firstRow);
        int lastViewRow = Math.Min(text.BottomRow, lastRow);
        for (int vr = firstViewRow; vr <= lastViewRow; vr++)
        {
            // The span is computed against the text as displayed, row by row, so each row can get
            // a different highlight width.
            string runText = TextBlockLayout.DisplayText(_grid, vr, text.Column);
            (int start, int end) = text.SpanFor(runText);
            Rect? rect = TextBlockLayout.HighlightRect(_grid, vr, text.Column, start, end);
            // Null or zero-size rectangles are skipped.
            if (rect is { Width: > 0, Height: > 0 } r)
            {
                dc.DrawRectangle(brush, null, r);
            }
        }
    }

    /// <summary>
    /// Draws the column header bands for one strip. Header merges are painted once at their
    /// top-left, and each cell gets a fill, an optional selection tint, text, a sort indicator on
    /// the bottom band and an outline.
    /// </summary>
    private void RenderColumnHeaders(DrawingContext dc, Rect areaRect, double offX, int firstCol, int lastCol)
    {
        GridModel model = _grid.Model;
        GridLayoutEngine engine = _grid.Engine;
        ThemePalette palette = _grid.Palette;
        double z = _grid.Zoom;
        if (areaRect.Width <= 0 || areaRect.Height <= 0 || lastCol < firstCol)
        {
            return;
        }

        // The origin is the right edge of the row header at the top of the element, so header x
        // positions line up with the body columns.
        var origin = new Point(engine.RowHeaderTotalWidth * z, 0);
        PushRegion(dc, origin, areaRect, offX, 0);

        SolidColorBrush headerBrush = palette.Brush("HeaderBackground");
        Pen borderPen = palette.Pen("BorderColor", 1.0 / z);
        SolidColorBrush headerSelBrush = palette.BrushOf(palette.GridColorOf("SelectionColor") with { A = 46 });
        _drawnHeaderCells.Clear();
        // The editable cache lives only for this pass, so changes between renders are picked up
        // next time.
        _editableColumnCache.Clear();

        // Bands are header rows counted from the top. Each band walks the visible columns.
        for (int band = 0; band < model.ColumnHeaderRows; band++)
        {
            for (int c = firstCol; c <= lastCol; c++)
            {
                int r = band;
                int vc = c;
                int hs = 1;
                int vs = 1;
                // For a merged header, drawing moves to its top-left (row, column) with its
                // vertical and horizontal spans. Deduplicating on that key paints a spanning
                // header once, even though several (band, column) positions lead to it.
                if (model.GetColumnHeaderMergeAt(band, c) is var (merRow, merCol, mvs, mhs))
                {
                    r = merRow;
                    vc = merCol;
                    hs = mhs;
                    vs = mvs;
                    if (!_drawnHeaderCells.Add((r, vc)))
                    {
                        continue;
                    }
                }
                else if (!_drawnHeaderCells.Add((band, c)))
                {
                    continue;
                }

                // The width GetColX(vc + hs) − GetColX(vc) covers all hs spanned columns; the
                // height covers vs bands.
                Rect rect = new(engine.GetColX(vc), engine.HeaderRowY(r), engine.GetColX(vc + hs) - engine.GetColX(vc),
                    engine.GetHeaderRowsSpanHeight(r, vs));
                model.ColumnHeaderCells.TryGetValue((r, vc), out HeaderCellDef? hd);
                // The column's own HeaderStyle joins only when the cell reaches the bottom band.
                // Example: with 2 header rows, a cell at r = 0 with vs = 2 ends at band 0 + 2 − 1
                // = 1, the last one, so it gets the column style.
                CellStyle? style = CellStyle.Merge(
                    hd?.Style,
                    r + vs - 1 == model.ColumnHeaderRows - 1 ? model.GetColumn(vc)?.HeaderStyle : null);
                Brush fill = IdentityColorPaint.FillBrush(style, palette, null, null) ?? headerBrush;
                dc.DrawRectangle(fill, null, rect);
                bool indicatorRight = model.Config.SortIndicatorRight;
                // The header is tinted only for selection kinds None, Columns or Rows, and only
                // when any spanned column is selected.
                bool inSel = _grid.Selection.Kind is SelectionKind.None or SelectionKind.Columns or SelectionKind.Rows
                    && AnySelectedColumn(vc, hs);
                if (model.Config.ShowColumnHeaderSelection && _grid.ShouldDrawSelectionChrome && inSel)
                {
                    dc.DrawRectangle(headerSelBrush, null, rect);
                }

                (int Priority, SortDescriptor Sort)? si = r + vs == model.ColumnHeaderRows ? model.GetSortInfo(vc) : null;
                // Sort info is fetched only for cells whose span ends at the last band (r + vs ==
                // ColumnHeaderRows). When present, 16 logical units are reserved for the
                // indicator.
                double indicatorWidth = si is null ? 0 : 16;
                Rect textRect = rect;
                if (indicatorWidth > 0)
                {
                    // The text rectangle gives up the indicator width on the indicator's side,
                    // never dropping below zero width.
                    textRect = indicatorRight
                        ? new Rect(rect.X, rect.Y, Math.Max(0, rect.Width - indicatorWidth), rect.Height)
                        : new Rect(rect.X + indicatorWidth, rect.Y, Math.Max(0, rect.Width - indicatorWidth), rect.Height);
                }
                string headerText = model.GetColumnHeaderText(r, vc);
                if (!string.IsNullOrEmpty(headerText))
                {
                    // Header text is drawn as editable only while interaction is active and any
                    // spanned column is editable when active.
                    bool ed = _grid.IsInteractionActive && AnyEditableColumn(vc, hs);
                    CellRenderContext hx = _grid.CreateHeaderRenderContext(style, ed);
                    // Missing style alignments default to centered text.
                    hx.TextCache.Draw(dc, textRect, hx.TextSpec(headerText, false) with { HAlign = style?.HAlign ?? HAlign.Center, VAlign = style?.VAlign ?? VAlign.Center });
                }

                if (si is { } sortInfo)
                {
                    var zone = new Rect(indicatorRight ? rect.Right - indicatorWidth : rect.X, rect.Y, indicatorWidth, rect.Height);
                    // A priority number appears only when more than one sort descriptor exists.
                    DrawSortIndicator(dc, zone, sortInfo.Sort.Ascending, model.SortDescriptors.Count > 1 ? sortInfo.Priority : null);
                }

                // Pen over fill so a merged header shows a single outline.
                dc.DrawRectangle(null, borderPen, rect);
            }
        }

        PopRegion(dc);
    }

    /// <summary>
    /// Draws a filled triangle centered in the zone: pointing up for ascending (apex at cy − h) and
    /// down for descending. Example: a 16-wide zone at x 200 has cx 208 and a base running from
    /// 204.5 to 211.5.
    /// </summary>
    private void DrawSortIndicator(DrawingContext dc, Rect zone, bool ascending, int? priority)
    {
        ThemePalette palette = _grid.Palette;
        double cx = zone.X + (zone.Width / 2.0);
        // With a priority number, the arrow moves up 3 units to make room for the number below it.
        double cy = zone.Y + (zone.Height / 2.0) - (priority is not null ? 3.0 : 0.0);
        double h = 3.5;

        var arrow = new StreamGeometry();
        using (StreamGeometryContext gc = arrow.Open())
        {
            if (ascending)
            {
                gc.BeginFigure(new Point(cx - h, cy + (h / 1.5)), true, true);
                gc.LineTo(new Point(cx + h, cy + (h / 1.5)), true, true);
                gc.LineTo(new Point(cx, cy - h), true, true);
            }
            else
            {
                gc.BeginFigure(new Point(cx - h, cy - (h / 1.5)), true, true);
                gc.LineTo(new Point(cx + h, cy - (h / 1.5)), true, true);
                gc.LineTo(new Point(cx, cy + h), true, true);
            }
        }
        // Freezing makes the geometry unchangeable before it is handed to the drawing context.
        arrow.Freeze();
        dc.DrawGeometry(palette.Brush("SortGlyphColor"), null, arrow);

        if (priority is { } p)
        {
            Typeface face = palette.GetTypeface(null, false, false);
            // The priority number is centered under the arrow, 1 unit below its lowest point.
            FormattedText text = _grid.TextCache.Get(p.ToString(), face, 8.0, palette.Brush("SortNumberColor"), double.PositiveInfinity, false);
            dc.DrawText(text, new Point(cx - (text.Width / 2.0), cy + h + 1));
        }
    }

    /// <summary>
    /// Draws the row header columns for one strip of view rows. Header merges are resolved to their
    /// top view row and painted once, and each cell gets a fill, an optional selection tint, either
    /// a row number or text, and an outline.
    /// </summary>
    private void RenderRowHeaders(DrawingContext dc, Rect areaRect, double offY, int firstRow, int lastRow)
    {
        GridModel model = _grid.Model;
        GridLayoutEngine engine = _grid.Engine;
        ThemePalette palette = _grid.Palette;
        double z = _grid.Zoom;
        if (areaRect.Width <= 0 || areaRect.Height <= 0 || lastRow < firstRow)
        {
            return;
        }

        // The origin sits just below the column header, so row positions line up with the body
        // rows.
        var origin = new Point(0, engine.HeaderHeight * z);
        PushRegion(dc, origin, areaRect, 0, offY);

        SolidColorBrush headerBrush = palette.Brush("HeaderBackground");
        Pen borderPen = palette.Pen("BorderColor", 1.0 / z);
        SolidColorBrush headerSelBrush = palette.BrushOf(palette.GridColorOf("SelectionColor") with { A = 46 });
        // Cleared here because RenderColumnHeaders used the same set earlier in OnRender.
        _drawnHeaderCells.Clear();

        for (int vr = firstRow; vr <= lastRow; vr++)
        {
            int modelRow = model.ViewToModelRow(vr);
            for (int hg = 0; hg < model.RowHeaderColumns; hg++)
            {
                int r = vr;
                int hg0 = hg;
                int hn = 1;
                int vn = 1;
                // The merge's start row is a model row. It is converted to a view row for layout,
                // and the dedupe key is (view row, header column).
                if (model.GetRowHeaderMergeAt(modelRow, hg) is var (merModelRow, merCol, mvn, mhn))
                {
                    r = model.ModelToViewRow(merModelRow);
                    hn = mhn;
                    vn = mvn;
                    hg0 = merCol;
                    if (!_drawnHeaderCells.Add((r, hg0)))
                    {
                        continue;
                    }
                }
                else if (!_drawnHeaderCells.Add((vr, hg)))
                {
                    continue;
                }

                // The height GetRowY(r + vn) − GetRowY(r) spans vn rows in view order.
                Rect rect = new(engine.RowHeaderColX(hg0), engine.GetRowY(r), engine.GetRowHeaderColsSpanWidth(hg0, hn),
                    engine.GetRowY(r + vn) - engine.GetRowY(r));
                // Header cell definitions are keyed by model row, so the view row is mapped back.
                model.RowHeaderCells.TryGetValue((model.ViewToModelRow(r), hg0), out HeaderCellDef? hd);
                CellStyle? style = hd?.Style;
                Brush fill = IdentityColorPaint.FillBrush(style, palette, null, null) ?? headerBrush;
                dc.DrawRectangle(fill, null, rect);

                // Selection is tested on view rows r through r + vn − 1.
                bool inSel = AnySelectedRow(r, vn);
                if (model.Config.ShowRowHeaderSelection && _grid.ShouldDrawSelectionChrome && inSel)
                {
                    dc.DrawRectangle(headerSelBrush, null, rect);
                }

                int runningNumber = model.ViewToModelRow(r);
                // The row-number viewer is used only for cells spanning a single row. Taller
                // cells, and columns that aren't number cells, show header text instead.
                if (model.IsRowHeaderNumberCell(hg0, runningNumber) && vn == 1)
                {
                    CellRenderContext nx = _grid.CreateRowHeaderNumberContext(r, style);
                    _grid.Registry.ResolveViewer(typeof(RowNumber), nx.Value).Render(dc, rect, nx);
                }
                else
                {
                    string text = model.GetRowHeaderText(runningNumber, hg0);
                    if (!string.IsNullOrEmpty(text))
                    {
                        CellRenderContext hx = _grid.CreateHeaderRenderContext(style, true);
                        hx.TextCache.Draw(dc, rect, hx.TextSpec(text, false) with { HAlign = style?.HAlign ?? HAlign.Center, VAlign = style?.VAlign ?? VAlign.Center });
                    }
                }

                // The outline is drawn after fill and content, so it stays visible.
                dc.DrawRectangle(null, borderPen, rect);
            }
        }

        PopRegion(dc);
    }

    /// <summary>
    /// Drawn in device coordinates with no region pushed, so the 1.0 pen and the 8-pixel triangle
    /// don't scale with zoom.
    /// </summary>
    private void RenderCorner(DrawingContext dc, Rect rect)
    {
        if (rect.Width <= 0 || rect.Height <= 0)
        {
            return;
        }
        ThemePalette palette = _grid.Palette;
        dc.DrawRectangle(palette.Brush("HeaderBackground"), palette.Pen("BorderColor", 1.0), rect);

        var tri = new StreamGeometry();
        using (StreamGeometryContext gc = tri.Open())
        {
            // A right triangle with corners 4 and 12 pixels in from the bottom-right corner.
            gc.BeginFigure(new Point(rect.Right - 4, rect.Bottom - 12), true, true);
            gc.LineTo(new Point(rect.Right - 4, rect.Bottom - 4), true, true);
            gc.LineTo(new Point(rect.Right - 12, rect.Bottom - 4), true, true);
        }
        tri.Freeze();
        dc.DrawGeometry(palette.Brush("HeaderForeground"), null, tri);
    }

    /// <summary>
    /// Draws the current or edit cell outline within one quadrant. Nothing is drawn when chrome is
    /// suppressed, the grid is empty, the clip is empty, or the config hides the border for the
    /// current mode (editing or not).
    /// </summary>
    private void RenderCurrentCellBorder(DrawingContext dc, Point origin, Rect clipRect, double offX, double offY)
    {
        if (!_grid.ShouldDrawSelectionChrome)
        {
            return;
        }

        SelectionModel selection = _grid.Selection;
        GridModel model = _grid.Model;
        if (model.RowCount == 0 || model.ColumnCount == 0)
        {
            return;
        }
        if (clipRect.Width <= 0 || clipRect.Height <= 0)
        {
            return;
        }
        GridConfig config = model.Config;
        if (_grid.IsEditing)
        {
            if (!config.ShowEditBorder)
            {
                return;
            }
        }
        else if (!config.ShowCurrentCell)
        {
            return;
        }

        double z = _grid.Zoom;
        // The outline covers the effective range of the current cell, which can be larger than one
        // cell.
        GridRange range = _grid.GetEffectiveRange(selection.Current);
        Rect rect = _grid.Engine.GetRangeRect(range);

        PushRegion(dc, origin, clipRect, offX, offY);
        string colorKey = _grid.IsEditing ? "EditBorderColor" : "CurrentCellColor";
        Pen pen = _grid.Palette.Pen(colorKey, 1.0 / z);
        // The rectangle is shrunk first so the whole stroke stays inside the cell and clear of the
        // outer frame.
        dc.DrawRectangle(null, pen, InsetCurrentCellRect(rect, pen.Thickness, origin, offX, offY, z));
        PopRegion(dc);
    }

    /// <summary>
    /// Insets each edge by half the pen width so the stroke lies inside the cell. Edges near the
    /// element border are also inset by the outer frame thickness, converted to logical units.
    /// Example: frame 2 px at zoom 2 gives 1 logical unit; with pen 0.5, a top edge at the frame is
    /// inset 0.25 + 1 = 1.25.
    /// </summary>
    private Rect InsetCurrentCellRect(Rect rect, double penThickness, Point origin, double offX, double offY, double z)
    {
        double innerHalf = penThickness / 2;
        // The z > 0 guard avoids dividing by zero. At zoom 0 there is no outer-frame inset.
        double outerDevice = z > 0 ? _grid.OuterChromeDeviceThickness / z : 0;
        double left = innerHalf;
        double top = innerHalf;
        double right = innerHalf;
        double bottom = innerHalf;

        // Same mapping as PushRegion, used to find where each edge lands on screen.
        double screenLeft = origin.X + ((rect.X - offX) * z);
        double screenTop = origin.Y + ((rect.Y - offY) * z);
        double screenRight = origin.X + ((rect.Right - offX) * z);
        double screenBottom = origin.Y + ((rect.Bottom - offY) * z);

        double outerLine = _grid.OuterChromeDeviceThickness;

        // Only inset edges that are within (or touching) the outer frame; this keeps
        // mid-grid cell borders aligned with row/column separators.
        if (screenTop < (outerLine + 1))
        {
            // Edges within one pixel of the frame also count, so cells touching it get the extra
            // inset.
            top = innerHalf + outerDevice;
        }
        if (screenLeft < (outerLine + 1))
        {
            left = innerHalf + outerDevice;
        }
        if (screenBottom > (ActualHeight - outerLine - 1))
        {
            bottom = innerHalf + outerDevice;
        }
        if (screenRight > (ActualWidth - outerLine - 1))
        {
            right = innerHalf + outerDevice;
        }

        // Widths and heights are clamped at zero so tiny cells yield an empty rectangle rather
        // than a negative one.
        double w = Math.Max(0, rect.Width - left - right);
        double h = Math.Max(0, rect.Height - top - bottom);
        return new Rect(rect.X + left, rect.Y + top, w, h);
    }

    /// <summary>
    /// Draws in device coordinates from the element's top or left edge, so each line also crosses
    /// the header. A line is drawn only when its band is non-empty and ends inside the body.
    /// </summary>
    private void RenderFreezeLines(DrawingContext dc, Rect bodyRect, double fw, double fh, int fixedRows, int fixedCols)
    {
        Pen pen = _grid.Palette.Pen("HeaderForeground", 1.5);
        if (fixedCols > 0 && fw > 0 && fw < bodyRect.Width)
        {
            double x = bodyRect.X + fw;
            dc.DrawLine(pen, new Point(x, 0), new Point(x, bodyRect.Bottom));
        }
        if (fixedRows > 0 && fh > 0 && fh < bodyRect.Height)
        {
            double y = bodyRect.Y + fh;
            dc.DrawLine(pen, new Point(0, y), new Point(bodyRect.Right, y));
        }
    }

    /// <summary>
    /// True when any of the count columns starting at start is in the selection. A count of 0 gives
    /// false.
    /// </summary>
    private bool AnySelectedColumn(int start, int count)
    {
        for (int i = 0; i < count; i++)
        {
            if (_grid.Selection.IsColInSelection(start + i))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Row counterpart of AnySelectedColumn, working on view rows.
    /// </summary>
    private bool AnySelectedRow(int start, int count)
    {
        for (int i = 0; i < count; i++)
        {
            if (_grid.Selection.IsRowInSelection(start + i))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// True when any spanned column is editable. Each answer is cached for the rest of the column
    /// header pass, and the loop stops at the first editable column.
    /// </summary>
    private bool AnyEditableColumn(int start, int count)
    {
        for (int i = 0; i < count; i++)
        {
            int c = start + i;
            if (!_editableColumnCache.TryGetValue(c, out bool editable))
            {
                editable = _grid.IsColumnEditableWhenActive(c);
                _editableColumnCache[c] = editable;
            }
            if (editable)
            {
                return true;
            }
        }
        return false;
    }

    private void RenderZoomOverlay(DrawingContext dc)
    {
        // Skipped while copy chrome is suppressed and when opacity is at most 0.01.
        if (_grid.SuppressCopyChrome)
        {
            return;
        }
        if (_grid.ZoomOverlayOpacity <= 0.01)
        {
            return;
        }

        // Rounded to a whole percent, so zoom 1.25 shows "125%".
        string percent = $"{Math.Round(_grid.Zoom * 100)}%";
        ThemePalette palette = _grid.Palette;
        Typeface face = palette.GetTypeface(null, true, false);
        FormattedText text = _grid.TextCache.Get(percent, face, 15.0, palette.Brush("OverlayForeground"), double.PositiveInfinity, false);
        double w = text.Width + 24.0;
        double h = text.Height + 12.0;
        // The pill is centered horizontally, sits 24 pixels above the bottom edge, and has 12 px
        // of padding left and right and 6 px above and below the text.
        var pill = new Rect((ActualWidth - w) / 2.0, ActualHeight - h - 24.0, w, h);
        // The opacity push is paired with the Pop at the end, so it fades both the pill and its
        // text.
        dc.PushOpacity(_grid.ZoomOverlayOpacity);
        SolidColorBrush overlayBg = palette.Brush("OverlayBackground");
        dc.DrawRoundedRectangle(overlayBg, null, pill, 6, 6);
        dc.DrawText(text, new Point(pill.X + 12.0, pill.Y + 6.0));
        dc.Pop();
    }
}
