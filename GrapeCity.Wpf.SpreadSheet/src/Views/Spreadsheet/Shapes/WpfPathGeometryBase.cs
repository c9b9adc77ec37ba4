/*
 * Adapts IGeometry path commands, given as GrapeCity points and angle-based arcs, into protected
 * hooks that take WPF points and WPF arc parameters. It tracks the current point in _lastX/_lastY
 * and the latest MoveTo point in _firstX/_firstY, updating them around each hook call. The hooks
 * are empty here, and a subclass overrides them to build the real geometry. ArcTo derives the
 * arc's WPF end point and flags from the current point, the radii and the start and sweep angles.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using GrapeCity.Spreadsheet.Drawing;
using GrapeCity.Drawing;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    internal abstract class WpfPathGeometryBase : IGeometry
    {
        #region Member Fields
        /// <summary>
        /// The current point, at the end of the last command. LineTo, MoveTo, ArcTo and the Bezier
        /// calls update it.
        /// </summary>
        private protected double _lastX;
        private protected double _lastY;
        /// <summary>
        /// The point of the latest MoveTo; Close does not reset it.
        /// </summary>
        private protected double _firstX;
        private protected double _firstY;
        #endregion

        #region .ctor

        internal WpfPathGeometryBase()
        {
            // New geometries are stroked by default.
            this.Stroke = true; 
        }

		#endregion
		#region Properties

		public GeometryFillMode FillMode { get; set; }

		public bool Stroke { get; set; }

		#endregion

		#region IGeometry Member

		/// <summary>
		/// NaN in any argument makes the call do nothing, leaving the current point unchanged.
		/// </summary>
		public void ArcTo(double radiusX, double radiusY, double startAngle, double swingAngle)
        {
            if (double.IsNaN(radiusX) || double.IsNaN(radiusY) || double.IsNaN(startAngle) || double.IsNaN(swingAngle))
                return;

            double xDest, yDest;

            // With both radii non-positive nothing is drawn; with one non-positive radius, a
            // straight line replaces the arc.
            if (radiusY <= 0 || radiusX <= 0)
            {
                if (radiusX <= 0 && radiusY <= 0)
                    return;

                if (radiusX <= 0)
                {
                    // A vertical line of up to twice radiusY: radiusY 10, sweep 90 and start 0
                    // give +10. For positive sweeps, start angles from 90 up to 270 flip the sign;
                    // for negative sweeps, starts from 270 or below 90 flip it.
                    yDest = Math.Min(2, (Math.Abs(swingAngle) / 90)) * radiusY;
                    if (swingAngle > 0)
                    {
                        if (startAngle >= 90 && startAngle < 270)
                        {
                            yDest = -yDest;
                        }
                    }
                    else
                    {
                        if (startAngle >= 270 || (startAngle >= 0 && startAngle < 90))
                        {
                            yDest = -yDest;
                        }
                    }
                    LineTo(new GrapeCity.Drawing.Point(_lastX, _lastY + yDest));
                }
                else
                {
                    // A horizontal line clamped to ±2 radiusX that keeps the sweep's sign before
                    // the start-angle flip: radiusX 10, sweep 90 and start 0 give -10.
                    xDest = Math.Max(-2, Math.Min(2, (swingAngle / 90))) * radiusX;
                    if (swingAngle > 0)
                    {
                        if (startAngle >= 0 && startAngle < 180)
                        {
                            xDest = -xDest;
                        }
                    }
                    else
                    {
                        if (startAngle > 0 && startAngle <= 180)
                        {
                            xDest = -xDest;
                        }
                    }
                    LineTo(new GrapeCity.Drawing.Point(_lastX + xDest, _lastY));
                }

                return;
            }

            // The current point lies at startAngle on the ellipse, so the centre is the current
            // point minus that offset, and the end is the centre plus the offset at startAngle +
            // swingAngle. With radii 10, start 0 and current point (50,50), the centre is (40,50)
            // and a 90-degree sweep ends at (40,60).
            GetLocationOnEllipse(radiusX, radiusY, startAngle, out xDest, out yDest);

            var centerX = this._lastX - xDest;
            var centerY = this._lastY - yDest;

            GetLocationOnEllipse(radiusX, radiusY, startAngle + swingAngle, out xDest, out yDest);

            this._lastX = xDest + centerX;
            this._lastY = yDest + centerY;

            var temp = swingAngle;
            NormalizeAngle(ref temp);
            // Only a nonzero sweep that is a multiple of 360, such as 360 or -720, normalizes to
            // 0. It becomes a full ellipse around the centre, since its end equals its start.
            if (temp % 360 == 0 && swingAngle != 0)
            {
                this.AddEllipse(new System.Windows.Point(centerX, centerY), radiusX, radiusY);
            }
            else
            {
                // A sweep above 180 degrees in size sets the large-arc flag, and positive sweeps
                // run clockwise.
                this.AddArc(new System.Windows.Point(this._lastX, this._lastY), new System.Windows.Size(radiusX, radiusY), 0,
                    Math.Abs(swingAngle) > 180, swingAngle > 0 ? SweepDirection.Clockwise : SweepDirection.Counterclockwise);
            }
        }

        private protected virtual void AddArc(Point point, Size size, double rotationAngle, bool isLargeArc, SweepDirection sweepDirection)
        {

        }

        private protected virtual void AddEllipse(Point center, double radiusX, double radiusY)
        {

        }

        private void NormalizeAngle(ref double angle)
        {
            // Maps any angle into [0, 360): -90 becomes 270 and 450 becomes 90.
            angle = ((angle % 360d) + 360d) % 360d;
        }

        /// <summary>
        /// Finds the point where the ray at this angle from the centre meets the ellipse, which is
        /// not the same as the parametric angle. Radii 20 and 10 at 45 degrees give about (8.944,
        /// 8.944). x is negated between 90 and 270 degrees and y above 180; the Abs guards against
        /// rounding past 1.
        /// </summary>
        private void GetLocationOnEllipse(double radiusX, double radiusY, double angle, out double x, out double y)
        {
            NormalizeAngle(ref angle);

            double angleInRad = angle * Math.PI / 180;
            double tanTheta = Math.Tan(angleInRad);

            x = (radiusX * radiusY) / Math.Sqrt(radiusY * radiusY + radiusX * radiusX * tanTheta * tanTheta);
            if (angleInRad > Math.PI / 2 && angleInRad < Math.PI * 3 / 2) x = -x;
            y = x / radiusX;
            y = Math.Sqrt(Math.Abs(1 - y * y)) * radiusY;
            if (angleInRad < 0 || angleInRad > Math.PI)
                y = -y;
        }

        /// <summary>
        /// The base Close does nothing and leaves the current point as it is.
        /// </summary>
        public virtual void Close()
        {
        }

        private protected virtual void AddCubicBezier(Point point1, Point point2, Point point3)
        {

        }

        void IGeometry.CubicBezierTo(GrapeCity.Drawing.Point control1, GrapeCity.Drawing.Point control2, GrapeCity.Drawing.Point end)
        {
            this.AddCubicBezier(new System.Windows.Point(control1.X, control1.Y)
                                , new System.Windows.Point(control2.X, control2.Y)
                                , new System.Windows.Point(end.X, end.Y));
            // Each command moves the current point to its end point after calling its hook.
            this._lastX = end.X;
            this._lastY = end.Y;
        }

        private protected virtual void LineTo(Point point)
        {

        }

        public void LineTo(GrapeCity.Drawing.Point point)
        {
            this.LineTo(new System.Windows.Point(point.X, point.Y));
            this._lastX = point.X;
            this._lastY = point.Y;
        }

        private protected virtual void MoveTo(Point point)
        {

        }

        void IGeometry.MoveTo(GrapeCity.Drawing.Point point)
        {
            this.MoveTo(new System.Windows.Point(point.X, point.Y));
            // MoveTo resets both the subpath start and the current point.
            this._firstX = this._lastX = point.X;
            this._firstY = this._lastY = point.Y;
        }

        private protected virtual void AddQuadraticBezier(Point point1, Point point2)
        {

        }

        void IGeometry.QuadraticBezierTo(GrapeCity.Drawing.Point control, GrapeCity.Drawing.Point end)
        {
            this.AddQuadraticBezier(new System.Windows.Point(control.X, control.Y), new System.Windows.Point(end.X, end.Y));
            this._lastX = end.X;
            this._lastY = end.Y;
        }

        #endregion

    }
}
