/*
 * Shows table column names in the column header area in place of the normal header text.
 * TableHeaderLayer sits in a column header viewport and takes its tables, and the table currently
 * shown, from the pane of MainTableLayer. On each arrange it makes only that table's control
 * visible, hides the header text over that table's columns and re-arranges a resizer layer. Each
 * TableHeaderControl creates one HeaderDisplayControl per visible table column, then sets their
 * text from the table's column names and positions them when arranged. Mouse presses on a header
 * control become column selections through the selection layers held by TableHeaderLayer.
 */
using static GrapeCity.Wpf.SpreadSheet.CellType.HeaderCellType;
using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;
using GrapeCity.Spreadsheet;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class TableHeaderLayer : TableLayer
    {
        /// <summary>
        /// When the header viewport's Row equals this value, header text is left unchanged.
        /// </summary>
        private const int DummyIndex = -2;

        /// <summary>
        /// The selection layers are used by TableHeaderControl when it hands out a mouse consumer.
        /// While MainTableLayer is null there are no tables and ShowingTable stays null.
        /// </summary>
        internal UILayer MainFormulaSelectionLayer { get; set; }
        internal UILayer MainSelectionLayer { get; set; }
        internal UILayer MainTableLayer { get; set; }

        internal TableHeaderLayer(Viewport viewport) : base(viewport)
        {
        }

        /// <summary>
        /// Only the control whose Source is ShowingTable is visible. With a table shown, its range
        /// columns are passed for hiding header text; with none, header text is only restored.
        /// </summary>
        private void ShowHideTableHeader()
        {
            var currentHeaderTable = ShowingTable;
            for (int i = 0, len = this.Children.Count; i < len; ++i)
            {
                if (this.Children[i] is TableControl c)
                {
                    if (c.Source == currentHeaderTable)
                    {
                        c.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        c.Visibility = Visibility.Collapsed;
                    }
                }
            }

            var hide = currentHeaderTable != null;
            ShowHideColumnHeaderTitle(hide, hide ? currentHeaderTable.Range.Column : -1, hide ? currentHeaderTable.Range.Column2 : -1);
        }

        private void ShowHideColumnHeaderTitle(bool hideColumnHeader, int from, int to)
        {
            // Requires the layer to belong to a ColumnHeaderViewport. Text is first shown
            // everywhere, so columns hidden for an earlier table come back, and only then hidden
            // for the current range.
            var columnHeaderViewport = (ColumnHeaderViewport)this.Viewport;
            if (columnHeaderViewport.Row != DummyIndex &&
                columnHeaderViewport.Row <= columnHeaderViewport.Row2 &&
                columnHeaderViewport.Column <= columnHeaderViewport.Column2)
            {
                columnHeaderViewport.ShowColumnHeaderText();
                if (hideColumnHeader)
                {
                    columnHeaderViewport.HideColumnHeaderText(from, to);
                }
            }
        }

        /// <summary>
        /// Controls start collapsed; ShowHideTableHeader reveals the current one during arrange.
        /// </summary>
        protected override TableControl CreateTableControl(Table table, Viewport viewport)
        {
            var child = new TableHeaderControl(table, viewport)
            {
                Visibility = Visibility.Collapsed
            };
            return child;
        }

        internal Table ShowingTable
        {
            get => MainTableLayer?.Viewport.Pane.ShowingOnHeaderTable;

            set
            {
                if (MainTableLayer != null)
                {
                    MainTableLayer.Viewport.Pane.ShowingOnHeaderTable = value;
                }
            }
        }

        internal Table[] TableCollection
        {
            get
            {
                if (MainTableLayer == null)
                {
                    return Array.Empty<Table>();
                }

                return MainTableLayer.Viewport.Pane.OnHeaderTables;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            return MeasureTables(availableSize);
        }

        /// <summary>
        /// After the base arrange, visibility is settled. Then the first HeaderResizerLayer with
        /// IsOnTopMergedLayer set is re-arranged, together with its children; any later such layer
        /// is not touched.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            finalSize = base.ArrangeOverride(finalSize);
            ShowHideTableHeader();
            for (int i = 0, len = this.Viewport.Children.Count; i < len; i++)
            {
                if (this.Viewport.Children[i] is HeaderResizerLayer layer && layer.IsOnTopMergedLayer)
                {
                    layer.InvalidateArrange();
                    for (int j = 0, len2 = layer.Children.Count; j < len2; j++)
                    {
                        layer.Children[j].InvalidateArrange();
                    }
                    break;
                }
            }
            return finalSize;
        }

        /// <summary>
        /// Scrolling and drawing both only rebuild the table controls from TableCollection.
        /// </summary>
        public override void Scroll(PaintingContext context, int oldIndex, int oldIndex2, int newIndex, int newIndex2, bool isHorizontal, double offset = 0)
        {
            UpdateTableControls(TableCollection);
        }

        public override void Draw(PaintingContext context, int startRow, int startColumn, int maxRow, int maxCol, Size availableSize)
        {
            UpdateTableControls(TableCollection);
        }
    }

    internal sealed class TableHeaderControl : TableControl, IConsumerProvider
    {
        /// <summary>
        /// Spans row 0 to the last worksheet row; GetDisplayingRowViewIndexes narrows this to the
        /// last displayed view row.
        /// </summary>
        internal override int RowModelIndex => 0;
        internal override int RowModelIndex2 => Viewport.Worksheet.RowCount - 1;

        /// <summary>
        /// Adds a header display control for each view column shared by the table and the visible
        /// columns. Outside a cells viewport, the visible columns come from the pane's cells
        /// viewport. Missed view lookups are turned inward: rowIndex1, the view index of the
        /// table's first column, moves to the next column, and the right end moves to the previous
        /// one. Example: table model columns 3..6, visible columns 5..9 and equal view and model
        /// indexes give two controls, with TableColumnIndex 2 and 3.
        /// </summary>
        public TableHeaderControl(Table source, Viewport viewport) : base(source, viewport)
        {
            var paintingContext = new PaintingContext(viewport);
            var defaultCellData = CreateDefaulCellData(paintingContext);
            int column, column2;
            if (viewport.ViewportType == ViewportType.Cell)
            {
                column = viewport.Column;
                column2 = viewport.Column2;
            }
            else
            {
                column = viewport.Pane.Viewport.Column;
                column2 = viewport.Pane.Viewport.Column2;
            }
            var range = source.Range;
            int column1 = range.Column;
            var colLayout = viewport.Spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType);
            int rowIndex1 = colLayout.GetViewIndex(column1);
            if (rowIndex1 < 0)
            {
                rowIndex1 = ~rowIndex1;
            }

            int screenLeft = System.Math.Max(column, rowIndex1);
            int tableRightIndex = colLayout.GetViewIndex(range.Column2);
            if (tableRightIndex < 0)
            {
                tableRightIndex = ~tableRightIndex - 1;
            }

            int screenRight = System.Math.Min(column2, tableRightIndex);
            for (; screenLeft <= screenRight; screenLeft++)
            {
                // Inserting at position 0 leaves the controls in reverse column order; arrangement
                // finds them by type and TableColumnIndex, so the order is not relied on.
                this.Children.Insert(0, GetColumnHeaderDisplayingControl(paintingContext, defaultCellData,
                    colLayout.GetModelIndex(screenLeft) - column1));
            }
        }

        /// <summary>
        /// Header text uses the normal style, scaled by the zoom and left-aligned; the changed
        /// alignment is assigned back to the format.
        /// </summary>
        private CellData CreateDefaulCellData(PaintingContext paintingContext)
        {
            var data = new CellData();

            data.CellFormatInternal.Format = paintingContext.GetNormalStyleFormatRef();
            data.CellFormatInternal.Format.ScaleFont(paintingContext.ZoomScale);
            var align = data.CellFormatInternal.Format.Alignment;
            align.HAlignment = GrapeCity.Spreadsheet.HorizontalAlignment.Left;
            data.CellFormatInternal.Format.Alignment = align;
            return data;
        }

        private UIElement GetColumnHeaderDisplayingControl(PaintingContext paintingContext, CellData defaultCellData,
            int tableColumnIndex)
        {
            var header = new HeaderDisplayControl(paintingContext, defaultCellData);
            header.TableColumnIndex = tableColumnIndex;
            header.Margin = new Thickness(3, 2, 0, 0);
            // Not hit-testable, so mouse input reaches the table control underneath, which sets
            // the cursor and supplies the selection consumer.
            header.IsHitTestVisible = false;
            return header;
        }

        internal override void SyncUIWithSource()
        {
            base.SyncUIWithSource();
            UpdateHeaderTextControls();
        }

        /// <summary>
        /// Adds header controls for the current painting range, converting view columns to model
        /// columns with the cells column layout.
        /// </summary>
        private void UpdateHeaderTextControls()
        {
            var paintingContext = new PaintingContext(Viewport);
            var defaultCellData = CreateDefaulCellData(paintingContext);
            this.GetPaintingRange(out int column, out int column2);
            int column1 = Source.Range.Column;
            var columnLayoutModel = Viewport.Spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            for (; column <= column2; column++)
            {
                this.Children.Insert(0, GetColumnHeaderDisplayingControl(paintingContext, defaultCellData,
                    columnLayoutModel.GetModelIndex(column) - column1));
            }
        }

        /// <summary>
        /// Arranges the auto filter dropdown first when it is shown. Header texts are arranged only
        /// when the table's rows and columns are displayed and ShowHeaders is set. They use the
        /// height of the last displayed row from GetDisplayingRowViewIndexes.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (Source.ShowAutoFilterDropDown)
            {
                ArrangeAutoFilter(finalSize);
            }

            var viewport = Viewport;
            var rowLayout = viewport.Spread.LayoutData.GetRowLayoutModel(viewport.ViewportType);
            var colLayout = viewport.Spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType);
            var rowIndex1 = RowModelIndex;
            var rowIndex2 = RowModelIndex2;
            var colIndex1 = ColumnModelIndex;
            var colIndex2 = ColumnModelIndex2;
            if (rowIndex1 >= 0 &&
                GetDisplayingRowViewIndexes(rowLayout, ref rowIndex1, ref rowIndex2) &&
                colLayout.GetViewIndexes(ref colIndex1, ref colIndex2))
            {
                if (Source.ShowHeaders)
                {
                    int rowIndex = rowIndex2;
                    ArrangeTableHeaders(colLayout, rowLayout.GetSize(rowIndex));
                }
            }

            return finalSize;
        }

        /// <summary>
        /// Besides setting the select-column cursor, the cursor query switches SelectionMode to
        /// column selection.
        /// </summary>
        protected override void OnQueryCursor(QueryCursorEventArgs e)
        {
            e.Handled = true;
            e.Cursor = SpreadCursors.GetCursor(SpreadCursorType.SelectColumn);

            this.SelectionMode = TableSelection.Column;
        }

        /// <summary>
        /// Paints a transparent rectangle in each table column, inset 8 on both sides, so those
        /// areas take hits while the column edges do not. Example: a 100-wide column gets a
        /// rectangle from left + 8 with width 84; columns 16 wide or less get none.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var size = RenderSize;
            var viewport = Viewport;
            var colLayout = viewport.Spread.LayoutData.GetColumnLayoutModel(viewport.ViewportType);
            var colIndex1 = Source.Range.Column;
            var colIndex2 = Source.Range.Column2;
            colLayout.GetViewIndexes(ref colIndex1, ref colIndex2);
            var left = 0d;
            var paddingVertical = 8d;
            for (var i = colIndex1; i <= colIndex2; i++)
            {
                var colWidth = colLayout.GetSize(i);
                var width = colWidth - 2 * paddingVertical;
                if (width > 0)
                {
                    dc.DrawRectangle(Brushes.Transparent, null, new Rect(left + paddingVertical, 0, width, size.Height));
                }
                left += colWidth;
            }
        }

        /// <summary>
        /// Places each header control over its column: its model column is TableColumnIndex +
        /// ColumnModelIndex, and its x is that column's start minus the start of the first
        /// displayed table column. Example: starts of 300 and 200 give x = 100. Controls whose
        /// column has no view index keep their previous arrangement, and nothing happens if no
        /// table column is displayed.
        /// </summary>
        private void ArrangeTableHeaders(LayoutModel colLayout, double firstRowHeight)
        {
            var oldColIndex = ColumnModelIndex;
            var oldColIndex2 = ColumnModelIndex2;
            int colIndex = oldColIndex;
            int colIndex2 = oldColIndex2;
            if (!colLayout.GetViewIndexes(ref colIndex, ref colIndex2))
            {
                return;
            }
            for (int i = 0, len = this.Children.Count; i < len; i++)
            {
                if (this.Children[i] is HeaderDisplayControl headerControl)
                {
                    var oldColTableIndex = headerControl.TableColumnIndex;
                    var oldColModelIndex = oldColTableIndex + oldColIndex;
                    var screenColIndex = colLayout.GetViewIndex(oldColModelIndex);
                    if (screenColIndex >= 0)
                    {
                        headerControl.SetText(Source[oldColModelIndex - oldColIndex].Name);
                        headerControl.Arrange(new Rect(
                            colLayout.GetStartPostion(screenColIndex) - colLayout.GetStartPostion(colIndex),
                            0,
                            colLayout.GetSize(screenColIndex),
                            firstRowHeight));
                    }
                }
            }
        }

        /// <summary>
        /// Only the row at RowModelIndex2, across the table's columns.
        /// </summary>
        private protected override GrapeCity.Spreadsheet.Reference GetModelRange()
        {
            return new GrapeCity.Spreadsheet.Reference(RowModelIndex2, Source.Range.Column, RowModelIndex2, Source.Range.Column2);
        }

        /// <summary>
        /// Ignores the incoming values; on success both ends become the last displayed row.
        /// </summary>
        internal override bool GetDisplayingRowViewIndexes(LayoutModel rowLayout, ref int rvi1, ref int rvi2)
        {
            rvi1 = RowModelIndex;
            rvi2 = RowModelIndex2;
            bool isDisplay = rowLayout.GetViewIndexes(ref rvi1, ref rvi2);
            if (isDisplay)
            {
                rvi1 = rvi2;
            }
            return isDisplay;
        }

        /// <summary>
        /// Picks the selection adapter and layer for a press. An active modeless selection with a
        /// non-default mode reuses the spread's modeless adapter on the formula selection layer.
        /// Formula selection gets a new formula adapter on that same layer. Otherwise a plain table
        /// header adapter works on the main selection layer. The viewport's TableLayer must be a
        /// TableHeaderLayer.
        /// </summary>
        InteractionConsumer IConsumerProvider.GetConsumer(MouseButtonEventArgs e)
        {
            var spread = Viewport.Spread;
            UILayer layerToBind;
            SelectionAdapterBase selAdapter;
            if (spread.IsModelessSelecting && spread.ModelessAdapter.SelectionAdapterMode != default)
            {
                selAdapter = spread.ModelessAdapter;
                layerToBind = ((TableHeaderLayer)this.Viewport.TableLayer).MainFormulaSelectionLayer;
            }
            else if (spread.IsFormulaSelecting)
            {
                layerToBind = ((TableHeaderLayer)this.Viewport.TableLayer).MainFormulaSelectionLayer;
                selAdapter = new TableHeaderFormulaSelectionAdapter(spread, this);
            }
            else
            {
                layerToBind = ((TableHeaderLayer)this.Viewport.TableLayer).MainSelectionLayer;
                selAdapter = new TableHeaderSelectionAdapter(spread, this);
            }
            return new SelectionLayerConsumer(layerToBind, selAdapter);
        }

        bool IConsumerProvider.IsConsummerAvailable(MouseButtonEventArgs e) => true;
    }
}
