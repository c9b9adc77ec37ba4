/*
 * Renders a half-dial for choosing an angle between -90 and 90 degrees, and lets the user set it
 * by dragging with the left button. Angle is a nullable two-way dependency property, and any
 * change repaints. OnRender converts it to a painting angle measured clockwise from straight up,
 * where Angle 90 is the top, 0 the right and -90 the bottom. It draws marker squares every 15
 * degrees around a centre on the left edge, highlights the matching one, and draws rotated text
 * with a pointer line. The mouse handlers capture the pointer, turn its position into an angle
 * through GetAngle, snap it near the rim and write it back to Angle.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    internal sealed class Rotary : UIElement
    {
        /// <summary>
        /// Inset on every side of the dial area; the centre sits PADDING in from the left edge.
        /// </summary>
        private const int PADDING = 8;
        /// <summary>
        /// Side lengths of the markers at multiples of 45 degrees and of the markers in between.
        /// </summary>
        private const double BIG_SQUARE = 5.0;
        private const double SMALL_SQUARE = 2.0;
        /// <summary>
        /// Radius, X and Y are recomputed in each OnRender and read by the mouse handlers, so hits
        /// are measured against the last painted layout.
        /// </summary>
        private double Radius { get; set; }
        private double X { get; set; }
        private double Y { get; set; }

        private static readonly DependencyProperty AngleProperty;

        static Rotary()
        {
            // A default of null means no angle: no marker turns red and no text or line is drawn.
            // AffectsRender together with the callback repaints on every change.
            Rotary.AngleProperty = DependencyProperty.Register("Angle", typeof(Double?), typeof(Rotary), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnAnglePropertyChanged));
        }
        public Rotary()
        {
            // Aliased edges keep the tiny squares sharp instead of blurred by anti-aliasing.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }
        private static void OnAnglePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var rotary = (Rotary)d;
            rotary.InvalidateVisual();
        }

        /// <summary>
        /// Every point tested against this element counts as a hit, so presses between or around
        /// the drawn marks still reach the mouse handlers.
        /// </summary>
        protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
        {
            return new PointHitTestResult(this, hitTestParameters.HitPoint);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Size renderSize = this.RenderSize;
            var innerWidth = renderSize.Width - 2 * PADDING;
            var innerHeight = renderSize.Height - 2 * PADDING;
            // The dial is a half circle opening to the right of a centre on the left edge, so its
            // radius is bounded by the inner width and by half the inner height. Example: a 100x80
            // element gives inner 84x64 and Radius min(84, 32) = 32.
            Radius = Math.Min(innerWidth, innerHeight / 2);
            X = PADDING;
            Y = renderSize.Height / 2;
            var drawingBrush = IsEnabled ? Brushes.Black : Brushes.Gray;
            // NaN when Angle is null; NaN never equals a marker angle, so nothing is highlighted.
            var realAngle = PaintingAngle;

            double angle = 0;
            // Five large squares at 0, 45, 90, 135 and 180 degrees, each turned 45 degrees about
            // its own centre so it shows as a diamond; the selected one is filled red and outlined
            // with the normal brush.
            for (int i = 0; i < 5; i++)
            {
                var rotatePoint = ComputeCartesianCoordinate(angle, Radius);
                var x = X + rotatePoint.X;
                var y = Y + rotatePoint.Y;
                drawingContext.PushTransform(new RotateTransform(45, x, y));
                drawingContext.DrawRectangle(
                            angle == realAngle ? Brushes.Red : drawingBrush,
                            angle == realAngle ? new Pen(drawingBrush, 1) : null,
                            new Rect(x - BIG_SQUARE / 2, y - BIG_SQUARE / 2, BIG_SQUARE, BIG_SQUARE));
                drawingContext.Pop();
                angle += 45;
            }
            // Eight small squares at 15 and 30 past each 45-degree step: 15, 30, 60, 75, 105, 120,
            // 150, 165. Exact equality works here because ProcessMouseEvent rounds the angle to a
            // whole number.
            for (int i = 0; i < 4; i++)
            {
                angle = i * 45 + 15;
                var rotatePoint = ComputeCartesianCoordinate(angle, Radius);
                var x = X + rotatePoint.X;
                var y = Y + rotatePoint.Y;
                drawingContext.DrawRectangle(
                            angle == realAngle ? Brushes.Red : drawingBrush,
                            null,
                            new Rect(x - SMALL_SQUARE / 2, y - SMALL_SQUARE / 2, SMALL_SQUARE, SMALL_SQUARE));
                angle += 15;
                rotatePoint = ComputeCartesianCoordinate(angle, Radius);
                x = X + rotatePoint.X;
                y = Y + rotatePoint.Y;
                drawingContext.DrawRectangle(
                            angle == realAngle ? Brushes.Red : drawingBrush,
                            null,
                            new Rect(x - SMALL_SQUARE / 2, y - SMALL_SQUARE / 2, SMALL_SQUARE, SMALL_SQUARE));
            }

            if (!double.IsNaN(realAngle))
            {
                // A positive RotateTransform turns clockwise, so negating Angle turns the text
                // counter-clockwise; Angle 45 lays it along painting angle 45, the upper-right
                // marker.
                angle = -Angle.Value;
                var formattedText = new FormattedText(UI.ResourceManagers.AlignmentView.GetString("Alignment.TextRotationControl.OrientationText"),
                                        System.Globalization.CultureInfo.CurrentCulture,
                                        FlowDirection.LeftToRight,
                                        new Typeface(SystemFonts.MessageFontFamily, SystemFonts.MessageFontStyle, SystemFonts.MessageFontWeight, FontStretches.Normal),
                                        SystemFonts.MessageFontSize,
                                        drawingBrush,
                                        1);
                var tHeight = formattedText.Height;

                drawingContext.PushTransform(new RotateTransform(angle, X, Y));
                // The text starts at the centre and is centred vertically on the horizontal
                // through it, before the rotation applies.
                drawingContext.DrawText(formattedText, new Point(X, Y - tHeight / 2));
                drawingContext.Pop();

                // The pointer line runs the same way, from just past the end of the text (its
                // width plus a sixth of its height) to 7.5 units inside the radius, stopping short
                // of the markers.
                var lineStart =ComputeCartesianCoordinate(realAngle, formattedText.Width + tHeight / 6);
                lineStart.Offset(X, Y);
                var lineEnd = ComputeCartesianCoordinate(realAngle, Radius - 7.5);
                lineEnd.Offset(X, Y);
                drawingContext.DrawLine(new Pen(drawingBrush, 1), new Point(lineStart.X, lineStart.Y), new Point(lineEnd.X, lineEnd.Y));
            }
        }

        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Capture keeps OnMouseMove firing when the pointer leaves the element during a
                // drag.
                this.CaptureMouse();
            }
            this.ProcessMouseEvent(e);
        }

        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left &&
                this.IsMouseCaptured)
            {
                this.ReleaseMouseCapture();
            }
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            this.ProcessMouseEvent(e);
        }


        private void ProcessMouseEvent(MouseEventArgs e)
        {
            // Only left-button drags change the angle; moves with no button held are ignored.
            if (e.LeftButton != MouseButtonState.Pressed)
                return;

            Point posInControl = e.GetPosition(this);
            

            var angle = GetAngle(posInControl);

            var distanceFromCenter = posInControl.X - X;
            distanceFromCenter *= distanceFromCenter;

            double distanceSquared = posInControl.Y - Y;
            distanceSquared *= distanceSquared;

            distanceSquared += distanceFromCenter;

            double distance;

            // Snapping applies only beyond one unit from the centre and at least Radius - 7.5 out,
            // near the marker ring. There an angle within 4 degrees of a multiple of 15 is pulled
            // onto it. Example: 48.2 / 15 = 3.21, which rounds to 3, giving 45; 48.2 lies within
            // 41..49, so it becomes 45. 49.6 stays and rounds to 50.
            if (distanceSquared > 1)
            {
                distance = Math.Sqrt(distanceSquared);

                if (distance >= Radius - 7.5)
                {
                    var nearAngle = (int)Math.Round(angle / 15, MidpointRounding.AwayFromZero) * 15;

                    if (nearAngle - 4 <= angle && angle <= nearAngle + 4)
                        angle = nearAngle;
                }
            }
            angle = Math.Round(angle, MidpointRounding.AwayFromZero);
            // Converts the painting angle back to Angle, and the setter clamps it. Example:
            // painting 30 gives Angle 60, while a point up and to the left of the centre (painting
            // -45) gives 135, clamped to 90.
            Angle = 90 - angle;

            e.Handled = true;
        }

        /// <summary>
        /// Returns the painting angle of a point relative to the centre, in the same convention as
        /// ComputeCartesianCoordinate. Examples with offsets (x, y): (1, -1) gives 45, (1, 1) gives
        /// -45 + 180 = 135, and (-1, 1) gives 225.
        /// </summary>
        private double GetAngle(Point pointInControl)
        {
            var x = pointInControl.X - X;
            var y = pointInControl.Y - Y;

            // This is measured from straight up, clockwise; atan alone covers only half a turn, so
            // points below the centre (y > 0) add 180. With y = 0 and x off centre, the angle is
            // taken directly from the side x lies on.
            var value = -(360 * Math.Atan(x / y)) / (2 * Math.PI);
            if (y == 0 && x != 0)
            {
                value = x > 0 ? 90 : 270;
            }

            if (y > 0)
            {
                value += 180;
            }
            return value;
        }

        /// <summary>
        /// Degrees counter-clockwise from the rightward horizontal, or null for no angle. The
        /// -90..90 clamp lives only in this CLR setter, so a value written straight to
        /// AngleProperty, as a binding does, is stored unclamped.
        /// </summary>
        [System.ComponentModel.Bindable(true)]
        public double? Angle
        {
            get
            {
                return (double?)GetValue(AngleProperty);
            }
            set
            {
                if (value != null)
                {
                    SetValue(AngleProperty, Math.Max(-90, Math.Min(90, value.Value)));
                }
                else
                {
                    SetValue(AngleProperty, value);
                }
            }
        }

        private double PaintingAngle
        {
            get
            {
                // Maps Angle to the drawing convention: 90 becomes 0, 0 becomes 90 and -90 becomes
                // 180.
                return Angle == null ? double.NaN : 90 - Angle.Value;
            }
        }

        private Point ComputeCartesianCoordinate(double angle, double radius)
        {
            // Subtracting 90 puts 0 at straight up, and with screen y growing downward, positive
            // angles turn clockwise. Example: angle 90 and radius 10 give (10, 0), and angle 180
            // gives about (0, 10), below the centre.
            var calculateAngle = (Math.PI / 180) * (angle - 90);

            var cosin = radius * Math.Cos(calculateAngle);
            var sine = radius * Math.Sin(calculateAngle);

            return new Point(cosin, sine);
        }
        /// <summary>
        /// Rotates point about originPoint with the standard 2D rotation and truncates both
        /// coordinates toward zero through the int cast; rotating (10, 0) by 90 about (0, 0) gives
        /// (0, 10).
        /// </summary>
        private Point RotatePoint(Point point, double angleInDegrees, Point originPoint)
        {
            var angleInRadians = angleInDegrees * (Math.PI / 180);
            var cosTheta = Math.Cos(angleInRadians);
            var sinTheta = Math.Sin(angleInRadians);
            return new Point
            {
                X =
                    (int)
                    (cosTheta * (point.X - originPoint.X) -
                     sinTheta * (point.Y - originPoint.Y) + originPoint.X),
                Y =
                    (int)
                    (sinTheta * (point.X - originPoint.X) +
                     cosTheta * (point.Y - originPoint.Y) + originPoint.Y)
            };
        }

    }
}
