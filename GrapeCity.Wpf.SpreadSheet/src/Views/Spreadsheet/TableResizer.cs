/*
 * Renders a small corner handle for resizing a table and shows a diagonal resize cursor over it.
 * TableControl creates it and places it in the table's bottom-right corner. A press returns a
 * SelectionLayerConsumer on the viewport's table layer, driven by a fresh TableResizerAdapter that
 * refers back to this handle, so the adapter handles the drag. The handle ignores hit tests while
 * the spread is processing.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Adapters;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class TableResizer : Control, IConsumerProvider
    {
        internal const double BUTTON_SIZE = 4;
        private GrapeCity.Spreadsheet.Table _sourceTable;
        private Viewport _viewport;

        internal Table SourceTable => _sourceTable;

        public TableResizer(GrapeCity.Spreadsheet.Table table, Viewport viewport)
        {
            _sourceTable = table;
            _viewport = viewport;

            Cursor = Cursors.SizeNWSE;
        }

        /// <summary>
        /// A new adapter is built for each press, so no drag state carries over between presses.
        /// </summary>
        public InteractionConsumer GetConsumer(MouseButtonEventArgs e)
        {
            UILayer layer = _viewport.TableLayer;
            TableResizerAdapter selectionAdapter = new TableResizerAdapter(_viewport.Spread, this);

            return new SelectionLayerConsumer(layer, selectionAdapter);
        }

        public bool IsConsummerAvailable(MouseButtonEventArgs e)
        {
            return true;
        }

        bool IConsumerProvider.ShouldStopEditing(BelnoRex spread, MouseButtonEventArgs e)
        {
            // Always ends cell editing before a resize starts.
            return true;
        }

        bool IConsumerProvider.IsAllowSelectionLayerHandleRightClick()
        {
            return true;
        }

        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            // While the spread is processing, the handle cannot be hit, so no new resize can
            // start.
            if (_viewport.Spread.IsProcessing)
            {
                return null;
            }

            return base.HitTestCore(hitTestParameters);
        }

        /// <summary>
        /// Fills three quadrants and leaves the top-left one empty. For example, a 6 x 6 handle
        /// gets 3 x 3 squares at (3, 0), (0, 3) and (3, 3).
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            var width2 = RenderSize.Width / 2;
            var height2 = RenderSize.Height / 2;
            CombinedGeometry cg = new
                CombinedGeometry(GeometryCombineMode.Union,
                                 new RectangleGeometry(new Rect(width2, 0, width2, height2)),
                                 new RectangleGeometry(new Rect(0, height2, width2, height2)));
            cg = new CombinedGeometry(GeometryCombineMode.Union,
                                      cg,
                                      new RectangleGeometry(new Rect(width2, height2, width2, height2)));


            SolidColorBrush fillBrush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, 72, 93, 177));

            // The transparent zero-width pen means only the fill is drawn.
            GeometryDrawing geoDrawing = new GeometryDrawing(fillBrush, new Pen(Brushes.Transparent, 0d), cg);
            dc.DrawDrawing(geoDrawing);
        }
    }
}
