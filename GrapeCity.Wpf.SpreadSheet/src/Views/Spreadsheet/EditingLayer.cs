/*
 * Shows one in-place cell editor over a viewport, and the layer stays collapsed until an edit
 * begins. StartEditing finds the target cell (the active cell, the top-left of a merge, or the new
 * row) and fills a CellData. It refuses locked or clipped cells, asks the cell type for an editing
 * element, scrolls to it, sizes it and registers it with the spread. Later layout passes place
 * that element, either over the cell or over the overflow span stored in extendColumn and
 * extendColumn2. Draw, Clear and Scroll only invalidate layout, and InsideEditingArea hit-tests
 * the same rectangle that arranging uses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.CellType;
using GrapeCity.Spreadsheet;
using SD = System.Drawing;
using UIXml = System.Xaml;
using GrapeCity.Wpf.SpreadSheet.Text;
using WC = System.Windows.Controls;
using GrapeCity.Calc;
using WM = System.Windows.Media;
using SM = System.Windows.Media;
using System.Windows.Input;
using GrapeCity.Spreadsheet.Data;
using GrapeCity.Spreadsheet.Calc;
using System.Xaml;
using GrapeCity.Wpf.SpreadSheet.Designer;

using GrapeCity.Wpf.SpreadSheet.Collections;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class EditingLayer : UILayer
    {
        /// <summary>
        /// Marks the new row when it sits below the data, and it is later replaced by the row
        /// layout model's Count, one past the last view row.
        /// </summary>
        private const int NewRowIndex = int.MaxValue - 1;

        /// <summary>
        /// A value of -2 means no overflow span is known; otherwise the two fields hold the first
        /// and last columns that an overflowing cell spreads across. GetEditingRect resets and sets
        /// them, and ArrangeOverride and InsideEditingArea read them.
        /// </summary>
        private int extendColumn;
        private int extendColumn2;

        public EditingLayer(Viewport Viewport)
            : base(Viewport)
        {
            // The layer stays hidden until StartEditing or AttachEditingControl makes it visible.
            base.Visibility = Visibility.Collapsed;
            this.extendColumn = this.extendColumn2 = -2;
        }

        /// <summary>
        /// The editor is measured against the whole constraint, and the layer claims all of it so
        /// it covers the viewport.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            if (this.Children.Count > 0) {
                Spread.EditingControl?.Measure(constraint);
            }
            return constraint;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            if (Children.Count > 0)
            {
                BelnoRex spread = Spread;
                FrameworkElement editingControl = spread.EditingControl;
                var vp = Viewport;
                if (editingControl != null)
                {
                    // The editor is placed only while the editing cell is inside the viewport's
                    // row and column range; otherwise it is arranged to an empty rect, which hides
                    // it without removing it.
                    if (vp.Row <= spread.EditingRow && spread.EditingRow <= vp.Row2
                            && vp.Column <= spread.EditingColumn && spread.EditingColumn <= vp.Column2)
                    {
                        double cx, cy, w, h;
                        vp.GetCellLayout(spread.EditingRow, spread.EditingColumn, out cx, out cy, out w, out h, false, false);
                        // If the cell's left or top edge starts before the pane offset, the editor
                        // collapses instead of being drawn partly outside the pane.
                        if (cx < vp.PaneOffsetX || cy < vp.PaneOffsetY)
                        {
                            editingControl.Arrange(new Rect(0, 0, 0, 0));
                            return arrangeSize;
                        }

                        // Without a known span the rect comes from GetEditingRect, which also
                        // records a span if the cell overflows, so later passes take the else
                        // branch.
                        if (extendColumn == -2)
                        {
                            editingControl.Arrange(GetEditingRect(spread.EditingRow, spread.EditingColumn));
                        }
                        else
                        {
                            // The rect runs from the top-left of extendColumn to the bottom-right
                            // of extendColumn2. For example, cells at x 100 (width 60) and x 220
                            // (width 80) give a width of 200, which is arranged as 199.
                            vp.GetCellLayout(spread.EditingRow, extendColumn, out cx, out cy, out w, out h, false, false);
                            double cx2, cy2, w2, h2;
                            vp.GetCellLayout(spread.EditingRow, extendColumn2, out cx2, out cy2, out w2, out h2, false, false);
                            Rect rect = new Rect(new Point(cx, cy), new Point(cx2 + w2, cy2 + h2));
                            editingControl.Arrange(new Rect(rect.X, rect.Y, Math.Max(0, rect.Width - 1), Math.Max(0, rect.Height - 1)));
                        }
                    }
                    else
                    {
                        editingControl.Arrange(new Rect(0, 0, 0, 0));
                    }
                }
            }
            return arrangeSize;
        }

        public override void Draw(PaintingContext context, int row, int column, int row2, int column2, Size availableSize)
        {
            // Repainting only schedules a new measure, so the editor follows the grid's current
            // layout.
            base.InvalidateMeasure();
        }

        public override void Clear(int startRow, int startColumn, int endRow, int endColumn)
        {
            base.InvalidateMeasure();
        }

        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = 0)
        {
            // Scrolling moves cells but not sizes, so a new arrange is enough to reposition the
            // editor.
            base.InvalidateArrange();
        }

        /// <summary>
        /// Builds the editor rect in viewport coordinates and clears the overflow span first. When
        /// GetCellLayout returns false, the code looks for the cell's element in the content layer;
        /// if that element overflows and has a visible area, the overflow area is used and its
        /// columns are recorded.
        /// </summary>
        private Rect GetEditingRect(int row, int column)
        {
            var viewport = this.Viewport;
            var spread = viewport.Spread;
            this.extendColumn = this.extendColumn2 = -2;
            var availableSize = this.Viewport.DesiredSize;
            double cx, cy, w, h;
            if (!viewport.GetCellLayout(row, column, out cx, out cy, out w, out h, true, false))
            {
                var panel = viewport.CellsContentLayer;
                // A negative index from GetControlIndex means no presenter exists for that row or
                // column, so the plain cell layout is used.
                var rowIndex = CellsLayer.GetControlIndex(panel.Children, row);
                if (rowIndex >= 0)
                {
                    RowControlPresenter presenter = ((RowContentPresenter)panel.Children[rowIndex]).ValuePresenter;
                    var children = presenter.Children;
                    var colIndex = CellsLayer.GetControlIndex(children, column);
                    if (colIndex >= 0)
                    {
                        var client = children[colIndex];
                        if (client is ICellOverflow ovr && ovr.Overflow == CellOverflow.Overflow)
                        {
                            // The presenter is laid out first so that VisualRect reflects current
                            // sizes before it is read.
                            presenter.UpdateLayout();
                            var rc = ovr.VisualRect;
                            if (rc.Width > 0 && rc.Height > 0)
                            {
                                this.extendColumn = ovr.ExtendColumn;
                                this.extendColumn2 = ovr.ExtendColumn2;
                                // The overflow rect is converted into viewport coordinates and
                                // clamped to the viewport's desired size, without the one-pixel
                                // shrink applied below.
                                var pt = client.TranslatePoint(rc.Location, viewport);
                                cx = pt.X;
                                cy = pt.Y;
                                w = Math.Min(availableSize.Width, rc.Width);
                                h = Math.Min(availableSize.Height, rc.Height);
                                return new Rect(cx, cy, w, h);
                            }
                        }
                    }
                }
            }
            // For example, a 500-wide cell in a 300-wide viewport gives w 300 and a rect width of
            // 299; a zero width stays 0 instead of -1.
            w = Math.Min(availableSize.Width, w);
            h = Math.Min(availableSize.Height, h);
            return new Rect(cx, cy, Math.Max(0, w - 1), Math.Max(0, h - 1));
        }

        /// <summary>
        /// Returns true only when an editor was created and attached. contextData chooses a start
        /// mode: an int code, a string that replaces the value, a GcFormulaBar (no focus change) or
        /// EventArgs passed to the cell type.
        /// </summary>
        internal bool StartEditing(object contextData)
        {
            var vp = Viewport;
            BelnoRex spread = vp.Spread;
            bool dropDown = false;
            if (!spread.IsEditing)
            {
                bool isNewRow = spread.IsNewRowSelected;
                bool isMergedCell;
                Reference mergeRange;
                int row, column;
                CellData cellData;
                Worksheet worksheet = vp.Worksheet;

                // The new row uses model row -1 when it sits at the top and NewRowIndex otherwise,
                // and the anchor column stored on the spread.
                if (isNewRow)
                {
                    isMergedCell = false;
                    mergeRange = default(Reference);
                    if (worksheet.DataManager.NewRowPosition == NewRowPosition.Top)
                        row = -1;
                    else
                        row = NewRowIndex;
                    column = spread._newRowAnchorColumn;
                    cellData = spread.GetNewRowCellData(column, true);
                }
                else
                {
                    worksheet.View.GetActiveCell(out row, out column);
                    // A negative active cell means there is nothing to edit.
                    if (row < 0 || column < 0) return false;

                    // Editing a merged range always targets its top-left cell.
                    isMergedCell = worksheet.LayoutManager.FindMergedCell(row, column, out mergeRange);
                    if (isMergedCell)
                    {
                        row = mergeRange.Row;
                        column = mergeRange.Column;
                    }

                    cellData = LayoutData.CreateCellDataFromModelIndexes(worksheet, row, column, null);

                    // A spilled cell in a bound data source whose row and column are both bound is
                    // edited as its bound value instead of being blanked below.
                    if (cellData.IsSpilled && worksheet.IsBindingData())
                    {
                        DataManager dm = worksheet.DataManager;
                        if (dm.IsColumnBound(column) && dm.IsRowBound(row))
                        {
                            cellData.Value = dm.GetValue(row, column);
                            cellData.IsSpilled = false;
                        }
                    }
                }

                PaintingContext ctx = new PaintingContext(vp);

                // With no cell data, a fresh CellData gets the workbook's normal style, and its
                // font is scaled when the zoom is not 1.
                if (cellData == CellData.Empty || cellData == null)
                {
                    cellData = new CellData();
                    cellData.CellFormatInternal.Format = worksheet.Workbook.Styles.NormalStyle;
                    var scale = ctx.ZoomScale;
                    if (scale != 1)
                    {
                        cellData.CellFormatInternal.Format.ScaleFont(scale);
                    }
                }
                else if (cellData.IsSpilled)
                {
                    // Don't display values or formulas whose results overflow.
                    // Spilled cells show blank in edit mode.

                    // Clears value and formula only.
                    cellData.Formula = null;
                    cellData.Value = null;
                }

                // In any mode other than LockedCellsOnly, a locked format cancels editing.
                if (worksheet.ProtectionMode != ProtectionMode.LockedCellsOnly)
                {
                    if (cellData != null)
                    {
                        if (cellData.CellFormatInternal.Format.Protection.Locked)
                            return false;
                    }
                    else
                    {
                        if (worksheet.Workbook.Styles.GetNormalStyleRef().Protection.Locked)
                            return false;
                    }
                }

                LayoutData ld = spread.LayoutData;
                LayoutModel lmRow = ld.GetRowLayoutModel(ViewportType.Cell);
                LayoutModel lmColumn = ld.GetColumnLayoutModel(ViewportType.Cell);
                // GetViewIndex returns a negative value for a row or column that has no view
                // position, such as a hidden one.
                int viewIndexColumn = lmColumn.GetViewIndex(column);
                int viewIndexRow;
                if (isNewRow)
                {
                    // The top new row keeps -1, and the bottom new row gets Count, one past the
                    // last view row.
                    viewIndexRow = row == -1 ? -1 : lmRow.Count;
                }
                else
                {
                    viewIndexRow = lmRow.GetViewIndex(row);
                    if ((viewIndexRow < 0 || viewIndexColumn < 0)
                        )
                    {
                        if (isMergedCell)
                        {
                            // Need to get viewIndex of invisible row(s) and/or column(s) so that correct index is returned below.
                            // This can occur if hidden or User Frozen rows are inside the mergedRange.
                            if (viewIndexRow < 0) viewIndexRow = ~viewIndexRow;
                            // The bitwise complement turns a negative index into the next view
                            // position, so -4 becomes 3. If the model index at that position lies
                            // past the merge's end, no part of the merge is shown and editing is
                            // refused.
                            if (viewIndexColumn < 0) viewIndexColumn = ~viewIndexColumn;
                            // Prohibit editing if mergedCell is clipped.
                            if (lmRow.GetModelIndex(viewIndexRow) > mergeRange.Row2
                                || lmColumn.GetModelIndex(viewIndexColumn) > mergeRange.Column2)
                            return false;

                            row = mergeRange.Row;
                            column = mergeRange.Column;
                        }
                    }
                }
                // A top new row still has viewIndexRow -1 here, so this check lets it through
                // while rejecting any other negative index.
                if ((viewIndexRow < 0 && !isNewRow) || viewIndexColumn < 0)
                {
                    return false;
                }

                // The layer becomes visible before the editing element is built and added.
                Visibility = Visibility.Visible;
                // When the cell has no cell type, the context's default cell type supplies the
                // editor.
                CellType.CellTypeBase cellType = cellData == null || cellData.CellType == null ? ctx.DefaultCellType : cellData.CellType;

                if (contextData is int)
                {
                    switch ((int)contextData)
                    {
                        case 2: // Date
                            // Need first to clear because it may contain a formula/value into to which a date value will be added.
                            cellData.Formula = null;

                            cellData.Value = DateTime.Today;

                            cellData.CellFormatInternal.Format.NumberFormat =
                            GrapeCity.Spreadsheet.BuiltInNumberFormats.GetBuiltInNumberFormat(14);
                            break;

                        case 1: // Time
                            cellData.Formula = null;
                            var ci = worksheet.WorkbookSet.Culture;
                            // The time is stored as text in the workbook culture's short time
                            // pattern, not as a DateTime.
                            cellData.Value = DateTime.Now.ToString(ci.DateTimeFormat.ShortTimePattern, ci);
                            // Need to reset NumberFormat so time will display properly if date was entered.
                            cellData.CellFormatInternal.Format.NumberFormat = GrapeCity.Spreadsheet.NumberFormat.General;
                            break;

                        case 3: // Copy value from the cell above
                            // Cannot copy the cell from top if this is row 0
                            if (viewIndexRow <= 0)
                                break;

                            // A new row copies from the previous view row's model row, so a bottom
                            // new row at view index 10 reads model row GetModelIndex(9). Other
                            // rows read model row - 1 directly. A top new row has view index -1
                            // and is skipped by the check above.
                            int copyRow = isNewRow ? lmRow.GetModelIndex(viewIndexRow - 1) : row - 1;
                            cellData.Value = worksheet.Cells[copyRow, column].Value;
                            // Always reset NumberFormat so the number will display properly if date was entered.
                            cellData.CellFormatInternal.Format.NumberFormat = worksheet.GetNumberFormat(copyRow, column);
                            break;

                        case 4: // Copy formula from the cell above
                            // Cannot copy the cell from top if this is row 0
                            if (viewIndexRow <= 0)
                                break;
                            int formulaRow = isNewRow ? lmRow.GetModelIndex(viewIndexRow - 1) : row - 1;
                            var cellRange = worksheet.Cells[formulaRow, column];
                            var formula = cellRange.Formula;
                            // If the cell is empty or only has a value, a formula cannot be copied.
                            if(String.IsNullOrEmpty(formula))
                            {
                                // Without a formula the plain value is copied; otherwise the
                                // formula text is placed in Value with a leading "=".
                                cellData.Value = cellRange.Value;
                            }
                            else
                            {
                                cellData.Value = "=" + formula;
                            }
                            // Always reset NumberFormat so the formula will display properly if it result as date value.
                            cellData.CellFormatInternal.Format.NumberFormat = GrapeCity.Spreadsheet.NumberFormat.General;
                            break;

                        case 5: // Drop down
                            dropDown = true;
                            break;
                    }
                }
                else
                {
                    if (contextData is string str)
                    {
                        cellData.Value = str; // replace value since Enter-key should not continue to edit the value
                    }
                }


                // The new row is always passed to the cell type as row -1, whether it sits at the
                // top or bottom.
                var control = cellType.GetEditingElement(ctx, isNewRow ? -1 : row, column, cellData, contextData as EventArgs);

                if (control == null)
                    return false;

                // The size comes from GetEditingRect on view indexes, which also refreshes the
                // overflow span fields before the first arrange.
                var desiredSize = GetEditingRect(viewIndexRow, viewIndexColumn).Size;
                int modelRow;
                // A view row past the layout count is the bottom new row, so scrolling targets
                // RowCount when the new row is shown and the last row otherwise.
                if (viewIndexRow >= lmRow.Count)
                {
                    modelRow = (vp.ShowNewRow ? worksheet.RowCount : worksheet.RowCount - 1);
                }
                else
                {
                    modelRow = lmRow.GetModelIndex(viewIndexRow);
                }
                int modelColumn = lmColumn.GetModelIndex(viewIndexColumn);
                spread.ScrollToCell(vp.PaneRow, vp.PaneColumn, modelRow, modelColumn, ScrollMode.Nearest);

                // The editor must be in Children and registered with the spread before it is sized
                // and measured, because layout passes read spread.EditingControl and the editing
                // row and column.
                Children.Add(control);
                spread.SetEditingControl(viewIndexRow, viewIndexColumn, cellType, control);
                control.Width = desiredSize.Width;
                control.Height = desiredSize.Height;
                control.Measure(desiredSize);
                // When editing starts from the formula bar, focus and drop-downs are left alone,
                // so typing continues in the bar.
                if (!(contextData is GcFormulaBar))
                {
                    // Layout is updated before Focus so that the element is arranged when it takes
                    // focus, and only then can the drop-down open.
                    control.UpdateLayout();
                    control.Focus();
                    if (dropDown && control is IAllowDropDownElement de)
                    {
                        de.ShowDropDown();
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Moves focus to the spread before removal if the editor had it, so focus is not left on
        /// an element that is leaving the tree.
        /// </summary>
        internal void DetachEditingControl(FrameworkElement editingControl)
        {
            if (editingControl.IsFocused)
                this.Viewport.Spread.Focus();
          
            Children.Remove(editingControl);
        }

        internal void AttachEditingControl(FrameworkElement editingControl)
        {
            var viewport = Viewport;
            BelnoRex spread = viewport.Spread;
            Worksheet worksheet = this.Viewport.Worksheet;
            int viewIndexColumn, viewIndexRow;
            // For the new row, NewRowIndex is mapped to the row layout model's Count whatever its
            // position.
            if (spread.IsNewRowSelected)
            {
                viewIndexRow = NewRowIndex;
                viewIndexColumn = spread._newRowAnchorColumn;
            }
            else
            {
                worksheet.View.GetActiveCell(out viewIndexRow, out viewIndexColumn);
            }
            LayoutData ld = spread.LayoutData;
            if (viewIndexRow == NewRowIndex)
            {
                viewIndexRow = ld.GetRowLayoutModel(ViewportType.Cell).Count;
            }
            else
            {
                viewIndexRow = ld.GetRowLayoutModel(ViewportType.Cell).GetViewIndex(viewIndexRow);
            }
            viewIndexColumn = ld.GetColumnLayoutModel(ViewportType.Cell).GetViewIndex(viewIndexColumn);
            // A row or column with no view position leaves the editor detached.
            if (viewIndexRow < 0 || viewIndexColumn < 0)
                return;

            // Focus then follows a fixed order: leave it if the editor already has it, take it
            // from the spread, leave it in the formula bar text box if that holds it, and
            // otherwise give it to the editor.
            Visibility = Visibility.Visible;
            Children.Add(editingControl);

            // A loss of the Textbox.IsKeyboardFocused may have occured if, for example, SortProgressDialog or Settings Dialog obtained focus.
            if (editingControl.IsKeyboardFocused)
                return;
            else if (spread.IsKeyboardFocused)
            {
                editingControl.Focus();
                return;
            }
            // Cannot use this due to crashing with popup-window. {Keyboard.Focus(editingControl);}.
            GcFormulaBar fb = spread.FormulaBar;
            if (fb != null)
                if (fb.formulaTextBox.IsKeyboardFocused)
                    return;
            editingControl.Focus();
        }

        /// <summary>
        /// Uses the same visibility checks and rectangles as ArrangeOverride, except that the span
        /// rect is not shrunk by one pixel. Calling GetEditingRect here also resets and may set the
        /// overflow span fields.
        /// </summary>
        internal bool InsideEditingArea(MouseEventArgs mouseEvent)
        {
            BelnoRex spread = this.Spread;
            FrameworkElement editingControl = spread.EditingControl;
            var vp = Viewport;
            if (vp.Row <= spread.EditingRow && spread.EditingRow <= vp.Row2
                    && vp.Column <= spread.EditingColumn && spread.EditingColumn <= vp.Column2)
            {
                double cx, cy, w, h;
                vp.GetCellLayout(spread.EditingRow, spread.EditingColumn, out cx, out cy, out w, out h, false, false);
                if (cx < vp.PaneOffsetX || cy < vp.PaneOffsetY)
                {
                    return false;
                }
                // The mouse position is taken relative to this layer and tested against the rect
                // worked out above.
                Point pt = mouseEvent.GetPosition(this);
                Rect rect = Rect.Empty;

                // Calculate arranged size of edit control.
                if (extendColumn == -2)
                {
                    rect = GetEditingRect(spread.EditingRow, spread.EditingColumn);
                }
                else
                {
                    vp.GetCellLayout(spread.EditingRow, extendColumn, out cx, out cy, out w, out h, false, false);
                    double cx2, cy2, w2, h2;
                    vp.GetCellLayout(spread.EditingRow, extendColumn2, out cx2, out cy2, out w2, out h2, false, false);
                    rect = new Rect(new Point(cx, cy), new Point(cx2 + w2, cy2 + h2));
                }
                return rect.Contains(pt);
            }
            return false;
        }
    }
}
