/*
 * Tracks which cell is under the mouse in one viewport and paints the spreadsheet's
 * HoverCellBackground brush over it. UpdateHoverCell(Point) maps a mouse position to a row and
 * column. It then calls UpdateHoverCell(int, int, bool), which stores the pair and invalidates
 * only when it changes. OnRender draws the highlight only while the stored cell is inside the
 * viewport's visible range. The pair -1/-1 means no hovered cell; ClearHoverCell resets to it.
 * Refresh re-reads the current mouse position, and Scroll triggers it while a cell is tracked so
 * the highlight follows scrolled content.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Utilities;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal sealed class HoverCellLayer : UILayer
    {
        /// <summary>
        /// Both -1 means nothing is hovered; Scroll relies on this to skip refreshing.
        /// </summary>
        int _paintedRow, _paintedColumn;
        /// <summary>
        /// When set, OnRender paints nothing, but the tracked cell is kept.
        /// </summary>
        internal bool SuspendPaintHover;

        public HoverCellLayer(Viewport viewport) : base(viewport)
        {
            _paintedRow = _paintedColumn = -1;
        }

        /// <summary>
        /// Clear and Draw do nothing; all painting for this layer happens in OnRender.
        /// </summary>
        public override void Clear(int row, int column, int row2, int column2) { }

        public override void Draw(PaintingContext context, int row, int column, int row2, int column2,
            Size availableSize) { }

        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2,
            bool isHorizontal, double offset = 0) 
        {
            if(_paintedRow != -1 && _paintedColumn != -1)
            {
                Refresh();
            }
        }

        internal override void Refresh() 
        {
            // Skips the update when there is no hover brush, the mouse is not directly over this
            // layer, or a dropdown is open.
            if (Spread.HoverCellBackground != null && IsMouseDirectlyOver && !Spread.IsDropDownOpened)
            {
                var viewport = Viewport;
                // Leaves the hover untouched while a cell range is being dragged or when the
                // viewport row is -2.
                if (viewport.Spread.ProcessingAction != ProcessingAction.DragCellRange && viewport.Row != -2 /* PixelRub */)
                {
                    UpdateHoverCell(Mouse.GetPosition(viewport), false);
                    InvalidateVisual();
                }
            }
        }

        internal void UpdateHoverCell(Point position, bool forceUpdate = false)
        {
            var vp = Viewport;

            var row1 = vp.Row;
            if (row1 != -2 /* PixelRub */)
            {
                var row2 = vp.Row2;
                // An empty or inverted visible range returns without clearing, so the previous
                // hover state stays.
                if (row1 > row2 || vp.Column > vp.Column2) return;

                var colLayout = vp.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                var rowLayout = vp.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                // Total extent of the visible columns and rows, used as the right and bottom
                // limits of the hit area.
                var width = colLayout.GetSize(vp.Column, vp.Column2);
                var height = rowLayout.GetSize(row1, row2);

                var ws = vp.GetMajorWorksheet();
                // A bottom new row adds its height to the hit area, so hovering over it still
                // counts as inside.
                if (vp.ShowNewRow && ws.IsBindingData() && ws.DataManager.NewRowPosition == NewRowPosition.Bottom)
                {
                    var newRowHeight = vp.Spread.GetNewRowHeight(ws);
                    height += newRowHeight;
                }

                // Pane offsets are the left and top bounds and the summed sizes are the right and
                // bottom bounds; any point outside them falls through to ClearHoverCell.
                if (position.X >= vp.PaneOffsetX && position.X <= width && position.Y >= vp.PaneOffsetY && position.Y <= height)
                {
                    // During auto-scroll the hover is frozen: it returns without updating and
                    // without clearing.
                    if (!vp.Spread.AutoScrollManager.IsAutoScrolling)
                    {
                        vp.GetCellLocation(position, out int row, out int column);
                        UpdateHoverCell(row, column, forceUpdate);
                    }
                    return;
                }
            }

            ClearHoverCell();
        }

        internal void UpdateHoverCell(int row, int column, bool forceUpdate)
        {
            // forceUpdate repaints even when the cell has not changed.
            if (forceUpdate || _paintedRow != row || _paintedColumn != column)
            {
                _paintedRow = row;
                _paintedColumn = column;
                InvalidateVisual();
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            // 【AG946b】MouseLeave では ClearHoverCell 必要、Viewport を移ったときに古いのが消えない
            ClearHoverCell();
        }

        internal void ClearHoverCell()
        {
            _paintedRow = _paintedColumn = -1;
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            var viewport = Viewport;
            var spread = viewport.Spread;
            var hoverColor = spread.HoverCellBackground;
            if (!SuspendPaintHover && hoverColor != null && !spread.IsDropDownOpened)
            {
                // A transparent fill over the whole layer makes every point hit-testable, which
                // the IsMouseDirectlyOver check in Refresh depends on.
                dc.DrawRectangle(Brushes.Transparent, null, new Rect(0, 0, RenderSize.Width, RenderSize.Height));

                var paintedRow = _paintedRow;
                var paintedColumn = _paintedColumn;
                // A stored cell that scrolled out of the visible range is not drawn, though it
                // stays stored.
                if (paintedRow >= viewport.Row && paintedRow <= viewport.Row2 && paintedColumn >= viewport.Column && paintedColumn <= viewport.Column2)
                {
                    viewport.GetCellLayout(paintedRow, paintedColumn, out double x, out double y, out double width, out double height);
                    // The rectangle grows one pixel left and up. Example: a cell at (10,20) of
                    // 50x18 is filled at (9,19) with size 51x19.
                    dc.DrawRectangle(hoverColor, null, new Rect(x - 1, y - 1, width + 1, height + 1));
                }
            }
        }
    }
}
