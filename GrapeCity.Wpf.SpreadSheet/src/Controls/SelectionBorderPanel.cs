/*
 * Shows the border of a cell selection in a viewport together with a small fill handle, and
 * chooses which drag interaction a mouse press on the border starts. The border is a
 * RectangleExtendPanel whose sides follow the four side flags and are arranged in ArrangeOverride.
 * The handle is a white square under a coloured one, hidden until IsFillIndicatorVisible is set,
 * and placed at one of three corners. Through IConsumerProvider, GetConsumer returns a fill-mode
 * DragCellRangeAdapter consumer for a press on the shown handle, or a TableDragCellRangeAdapter
 * when the selection lines up with a table at the active cell. Otherwise it returns a plain range
 * adapter, and it returns null during modeless selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;
using Color = System.Windows.Media.Color;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    internal class SelectionBorderPanel : Panel, IConsumerProvider
    {
        /// <summary>
        /// Border child; its side flags and strip width come from this panel's properties at
        /// arrange time.
        /// </summary>
        RectangleExtendPanel _rectangle;
        /// <summary>
        /// Side of the handle squares; BORDER_OFFSET gives their inset (halved) and the short side
        /// of the edge variants.
        /// </summary>
        const int FILL_SIZE = 5;
        const int BORDER_OFFSET = 4;
        /// <summary>
        /// Stroke width in device pixels, divided by the DPI scale in SetSelectionStyle.
        /// </summary>
        const int SelectionBorderThickness = 2;
        private Rectangle _fillIndicator;
        private Rectangle _fillBackGroundIndicator;
        private FillIndicatorPosition _fillIndicatorPosition;
        private bool _isFillIndicatorVisbile;
        Viewport _viewport;
        /// <summary>
        /// Strip width passed to RectangleExtendPanel.Arrange; its setter also overrides the stroke
        /// thickness set by SetSelectionStyle.
        /// </summary>
        double _thickness = 1;

        public SelectionBorderPanel(Viewport viewport)
        {
            _viewport = viewport;
            _rectangle = new RectangleExtendPanel();
            this.Children.Add(_rectangle);
            this.IsLeftVisible = true;
            this.IsRightVisible = true;
            this.IsTopVisible = true;
            this.IsBottomVisible = true;
            BelnoRex spread = viewport.Spread;

            this._fillBackGroundIndicator = new Rectangle();
            // The white square is added before the indicator, so it draws beneath it and shows
            // around the indicator's inner sides.
            this._fillBackGroundIndicator.Fill = Brushes.White;
            this._fillIndicator = new Rectangle();
            this._fillIndicator.Cursor = SpreadCursors.GetCursor(SpreadCursorType.DragFill);
            this.Children.Add(this._fillBackGroundIndicator);
            this.Children.Add(this._fillIndicator);
            this._fillBackGroundIndicator.Visibility = Visibility.Hidden;
            this._fillIndicator.Visibility = Visibility.Hidden;
            this._fillIndicatorPosition = FillIndicatorPosition.BottomRight;
            // The border and the handle share one brush in the skin's default selection colour.
            this.SetSelectionStyle(spread.SpreadSkin.DefaultSelectionBorderColor);
        }

        #region Properties
        /// <summary>
        /// Read only in ArrangeOverride, so a change shows after the next arrange pass.
        /// </summary>
        internal bool IsLeftVisible { get; set; }

        internal bool IsRightVisible { get; set; }

        internal bool IsTopVisible { get; set; }

        internal bool IsBottomVisible { get; set; }

        internal bool IsFillIndicatorVisible
        {
            get { return this._isFillIndicatorVisbile; }
            set
            {
                // Hidden, unlike Collapsed, keeps both squares in layout; ArrangeOverride places
                // them only while this flag is true.
                if (this._isFillIndicatorVisbile != value)
                {
                    this._isFillIndicatorVisbile = value;
                    this._fillIndicator.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                    this._fillBackGroundIndicator.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// Read by ArrangeFillRect, so a new corner takes effect at the next arrange pass.
        /// </summary>
        internal FillIndicatorPosition FillIndicatorPosition
        {
            get
            {
                return _fillIndicatorPosition;
            }
            set
            {
                if (this._fillIndicatorPosition != value)
                {
                    this._fillIndicatorPosition = value;
                }
            }
        }

        public double Thickness
        {
            get
            {
                return this._thickness;
            }
            set
            {
                if (this._thickness != value)
                {
                    this._thickness = value;
                    _rectangle.StrokeThickness = value;
                }
            }
        }
        #endregion

        private void SetSelectionStyle(Color borderColor)
        {
            // Two device pixels expressed in device-independent units: 2 at 100% scaling, about
            // 1.33 at 150%.
            var dpiX = VisualTreeHelper.GetDpi(this._rectangle).DpiScaleX;
            _rectangle.StrokeThickness = (double)SelectionBorderThickness / dpiX;

            this._rectangle.Stroke = this._fillIndicator.Fill = new SolidColorBrush(borderColor);
        }

        protected override void OnQueryCursor(QueryCursorEventArgs e)
        {
            if (!_viewport.Spread.IsModelessSelecting)
            {
                // Outside modeless selection, the border shows DuplicateRange while Ctrl is held
                // and Move otherwise; handling the event keeps ancestors from replacing the
                // cursor.
                e.Cursor = (Keyboard.Modifiers & ModifierKeys.Control) != 0 ? SpreadCursors.GetCursor(SpreadCursorType.DuplicateRange) : SpreadCursors.GetCursor(SpreadCursorType.Move);
                e.Handled = true;
            }
        }

        /// <summary>
        /// The border gets the full available size and each handle square FILL_SIZE; the panel
        /// claims the whole available size.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            _rectangle.Measure(availableSize);
            this._fillBackGroundIndicator.Measure(new Size(FILL_SIZE, FILL_SIZE));
            this._fillIndicator.Measure(new Size(FILL_SIZE, FILL_SIZE));
            return availableSize;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Size.IsEmpty is true only for Size.Empty, not for a zero size, so a 0x0 panel is
            // still arranged.
            if (!finalSize.IsEmpty)
            {
                _rectangle.Arrange(
                           this.IsLeftVisible,
                            this.IsRightVisible,
                            this.IsTopVisible,
                            this.IsBottomVisible,
                            finalSize,
                            this.Thickness,
                            Views.Spreadsheet.SelectionLayer.ADJUST_CORD_SELECTION_BORDER);

                if (this.IsFillIndicatorVisible)
                {
                    ArrangeFillRect(finalSize);
                }
            }
            return finalSize;
        }

        /// <summary>
        /// Places the coloured square one unit past the panel edge and the white square one unit
        /// further in, leaving a white margin on its inner sides. Example for BottomRight on a
        /// 100x40 panel: indicator (96, 36, 5, 5), background (95, 35, 6, 6). Any other position
        /// value leaves both rects as Rect.Empty.
        /// </summary>
        private void ArrangeFillRect(Size finalSize)
        {
            Rect fillIndicatorRect = Rect.Empty;
            Rect fillBackGroundIndicatorRect = Rect.Empty;
            switch (this._fillIndicatorPosition)
            {
                case FillIndicatorPosition.TopRight:
                    // BORDER_OFFSET / 2 is integer division, giving 2; here the indicator is 5
                    // wide and 4 tall, and its background 5 by 5.
                    fillIndicatorRect = new Rect(finalSize.Width - FILL_SIZE + 1, BORDER_OFFSET / 2, FILL_SIZE, BORDER_OFFSET);
                    fillBackGroundIndicatorRect = new Rect(finalSize.Width - FILL_SIZE, BORDER_OFFSET / 2, FILL_SIZE, FILL_SIZE);
                    break;
                case FillIndicatorPosition.BottomLeft:
                    // Bottom-left mirrors it: the indicator is 4 wide and 5 tall, inset 2 from the
                    // left, with a 5 by 6 background.
                    fillIndicatorRect = new Rect(BORDER_OFFSET / 2, finalSize.Height - FILL_SIZE + 1, BORDER_OFFSET, FILL_SIZE);
                    fillBackGroundIndicatorRect = new Rect(BORDER_OFFSET / 2, finalSize.Height - FILL_SIZE, FILL_SIZE, FILL_SIZE + 1);
                    break;
                case FillIndicatorPosition.BottomRight:
                    fillIndicatorRect = new Rect(finalSize.Width - FILL_SIZE + 1, finalSize.Height - FILL_SIZE + 1, FILL_SIZE, FILL_SIZE);
                    fillBackGroundIndicatorRect = new Rect(finalSize.Width - FILL_SIZE, finalSize.Height - FILL_SIZE, FILL_SIZE + 1, FILL_SIZE + 1);
                    break;
            }
            this._fillIndicator.Arrange(fillIndicatorRect);
            this._fillBackGroundIndicator.Arrange(fillBackGroundIndicatorRect);
        }

        InteractionConsumer IConsumerProvider.GetConsumer(MouseButtonEventArgs e)
        {
            // During modeless selection no interaction starts and null is returned.
            if (!this._viewport.Spread.IsModelessSelecting)
            {
                Worksheet ws = this._viewport.Worksheet;
                int row;
                int column;
                ws.View.GetActiveCell(out row, out column);
                DragCellRangeAdapter adapter = null;

                SelectionLayer selectionLayer = (SelectionLayer)_viewport.SelectionLayer;
                // The handle takes the press only when it is shown and the pointer is over it;
                // otherwise the press falls through to the table and range checks.
                bool fill = this._fillIndicator.Visibility == Visibility.Visible && this._fillIndicator.IsMouseOver;

                if (fill)
                {
                    // StartingDragFill may refuse, and then no consumer is returned.
                    if (!this._viewport.Spread.StartingDragFill())
                    {
                        return null;
                    }
                    return new SelectionLayerConsumer(selectionLayer, new DragCellRangeAdapter(_viewport.Spread, DragDropMode.Range, true));
                }

                // The table lookup uses the active cell, so only a table containing that cell is
                // considered.
                Table table = ws.Tables.Find(row, column);
                if (table != null)
                {
                    TableControl tb = _viewport.TableLayer.FindTableControl(table);
                    if (tb != null)
                    {
                        Reference rgTable = table.Range;
                        Reference sel = ws.View.GetSelection(0);
                        // A table drag needs the first selection to overlap the table without
                        // equalling it, and to span either all of its rows (false) or all of its
                        // columns (true). Example: table rows 2-10, columns 1-4; selecting rows
                        // 2-10 of column 3 matches the rows and passes false.
                        if (sel.Equals(rgTable) == false && sel.IsOverlapped(rgTable.Row, rgTable.Column, rgTable.Row2, rgTable.Column2))
                        {
                            if (sel.Row == rgTable.Row && sel.Row2 == rgTable.Row2)
                            {
                                adapter = new TableDragCellRangeAdapter(_viewport.Spread, tb, false);
                            }
                            else if (sel.Column == rgTable.Column && sel.Column2 == rgTable.Column2)
                            {
                                adapter = new TableDragCellRangeAdapter(_viewport.Spread, tb, true);
                            }
                        }
                    }
                }
                // Every other case, including a table with no matching control, falls back to a
                // range adapter created with false.
                if (adapter == null)
                {
                    adapter = new DragCellRangeAdapter(_viewport.Spread, DragDropMode.Range, false);
                }
                return new SelectionLayerConsumer(selectionLayer, adapter);
            }
            return null;
        }

        /// <summary>
        /// Always true, as is IsAllowSelectionLayerHandleRightClick below.
        /// </summary>
        bool IConsumerProvider.IsConsummerAvailable(MouseButtonEventArgs e)
        {
            return true;
        }

        bool IConsumerProvider.IsAllowSelectionLayerHandleRightClick()
        {
            return true;
        }

        bool IConsumerProvider.ShouldStopEditing(BelnoRex spread, MouseButtonEventArgs e)
        {
            // True only while the spread is editing and FormulaSelectionFeauture.InputableRange is
            // false; with no edit in progress, or with InputableRange true, it returns false.
            return spread.IsEditing && !spread.FormulaSelectionFeauture.InputableRange;
        }
    }
}
