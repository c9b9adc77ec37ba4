/*
 * Draws a curved-arrow rotation handle beside a selected shape and turns drags on it into
 * rotation. The arrow shape from GetRotateHandlerGeometry serves both to size the element in
 * Bounds and to draw it in OnRender. On mouse down, child shape adorners are hidden and, for a
 * group, the group is selected. Each mouse move sends the angle between the last and current
 * pointer positions, measured around the shape's centre, to ShapesLayer.ProcessRotate. Mouse up
 * finishes the rotation through CompleteRotating and restores the cursor.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.Drawing;
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using Color = System.Windows.Media.Color;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    class RotateHandlerAdorner : BaseAdornerElement
    {
        private const float ARROW_SIZE = 4.5f;
        private const float ARROW_HEIGHT = 5.5f;
        private const float INNER_RADIUS = 5.5f;
        /// <summary>
        /// Radii of the arrow's inner and outer arcs. OUTER_RADIUS also shifts the handle right of
        /// the shape's top centre in Bounds.
        /// </summary>
        internal const float OUTER_RADIUS = 9f;

        double _lastAngle;

        /// <summary>
        /// The bounds come from the arrow geometry's render bounds with a 2-wide pen, placed a
        /// distance of OUTER_RADIUS right of the box's horizontal centre and DISTANCE_FROM_RECT
        /// above its top.
        /// </summary>
        protected internal override Rect Bounds
        {
            get
            {
                Rect bounds = new Rect(new Point(), base.Bounds.Size);
                // For a group, the box is inflated by 8 on each side before the arrow is placed,
                // so the handle sits farther up and out.
                if (VisualShape.IsGroup())
                    bounds.Inflate(8, 8);
                Geometry rotateHandlerGeometry = GetRotateHandlerGeometry(Rect.Empty);
                var color = Color.FromArgb(0xff, 0x96, 0x96, 0x96);
                Color fillColor = Colors.White;
                SolidColorBrush dotBrush = new SolidColorBrush(fillColor);
                Pen strokePen = new Pen(new SolidColorBrush(color), 2);
                Rect rotateHandlerGeometryBounds = rotateHandlerGeometry.GetRenderBounds(strokePen);
                rotateHandlerGeometryBounds.Offset(bounds.Width / 2 + OUTER_RADIUS + bounds.X, -DISTANCE_FROM_RECT + bounds.Y);
                return rotateHandlerGeometryBounds;
            }
        }

        public RotateHandlerAdorner(ShapeAdorner shapeAdorner)
            : base(shapeAdorner)
        {
            Cursor = SpreadCursors.GetCursor(SpreadCursorType.Rotate);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!Visible) return;
            if (!GcShape.ShowRotation) return;

            var color = Color.FromArgb(0xff, 0x96, 0x96, 0x96);
            Color fillColor = Colors.White;
            SolidColorBrush dotBrush = new SolidColorBrush(fillColor);

            Pen strokePen = new Pen(new SolidColorBrush(color), 2);
            Pen transparentPen = new Pen(Brushes.Transparent, 8);

            Geometry geometry = GetRotateHandlerGeometry(Rect.Empty);
            // Flipping on exactly one axis mirrors the arrow horizontally. Flipping on both axes
            // cancels out and leaves it as is.
            if (GcShape.HorizontalFlip ^ GcShape.VerticalFlip)
            {
                geometry.Transform = new ScaleTransform(-1, 1);
            }

            // An 8-wide transparent stroke goes under the visible arrow; WPF hit-tests a
            // Transparent brush, so the grab area is larger than the drawn outline.
            drawingContext.DrawGeometry(null, transparentPen, geometry);
            drawingContext.DrawGeometry(dotBrush, strokePen, geometry);
        }

        private Geometry GetRotateHandlerGeometry(Rect rect)
        {
            if (GcShape != null)
            {
                if (GcShape.ShowRotation)
                {
                    // One closed figure starts on the inner arc at angle 0 and sweeps
                    // counterclockwise to 70 degrees. It steps out to the outer radius at 60
                    // degrees and sweeps clockwise back to angle 0.
                    PathGeometry pg = new PathGeometry();
                    PathFigure figure = new PathFigure();
                    figure.StartPoint = new Point(INNER_RADIUS, 0);
                    ArcSegment arkInner = new ArcSegment(GetEndPoint(INNER_RADIUS, false), new Size(INNER_RADIUS, INNER_RADIUS), 0, true,
                                           SweepDirection.Counterclockwise, true);
                    figure.Segments.Add(arkInner);
                    LineSegment line1 = new LineSegment(GetEndPoint(OUTER_RADIUS, true), true);
                    figure.Segments.Add(line1);
                    ArcSegment arkOuter = new ArcSegment(new Point(OUTER_RADIUS, 0), new Size(OUTER_RADIUS, OUTER_RADIUS), 0, true,
                                           SweepDirection.Clockwise, true);
                    figure.Segments.Add(arkOuter);
                    // A triangular arrowhead at angle 0 closes the figure. It runs from
                    // OUTER_RADIUS + ARROW_SIZE out to (OUTER_RADIUS + INNER_RADIUS) / 2 at height
                    // INNER_RADIUS, then back to INNER_RADIUS - ARROW_SIZE.
                    LineSegment line2 = new LineSegment(new Point(OUTER_RADIUS + ARROW_SIZE, 0), true);
                    figure.Segments.Add(line2);
                    LineSegment line3 = new LineSegment(new Point((OUTER_RADIUS + INNER_RADIUS) / 2, INNER_RADIUS), true);
                    figure.Segments.Add(line3);
                    LineSegment line4 = new LineSegment(new Point(INNER_RADIUS - ARROW_SIZE, 0), true);
                    figure.Segments.Add(line4);
                    figure.IsClosed = true;
                    pg.Figures.Add(figure);
                    return pg;
                }
            }
            return Geometry.Empty;
        }

        /// <summary>
        /// Gives a point on a circle of the given radius, at 60 degrees for the outer arc and 70
        /// for the inner one. For example, outer radius 9 gives about (4.5, 7.79) and inner radius
        /// 5.5 gives about (1.88, 5.17).
        /// </summary>
        private Point GetEndPoint(double radius, bool outer)
        {
            double degree = (outer ? 60 : 70) * Math.PI / 180;
            double x = Math.Cos(degree) * radius;
            double y = Math.Sin(degree) * radius;
            return new Point(x, y);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_isPress)
            {
                Point current = ShapesLayer.GetPointOnViewport(e);
                // A drag starts only once the pointer moves more than MIN_SIZE_PROCESS from the
                // pressed point. After that, every move rotates.
                if ((Math.Abs(current.X - _lastMouseX) > MIN_SIZE_PROCESS) || (Math.Abs(current.Y - _lastMouseY) > MIN_SIZE_PROCESS) || OvercamePrecision)
                {
                    e.Handled = true;
                    // The mouse action begins and the shape's state is saved once, on the first
                    // qualifying move.
                    if (!OvercamePrecision)
                    {
                        ShapesLayer.BeginMouseProcessing(ProcessingMouseAction.Rotate, this);
                        ShapesLayer.SaveState(GcShape);
                    }
                    ShapesLayer.HideAdorners();
                    Rect shapeRect = ShapesLayer.GetShapeRect(GcShape);
                    double centerX = shapeRect.X + shapeRect.Width / 2 - ShapesLayer.Viewport.OffsetX;
                    double centerY = shapeRect.Y + shapeRect.Height / 2 - ShapesLayer.Viewport.OffsetY;
                    double zoomFactor = ShapesLayer.ZoomScaleIncludeDpi();
                    // Pointer positions are scaled by the zoom and measured from the shape's
                    // centre, after the centre has been shifted by the viewport offset.
                    double x1 = (current.X * zoomFactor) - centerX;
                    double y1 = (current.Y * zoomFactor) - centerY;
                    double x2 = (_lastMouseX * zoomFactor) - centerX;
                    double y2 = (_lastMouseY * zoomFactor) - centerY;
                    // Signed angle from the last mouse vector to the current one, in degrees. For
                    // example, a last point of (10,0) and a current point of (0,10) around the
                    // centre give 90.
                    double angle = (Math.Atan2(y1, x1) - Math.Atan2(y2, x2)) * 180.0 / Math.PI;

                    ShapesLayer.ProcessRotate(VisualShape, angle);

                    OvercamePrecision = true;
                    Cursor = SpreadCursors.GetCursor(SpreadCursorType.Rotating);
                }
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);
            _lastAngle = GcShape.Rotation;
            e.Handled = true;

            // For a group, everything is deselected and the group itself is then selected, so the
            // rotation applies to the group as a whole.
            if (VisualShape.IsGroup())
            {
                GroupShape gcGroupShape = VisualShape.Shape as GroupShape;
                gcGroupShape.WorksheetDrawing.Deselect(null, false, false);
                gcGroupShape.WorksheetDrawing.Select(gcGroupShape);
            }

            // Nested shape adorners are hidden and boundary adorners are asked to redraw before
            // the rotation starts.
            int count = _shapeAdorner.Children.Count;
            for (int i = 0; i < count; i++)
            {
                UIElement el = _shapeAdorner.Children[i];
                if (el is ShapeAdorner)
                {
                    (el as ShapeAdorner).Hide();
                }
                else if (el is BoundaryAdorner)
                {
                    el.InvalidateVisual();
                }
            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (_isPress)
            {
                base.OnMouseUp(e);
                // Finishes the rotation and the layer's mouse processing, then releases capture
                // and restores the resting rotate cursor.
                ShapesLayer.CompleteRotating(VisualShape);
                ShapesLayer.ProcessingMouseUp(e);
                ReleaseMouseCapture();
                Cursor = SpreadCursors.GetCursor(SpreadCursorType.Rotate);
            }
        }
    }
}
