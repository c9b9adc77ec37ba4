/*
 * Draws a rectangular outline whose four sides can be shown or hidden one by one, by stacking two
 * full-size Rectangle children and clipping each of them to strips along the chosen edges. The
 * first child carries the visible stroke. The second has a Transparent stroke, which paints
 * nothing but still takes part in WPF hit testing, and it is inset by a DPI-scaled border
 * adjustment. StrokeThickness goes to both children, Stroke only to the first. Layout is driven
 * from outside: MeasureOverride claims the whole available size, and the owner must call the
 * custom Arrange overload with the side flags and strip thickness to place and clip the children.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    internal class RectangleExtendPanel: Panel
    {
        /// <summary>
        /// Child that shows the outline; it is added first, so it sits beneath the transparent
        /// child in z-order.
        /// </summary>
        Rectangle _rectangle;
        /// <summary>
        /// Added after _rectangle, so it is on top; it shares the stroke thickness but keeps its
        /// Transparent stroke.
        /// </summary>
        Rectangle _rectangleTransparent;

        internal RectangleExtendPanel()
        {
            _rectangle = new Rectangle();
            _rectangleTransparent = new Rectangle();
            _rectangleTransparent.Stroke = Brushes.Transparent;
            this.Children.Add(_rectangle);
            this.Children.Add(_rectangleTransparent);
        }

        /// <summary>
        /// Write-only; both children always receive the same value.
        /// </summary>
        internal double StrokeThickness
        {
            set
            {
                _rectangle.StrokeThickness = value;
                _rectangleTransparent.StrokeThickness = value;
            }
        }

        /// <summary>
        /// Write-only; only the visible child changes, and the transparent one keeps its
        /// Transparent brush.
        /// </summary>
        internal Brush Stroke
        {
            set
            {
                _rectangle.Stroke = value;
            }
        }

        /// <summary>
        /// Each child is offered the full available size, and the panel asks for all of it; the
        /// real placement comes later from Arrange.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            _rectangle.Measure(availableSize);
            _rectangleTransparent.Measure(availableSize);
            return availableSize;
        }

        /// <summary>
        /// Positions and clips both children for a panel of finalSize. This is a separate overload,
        /// not ArrangeOverride, so the owner has to call it from its own arrange pass. Each visible
        /// side becomes a strip thickness wide. Example: finalSize 100x20, thickness 2, all sides
        /// on: left (0,0,2,20), right (98,0,2,20), top (0,0,100,2), bottom (0,18,100,2).
        /// </summary>
        internal void Arrange(bool isLeftVisible, bool isRightVisible, bool isTopVisible, bool isBottomVisible, Size finalSize, double thickness, double extendSize)
        {
            double dpiX = VisualTreeHelper.GetDpi(this).DpiScaleX;
            Rect rectangleLeft = Rect.Empty;
            Rect rectangleRight = Rect.Empty;
            Rect rectangleTop = Rect.Empty;
            Rect rectangleBottom = Rect.Empty;

            Rect rectangleLeftTransparent = Rect.Empty;
            Rect rectangleRightTransparent = Rect.Empty;
            Rect rectangleTopTransparent = Rect.Empty;
            Rect rectangleBottomTransparent = Rect.Empty;

            // The shared constant is divided by DpiScaleX, so at 150% scaling (1.5) the adjustment
            // shrinks to two thirds of the constant's value.
            double adjustBorder = Views.Spreadsheet.SelectionLayer.ADJUST_CORD_SELECTION_BORDER / dpiX;

            if (isLeftVisible)
            {
                rectangleLeft = new Rect(0, 0, thickness, finalSize.Height);
                // The transparent strips are cut short by adjustBorder, and the right and bottom
                // ones are also moved in by it, because the transparent child is arranged
                // adjustBorder smaller; each clip is in its own child's coordinate space.
                rectangleLeftTransparent = new Rect(0, 0, thickness, finalSize.Height - adjustBorder);
            }

            if (isRightVisible)
            {
                rectangleRight = new Rect(finalSize.Width - thickness, 0, thickness, finalSize.Height);
                rectangleRightTransparent = new Rect(finalSize.Width - thickness - adjustBorder, 0, thickness, finalSize.Height - adjustBorder);
            }

            if (isTopVisible)
            {
                rectangleTop = new Rect(0, 0, finalSize.Width, thickness);
                rectangleTopTransparent = new Rect(0, 0, finalSize.Width - adjustBorder, thickness);
            }

            if (isBottomVisible)
            {
                rectangleBottom = new Rect(0, finalSize.Height - thickness, finalSize.Width, thickness);
                rectangleBottomTransparent = new Rect(0, finalSize.Height - thickness - adjustBorder, finalSize.Width - adjustBorder, thickness);
            }

            // Nonzero fill takes the union of the strips, so the corner squares where two strips
            // overlap stay filled; EvenOdd would cut them out.
            GeometryGroup geometryGroup = new GeometryGroup();
            geometryGroup.FillRule = System.Windows.Media.FillRule.Nonzero;
            GeometryGroup geometryGroupTransparent = new GeometryGroup();
            geometryGroupTransparent.FillRule = System.Windows.Media.FillRule.Nonzero;

            if (isLeftVisible)
            {
                RectangleGeometry l = new RectangleGeometry();
                l.Rect = rectangleLeft;
                geometryGroup.Children.Add(l);

                RectangleGeometry lt = new RectangleGeometry();
                lt.Rect = rectangleLeftTransparent;
                geometryGroupTransparent.Children.Add(lt);
            }

            if (isRightVisible)
            {
                RectangleGeometry r = new RectangleGeometry();
                r.Rect = rectangleRight;
                geometryGroup.Children.Add(r);

                RectangleGeometry rt = new RectangleGeometry();
                rt.Rect = rectangleRightTransparent;
                geometryGroupTransparent.Children.Add(rt);
            }

            if (isTopVisible)
            {
                RectangleGeometry t = new RectangleGeometry();
                t.Rect = rectangleTop;
                geometryGroup.Children.Add(t);

                RectangleGeometry tt = new RectangleGeometry();
                tt.Rect = rectangleTopTransparent;
                geometryGroupTransparent.Children.Add(tt);
            }
            if (isBottomVisible)
            {
                RectangleGeometry b = new RectangleGeometry();
                b.Rect = rectangleBottom;
                geometryGroup.Children.Add(b);

                RectangleGeometry bt = new RectangleGeometry();
                bt.Rect = rectangleBottomTransparent;
                geometryGroupTransparent.Children.Add(bt);
            }

            // The clip keeps only the visible sides; with every flag false the group is empty and
            // the rectangle shows nothing.
            this._rectangle.Clip = geometryGroup;
            this._rectangle.Arrange(new Rect(new Point(0, 0), finalSize));

            this._rectangleTransparent.Clip = geometryGroupTransparent;
            // Offset by half the adjustment and shrunk by all of it, the transparent child sits
            // centred inside the visible one, adjustBorder/2 in from each edge.
            this._rectangleTransparent.Arrange(new Rect(new Point(adjustBorder / 2, adjustBorder / 2), new Size(finalSize.Width - adjustBorder, finalSize.Height - adjustBorder)));
        }
    }
}
