/*
 * Keeps the table overlays of one viewport in step with the tables that intersect its visible
 * cells. Draw and Scroll convert the visible view range to model indexes, query the worksheet's
 * tables and store the result on the pane. UpdateTableControls then removes, resyncs or adds one
 * TableControl per table and forwards the list to an optional header layer. Each measure pass
 * rebuilds a TableResizerFrame while the spread reports a table being resized, and each arrange
 * pass places that frame. Measure and arrange both re-pick which table the header layer should
 * show, and TextBoxInternal is a text box that carries fixed bounds.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Windows;
using GrapeCity.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Keeps the rectangle given at construction and exposes it unchanged through IRect.Bounds.
    /// </summary>
    internal class TextBoxInternal : System.Windows.Controls.TextBox, IRect
    {
        private Rect _rect;
        internal TextBoxInternal(Rect rect)
        {
            _rect = rect;
        }

        public Rect Bounds { get { return _rect; } }
    }

    /// <summary>
    /// Represents a layer that hosts the AutoFilter buttons.
    /// </summary>
    internal class TableLayer : FilterLayer
    {
        /// <summary>
        /// Optional; every use checks for null, so the layer also works without a header layer.
        /// </summary>
        private TableHeaderLayer _headerLayer;

        internal TableLayer(Viewport viewport) : base(viewport)
        {
        }

        /// <summary>
        /// Points the header layer back at this viewport's formula-selection, selection and table
        /// layers. Passing null detaches it but leaves the old header layer's references as they
        /// were.
        /// </summary>
        internal void AttachHeaderLayer(TableHeaderLayer headerLayer)
        {
            _headerLayer = headerLayer;
            if (headerLayer != null)
            {
                _headerLayer.MainFormulaSelectionLayer = Viewport.FormulaSelectionLayer;
                _headerLayer.MainSelectionLayer = Viewport.SelectionLayer;
                _headerLayer.MainTableLayer = this;
            }
        }

        /// <summary>
        /// Runs only for cell viewports. The visible view range is converted to model indexes,
        /// because the table query and Source ranges are in model coordinates.
        /// </summary>
        public override void Draw(PaintingContext context, int startRow, int startColumn, int maxRow, int maxCol, Size availableSize)
        {
            Viewport viewport = Viewport;

            if (viewport.ViewportType != ViewportType.Cell)
            {
                return;
            }

            Worksheet worksheet = viewport.Worksheet;
            LayoutModel rowModel = viewport.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel columnModel = viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);

            int modelRow = rowModel.GetModelIndex(viewport.Row);
            int modelRow2 = rowModel.GetModelIndex(viewport.Row2);
            int modelColumn = columnModel.GetModelIndex(viewport.Column);
            int modelColumn2 = columnModel.GetModelIndex(viewport.Column2);

            Table[] newTables = worksheet.Tables.Query(modelRow, modelColumn, modelRow2, modelColumn2, true);
            this.Viewport.Pane.OnHeaderTables = newTables;
            UpdateTableControls(newTables);
        }

        /// <summary>
        /// UpdateTableControls creates every new control through this method, so a derived layer
        /// can supply its own TableControl type.
        /// </summary>
        protected virtual TableControl CreateTableControl(Table table, Viewport viewport)
        {
            return new TableControl(table, viewport);
        }

        /// <summary>
        /// Reconciles children with the queried tables in two passes and leaves non-TableControl
        /// children, such as resizer frames, alone. For example, controls for A and B with new
        /// tables B and C: A is removed, B is resynced and remeasured, and C is added.
        /// </summary>
        private protected void UpdateTableControls(Table[] newTables)
        {
            Viewport viewport = this.Viewport;
            if (Children.Count == 0 && newTables.Length == 0)
            {
                return;
            }

            int count = Children.Count;

            // Remove old filter buttons controls
            for (int i = count - 1; i >= 0; i--)
            {
                if (!(Children[i] is TableControl oldTable))
                {
                    continue;
                }

                Table oldSource = oldTable.Source;
                bool needRemove = true;
                for (int j = 0, length = newTables.Length; j < length; j++)
                {
                    if (oldSource == newTables[j])
                    {
                        needRemove = false;
                        break;
                    }
                }
                if (needRemove)
                {
                    Children.RemoveAt(i);
                }
                else
                {
                    oldTable.SyncUIWithSource();
                    oldTable.InvalidateMeasure();
                }
            }

            // Create and add new filter buttons controls
            for (int i = 0, length = newTables.Length; i < length; i++)
            {
                // Here needAdd ends up true when a control for the table already exists, and a
                // control is added only when it stays false. Because the check scans the current
                // Children, a table listed twice gets a single control.
                bool needAdd = false;
                Table newTable = newTables[i];
                for (int j = 0, count2 = Children.Count; j < count2; j++)
                {
                    if (Children[j] is TableControl oldTable && oldTable.Source == newTable)
                    {
                        needAdd = true;
                        break;
                    }
                }

                if (!needAdd)
                {
                    Children.Add(CreateTableControl(newTable, viewport));
                }
            }
            _headerLayer?.UpdateTableControls(newTables);
            InvalidateArrange();
        }

        /// <summary>
        /// Works like Draw, except that on the scrolled axis the range comes from the new view
        /// indexes rather than the viewport's current bounds. The other axis keeps the viewport's
        /// model range.
        /// </summary>
        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = 0)
        {
            Viewport viewport = Viewport;

            if (viewport.ViewportType != ViewportType.Cell)
            {
                return;
            }

            Worksheet worksheet = viewport.Worksheet;
            LayoutModel rowModel = viewport.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel columnModel = viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            int modelRow = rowModel.GetModelIndex(viewport.Row);
            int modelRow2 = rowModel.GetModelIndex(viewport.Row2);
            int modelColumn = columnModel.GetModelIndex(viewport.Column);
            int modelColumn2 = columnModel.GetModelIndex(viewport.Column2);
            Table[] newTables;
            if (isHorizontal)
            {
                int modelStartIndex = columnModel.GetModelIndex(newIndex);
                int modelEndIndex = columnModel.GetModelIndex(newIndex2);
                newTables = worksheet.Tables.Query(modelRow, modelStartIndex, modelRow2, modelEndIndex, true);
            }
            else
            {
                int modelStartRow = rowModel.GetModelIndex(newIndex);
                int modelEndRow = rowModel.GetModelIndex(newIndex2);
                newTables = worksheet.Tables.Query(modelStartRow, modelColumn, modelEndRow, modelColumn2, true);
            }

            this.Viewport.Pane.OnHeaderTables = newTables;
            UpdateTableControls(newTables);

            // After a vertical scroll a table's header row may move above the top row, so the
            // header table is re-picked and the header layer remeasured.
            if (!isHorizontal && _headerLayer != null)
            {
                UpdateShowingTableOnHeader();
                _headerLayer.InvalidateMeasure();
            }
        }

        /// <summary>
        /// The incoming bounds are view indexes and are converted to model indexes first. Table
        /// controls whose range overlaps the cleared area are removed, and every resizer frame is
        /// removed whatever its position.
        /// </summary>
        public override void Clear(int row, int column, int row2, int column2)
        {
            Viewport viewport = Viewport;
            LayoutModel rowModel = viewport.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel columnModel = viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            row = rowModel.GetModelIndex(row);
            row2 = rowModel.GetModelIndex(row2);
            column = columnModel.GetModelIndex(column);
            column2 = columnModel.GetModelIndex(column2);
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                var child = Children[i];
                if (child is TableControl table)
                {
                    if (table.Source.Range.IsOverlapped(row, column, row2, column2))
                    {
                        Children.RemoveAt(i);
                    }
                }
                else if (child is TableResizerFrame)
                {
                    Children.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Picks the table holding the active cell when that table shows headers and its header row
        /// sits above the viewport's top model row while its rows still reach that row. Its columns
        /// must also overlap the visible columns. For example, a table over rows 5-40 with top row
        /// 12 is shown, while top row 5 shows nothing. An empty viewport, or an active cell outside
        /// any table, gives null.
        /// </summary>
        internal void UpdateShowingTableOnHeader()
        {
            if (_headerLayer == null)
            {
                return;
            }

            Viewport viewport = Viewport;
            Worksheet worksheet = viewport.Worksheet;

            LayoutModel rowModel = viewport.Spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            LayoutModel columnModel = viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            Table newShowingTableOnHeader = null;
            if (viewport.Row2 >= viewport.Row && viewport.Column2 >= viewport.Column)
            {
                worksheet.View.GetActiveCell(out var row, out var column);
                Table activeCellTable = null;
                if (column >= 0 && row >= 0)
                    activeCellTable = worksheet.Tables.Find(row, column);

                if (activeCellTable != null)
                {
                    int modelColumn = columnModel.GetModelIndex(viewport.Column);
                    int modelColumn2 = columnModel.GetModelIndex(viewport.Column2);
                    int modelRow = rowModel.GetModelIndex(viewport.Row);
                    if (activeCellTable != null && activeCellTable.ShowHeaders && _headerLayer != null)
                    {
                        if (activeCellTable.Range.Row < modelRow &&
                            activeCellTable.Range.Row2 >= modelRow &&
                            activeCellTable.Range.Column <= modelColumn2 &&
                            activeCellTable.Range.Column2 >= modelColumn)
                        {
                            newShowingTableOnHeader = activeCellTable;
                        }
                    }
                }
            }

            // The header layer is updated and re-arranged only when the chosen table changes.
            if (_headerLayer.ShowingTable != newShowingTableOnHeader)
            {
                _headerLayer.ShowingTable = newShowingTableOnHeader;
                _headerLayer.InvalidateArrange();
            }
        }

        /// <summary>
        /// Gets the size when the <see cref="TableControl"/> in the table layer is measured.
        /// </summary>
        /// <param name="availableSize"></param>
        /// <returns></returns>
        protected Size MeasureTables(Size availableSize)
        {
            // Calls the base measure directly, so a derived MeasureOverride can still measure the
            // children through this method.
            return base.MeasureOverride(availableSize);
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            // Order matters: the resizer frame must be rebuilt and added before the base measure
            // runs over Children.
            UpdateShowingTableOnHeader();
            MeasureTableResizer();
            return MeasureTables(availableSize);
        }
        /// <summary>
        /// Removes any earlier frame on every pass, then builds one frame for the table currently
        /// being resized, if there is one.
        /// </summary>
        private void MeasureTableResizer()
        {
            for (int i = Children.Count - 1; i >= 0; i--)
            {
                if (Children[i] is TableResizerFrame)
                {
                    Children.RemoveAt(i);
                }
            }
            BelnoRex spread = this.Viewport.Spread;
            Table resizingTable = spread.ResizingTable;
            if (resizingTable != null)
            {
                Reference tableRange = resizingTable.Range;
                Reference regRange = spread.TableResizingRange;
                // When the proposed resize range overlaps the table, the frame's bounds are taken
                // from the table's own range. The frame itself still gets the proposed range.
                if (regRange.IsOverlapped(tableRange.Row, tableRange.Column, tableRange.Row2, tableRange.Column2))
                {
                    regRange = tableRange;
                }

                LayoutModel rowModel = this.Viewport.Spread.LayoutData.GetRowLayoutModel(this.Viewport.ViewportType);
                LayoutModel columnModel = this.Viewport.Spread.LayoutData.GetColumnLayoutModel(this.Viewport.ViewportType);
                int row = regRange.Row;
                int row2 = regRange.Row2;
                int column = regRange.Column;
                int column2 = regRange.Column2;
                // GetViewIndexes converts the indexes in place; when either axis cannot be
                // converted, no frame is added.
                if (rowModel.GetViewIndexes(ref row, ref row2) && columnModel.GetViewIndexes(ref column, ref column2))
                {
                    Rect bounds = this.Viewport.GetRangeBounds(new Reference(row, column, row2, column2), true);
                    var resizerFrame = new TableResizerFrame(resizingTable, (GrapeCity.CalcEngine.RangeReference)spread.TableResizingRange, this.Viewport);
                    Children.Add(resizerFrame);
                    resizerFrame.Measure(bounds.Size);
                    // Stored so ArrangeOverride can place the frame without recomputing its range.
                    resizerFrame.Bounds = bounds;
                }
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            UpdateShowingTableOnHeader();

            int childCount = Children.Count;
            if (childCount > 0)
            {
                for (int i = 0; i < childCount; i++)
                {
                    var child = Children[i] as TableResizerFrame;
                    if (child != null)
                    {
                        Rect bounds = child.Bounds;
                        if (!bounds.IsEmpty)
                        {
                            // Each non-empty frame is widened and shifted by the selection-border
                            // adjustments, so its outline lines up with the selection border.
                            child.Arrange(new Rect(bounds.Left - SelectionLayer.ADJUST_CORD_SELECTION_BORDER, bounds.Top - SelectionLayer.ADJUST_CORD_SELECTION_BORDER,
                      bounds.Width + SelectionLayer.ADJUST_SIZE_SELECTION_BORDER, bounds.Height + SelectionLayer.ADJUST_SIZE_SELECTION_BORDER));
                        }
                    }
                }
            }
            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Linear search that returns the first control whose Source is the table, or null.
        /// </summary>
        internal TableControl FindTableControl(Table table)
        {
            for (int i = 0; i < Children.Count; i++)
            {
                if (Children[i] is TableControl tableCtrl)
                {
                    if (tableCtrl.Source == table)
                    {
                        return tableCtrl;
                    }
                }
            }
            return null;
        }

        internal override bool ClearHoverCellWhenMouseMove => false;
    }
}
