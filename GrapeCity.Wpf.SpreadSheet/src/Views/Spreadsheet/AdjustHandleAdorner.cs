/*
 * Turns dragging a shape's adjust handle into new values for that handle, and shows the handle as
 * an orange dot. On mouse down it stores the handle's position, the positions of its minimum and
 * maximum values, and its current value pair. Each mouse move turns the mouse offset into a new
 * pair, in one of two ways: for a point handle each axis is mapped straight across, and for any
 * other handle type a distance and an angle around the shape's centre are used. The new values are
 * written to the handle so the shape can redraw while dragging. On mouse up the stored values go
 * back on the handle, and the dragged pair is passed to the layer, which commits it.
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
    class AdjustHandleAdorner : BaseAdornerElement
    {
        ShapeAdjustHandle _shapeAdjustHandle;
        int _adjustHandleIndex;

        /// <summary>
        /// Value pair read from the handle at mouse down; mouse up restores these, and the angle
        /// branch adds its change to the second one.
        /// </summary>
        double _shapeAdjustHandleFirstValue;
        double _shapeAdjustHandleSecondValue;
        /// <summary>
        /// Handle location at mouse down; each move adds the total mouse offset to this, not to the
        /// previous move's result.
        /// </summary>
        double _adjustHandleX;
        double _adjustHandleY;
        /// <summary>
        /// Handle locations for the (Minimum1, Minimum2) and (Maximum1, Maximum2) value pairs,
        /// which define how handle movement maps onto the value range.
        /// </summary>
        GrapeCity.Drawing.Point _adjustHandleStartLocation;
        GrapeCity.Drawing.Point _adjustHandleEndLocation;

        internal AdjustHandleAdorner(ShapeAdorner shapeAdorner, ShapeAdjustHandle shapeAdjustHandle, int adjustHandleIndex)
            : base(shapeAdorner)
        {
            _shapeAdjustHandle = shapeAdjustHandle;
            _adjustHandleIndex = adjustHandleIndex;
            Cursor = SpreadCursors.GetCursor(SpreadCursorType.AdjustArrow);
        }

        /// <summary>
        /// A square of side 10 scaled by the zoom, centred on the handle's location; at zoom 1.5
        /// the radius is 7.5, giving a 15 by 15 box.
        /// </summary>
        protected internal override Rect Bounds
        {
            get
            {
                double zoomFactor = ShapesLayer.ZoomScaleIncludeDpi();
                double radius = zoomFactor * 5;
                Point location = new Point(this._shapeAdjustHandle.Location.X, this._shapeAdjustHandle.Location.Y);
                location.Offset(-radius, -radius);
                return new Rect(location, new Size(radius * 2, radius * 2));
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!Visible)
            {
                return;
            }
            var color = Color.FromArgb(0xff, 0x96, 0x96, 0x96);
            var fillColor = Color.FromArgb(0xff, 0xf3, 0xa2, 0x1f);

            Pen strokePen = new Pen(new SolidColorBrush(color), 2);
            Pen transparentPen = new Pen(Brushes.Transparent, 4);

            SolidColorBrush dotBrush = new SolidColorBrush(fillColor);

            double halfWidth = Bounds.Size.Width / 2;
            Point center = new Point(halfWidth, halfWidth);
            // A 4-wide transparent ring is drawn under the visible dot; WPF hit-tests a
            // Transparent brush but not a null pen, so this makes the handle a little easier to
            // grab.
            drawingContext.DrawEllipse(null, transparentPen, center, halfWidth, halfWidth);

            drawingContext.DrawEllipse(dotBrush, strokePen, center, halfWidth, halfWidth);
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            base.OnMouseDown(e);

            // These snapshots are all taken before any move, so every move works from the drag's
            // starting state.
            _adjustHandleX = _shapeAdjustHandle.Location.X;
            _adjustHandleY = _shapeAdjustHandle.Location.Y;
            _adjustHandleStartLocation = _shapeAdjustHandle.GetLocation(_shapeAdjustHandle.Minimum1, _shapeAdjustHandle.Minimum2);
            _adjustHandleEndLocation = _shapeAdjustHandle.GetLocation(_shapeAdjustHandle.Maximum1, _shapeAdjustHandle.Maximum2);
            _shapeAdjustHandle.GetValues(out _shapeAdjustHandleFirstValue, out _shapeAdjustHandleSecondValue);
            // Capturing the mouse keeps move and up events coming to this small element after the
            // pointer leaves its bounds.
            CaptureMouse();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (_isPress)
            {
                Point currPos = ShapesLayer.GetPointOnViewport(e);
                double offsetX = currPos.X - _lastMouseX;
                double offsetY = currPos.Y - _lastMouseY;

                // The shape's rectangle and centre are only needed for rotation. Both the last
                // mouse point and the current point are turned by minus the shape's rotation
                // around that centre, so the offset is measured along the unrotated shape's axes.
                WorksheetDrawing worksheetDrawing = GcShape.WorksheetDrawing ?? GcShape.Root.WorksheetDrawing;
                IShapeBase shape = _shapeAdjustHandle.Shape;
                if (shape != null)
                {
                    GrapeCity.Drawing.Rectangle rect = worksheetDrawing.GetRectangle(null, _shapeAdjustHandle.Shape);
                    GrapeCity.Drawing.Point center = new GrapeCity.Drawing.Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
                    GrapeCity.Drawing.Point lastMouse = new GrapeCity.Drawing.Point(_lastMouseX, _lastMouseY);
                    Rotate(-shape.Rotation, ref lastMouse, ref center);

                    GrapeCity.Drawing.Point ptMouse = new GrapeCity.Drawing.Point(currPos.X, currPos.Y);
                    Rotate(-shape.Rotation, ref ptMouse, ref center);

                    offsetX = ptMouse.X - lastMouse.X;
                    offsetY = ptMouse.Y - lastMouse.Y;
                }

                // Small jitter under MIN_SIZE_PROCESS is ignored until the first real move. After
                // that, OvercamePrecision is true and every move is processed.
                if (OvercamePrecision || Math.Abs(offsetX) >= MIN_SIZE_PROCESS || Math.Abs(offsetY) >= MIN_SIZE_PROCESS)
                {
                    // Starting the mouse action and saving the original values happens once per
                    // drag, on the first move past the threshold.
                    if (!OvercamePrecision)
                    {
                        ShapesLayer.BeginMouseProcessing(ProcessingMouseAction.AdjustHandles, this);
                        ShapesLayer.SaveState(GcShape, _adjustHandleIndex, _shapeAdjustHandleFirstValue, _shapeAdjustHandleSecondValue);
                    }
                    ShapesLayer.HideAdorners();
                    double newPositionX = _adjustHandleX + offsetX;
                    double newPositionY = _adjustHandleY + offsetY;

                    shape = _shapeAdjustHandle.Shape;
                    if (shape != null)
                    {
                        // On a flipped shape the handle moves against the mouse on that axis, so
                        // the offset is subtracted instead.
                        if (shape.HorizontalFlip)
                        {
                            newPositionX = _adjustHandleX - offsetX;
                        }
                        if (shape.VerticalFlip)
                        {
                            newPositionY = _adjustHandleY - offsetY;
                        }
                    }

                    OvercamePrecision = true;

                    // A point handle scales each axis on its own. For example, with start X 10,
                    // end X 110, Minimum1 0 and Maximum1 100000, a new X of 60 gives
                    // (60-10)*100000/100 = 50000. If start and end round to the same coordinate,
                    // that axis yields the minimum.
                    if (_shapeAdjustHandle.Type == ShapeAdjustHandleType.Point)
                    {
                        double currentX = Math.Round(_adjustHandleStartLocation.X, MidpointRounding.AwayFromZero);
                        double currentY = Math.Round(_adjustHandleStartLocation.Y, MidpointRounding.AwayFromZero);
                        double endX = Math.Round(_adjustHandleEndLocation.X, MidpointRounding.AwayFromZero);
                        double endY = Math.Round(_adjustHandleEndLocation.Y, MidpointRounding.AwayFromZero);

                        double x = (endX - currentX) == 0 ? 0 : (newPositionX - currentX) * (_shapeAdjustHandle.Maximum1 - _shapeAdjustHandle.Minimum1) / (endX - currentX);
                        double y = (endY - currentY) == 0 ? 0 : (newPositionY - currentY) * (_shapeAdjustHandle.Maximum2 - _shapeAdjustHandle.Minimum2) / (endY - currentY);
                        x += _shapeAdjustHandle.Minimum1;
                        y += _shapeAdjustHandle.Minimum2;
                        double maximum1 = _shapeAdjustHandle.Maximum1;
                        double minimum1 = _shapeAdjustHandle.Minimum1;
                        // Each value is clamped into its [Minimum, Maximum] range before it is
                        // written to the handle.
                        if (x < minimum1)
                        {
                            x = minimum1;
                        }
                        else if (x > maximum1)
                        {
                            x = maximum1;
                        }
                        _shapeAdjustHandle.SetFirstValue(x);
                        maximum1 = _shapeAdjustHandle.Maximum2;
                        minimum1 = _shapeAdjustHandle.Minimum2;
                        if (y < minimum1)
                        {
                            y = minimum1;
                        }
                        else if (y > maximum1)
                        {
                            y = maximum1;
                        }
                        _shapeAdjustHandle.SetSecondValue(y);
                    }
                    else
                    {
                        // For other handle types the first value is a radius range and the second
                        // is an angle range. Distances are measured from the centre of the shape's
                        // own width and height.
                        double minimum = _shapeAdjustHandle.Minimum2;
                        double maximum = _shapeAdjustHandle.Maximum2;
                        double minRadius = _shapeAdjustHandle.Minimum1;
                        double maxRadius = _shapeAdjustHandle.Maximum1;
                        GrapeCity.Drawing.Rectangle rect = worksheetDrawing.GetRectangle(null, _shapeAdjustHandle.Shape);
                        double centerX = rect.Width / 2;
                        double centerY = rect.Height / 2;
                        GrapeCity.Drawing.Point location = _adjustHandleStartLocation;
                        GrapeCity.Drawing.Point location2 = _adjustHandleEndLocation;
                        // The diameter is the gap between the minimum and maximum handle
                        // locations. For example, a diameter of 50, a start distance of 0 and a
                        // new distance of 25 on a range of 0 to 50000 give 25000.
                        double diameter = Math.Sqrt(Math.Pow((location2.X - location.X), 2) + Math.Pow((location2.Y - location.Y), 2));
                        double currentDistance = Math.Sqrt(Math.Pow(location.X - centerX, 2) + Math.Pow(location.Y - centerY, 2));
                        double minDistance = Math.Sqrt(Math.Pow(location2.X - centerX, 2) + Math.Pow(location2.Y - centerY, 2));
                        double dist = Math.Sqrt(Math.Pow(newPositionX - centerX, 2) + Math.Pow(newPositionY - centerY, 2));
                        double value = (dist - currentDistance) / diameter * (maxRadius - minRadius);
                        // When the minimum location lies farther from the centre than the maximum
                        // location, moving outward has to lower the value, so the difference is
                        // reversed.
                        if (currentDistance > minDistance)
                        {
                            value = (currentDistance - dist) / diameter * (maxRadius - minRadius);
                        }

                        if (value < minRadius)
                        {
                            value = minRadius;
                        }

                        if (value > maxRadius)
                        {
                            value = maxRadius;
                        }
                        _shapeAdjustHandle.SetFirstValue(value);

                        double x1 = newPositionX - centerX;
                        double y1 = newPositionY - centerY;
                        double x2 = _adjustHandleX - centerX;
                        double y2 = _adjustHandleY - centerY;

                        // The angle change is the angle between the start handle vector and the
                        // new vector, in degrees, added to the starting second value.
                        double angle = (Math.Atan2(x2, y2) - Math.Atan2(x1, y1)) * 180.0 / Math.PI + _shapeAdjustHandleSecondValue;
                        // Negative angles are wrapped by 360 and positive ones are reduced modulo
                        // 360. For example, -30 on a start of 10 gives -20 and then 340, before
                        // clamping.
                        if (angle < 0.0)
                        {
                            angle += 360.0;
                        }

                        if (angle > 0.0)
                        {
                            angle %= 360;
                        }

                        if (angle < minimum)
                        {
                            angle = minimum;
                        }

                        if (angle > maximum)
                        {
                            angle = maximum;
                        }
                        _shapeAdjustHandle.SetSecondValue(angle);
                    }

                    // Redraws the shape with the values just written, so the drag shows live
                    // before anything is committed.
                    VisualShape.Refresh();
                }

            }
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (_isPress)
            {
                base.OnMouseUp(e);
                double firstValue, secondValue;
                // The dragged values are read first, and the handle is reset to its mouse-down
                // values. ProcessAdjustHandle is then called with the new pair while the shape
                // still holds its original state.
                _shapeAdjustHandle.GetValues(out firstValue, out secondValue);
                _shapeAdjustHandle.SetFirstValue(_shapeAdjustHandleFirstValue);
                _shapeAdjustHandle.SetSecondValue(_shapeAdjustHandleSecondValue);
                ShapesLayer.ProcessAdjustHandle(GcShape, _adjustHandleIndex, true, firstValue, secondValue);
            }
        }
    }
}
