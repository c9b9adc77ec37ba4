/*
 * Places HeaderResizer controls, one per visible column or row, in a column or row header
 * viewport. Draw decides whether to draw at all and then uses the base drawing, which goes through
 * the CreateRowControlPresenter and DrawCell overrides. Each control gets its own model column's
 * or row's resizable flag, plus whether hidden columns or rows right after it can be resized.
 * IsOnTopMergedLayer changes both when drawing happens and how merged header cells are treated.
 */
using System.Runtime;
using System.Windows;
using System.Windows.Markup;
using Reference = GrapeCity.Spreadsheet.Reference;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class HeaderResizerLayer : CellsLayer
    {
        /// <summary>
        /// Fixed at construction from the viewport's type; every non-column viewport is handled as
        /// a row header.
        /// </summary>
        private bool _isColumnHeader;
        internal bool IsOnTopMergedLayer;

        public HeaderResizerLayer(Viewport viewport, bool onTopMergedLayer) : base(viewport)
        {
            this._isColumnHeader = this.Viewport is ColumnHeaderViewport;
            this.IsOnTopMergedLayer = onTopMergedLayer;
        }

        /// <summary>
        /// A row of int.MaxValue - 1 draws nothing. With IsOnTopMergedLayer set, a column header
        /// draws only when column drag-drop mode is on, the owner has tables, or merged cells are
        /// available. A row header draws only when row drag-drop mode is on or merged cells are
        /// available, and any other viewport type draws nothing. Without it, drawing always
        /// proceeds.
        /// </summary>
        public override void Draw(PaintingContext context, int row, int column, int row2, int column2, Size availableSize)
        {
            BelnoRex spread = context.Spread;
            if (row != int.MaxValue - 1)
            {
                if (this.IsOnTopMergedLayer)
                {
                    switch (Viewport.ViewportType)
                    {
                        case ViewportType.ColumnHeader:
                            if ((spread._dragDropMode & DragDropMode.Column) == 0)
                            {
                                var worksheet = (this.Viewport.Worksheet as GrapeCity.Spreadsheet.SubWorksheet);
                                if (worksheet.Owner.Tables.Count <= 0)
                                {
                                    if (!worksheet.LayoutManager.IsMergedCellAvailable())
                                    {
                                        return;
                                    }
                                }
                            }
                            break;
                        case ViewportType.RowHeader:
                            if ((spread._dragDropMode & DragDropMode.Row) == 0)
                            {
                                var worksheet = (this.Viewport.Worksheet as GrapeCity.Spreadsheet.SubWorksheet);
                                if (!worksheet.LayoutManager.IsMergedCellAvailable())
                                {
                                    return;
                                }
                            }
                            break;
                        default:
                            return;
                    }
                }
                base.Draw(context, row, column, row2, column2, availableSize);
            }
        }

        protected override RowControlPresenter CreateRowControlPresenter(int index)
        {
            return new HeaderResizerRowPresenter(_isColumnHeader, index, this.IsOnTopMergedLayer);
        }

        /// <summary>
        /// Only row 0 of a column header or column 0 of a row header gets a control, so there is
        /// one per visible column or row; all other cells return false.
        /// </summary>
        protected override bool DrawCell(RowControlPresenter rowContentPresenter, int rowIndex, int columnIndex, PaintingContext paintingContext)
        {
            HeaderViewport viewport = (HeaderViewport)this.Viewport;
            var worksheet = viewport.GetMajorWorksheet();
            bool resizable;

            bool isColumnHeader = _isColumnHeader;
            if (((isColumnHeader && rowIndex == 0) || (!isColumnHeader && columnIndex == 0)))
            {
                bool otherResizable;
                Controls.HeaderResizer control;
                Reference mergedBounds = Reference.Empty;

                // Do not generate header resizer control when out of merged bounds.
                if (!IsOnTopMergedLayer)
                {
                    // On the lower layer, a cell inside a merged header keeps a control only at
                    // view index 0 or at the merge's last column or row. Example: a merge over
                    // columns 2 to 4 gives no control at 2 or 3, only at 4.
                    if ((isColumnHeader && viewport.TryGetMergedCell(0, columnIndex, false, ref mergedBounds)) ||
                        (!isColumnHeader && viewport.TryGetMergedCell(rowIndex, 0, false, ref mergedBounds)))
                    {
                        if ((isColumnHeader && columnIndex > 0 && columnIndex != mergedBounds.Column2) ||
                            (!isColumnHeader && rowIndex > 0 && rowIndex != mergedBounds.Row2))
                        {
                            return false;
                        }
                    }
                }

                if (isColumnHeader)
                {
                    LayoutModel layoutModel = paintingContext.ColumnLayoutModel;
                    // With no visible columns, nothing is made if the sheet has none either;
                    // otherwise one control with index -1 stands for the last model column.
                    if (layoutModel.Count == 0)
                    {
                        if (viewport.Worksheet.ColumnCount == 0)
                        {
                            return false;
                        }
                        var modelIndex = worksheet.ColumnCount - 1;
                        resizable = worksheet.LayoutManager.GetColumnResizable(modelIndex);
                        control = new Controls.HeaderResizer(viewport, true, -1, resizable, this.IsOnTopMergedLayer, resizable);
                    }
                    else
                    {
                        var modelIndex = layoutModel.GetModelIndex(columnIndex);
                        // At the viewport's first column, when earlier model columns exist, an
                        // index -1 control for the preceding model column is added. With
                        // ShowHeaderResizerOnly or at view column 0 it is always added, and
                        // ShowHeaderResizerOnly then returns without this column's own control;
                        // otherwise it is added only when that column has no view index.
                        if (modelIndex > 0 && columnIndex == viewport.Column)
                        {
                            var previousModelIndex = modelIndex - 1;
                            bool forceDrawMergedCells = viewport.ShowHeaderResizerOnly;
                            if (forceDrawMergedCells || columnIndex == 0)
                            {
                                resizable = worksheet.LayoutManager.GetColumnResizable(previousModelIndex);
                                control = new Controls.HeaderResizer(viewport, true, -1, resizable, this.IsOnTopMergedLayer, resizable);
                                rowContentPresenter.Children.Add(control);
                                if (forceDrawMergedCells)
                                {
                                    return true;
                                }
                            }
                            else
                            {
                                if (layoutModel.GetViewIndex(previousModelIndex) < 0)
                                {
                                    // forward resizer cross columns
                                    resizable = worksheet.LayoutManager.GetColumnResizable(previousModelIndex);
                                    control = new Controls.HeaderResizer(viewport, true, -1, resizable, this.IsOnTopMergedLayer, resizable);
                                    rowContentPresenter.Children.Add(control);
                                }
                            }
                        }
                        // otherResizable is true when hidden model columns lie between this one
                        // and the next visible column, or the sheet's end, and the last of them is
                        // resizable. Example: view 3 maps to model 5 and view 4 to model 8, so
                        // model 7 is checked; at the end with 10 columns and model 7, column 9 is
                        // checked.
                        if (columnIndex + 1 < layoutModel.Count)
                        {
                            var nextModelIndex = layoutModel.GetModelIndex(columnIndex + 1);
                            otherResizable = (modelIndex + 1 < nextModelIndex && worksheet.LayoutManager.GetColumnResizable(nextModelIndex - 1));
                        }
                        else
                        {
                            var modelColumnCount = worksheet.ColumnCount;
                            otherResizable = ((modelIndex + 1 < modelColumnCount) && worksheet.LayoutManager.GetColumnResizable(modelColumnCount - 1));
                        }
                        resizable = worksheet.LayoutManager.GetColumnResizable(modelIndex);
                        control = new Controls.HeaderResizer(viewport, true, columnIndex, otherResizable, this.IsOnTopMergedLayer, resizable);
                    }
                }
                else
                {
                    // Rows follow the same rules as the columns above.
                    LayoutModel layoutModel = paintingContext.RowLayoutModel;
                    if (layoutModel.Count == 0)
                    {
                        if (viewport.Worksheet.RowCount == 0)
                        {
                            return false;
                        }
                        var modelIndex = worksheet.RowCount - 1;
                        resizable = worksheet.LayoutManager.GetRowResizable(modelIndex);
                        control = new Controls.HeaderResizer(viewport, false, -1, resizable, this.IsOnTopMergedLayer, resizable);
                    }
                    else
                    {
                        var modelIndex = layoutModel.GetModelIndex(rowIndex);
                        // For row int.MaxValue - 1 only the row's own flag is used; the
                        // preceding-row and hidden-row checks are skipped.
                        if (rowIndex == int.MaxValue - 1)
                        {
                            otherResizable = false;
                        }
                        else
                        {
                            if (modelIndex > 0 && rowIndex == viewport.Row)
                            {
                                var previousModelIndex = modelIndex - 1;
                                bool forceDrawMergedCells = viewport.ShowHeaderResizerOnly;
                                if (forceDrawMergedCells || rowIndex == 0)
                                {
                                    resizable = worksheet.LayoutManager.GetRowResizable(previousModelIndex);
                                    control = new Controls.HeaderResizer(viewport, false, -1, resizable, this.IsOnTopMergedLayer, resizable);
                                    rowContentPresenter.Children.Add(control);
                                    if (forceDrawMergedCells)
                                    {
                                        return true;
                                    }
                                }
                                else
                                {
                                    if (layoutModel.GetViewIndex(previousModelIndex) < 0)
                                    {
                                        // forward resizer cross rows
                                        resizable = worksheet.LayoutManager.GetRowResizable(previousModelIndex);
                                        control = new Controls.HeaderResizer(viewport, false, -1, resizable, this.IsOnTopMergedLayer, resizable);
                                        rowContentPresenter.Children.Add(control);
                                    }
                                }
                            }
                            if (rowIndex + 1 < layoutModel.Count)
                            {
                                var nextModelIndex = layoutModel.GetModelIndex(rowIndex + 1);
                                otherResizable = (modelIndex + 1 < nextModelIndex && worksheet.LayoutManager.GetRowResizable(nextModelIndex - 1));
                            }
                            else
                            {
                                var modelRowCount = worksheet.RowCount;
                                otherResizable = ((modelIndex + 1 < modelRowCount) && worksheet.LayoutManager.GetRowResizable(modelRowCount - 1));
                            }
                        }
                        resizable = worksheet.LayoutManager.GetRowResizable(modelIndex);
                        control = new Controls.HeaderResizer(viewport, false, rowIndex, otherResizable, this.IsOnTopMergedLayer, resizable);
                    }
                }

                // A negative result is read as the bitwise complement of the insert position, so
                // ~(-4) gives 3, and the control is inserted there.
                int cellIndex = CellsLayer.GetControlIndex(rowContentPresenter.Children, control.Index);
                if (cellIndex < 0)
                {
                    cellIndex = ~cellIndex;
                }
                rowContentPresenter.Children.Insert(cellIndex, control);
                return true;
            }
            return false;
        }
    }
}
