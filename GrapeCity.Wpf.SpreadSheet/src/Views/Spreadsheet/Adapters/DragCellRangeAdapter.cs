/*
 * Handles mouse drags of a cell range: moving or duplicating the range, moving whole rows or
 * columns, and drag-filling. OnAfterStartCellSelecting captures the source range in _range and
 * clamps the grabbed cell into it. ContinueCellSelecting maps each pointer position to a model
 * cell, derives the target rectangle and publishes it through the spread's DraggingBorderInfo for
 * painting. ProcessStopCellSelecting reads that info back, builds a command through the
 * overridable CreateActionCommand and runs it through the workbook's undo manager. The three steps
 * share _range, _lastHitRow/_lastHitColumn, _dragging and the _lastProcessed and _current
 * positions, so they must run in that order.
 */
#region Using

using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Commands;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

#endregion

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters
{
    class DragCellRangeAdapter : SelectionAdapterBase
    {
        #region Fields
        /// <summary>
        /// Distance in either axis, in the units of MouseMovedDistance, that the pointer must pass
        /// before a press counts as a drag; smaller moves leave _dragging false and no command
        /// runs.
        /// </summary>
        private const int DELTA = 5;
        private bool _dragging;
        private bool _isDragFill;
        /// <summary>
        /// Top-left of the last computed target (or the pointer row or column in row and column
        /// modes); compared with the source corner at drop time to decide whether anything moved.
        /// </summary>
        private int _lastProcessedRow;
        private int _lastProcessedColumn;
        /// <summary>
        /// Source range of the drag, fixed when the drag starts and passed as the source to the
        /// command at drop time.
        /// </summary>
        internal Reference _range;
        /// <summary>
        /// Side of the source that a drag fill grows toward; handed to DraggingBorderInfo on each
        /// update.
        /// </summary>
        private ExpandDirection _tooltipDirection;
        private DragDropMode _dragDropMode;

        /// <summary>
        /// Model cell under the pointer before any shift or clamping, -1 until the first move; the
        /// repaint check and CreateActionCommand use it as the drop cell.
        /// </summary>
        private int _currentRow = -1;

        private int _currentCol = -1;
        #endregion

        #region Constructors

        /// <summary>
        /// dragDropMode picks a plain range, whole rows or whole columns; isDragFill switches from
        /// move or duplicate to auto fill.
        /// </summary>
        public DragCellRangeAdapter(BelnoRex spread, DragDropMode dragDropMode = DragDropMode.Range, bool isDragFill = false)
        :base(spread)
        {
            _dragDropMode = dragDropMode;
            _isDragFill = isDragFill;
        }

        /// <summary>
        /// Continues a gesture begun by a TableSelectionAdapter: the anchor, last hit cell, cell
        /// part and modifier flags are carried over so offsets stay consistent, and the table range
        /// becomes the source.
        /// </summary>
        internal DragCellRangeAdapter(TableSelectionAdapter adapter)
            : base(adapter._spread)
        {
            _dragDropMode = DragDropMode.Range;
            _isCellSelecting = adapter.IsCellSelecting;
            _startCellSelectingRow = adapter._startCellSelectingRow;
            _startCellSelectingColumn = adapter._startCellSelectingColumn;

            _lastHitRow = adapter._lastHitRow;
            _lastHitColumn = adapter._lastHitColumn;
            _lastHistPositionOnCellPart = adapter._lastHistPositionOnCellPart;

            _isCtrlPress = adapter._isCtrlPress;
            _isShiftPress = adapter._isShiftPress;

            _range = adapter.TableRange;

        }
        #endregion
        /// <summary>
        /// Fill drags show the fill cursor, or the series cursor while Ctrl is held; other drags
        /// show the arrow, or the duplicate cursor under Ctrl, matching CreateActionCommand
        /// choosing Duplicate when Ctrl is down.
        /// </summary>
        internal override Cursor GetCursor()
        {
            if (_isDragFill)
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                {
                    return SpreadCursors.GetCursor(SpreadCursorType.DragFill);
                }
                else
                {
                    return SpreadCursors.GetCursor(SpreadCursorType.DragFillSeries);
                }
            }
            else
            {
                if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
                {
                    return Cursors.Arrow;
                }
                else
                {
                    return SpreadCursors.GetCursor(SpreadCursorType.DuplicateRange);
                }
            }

        }
        protected override void OnAfterStartCellSelecting(ConsumerInfo info)
        {
            // Ends any open cell edit before the range is captured, so the drag works on the
            // committed cell contents.
            _spread.StopCellEditing(false, false, false, false, true);
            // Marks the spread as busy with this drag; ContinueCellSelecting declines to start a
            // drag while a different action holds the spread.
            _spread.ProcessingAction = ProcessingAction.DragCellRange;
            // Signed distances are compared here; ContinueCellSelecting tests absolute values
            // again on each move.
            _dragging = info.MouseMovedDistance.X > DELTA || info.MouseMovedDistance.Y > DELTA;
            _lastProcessedRow = -1;

            var worksheet = Worksheet;
            var wsView = worksheet.View;
            var isNewRowSelected = _spread.IsNewRowSelected;
            // In the new-row line the source is the single anchor cell of that line.
            if (isNewRowSelected)
            {
                int row = Constants.NEWROW_MODELINDEX;
                int column = _spread._newRowAnchorColumn;
                _range = new Reference(row, column, row, column);
            }
            else
            {
                // With no selection the active cell is the source, widened to its merged cell if
                // it lies in one.
                if (wsView.SelectionCount == 0)
                {
                    int activeCellRow;
                    int activeCellColumn;
                    wsView.GetActiveCell(out activeCellRow, out activeCellColumn);
                    _range = new Reference(activeCellRow, activeCellColumn, activeCellRow, activeCellColumn);
                    Reference fitMergedCell;
                    if (worksheet.LayoutManager.FindMergedCell(_range.Row, _range.Column, _range.Row2, _range.Column2, out fitMergedCell))
                    {
                        _range = fitMergedCell;
                    }
                }
                else
                {
                    // Only the first selection area is dragged.
                    _range = wsView.GetSelection(0);  // Cell Drag Range
                    // dragColumn is true when the range covers every column, marked either by
                    // column -1 or by running from 0 to the last column; dragRow is the same test
                    // for rows. Merged-cell widening is skipped for such spans.
                    bool dragColumn = _range.Column == -1 || _range.Column == 0 && _range.Column2 == worksheet.ColumnCount - 1;
                    bool dragRow = _range.Row == -1 || _range.Row == 0 && _range.Row2 == worksheet.RowCount - 1;
                    if (!dragColumn && !dragRow)
                    {
                        Reference source;
                        if (worksheet.LayoutManager.FindMergedCell(_range.Row, _range.Column, _range.Row2, _range.Column2, out source))
                        {
                            _range = source;
                        }
                    }
                }
            }

            Reference mergedCell;
            // When the grabbed cell lies in a merged cell, the hit position is re-read from the
            // pointer's view position converted to model indexes.
            if (worksheet.LayoutManager.FindMergedCell(_lastHitRow, _lastHitColumn, out mergedCell))
            {
                _lastHitRow = _spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(info.CurrentRow);
                _lastHitColumn = _spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(info.CurrentColumn);
            }

            // Clamping the grab point into the source keeps the later offset currentRow -
            // _lastHitRow + source.Row in step with the pointer. Example: source rows 4–6 grabbed
            // at row 5; a pointer at row 10 gives a target starting at 10 - 5 + 4 = 9, rows 9–11.
            if (_lastHitRow >= _range.Row2)
            {
                _tooltipDirection = ExpandDirection.Down;
                _lastHitRow = _range.Row2;
            }
            else
            {
                if (_lastHitRow <= _range.Row)
                {
                    _tooltipDirection = ExpandDirection.Up;
                }
                else
                {
                    // With the grab point between the top and bottom rows, the tooltip side
                    // depends on whether it lies before the last column.
                    _tooltipDirection = (_lastHitColumn < _range.Column2) ? ExpandDirection.Left : ExpandDirection.Right;
                }
                if (_lastHitRow <= _range.Row)
                {
                    _lastHitRow = _range.Row;
                }
            }

            if (_lastHitColumn > _range.Column2)
            {
                _lastHitColumn = _range.Column2;
            }
            else if (_lastHitColumn < _range.Column)
            {
                _lastHitColumn = _range.Column;
            }

            // In column mode the active cell moves to the first visible row of the grabbed column,
            // and in row mode to the first visible column of the grabbed row.
            switch (_dragDropMode)
            {
                case DragDropMode.Column:
                    var rowLayoutModel = _spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
                    if (rowLayoutModel.Count > 0)
                    {
                        var row = rowLayoutModel.GetModelIndex(0);
                        wsView.SetActiveCell(row, _lastHitColumn, true, false);
                    }
                    break;
                case DragDropMode.Row:
                    var columnLayoutModel = _spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
                    if (columnLayoutModel.Count > 0)
                    {
                        var column = columnLayoutModel.GetModelIndex(0);
                        wsView.SetActiveCell(_lastHitRow, column, true, false);
                    }
                    break;
            }
        }

        internal override void ContinueCellSelecting(ConsumerInfo info)
        {
            var spread = _spread;
            // A drag starts only once the pointer passes DELTA, and not while the spread is
            // processing some other action; until then each move returns without effect.
            if (!_dragging)
            {
                if (Math.Abs(info.MouseMovedDistance.X) > DELTA || Math.Abs(info.MouseMovedDistance.Y) > DELTA)
                {
                    if (spread.IsProcessing && spread.ProcessingAction != ProcessingAction.DragCellRange)
                    {
                        return;
                    }
                    _dragging = true;
                }
                else
                {
                    return;
                }
            }

            var rowLayoutModel = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell);
            var columnLayoutModel = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell);
            int currentRow;
            LayoutManager layoutManager = spread.ActiveSheet.LayoutManager;
            // A negative view row means the pointer is outside the row area; IsBottomSide selects
            // the last model row, otherwise the first.
            if (info.CurrentRow < 0)
            {
                if (info.IsBottomSide)
                {
                    currentRow = Worksheet.RowCount - 1;
                }
                else
                {
                    currentRow = 0;
                }
            }
            else if (info.CurrentRow == Constants.NEWROW_MODELINDEX)
            {
                if (Worksheet.DataManager.NewRowPosition == NewRowPosition.AtTheTop)
                {
                    currentRow = rowLayoutModel.GetModelIndex(0);
                }
                else
                {
                    currentRow = (IsAllowAfterLastRow()) ? Worksheet.RowCount : rowLayoutModel.GetModelIndex(rowLayoutModel.Count - 1);
                }
            }
            else if (info.CurrentRow == rowLayoutModel.Count)
            {
                currentRow = (IsAllowAfterLastRow()) ? Worksheet.RowCount : Worksheet.RowCount - 1;
            }
            else
            {
                // Math.Max keeps the view index from going negative before it is mapped to a model
                // index.
                currentRow = rowLayoutModel.GetModelIndex(Math.Max(0, info.CurrentRow));
            }

            int currentColumn;
            if (info.CurrentColumn < 0)
            {
                if (info.IsRightSide)
                {
                    currentColumn = Worksheet.ColumnCount - 1;
                }
                else
                {
                    currentColumn = 0;
                }
            }
            else if (info.CurrentColumn == columnLayoutModel.Count)
            {
                currentColumn = (IsAllowAfterLastColumn()) ? Worksheet.ColumnCount : Worksheet.ColumnCount - 1;
            }
            else
            {
                currentColumn = columnLayoutModel.GetModelIndex(Math.Max(0, info.CurrentColumn));
            }

            // The raw pointer cell is stored before currentRow and currentColumn are shifted into
            // the target's top-left below.
            _currentRow = currentRow;
            _currentCol = currentColumn;

            var worksheet = Worksheet;

            var draggingBorderInfo = spread.DraggingBorderInfo;
            // The target is rebuilt only when the pointer cell, the part of the cell under it or
            // the border info changes, or the selection layer reports that no border is painted;
            // moves inside one cell part reuse the existing border.
            if (draggingBorderInfo == null || _currentRow != draggingBorderInfo.CurrentModelRow || _currentCol != draggingBorderInfo.CurrentModelColumn ||
                draggingBorderInfo.MousePositionOnCellPart != info.MousePositionOnCell || Viewport.SelectionLayer.IsNotDraggingBorderPainted)
            {
                Reference source = _range;

                int endRow;
                int endColumn;
                Reference target;
                // Drag fill keeps the source and stretches it along one axis up to the pointer.
                if (_isDragFill)
                {
                    bool? scaleOnDirectionX = null;
                    // A pointer beside the source's rows but outside its columns fills
                    // horizontally; one inside its columns but above or below fills vertically;
                    // otherwise, diagonal or inside, the larger mouse movement decides.
                    if ((source.Row <= currentRow && currentRow <= source.Row2))
                    {
                        if (source.Column > currentColumn || source.Column2 < currentColumn)
                        {
                            scaleOnDirectionX = true;
                        }
                    }

                    if (!scaleOnDirectionX.HasValue && source.Column <= currentColumn && source.Column2 >= currentColumn)
                    {
                        if ((source.Row > currentRow || source.Row2 < currentRow))
                        {
                            scaleOnDirectionX = false;
                        }
                    }

                    if (!scaleOnDirectionX.HasValue)
                    {
                        scaleOnDirectionX = Math.Abs(info.MouseMovedDistance.X) > Math.Abs(info.MouseMovedDistance.Y);
                    }

                    // Horizontal fill keeps the source rows and spans from the pointer column to
                    // the source end, or from the source start to the pointer. Example: source
                    // columns 2–3 with the pointer on column 6 gives columns 2–6.
                    if (scaleOnDirectionX.HasValue && scaleOnDirectionX.Value)
                    {
                        currentRow = source.Row;
                        endRow = source.Row2;
                        if (currentColumn < source.Column)
                        {
                            currentColumn = _currentCol;
                            endColumn = source.Column2;
                        }
                        else
                        {
                            currentColumn = source.Column;
                            endColumn = _currentCol;
                        }
                    }
                    else
                    {
                        currentColumn = source.Column;
                        endColumn = source.Column2;
                        if (currentRow < source.Row)
                        {
                            currentRow = _currentRow;
                            endRow = source.Row2;
                        }
                        else
                        {
                            currentRow = source.Row;
                            endRow = _currentRow;
                        }
                    }

                }
                else
                {
                    // A move keeps the new-row line as it is, and a source spanning every row
                    // stays full height.
                    if (currentRow == Constants.NEWROW_MODELINDEX)
                    {
                        currentRow = endRow = Constants.NEWROW_MODELINDEX;
                    }
                    else if (source.RowCount == worksheet.RowCount)
                    {
                        currentRow = 0;
                        endRow = worksheet.RowCount - 1;
                    }
                    else
                    {
                        // The target top keeps the grab point's offset within the source and is
                        // clamped at row 0.
                        currentRow = currentRow - _lastHitRow + source.Row;
                        if (currentRow < 0)
                        {
                            currentRow = 0;
                        }

                        // While auto-scrolling with frozen panes and a second pane row, a target
                        // starting before that pane viewport's first row is moved to that row's
                        // model index, unless that index equals the split row.
                        if (worksheet.View.FreezePanes)
                        {
                            var verticalPaneIndex = worksheet.LayoutManager.GetVerticalPaneCount() > 1 ? 1 : 0;
                            var horizontalPaneIndex = worksheet.LayoutManager.GetHorizontalPaneCount() > 1 ? 1 : 0;
                            var paneViewport = spread.GetPane(verticalPaneIndex, horizontalPaneIndex).Viewport;
                            if (paneViewport.PaneRow == 1 && spread.AutoScrollManager.IsAutoScrolling) // frozen row at left
                            {
                                var paneRow = paneViewport.Row == Constants.ROWINDEX_INFINITE ? layoutManager.GetPaneRow(paneViewport.PaneRow) : spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(paneViewport.Row);
                                var modelRow = paneRow;
                                if (modelRow != worksheet.View.SplitRow && currentRow < paneViewport.Row)
                                {
                                    currentRow = modelRow;
                                }
                            }
                        }
                        // The end row follows from the source height; outside row mode a target
                        // past the last row is pushed back. Example: 100 rows, 3-row source, top
                        // 98 gives end 100, so the target becomes rows 97–99.
                        endRow = currentRow + source.RowCount - 1;
                        if (!IsAllowAfterLastRow() && endRow >= worksheet.RowCount)
                        {
                            currentRow = worksheet.RowCount - source.RowCount;
                            endRow = worksheet.RowCount - 1;
                        }
                    }

                    // Columns follow the same rules as rows: full-width sources stay full width,
                    // others keep the grab offset and are kept on the sheet.
                    if (source.ColumnCount == worksheet.ColumnCount)
                    {
                        currentColumn = 0;
                        endColumn = worksheet.ColumnCount - 1;
                    }
                    else
                    {
                        currentColumn = currentColumn - _lastHitColumn + source.Column;
                        if (currentColumn < 0)
                        {
                            currentColumn = 0;
                        }
                        if (worksheet.View.FreezePanes)
                        {
                            var verticalPaneIndex = worksheet.LayoutManager.GetVerticalPaneCount() > 1 ? 1 : 0;
                            var horizontalPaneIndex = worksheet.LayoutManager.GetHorizontalPaneCount() > 1 ? 1 : 0;
                            var paneViewport = spread.GetPane(verticalPaneIndex, horizontalPaneIndex).Viewport;
                            if (paneViewport.PaneColumn == 1 && spread.AutoScrollManager.IsAutoScrolling) // frozen column at left
                            {
                                var paneColumn = paneViewport.Row == Constants.ROWINDEX_INFINITE ? layoutManager.GetPaneColumn(paneViewport.PaneColumn) : spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(paneViewport.Column);
                                var modelColumn = paneColumn;
                                if (modelColumn != worksheet.View.SplitColumn && currentColumn < paneViewport.Column)
                                {
                                    currentColumn = modelColumn;
                                }
                            }
                        }
                        endColumn = currentColumn + source.ColumnCount - 1;
                        if (!IsAllowAfterLastColumn() && endColumn >= worksheet.ColumnCount)
                        {
                            currentColumn = worksheet.ColumnCount - source.ColumnCount;
                            endColumn = worksheet.ColumnCount - 1;
                        }
                    }
                }

                // The cell part under the pointer is recorded; TableDragCellRangeAdapter reads it
                // to place the drop before or after the pointer cell.
                _lastHistPositionOnCellPart = info.MousePositionOnCell;
                target = new Reference(currentRow, currentColumn, endRow, endColumn);
                // The fill tooltip side is taken from where the target grows past the source:
                // down, up, then right or left.
                if (_isDragFill)
                {
                    if (target.Row2 > _range.Row2)
                    {
                        _tooltipDirection = ExpandDirection.Down;
                    }
                    else if (target.Row < _range.Row)
                    {
                        _tooltipDirection = ExpandDirection.Up;
                    }
                    else
                    {
                        _tooltipDirection = (target.Column2 > _range.Column2) ? ExpandDirection.Right : ExpandDirection.Left;
                    }
                }
                // The border info is created on the first update and then changed in place.
                if (draggingBorderInfo == null)
                {
                    spread.DraggingBorderInfo = new DraggingBorderInfo(_range, target, TableSelection, _lastHistPositionOnCellPart, _currentRow, _currentCol, ConsumerObject, _tooltipDirection, _dragDropMode, _isDragFill);
                }
                else
                {
                    draggingBorderInfo.SetData(_range, target, TableSelection, _lastHistPositionOnCellPart, _currentRow, _currentCol, ConsumerObject, _tooltipDirection, _dragDropMode);
                }
                // Column mode records the raw pointer column and row mode the raw pointer row,
                // while range mode records the target's top-left; these feed the moved test at
                // drop time.
                if (_dragDropMode == DragDropMode.Column)
                {
                    spread.InvalidateDragDropIndicator(true);
                    _lastProcessedRow = currentRow;
                    _lastProcessedColumn = _currentCol;
                }
                else if (_dragDropMode == DragDropMode.Row)
                {
                    spread.InvalidateDragDropIndicator(false);
                    _lastProcessedRow = _currentRow;
                    _lastProcessedColumn = currentColumn;
                }
                else
                {
                    spread.InvalidateSelections(true);
                    _lastProcessedRow = currentRow;
                    _lastProcessedColumn = currentColumn;
                }
            }
        }
        /// <summary>
        /// Plain range drags carry no table selection; TableDragCellRangeAdapter overrides this.
        /// </summary>
        internal virtual TableSelection TableSelection
        {
            get { return TableSelection.None; }
        }

        protected override void ProcessStopCellSelecting(ConsumerInfo consumerInfo)
        {
            var spread = _spread;
            var worksheet = Worksheet;
            int oldPaneRow, oldPaneColumn;
            // The active pane is captured so the data validation layer can be refreshed if the
            // drop changes panes.
            worksheet.LayoutManager.GetActivePane(out oldPaneRow, out oldPaneColumn);

            bool dragging = _dragging;
            // Only a real drag runs a command; a press that never passed DELTA just falls through
            // to the cleanup below.
            if (dragging)
            {
                _dragging = false;
                DraggingBorderInfo draggingBorderInfo = spread.DraggingBorderInfo;
                // The spread's border info is cleared while the local copy supplies the final
                // target for the command.
                spread.DraggingBorderInfo = null;
                Reference sourceRange = _range;

                // Drags from or onto the new-row line end without a command.
                if (!(_range.Row == Constants.NEWROW_MODELINDEX || _lastProcessedRow == Constants.NEWROW_MODELINDEX))
                {
                    // A fill counts as moved when the final target differs from the source; a move
                    // or duplicate when the target's top-left differs from the source corner.
                    // Dropping back where it started runs nothing.
                    bool dragMoved = _isDragFill ? !sourceRange.Equals(ref draggingBorderInfo.ModelRange) : sourceRange.Row != _lastProcessedRow || sourceRange.Column != _lastProcessedColumn;
                    if (dragMoved)
                    {
                        bool valid;
                        Viewport viewport = Viewport;

                        // Applies the same frozen-pane adjustment as ContinueCellSelecting to the
                        // recorded drop position.
                        if (worksheet.View.FreezePanes)
                        {
                            var verticalPaneIndex = worksheet.LayoutManager.GetVerticalPaneCount() > 1 ? 1 : 0;
                            var horizontalPaneIndex = worksheet.LayoutManager.GetHorizontalPaneCount() > 1 ? 1 : 0;
                            var paneViewport = viewport.Spread.GetPane(verticalPaneIndex, horizontalPaneIndex).Viewport;
                            if (paneViewport.PaneRow == 1 && spread.AutoScrollManager.IsAutoScrolling) // frozen row at left
                            {
                                var modelRow = spread.LayoutData.GetRowLayoutModel(ViewportType.Cell).GetModelIndex(paneViewport.Row);
                                if (modelRow != worksheet.View.SplitRow && _lastProcessedRow < paneViewport.Row)
                                {
                                    _lastProcessedRow = modelRow;
                                }
                            }
                            if (paneViewport.PaneColumn == 1 && spread.AutoScrollManager.IsAutoScrolling) // frozen column at left
                            {
                                var modelColumn = spread.LayoutData.GetColumnLayoutModel(ViewportType.Cell).GetModelIndex(paneViewport.Column);
                                if (modelColumn != worksheet.View.SplitColumn && _lastProcessedColumn < paneViewport.Column)
                                {
                                    _lastProcessedColumn = modelColumn;
                                }
                            }
                        }
                        // Ends any active clipboard copy on the worksheet before the range
                        // changes.
                        spread.StopClipboardCopyingWorksheet(true);
                        // Row and column moves can be refused by the border info's Valid flag;
                        // range drags always proceed.
                        switch (_dragDropMode)
                        {
                            case DragDropMode.Column:
                                valid = draggingBorderInfo.Valid;
                                break;
                            case DragDropMode.Row:
                                valid = draggingBorderInfo.Valid;
                                break;
                            default:
                                valid = true;
                                break;
                        }
                        if (valid)
                        {
                            // The fill options button is shown only when drag-fill data exists for
                            // this same source range.
                            bool cells = _isDragFill && spread.DragFillingData != null && spread.DragFillingData.SourceRange.Equals(ref draggingBorderInfo.SourceRange);
                            var target = draggingBorderInfo.ModelRange;
                            bool fillStarted = true;
                            if (_isDragFill)
                            {
                                var layoutManager = worksheet.LayoutManager;
                                // With merged cells in the source, the fill length is rounded up
                                // to whole multiples of the source size and capped to what fits on
                                // the sheet. Example: a 2-row source at rows 10–11 dragged down to
                                // row 14 grows by 3, rounded to 4, so Row2 becomes 15 if enough
                                // rows follow.
                                bool mergedCellAvailable = layoutManager.IsMergedCellAvailable() && layoutManager.IsMergedCellAvailable(sourceRange.Row, sourceRange.Column, sourceRange.Row2, sourceRange.Column2);
                                if (mergedCellAvailable)
                                {
                                    int increaseSize;
                                    int sourceRowCount = sourceRange.RowCount;
                                    int sourceColumnCount = sourceRange.ColumnCount;
                                    int targetRowCount = target.RowCount;
                                    int targetColumnCount = target.ColumnCount;
                                    // Only one direction is widened, checked in the order up,
                                    // down, left, then right.
                                    if (target.Row < sourceRange.Row)
                                    {
                                        increaseSize = targetRowCount - sourceRowCount;
                                        increaseSize = Math.Min(sourceRange.Row / sourceRowCount * sourceRowCount, increaseSize / sourceRowCount * sourceRowCount + (increaseSize % sourceRowCount > 0 ? sourceRowCount : 0));
                                        target.Row = sourceRange.Row - increaseSize;
                                    }
                                    else if (sourceRowCount < targetRowCount)
                                    {
                                        increaseSize = targetRowCount - sourceRowCount;
                                        increaseSize = Math.Min((worksheet.RowCount - (sourceRange.Row + sourceRowCount)) / sourceRowCount * sourceRowCount, increaseSize / sourceRowCount * sourceRowCount + (increaseSize % sourceRowCount > 0 ? sourceRowCount : 0));
                                        target.Row2 = sourceRange.Row2 + increaseSize;
                                    }
                                    else if (target.Column < sourceRange.Column)
                                    {
                                        increaseSize = targetColumnCount - sourceColumnCount;
                                        increaseSize = Math.Min(sourceRange.Column / sourceColumnCount * sourceColumnCount, increaseSize / sourceColumnCount * sourceColumnCount + (increaseSize % sourceColumnCount > 0 ? sourceColumnCount : 0));
                                        target.Column = sourceRange.Column - increaseSize;
                                    }
                                    else
                                    {
                                        increaseSize = targetColumnCount - sourceColumnCount;
                                        increaseSize = Math.Min((worksheet.ColumnCount - (sourceRange.Column + sourceColumnCount)) / sourceColumnCount * sourceColumnCount, increaseSize / sourceColumnCount * sourceColumnCount + (increaseSize % sourceColumnCount > 0 ? sourceColumnCount : 0));
                                        target.Column2 = sourceRange.Column2 + increaseSize;
                                    }
                                }
                                // Handlers can cancel the fill by returning false, and can change
                                // cells through the ref argument.
                                fillStarted = _spread.FireDragFillStarted(sourceRange, target, ref cells);
                            }

                            if (fillStarted)
                            {
                                // The command gets the captured source and the raw pointer cell;
                                // subclasses use the pointer cell to place table rows or columns.
                                Command command = this.CreateActionCommand(_range, target, _currentRow, _currentCol);
                                command.IsUIAction = true;
                                UndoRedoManager undoRedoManager = worksheet.WorkbookSet.CommandManager;
                                // Running through the workbook's command manager makes the drop
                                // undoable.
                                CommandResult result = undoRedoManager.Execute(command, worksheet.Workbook, true);
                                if (result.Success)
                                {
                                    WpfUIManager uiManager = worksheet.WorkbookSet.UIManager as WpfUIManager;
                                    uiManager?.OnSelectionChanged(worksheet);
                                    if (cells)
                                    {
                                        spread.ShowDragFillButton(Worksheet,
                                            draggingBorderInfo.SourceRange, target,
                                            this.GetAutoFillType(draggingBorderInfo.SourceRange, target),
                                            Viewport);
                                    }

                                    if (_isDragFill)
                                    {
                                        spread.FireDragFillCompleted();
                                    }
                                }
                                else
                                {
                                    // A failed command may supply a message in CustomData, shown
                                    // as a warning; an empty or null message shows nothing.
                                    var data = result.CustomData;
                                    if (data != null)
                                    {
                                        string message = data.ToString();
                                        if (!string.IsNullOrEmpty(message))
                                        {
                                            MessageBox.Show(message, GrapeCity.Wpf.SpreadSheet.UI.ResourceManagers.Constants.DefaultDialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
            }

            int newPaneRow;
            int newPaneColumn;
            worksheet.LayoutManager.GetActivePane(out newPaneRow, out newPaneColumn);
            // The data validation layer is redrawn only when the active pane changed during the
            // drop.
            if (oldPaneRow != newPaneRow || oldPaneColumn != newPaneColumn)
            {
                spread.RefreshDataValidationLayer(true);
            }

            spread.InvalidateSelections(false);

            // After a drag the drag-drop indicator is repainted; after a plain click volatile
            // cells are refreshed if the consumer asked for it.
            if (dragging)
            {
                spread.InvalidateDragDropIndicator(_dragDropMode == DragDropMode.Column);
            }
            else if (consumerInfo.TriggerVolatileCellsAfterFinished)
            {
                spread.RefreshVolatileCells(newPaneRow, newPaneColumn);
            }

            // Reset runs on every path, so the spread leaves the drag state even when no command
            // was executed.
            spread.ProcessingAction = ProcessingAction.None;
            spread.UpdateStructureStatus(true, true);
            spread.HideDraggingTooltip();
            spread.DragFillingData = null;
        }
        /// <summary>
        /// Ctrl forces CopyCells; otherwise the fill type is worked out from the source and target
        /// by UIHelper.GetAutoFillValue.
        /// </summary>
        AutoFillType GetAutoFillType(Reference sourceRange, Reference targetRange)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                AutoFillType autoFillType;
                NumberFormat numberFormat;
                GrapeCity.Spreadsheet.UI.UIHelper.GetAutoFillValue(this.Worksheet, sourceRange, targetRange, out autoFillType, out numberFormat);
                return autoFillType;
            }
            return AutoFillType.CopyCells;
        }

        /// <summary>
        /// Produces the text previewed for a fill. It returns null when the ranges overlap. Without
        /// Ctrl the computed fill value is used: a string as is, otherwise formatted by its number
        /// format, otherwise ToString. With Ctrl it returns the source cell's text that repeats
        /// into the target's far end.
        /// </summary>
        internal static string GetDragFillValue(Worksheet worksheet, Reference sourceRange, Reference targetRange)
        {
            if (sourceRange.Overlaps(targetRange))
            {
                return null;
            }
            string str = null;
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                AutoFillType autoFillType;
                NumberFormat numberFormat;
                var result = GrapeCity.Spreadsheet.UI.UIHelper.GetAutoFillValue(worksheet, sourceRange, targetRange, out autoFillType, out numberFormat);
                str = result as string;
                if (str != null)
                {
                    return str;
                }
                else
                {
                    // A failed number formatting gives null rather than an unformatted value.
                    if (!numberFormat.IsEmpty())
                    {
                        var format = numberFormat.GetFormatter(worksheet.Workbook).Format(result);
                        if (!format.Success)
                        {
                            return null;
                        }
                        return format.Text;
                    }
                    else
                    {
                        if (result == null)
                        {
                            return null;
                        }
                        else
                        {
                            return result.ToString();
                        }
                    }
                }
            }
            else
            {
                // Matching top and bottom rows mean a horizontal fill; any other shape is treated
                // as vertical and reads from the source's last column.
                if (sourceRange.Row == targetRange.Row)
                {
                    if (sourceRange.Row2 == targetRange.Row2)
                    {
                        if (targetRange.Column < sourceRange.Column)
                        {
                            return worksheet.GetText(sourceRange.Row2, sourceRange.Column2 - (sourceRange.Column2 - targetRange.Column) % sourceRange.ColumnCount);
                        }
                        // Cells repeat with the source width. Example: source columns 2–4 (3 wide)
                        // and a target ending at column 9 give 2 + (9 - 2) % 3 = 3, the middle
                        // source column.
                        return worksheet.GetText(sourceRange.Row2, sourceRange.Column + (targetRange.Column2 - sourceRange.Column) % sourceRange.ColumnCount);
                    }
                }

                if (targetRange.Row < sourceRange.Row)
                {
                    // Upward fills count back from the source's last row. Example: source rows
                    // 10–12 and target top 5 give 12 - (12 - 5) % 3 = 11.
                    return worksheet.GetText(sourceRange.Row2 - (sourceRange.Row2 - targetRange.Row) % sourceRange.RowCount, sourceRange.Column2);
                }
                return worksheet.GetText(sourceRange.Row + (targetRange.Row2 - sourceRange.Row) % sourceRange.RowCount, sourceRange.Column2);

            }
        }

        /// <summary>
        /// Fills become an AutoFillCommand over the target; other drags become a
        /// RangeActionsCommand that moves rows or columns, or in range mode moves the range, or
        /// duplicates it when Ctrl is held.
        /// </summary>
        protected virtual Command CreateActionCommand(Reference sourceRange, Reference targetRange, int currentRow, int currentCol)
        {
            var worksheet = Worksheet;
            if (_isDragFill)
            {
                return new AutoFillCommand(worksheet, sourceRange, targetRange.Row, targetRange.Column, targetRange.Row2, targetRange.Column2, GetAutoFillType(sourceRange, targetRange));
            }
            RangeActionsCommand.Actions actions;
            switch (_dragDropMode)
            {
                case DragDropMode.Column:
                    actions = RangeActionsCommand.Actions.Column | RangeActionsCommand.Actions.Move;
                    break;
                case DragDropMode.Row:
                    actions = RangeActionsCommand.Actions.Row | RangeActionsCommand.Actions.Move;
                    break;
                default:
                    actions = ((Keyboard.Modifiers & ModifierKeys.Control) != ModifierKeys.None) ? RangeActionsCommand.Actions.Duplicate : RangeActionsCommand.Actions.Move;
                    break;
            }
            // Only the target's top-left is passed; the moved block keeps the source's row and
            // column counts.
            var command = new RangeActionsCommand(worksheet, sourceRange.Row, sourceRange.Column, sourceRange.RowCount, sourceRange.ColumnCount, worksheet, targetRange.Row, targetRange.Column, ManipulationOptions.All, actions, true);
            return command;
        }

        /// <summary>
        /// Object passed to DraggingBorderInfo as the drag's consumer: the worksheet here, the
        /// table control in the table subclass.
        /// </summary>
        internal virtual object ConsumerObject { get { return Worksheet; } }
    
        /// <summary>
        /// Column mode may drop one past the last column and row mode one past the last row,
        /// letting ContinueCellSelecting target the position after the sheet's end.
        /// </summary>
        internal protected sealed override bool IsAllowAfterLastColumn()
        {
            return _dragDropMode == DragDropMode.Column;
        }

        internal protected sealed override bool IsAllowAfterLastRow()
        {
            return _dragDropMode == DragDropMode.Row;
        }
    }

    /// <summary>
    /// Base for resize drags that work on a FormulaSelectionInfo, stored at construction for
    /// subclasses to use.
    /// </summary>
    abstract class DragResizeAdapter : SelectionAdapterBase
    {
        protected FormulaSelectionInfo _selectionInfo;
        #region Constructors

        internal DragResizeAdapter(BelnoRex spread, FormulaSelectionInfo selectionInfo) : base(spread)
        {
            _selectionInfo = selectionInfo;
        }
        #endregion
    }
}
