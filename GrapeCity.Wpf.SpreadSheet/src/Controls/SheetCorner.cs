/*
 * Draws a corner element for the spreadsheet view and turns a mouse press on it into a whole-sheet
 * selection. Outside print view it hosts one triangle polygon as its only visual child.
 * ArrangeOverride sizes and places the triangle, and OnRender, Refresh, OnMouseDown and the hover
 * handlers recolour it according to IsSelectedState. OnRender draws its right and bottom border
 * lines from the active sheet's visibility maps and pane layout, and draws all four edges in print
 * view. OnMouseDown first defers to or stops cell editing, then changes the active sheet's
 * selection, clears the selection layers of every pane and may open the context menu.
 */
namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Shapes;
    using GrapeCity.Spreadsheet;
    using GrapeCity.Wpf.SpreadSheet.Resources;
    using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;

    /// <summary>
    /// Holds the BelnoRex control it was created for and reads its active sheet, skin and panes on
    /// every render and click, so it always reflects whichever sheet is active at that moment.
    /// </summary>
    internal sealed class SheetCorner : FrameworkElement
    {
        /// <summary>
        /// Gap in device-independent units kept between the triangle and the bottom and right edges
        /// of the element.
        /// </summary>
        private const int PADDING = 3;
        private BelnoRex _spread;
        /// <summary>
        /// Stays null in print view mode, so every use of the triangle checks for null first.
        /// </summary>
        private Polygon _triangle;

        public SheetCorner(BelnoRex spread)
        {
            this._spread = spread;
            this.Cursor = spread.GetDefaultCursor();

            if (spread.ViewMode != ViewMode.Print)
            {
                this._triangle = new Polygon();
                this._triangle.Fill = spread.SpreadSkin.SheetCornerStroke;
                this.AddVisualChild(this._triangle);

                // Aliased edges keep the small triangle's diagonal from being drawn blurred by
                // anti-aliasing.
                RenderOptions.SetEdgeMode(this._triangle, EdgeMode.Aliased);
            }
        }

        /// <summary>
        /// WPF walks the visual children through this count and GetVisualChild, so the triangle is
        /// only reachable as a child when it exists.
        /// </summary>
        protected override int VisualChildrenCount => _triangle == null ? 0 : 1;

        protected override Visual GetVisualChild(int index)
        {
            return _triangle;
        }

        /// <summary>
        /// Reports a hit for any point inside the element, so it receives mouse events over its
        /// whole area even though it draws no background.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        /// <summary>
        /// Takes all the space it is offered instead of measuring any content.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            return constraint;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            if (_triangle != null)
            {
                // The triangle is a square of the shorter side minus padding on both sides,
                // clamped at zero. For example, a 40x20 area gives min(20,40) - 6 = 14.
                double length = Math.Max(0.0, Math.Min(finalSize.Height, finalSize.Width) - (PADDING * 2));
                // RenderSize still holds the previous arranged size here, so the points are
                // rebuilt only when the size actually changes.
                if (this.RenderSize != finalSize)
                {
                    // update triangle
                    PointCollection points = _triangle.Points;
                    points.Clear();
                    // The half-unit offsets put the 1-unit edges on pixel centres. With length 14
                    // the points are (13.5,0.5), (13.5,13.5) and (0.5,13.5), a right triangle
                    // whose right angle sits in the bottom-right corner.
                    double farEdge = length - 0.5;
                    points.Add(new Point(farEdge, 0.5));
                    points.Add(new Point(farEdge, farEdge));
                    points.Add(new Point(0.5, farEdge));
                }

                // Places the square in the bottom-right corner. For a 40x20 area with length 14,
                // the square is at x = 40 - 3 - 14 = 23 and y = 20 - 3 - 14 = 3.
                _triangle.Arrange(new Rect(finalSize.Width - PADDING - length, finalSize.Height - PADDING - length, length, length));
            }

            return finalSize;
        }

        internal void Refresh()
        {
            // A selected corner keeps its selection brush. Otherwise the fill goes back to the
            // normal stroke, and OnRender, triggered by InvalidateVisual, reapplies the selection
            // brush when it applies.
            if (_triangle != null && !IsSelectedState())
            {
                _triangle.Fill = _spread.SpreadSkin.SheetCornerStroke;
            }

            this.InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            BelnoRex spread = this._spread;
            bool isPrintMode = spread.ViewMode == ViewMode.Print;
            SpreadSkin skin = spread.SpreadSkin;
            Size renderSize = RenderSize;
            // Subtracting half a unit centres the 1-unit border lines on the last pixel row and
            // column.
            double width = renderSize.Width - 0.5;
            double height = renderSize.Height - 0.5;
            var sheet = spread.ActiveSheet;
            var layoutManager = sheet.LayoutManager;

            bool renderRightBorder;
            if (isPrintMode)
            {
                renderRightBorder = true;
            }
            else
            {
                var bmpColumnVisibility = layoutManager.GetColumnAxisVisibility();
                int ncol = sheet.ColumnCount;

                // Selects which pane's horizontal offset is tested below. It is pane 1 when frozen
                // panes are on and the top-left viewport reports Column greater than Column2.
                int paneColumnIndex = 0;
                if (sheet.View.FreezePanes && sheet.View.SplitRow > 0)
                {
                    var viewport = ((SpreadsheetPane)spread.GetPane(0, 0)).Viewport;
                    if (viewport != null && viewport.Column > viewport.Column2) paneColumnIndex = 1; // 2 PANE MODE
                }

                // The right border is drawn when the sheet has no columns, when IsFilled holds
                // over the full column range, or when the scaled offset of that pane is 2 or more.
                renderRightBorder = ncol == 0 || bmpColumnVisibility.IsFilled(0, sheet.ColumnCount - 1) || !(layoutManager.GetScaledPaneOffsetX(paneColumnIndex) < (2));

                if (!renderRightBorder)
                {
                    // GetPaneColumn(0) is the first column index of the left pane. When it is
                    // non-zero, the border depends on whether the columns before it are all
                    // filled. For example, with 3, a false IsFilled(0, 2) draws the border.
                    int cntPane = layoutManager.GetPaneColumn(0);
                    if (cntPane == 0)
                    {
                        // With the pane starting at column 0, the border is drawn if column 0 is
                        // not set in the map and has a positive width.
                        renderRightBorder = !bmpColumnVisibility.Get(0) && layoutManager.GetColumnWidth(0) > 0;
                        if (!renderRightBorder && sheet.View.FreezePanes)
                        {
                            int nsplit = sheet.View.SplitColumn;
                            if (nsplit > 0)
                            {
                                int cbPane = layoutManager.GetPaneColumn(1);
                                // For frozen columns, the border is drawn only if the first nsplit
                                // columns are all filled, and either the columns from the split up
                                // to the second pane's first column are not all filled or that
                                // pane is offset by more than 2.
                                if (cbPane > nsplit) renderRightBorder = (bmpColumnVisibility.IsFilled(0, (nsplit - 1))) && (!bmpColumnVisibility.IsFilled(nsplit, (cbPane - 1)) || layoutManager.GetPaneOffsetX(1) > 2);
                            }
                        }
                    }
                    else renderRightBorder = !bmpColumnVisibility.IsFilled(0, cntPane - 1);
                }
            }

            if (renderRightBorder)
                drawingContext.DrawLine(skin.AreaBorderVerticalGradientStroke, new Point(width, -1), new Point(width, height));

            // In print view the left edge is drawn as well, so the corner is boxed on all sides.
            if (isPrintMode)
                drawingContext.DrawLine(skin.AreaBorderVerticalGradientStroke, new Point(-0.5, -1), new Point(-0.5, height));

            bool renderBottomBorder;
            if (isPrintMode) renderBottomBorder = true;
            else
            {
                var bmpRowVisibility = layoutManager.GetRowAxisVisibility();
                int nrow = sheet.RowCount;

                int pabeRowIndex = 0;
                if (sheet.View.FreezePanes && sheet.View.SplitRow > 0)
                {
                    var viewport = ((SpreadsheetPane)spread.GetPane(0, 0)).Viewport;
                    if (viewport != null && viewport.Row > viewport.Row2) pabeRowIndex = 1; // 2 PANE MODE
                }

                // Mirrors the column logic above for rows, using the row visibility map, the
                // vertical pane offset and SplitRow.
                renderBottomBorder = nrow == 0 || bmpRowVisibility.IsFilled(0, nrow - 1) || !(layoutManager.GetScaledPaneOffsetY(pabeRowIndex) < (2));

                if (!renderBottomBorder)
                {
                    int cntPane = layoutManager.GetPaneRow(0);
                    if (cntPane == (0))
                    {
                        renderBottomBorder = !bmpRowVisibility.Get(0) && layoutManager.GetRowHeight(0) > 0;
                        if (!renderBottomBorder && sheet.View.FreezePanes)
                        {
                            int nsplit = sheet.View.SplitRow;
                            if (nsplit > 0)
                            {
                                int cbPane = layoutManager.GetPaneRow(1);
                                if (cbPane > nsplit) renderBottomBorder = (bmpRowVisibility.IsFilled(0, (nsplit - 1))) && (!bmpRowVisibility.IsFilled(nsplit, (cbPane - 1)) || layoutManager.GetPaneOffsetY(1) > 2);
                            }
                        }
                    }
                    else renderBottomBorder = !bmpRowVisibility.IsFilled(0, cntPane - 1);
                }
            }
            if (renderBottomBorder)
            {
                drawingContext.DrawLine(skin.AreaBorderHorizontalGradientStroke, new Point(-1, height), new Point(width, height));

                // The top edge is drawn only inside this branch, which print view always reaches
                // because renderBottomBorder is forced to true there.
                if (isPrintMode)
                {
                    drawingContext.DrawLine(skin.AreaBorderHorizontalGradientStroke, new Point(-0.5, -0.5), new Point(width, -0.5));
                }
            }
            // Reapplies the selection brush on every render. This is how Refresh and selection
            // changes end up showing the selected colour.
            if (this._triangle != null && IsSelectedState()) this._triangle.Fill = this._spread.SpreadSkin.SelectionBorderBrush;
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            BelnoRex spread = this._spread;
            if (spread.ControlsCreated)
            {
                var sheet = spread.ActiveSheet;
                var view = sheet.View;
                bool ctrlKey = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
                bool shiftKey = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;
                var pane = (SpreadsheetPane)spread.GetPane(0, 0);
                // These are viewport positions in the top-left pane, which must be mapped to model
                // indices before they are used as an active cell.
                int row_viewport_model = pane.Viewport.Row;
                int col_viewport_model = pane.Viewport.Column;
                var rowLayoutModel = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                int row_model;
                // A viewport row equal to the layout count lies past the last laid-out row and
                // maps to RowCount. A value of -2 takes the left pane's first row from the layout
                // manager.
                if (row_viewport_model == rowLayoutModel.Count)
                {
                    row_model = sheet.RowCount;
                }
                else
                {
                    if (row_viewport_model == -2)
                        row_model = sheet.LayoutManager.GetPaneRow(0);
                    else
                        row_model = rowLayoutModel.GetModelIndex(row_viewport_model);
                }

                int col_model = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(col_viewport_model);
                // The selection count is captured before any selection changes, for the overlap
                // test in the Ctrl branch.
                int sel_count = view.SelectionCount;

                if (spread.IsEditing)
                {
                    // While a formula can take a range reference, the press is left to that
                    // feature. Only a right press is marked handled, and the selection is not
                    // changed.
                    if (spread.FormulaSelectionFeauture.InputableRange)
                    {
                        if (e.ChangedButton == MouseButton.Right)
                        {
                            e.Handled = true;
                        }

                        return;
                    }
                    StopEditingResult stopped = spread.StopCellEditing(false, false, false, false, true, false, true);
                    // If stopping the edit succeeds or no edit had started, the press only ends
                    // editing. Any other result falls through and changes the selection.
                    if (stopped == StopEditingResult.EditNotStarted || stopped == StopEditingResult.Success)
                    {
                        e.Handled = true;
                        return;
                    }
                }
                else if (spread.IsModelessSelecting)
                {
                    // Left unhandled so that other handlers can process the press during modeless
                    // selecting.
                    e.Handled = false;
                    return;
                }

                if (ctrlKey)
                {
                    if (spread.IsNewRowSelected)
                    {
                        return;
                    }
                    if (shiftKey)
                    {
                        view.ClearSelections(true);
                    }
                    bool appendSelect = false;
                    view.SetActiveCell(row_model, col_model, true, false);
                    for (int i = 0; i < sel_count; i++)
                    {
                        // Looks for any earlier selection that overlaps the sheet's full cell
                        // range.
                        if (view.GetSelection(i).Overlaps(0, 0, sheet.RowCount - 1, sheet.ColumnCount - 1))
                        {
                            appendSelect = true;
                            break;
                        }
                    }
                    if (appendSelect)
                    {
                        // When such an overlap exists, Ctrl-click collapses the selection to the
                        // single cell at 0,0. Otherwise it adds a -1,-1,-1,-1 selection, which
                        // IsSelectedState treats as the whole sheet.
                        view.ClearSelections(false);
                        view.SetActiveCell(0, 0, false, false);
                        view.AddSelection(0, 0, 0, 0, true, false);
                    }
                    else
                    {
                        view.AddSelection(-1, -1, -1, -1, true, false);
                    }
                }
                else if (shiftKey)
                {
                    if (spread.IsNewRowSelected)
                    {
                        return;
                    }
                    // Shift-click extends from the current active cell to the whole sheet.
                    view.ModifySelection(-1, -1, -1, -1, view.ActiveCellIndex, true, false);
                }
                else
                {
                    spread.IsNewRowSelected = false;
                    view.ClearSelections(false);
                    if (spread.WorkbookInternal.ActiveSheet.Drawing.ContainsSelectedDrawingObjects)
                    {
                        ShapesLayer _shapesLayer = pane.Viewport.ShapesLayer;
                        _shapesLayer.DeselectAll();
                    }
                    // When the viewport row was past the end, the active cell goes on the last
                    // laid-out row instead of the out-of-range RowCount.
                    if (row_model == sheet.RowCount)
                    {
                        int row = rowLayoutModel.GetModelIndex(rowLayoutModel.Count - 1);
                        view.SetActiveCell(row, col_model, false, false);
                    }
                    else
                    {
                        sheet.LayoutManager.SetActivePane(0, 0);
                        view.SetActiveCell(row_model, col_model, false, false);
                    }
                    view.AddSelection(-1, -1, -1, -1, true, false);
                }

                // Checked again after the selection calls. If the controls no longer exist, the
                // method stops before firing the change event or touching panes.
                if (!spread.ControlsCreated)
                {
                    return;
                }

                sheet.FireSelectionChange();
                this.InvalidateMeasure();

                if (this._triangle != null && IsSelectedState()) this._triangle.Fill = this._spread.SpreadSkin.SelectionBorderBrush;

                // Clear selection of others
                for (int i = 1, count = sheet.LayoutManager.GetVerticalPaneCount(); i < count; i++)
                {
                    pane = (SpreadsheetPane)spread.GetPane(i, 0);
                    pane.Viewport.GetLayer<SelectionLayer>()?.Clear(-1, -1, -1, -1);
                    pane._rowHeader.GetLayer<HeaderSelectionLayer>()?.Clear(-1, -1, -1, -1);
                }
                for (int i = 1, count = sheet.LayoutManager.GetHorizontalPaneCount(); i < count; i++)
                {
                    pane = (SpreadsheetPane)spread.GetPane(0, i);
                    pane.Viewport.GetLayer<SelectionLayer>()?.Clear(-1, -1, -1, -1);
                    pane._columnHeader.GetLayer<HeaderSelectionLayer>()?.Clear(-1, -1, -1, -1);
                }

                pane = (SpreadsheetPane)spread.GetPane(0, 0);
                pane.Viewport.GetLayer<SelectionLayer>()?.Clear(-1, -1, -1, -1);
                pane._rowHeader.GetLayer<HeaderSelectionLayer>()?.Clear(-1, -1, -1, -1);
                pane._columnHeader.GetLayer<HeaderSelectionLayer>()?.Clear(-1, -1, -1, -1);

                bool containsSelectedDrawingObjects = sheet.Drawing.ContainsSelectedDrawingObjects;
                if (containsSelectedDrawingObjects)
                {
                    // Selected drawing objects make the control repaint its selections.
                    spread.InvalidateSelections(false);
                }

                if (e.ChangedButton == MouseButton.Right)
                {
                    // The context menu is opened at the press position, measured relative to the
                    // spread control.
                    spread.OnContextMenu(e.GetPosition(spread), null);
                }

                e.Handled = true;
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            base.OnMouseUp(e);
        }

        /// <summary>
        /// Returns true only when no new row is selected and the one existing selection covers the
        /// whole sheet: both indices -1, a row index of -1 spanning every column, a column index of
        /// -1 spanning every row, or an explicit full range. For example, on a 26-column sheet, Row
        /// -1 with Column 0 to 25 counts.
        /// </summary>
        private Boolean IsSelectedState()
        {
            var spread = this._spread;
            if (!spread.IsNewRowSelected)
            {
                var sheet = spread.ActiveSheet;
                var view = sheet.View;
                var sel_count = view.SelectionCount;
                if (sel_count == 1)
                {
                    var sel = view.GetSelection(0);
                    var sel_row = sel.Row;
                    var sel_col = sel.Column;
                    var sel_row2 = sel.Row2;
                    var sel_col2 = sel.Column2;

                    if (sel_row == -1 && sel_col == -1)
                    {
                        return true;
                    }
                    if (sel_row == -1)
                    {
                        return sel_col == 0 && sel_col2 == sheet.ColumnCount - 1;
                    }
                    if (sel_col == -1)
                    {
                        return sel_row == 0 && sel_row2 == sheet.RowCount - 1;
                    }

                    return sel_row == 0 && sel_row2 == sheet.RowCount - 1
                    && sel_col == 0 && sel_col2 == sheet.ColumnCount - 1;
                }
            }
            return false;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            // Hover colouring is skipped while the corner is selected, so the selection brush is
            // not overwritten.
            if (this._triangle != null && !IsSelectedState()) this._triangle.Fill = this._spread.SpreadSkin.SheetCornerHoverStroke;
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            // Restores the normal brush on leave, again leaving a selected corner's brush
            // untouched.
            if (this._triangle != null && !IsSelectedState()) this._triangle.Fill = this._spread.SpreadSkin.SheetCornerStroke;
        }
    }
}
