/*
 * Turns path-building calls into a WPF PathGeometry, then draws extra shapes from it. The
 * inherited IGeometry calls arrive through the overridden hooks. MoveTo opens a new PathFigure,
 * and later line, arc and Bezier calls append segments to it. Close marks that figure closed, and
 * a full ellipse is added as its own geometry. The finished geometry is then read back to draw
 * arrowheads at the ends of open figures, to widen render bounds for them, to split a compound pen
 * into one offset PathGeometry per band, and to paint outer shadows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using GrapeCity.Drawing;
using GrapeCity.Spreadsheet.Drawing;
using Point = System.Windows.Point;
using Size = System.Windows.Size;
using Rect = System.Windows.Rect;
using SolidColorBrush = System.Windows.Media.SolidColorBrush;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
	internal sealed class WpfPathGeometry : WpfPathGeometryBase, IWpfGeometry
	{
		#region Member Fields

		/// <summary>
		/// Collects every figure and ellipse. GetGeometry returns it, and the cap, bounds and
		/// compound-line methods read it.
		/// </summary>
		private PathGeometry _wpfGeometry;
		/// <summary>
		/// The figure most recently opened by MoveTo, which stays the append target until the next
		/// MoveTo. It is null before the first MoveTo, so every segment hook needs a MoveTo first.
		/// </summary>
		private PathFigure _figure;

		/// <summary>
		/// Each array holds [start, end] pairs given as fractions of the pen width across the
		/// stroke, one pair per band. The double layout has two bands a third wide at the edges,
		/// with a third-wide gap between them.
		/// </summary>
		private static readonly float[] COMPOUND_DOUBLE = { 0f, 0.3333f, 0.6667f, 1f };
		private static readonly float[] COMPOUND_THIN_THICK = { 0f, .25f, .5f, 1f };
		private static readonly float[] COMPOUND_THICK_THIN = { 0f, .50f, .75f, 1f };
		/// <summary>
		/// Three bands: the two outer sixths and the middle third.
		/// </summary>
		private static readonly float[] COMPOUND_THIN_THICK_THIN = { 0f, 0.1666f, 0.3333f, 0.6667f, 0.8333f, 1f };

		#endregion

		#region .ctor

		internal WpfPathGeometry()
		{
			_wpfGeometry = new PathGeometry();
		}

		#endregion



		/// <summary>
		/// gcPen must be non-null here, because the cap lookup reads its arrowhead settings.
		/// </summary>
		internal Rect GetRenderBounds(GrapeCity.Drawing.Pen gcPen, System.Windows.Media.Pen pen)
		{
			return GetRenderBounds(this._wpfGeometry, gcPen, pen);
		}

		/// <summary>
		/// Starts from WPF's stroked bounds of the path, then adds the stroked bounds of each
		/// figure's head and tail arrowheads, so caps that stick out past a line end are included.
		/// </summary>
		internal Rect GetRenderBounds(PathGeometry pathGeometry, GrapeCity.Drawing.Pen gcPen, System.Windows.Media.Pen pen)
		{
			var res = pathGeometry.GetRenderBounds(pen);
			foreach (var figure in pathGeometry.Figures)
			{
				var capGeom = GetLineCapGeometry(figure, gcPen, pen);
				if (capGeom != null)
				{
					for (int i = 0; i < capGeom.Length; i++)
					{
						Rect capArea = capGeom[i].GetRenderBounds(pen);
						res.Union(capArea);
					}
				}

			}
			return res;
		}

		/// <summary>
		/// Returns the caps of an open figure that has at least one segment, head first and then
		/// tail, or null when neither end has an arrowhead. Angles come from segment end points,
		/// not curve tangents. With start (0,0) and first segment end (10,0), atan2 gives 0, so the
		/// head angle is 180 degrees, pointing back away from the line.
		/// </summary>
		private Geometry[] GetLineCapGeometry(PathFigure figure, GrapeCity.Drawing.Pen gcPen, System.Windows.Media.Pen pen)
		{
			int segementCount = figure.Segments.Count;
			if (segementCount == 0 || figure.IsClosed)
				return null;
			List<Geometry> list = new List<Geometry>(0);
			var capStyle = gcPen.LineEndHead.Type;
			if (capStyle != ArrowheadStyle.NoAnchor)
			{
				var lineCap = new LineCap() { LineCapSize = new ArrowHeadSize(gcPen.LineEndHead.Width, gcPen.LineEndHead.Length), LineCapType = capStyle };
				Point startPoint = figure.StartPoint;
				Point segEndPoint = GetSegmentEndPoint(figure.Segments[0]);
				double deltaX = segEndPoint.X - startPoint.X;
				double deltaY = segEndPoint.Y - startPoint.Y;
				var angle = Math.Atan2(deltaY, deltaX) * 180 / Math.PI + 180;
				list.Add(lineCap.GetGeometry(startPoint, gcPen.Width, angle));
			}
			capStyle = gcPen.LineEndTail.Type;
			if (capStyle != ArrowheadStyle.NoAnchor)
			{
				var lineCap = new LineCap() { LineCapSize = new ArrowHeadSize(gcPen.LineEndTail.Width, gcPen.LineEndTail.Length), LineCapType = capStyle };
				// The tail direction runs to the last end point from the end of the second-to-last
				// segment, or from the figure start when there is one segment. For example, (0,0)
				// to (0,10) gives 90 degrees.
				Point segStartPoint = segementCount > 1 ? GetSegmentEndPoint(figure.Segments[segementCount - 2]) : figure.StartPoint;
				Point segEndPoint = GetSegmentEndPoint(figure.Segments[segementCount - 1]);
				double deltaX = segEndPoint.X - segStartPoint.X;
				double deltaY = segEndPoint.Y - segStartPoint.Y;
				var angle = Math.Atan2(deltaY, deltaX) * 180 / Math.PI;
				list.Add(lineCap.GetGeometry(segEndPoint, gcPen.Width, angle));
			}
			if (list.Count == 0)
				return null;
			return list.ToArray();
		}

		public Geometry GetGeometry()
		{
			return this._wpfGeometry;
		}

		/// <summary>
		/// Places and angles the caps exactly as GetLineCapGeometry does, but draws each one at
		/// once instead of collecting it.
		/// </summary>
		private void DrawLineCap(DrawingContext dc, PathFigure figure, GrapeCity.Drawing.Pen gcPen, System.Windows.Media.Pen pen)
		{
			int segementCount = figure.Segments.Count;
			if (segementCount == 0 || figure.IsClosed)
				return;
			var capStyle = gcPen.LineEndHead.Type;
			if (capStyle != ArrowheadStyle.NoAnchor)
			{
				var lineCap = new LineCap() { LineCapSize = new ArrowHeadSize(gcPen.LineEndHead.Width, gcPen.LineEndHead.Length), LineCapType = capStyle };
				Point startPoint = figure.StartPoint;
				Point segEndPoint = GetSegmentEndPoint(figure.Segments[0]);
				double deltaX = segEndPoint.X - startPoint.X;
				double deltaY = segEndPoint.Y - startPoint.Y;
				var angle = Math.Atan2(deltaY, deltaX) * 180 / Math.PI + 180;
				DrawLineCapGeometry(dc, lineCap.GetGeometry(startPoint, gcPen.Width, angle), capStyle, pen);
			}
			capStyle = gcPen.LineEndTail.Type;
			if (capStyle != ArrowheadStyle.NoAnchor)
			{
				var lineCap = new LineCap() { LineCapSize = new ArrowHeadSize(gcPen.LineEndTail.Width, gcPen.LineEndTail.Length), LineCapType = capStyle };
				Point segStartPoint = segementCount > 1 ? GetSegmentEndPoint(figure.Segments[segementCount - 2]) : figure.StartPoint;
				Point segEndPoint = GetSegmentEndPoint(figure.Segments[segementCount - 1]);
				double deltaX = segEndPoint.X - segStartPoint.X;
				double deltaY = segEndPoint.Y - segStartPoint.Y;
				var angle = Math.Atan2(deltaY, deltaX) * 180 / Math.PI;
				DrawLineCapGeometry(dc, lineCap.GetGeometry(segEndPoint, gcPen.Width, angle), capStyle, pen);
			}
		}

		/// <summary>
		/// Open arrows are outlined with the stroke pen and left unfilled. Every other arrowhead
		/// style is filled with the pen's brush and has no outline.
		/// </summary>
		private void DrawLineCapGeometry(DrawingContext dc, Geometry geometry, GrapeCity.Drawing.ArrowheadStyle arrowStyle, System.Windows.Media.Pen pen)
		{
			System.Windows.Media.Brush brush;
			System.Windows.Media.Pen usePen;
			if (arrowStyle == ArrowheadStyle.OpenArrow)
			{
				brush = null;
				usePen = pen;
			}
			else
			{
				brush = pen.Brush;
				usePen = null;
			}
			dc.DrawGeometry(brush, usePen, geometry);
		}

		/// <summary>
		/// For cubic and quadratic Beziers this returns the final point, never a control point.
		/// </summary>
		private Point GetSegmentEndPoint(PathSegment segment)
		{
			if (segment is LineSegment)
			{
				return ((LineSegment)segment).Point;
			}
			if (segment is ArcSegment)
			{
				return ((ArcSegment)segment).Point;
			}
			if (segment is BezierSegment)
			{
				return ((BezierSegment)segment).Point3;
			}
			if (segment is QuadraticBezierSegment)
			{
				return ((QuadraticBezierSegment)segment).Point2;
			}
			// Any other segment type takes this fallback, so its cap angle is measured toward
			// the figure start.
			return new Point(_firstX, _firstY);
		}

		/// <summary>
		/// Unlike GetSegmentEndPoint, this includes control points in order: a Bezier gives three
		/// points, a quadratic two, and a line or arc one. BuildParallelSegments consumes points in
		/// these same counts, so the two must stay in step.
		/// </summary>
		private Point[] GetSegmentPoints(PathSegment segment)
		{
			if (segment is LineSegment)
			{
				return new[] { ((LineSegment)segment).Point };
			}
			if (segment is ArcSegment)
			{
				return new[] { ((ArcSegment)segment).Point };
			}
			if (segment is BezierSegment)
			{
				BezierSegment seg = (BezierSegment)segment;
				return new[] { seg.Point1, seg.Point2, seg.Point3 };
			}
			if (segment is QuadraticBezierSegment)
			{
				QuadraticBezierSegment seg = (QuadraticBezierSegment)segment;
				return new[] { seg.Point1, seg.Point2 };
			}
			// _firstX and _firstY hold the point of the latest MoveTo call.
			return new[] { new Point(_firstX, _firstY) };
		}

		/// <summary>
		/// Draws the arrowheads of every figure in the built geometry. A null gcPen draws nothing.
		/// </summary>
		public void DrawLineCap( DrawingContext dc, GrapeCity.Drawing.Pen gcPen, System.Windows.Media.Pen pen)
		{
			if (gcPen != null)
			{
				foreach ( var figure in _wpfGeometry.Figures)
				{
					DrawLineCap(dc, figure, gcPen, pen);
				}
			}
		}

		#region Internal Method

		/// <summary>
		/// The ellipse is added as its own geometry. If MoveTo opened the current figure but
		/// nothing was appended yet, that figure is removed first so no empty figure is left
		/// behind.
		/// </summary>
		private protected override void AddEllipse(Point center, double radiusX, double radiusY)
		{
			EllipseGeometry eg = new EllipseGeometry(center, radiusX, radiusY);
			if (_figure.Segments.Count == 0)
			{
				_wpfGeometry.Figures.Remove(_figure);
			}
			this._wpfGeometry.AddGeometry(eg);
		}

		/// <summary>
		/// The arc, Bezier and line hooks all append to the current figure and pass the inherited
		/// Stroke flag as IsStroked.
		/// </summary>
		private protected override void AddArc(Point point, Size size, double rotationAngle, bool isLargeArc, SweepDirection sweepDirection)
		{
			this._figure.Segments.Add(new ArcSegment(point, size, rotationAngle, isLargeArc, sweepDirection, Stroke));
		}

		/// <summary>
		/// Only the current figure is closed. Closed figures get no caps and are treated as loops
		/// by the compound-line code.
		/// </summary>
		public override void Close()
		{
			_figure.IsClosed = true;
		}

		private protected override void AddCubicBezier(Point point1, Point point2, Point point3)
		{
			this._figure.Segments.Add(new BezierSegment(point1, point2, point3, Stroke));
		}

		private protected override void LineTo(Point point)
		{
			this._figure.Segments.Add(new LineSegment(point, Stroke));
		}

		private protected override void AddQuadraticBezier(Point point1, Point point2)
		{
			this._figure.Segments.Add(new QuadraticBezierSegment(point1, point2, Stroke));
		}

		/// <summary>
		/// The Alternate fill mode gives unfilled figures, and any other mode gives filled ones.
		/// </summary>
		private protected override void MoveTo(Point point)
		{
			_figure = new PathFigure();
			this._wpfGeometry.Figures.Add(this._figure);
			this._figure.StartPoint = point;
			this._figure.IsFilled = FillMode != GeometryFillMode.Alternate;
		}

		#endregion

		/// <summary>
		/// Picks the band layout for the pen style; any style other than the three listed uses the
		/// triple layout. Returns one PathGeometry per band, each holding one offset figure per
		/// source figure. thicknessScale receives each band's width fraction, e.g. 0.25 and 0.5 for
		/// thin-thick. Returns null when there are no figures, though thicknessScale is still set.
		/// </summary>
		public PathGeometry[] GetLineCompound(GrapeCity.Drawing.Pen pen, out double[] thicknessScale)
		{
			float[] compoundArray;
			switch (pen.Style)
			{
				case LineStyle.ThinThin:
					compoundArray = COMPOUND_DOUBLE; break;
				case LineStyle.ThinThick:
					compoundArray = COMPOUND_THIN_THICK; break;
				case LineStyle.ThickThin:
					compoundArray = COMPOUND_THICK_THIN; break;
				default:
					compoundArray = COMPOUND_THIN_THICK_THIN; break;
			}
			thicknessScale = GetThicknessScaleFactors(compoundArray);
			int len = compoundArray.Length / 2;
			var ret = new PathGeometry[len];
			if (_wpfGeometry.Figures.Count > 0)
			{
				foreach (PathFigure figure in _wpfGeometry.Figures)
				{
					GetLineCompound(figure, pen, compoundArray, ret);
				}
				return ret;
			}
			return null;
		}

		/// <summary>
		/// Each factor is a pair's end minus its start, so thick-thin gives 0.5 and 0.25. An empty
		/// array gives null.
		/// </summary>
		private double[] GetThicknessScaleFactors(float[] compoundArray)
		{
			var len = compoundArray.Length;
			if (compoundArray.Length == 0)
				return null;
			var ret = new double[compoundArray.Length / 2];
			for (int i = 0; i < len; i += 2)
			{
				ret[i / 2] = compoundArray[i + 1] - compoundArray[i];
			}
			return ret;
		}

		/// <summary>
		/// Flattens the figure to its start point plus all segment points. It then builds one
		/// parallel figure per band and appends it to that band's geometry, creating the geometry
		/// on first use.
		/// </summary>
		private void GetLineCompound(PathFigure pathFigure, GrapeCity.Drawing.Pen pen, float[] compoundArray, PathGeometry[] geometries)
		{
			PointCollection points = new PointCollection();
			points.Add(pathFigure.StartPoint);
			var pointCollection = points;
			var isClosedGeometries = pathFigure.IsClosed;
			for (int index = 0, len = pathFigure.Segments.Count; index < len; index++)
			{
				var segPointArray = GetSegmentPoints(pathFigure.Segments[index]);
				for (int i = 0; i < segPointArray.Length; i++)
				{
					pointCollection.Add(segPointArray[i]);
				}
			}
			// A closed figure's point list is made to end on its start point. BuildParallelFigure
			// detects the loop from this, and GetParallelPoint wraps its indices around it.
			if (isClosedGeometries)
			{
				if (pointCollection[0] != pointCollection[pointCollection.Count - 1])
				{
					pointCollection.Add(new Point(pointCollection[0].X, pointCollection[0].Y));
				}
			}

			for (int index = 0, len = compoundArray.Length; index < len; index += 2)
			{
				// The offset moves a band's centre line away from the stroke centre. With width 6,
				// the thin-thick band from 0 to 0.25 has centre 0.125, giving 6 × 0.375 = 2.25.
				// The band from 0.5 to 1 gives 6 × -0.25 = -1.5.
				double offset = pen.Width * (0.5 - ((compoundArray[index] + compoundArray[index + 1]) / 2));
				// For closed figures the offset becomes its signed square root, so 2.25 turns into
				// 1.5 and -1.5 into about -1.22.
				double useOffset = isClosedGeometries ? offset < 0 ? -Math.Sqrt(-offset) : Math.Sqrt(offset) : offset;
				PathGeometry pg = geometries[index / 2] ?? (geometries[index / 2] = new PathGeometry());
				pg.Figures.Add(BuildParallelFigure(pathFigure, pointCollection, pen, compoundArray, useOffset, index));
			}
		}

		/// <summary>
		/// Closure is decided from the point list, first point equal to last, rather than from
		/// IsClosed. So an open figure that returns to its start is also treated as a loop.
		/// pointIndex is shared across the calls and walks the list in step with the segments.
		/// </summary>
		private PathFigure BuildParallelFigure(PathFigure pathFigure, PointCollection points, GrapeCity.Drawing.Pen pen, float[] compoundArray, double offset, int compoundIndex)
		{
			PathFigure fig = new PathFigure();
			var isClosedFigure = points[0] == points[points.Count - 1];
			int pointIndex = 0;
			for (int index = 0, len = pathFigure.Segments.Count; index < len; index++)
			{
				BuildParallelSegments(fig, pathFigure, points, pen, compoundArray, offset, ref pointIndex, index, isClosedFigure, compoundIndex);
			}
			// After all segments, a looped list still has its repeated start point left. One more
			// call, with segment index -1, emits the closing side.
			if (isClosedFigure && pointIndex < points.Count)
			{
				BuildParallelSegments(fig, pathFigure, points, pen, compoundArray, offset, ref pointIndex, -1, isClosedFigure, compoundIndex);
			}
			return fig;
		}

		/// <summary>
		/// Emits the offset form of one segment and consumes its points; the first call also sets
		/// the figure start from point 0. nnn and npn receive the outgoing and incoming unit
		/// normals of each point read. Their cross product, times the offset, decides the join.
		/// </summary>
		private void BuildParallelSegments(PathFigure outFigure, PathFigure pathFigure, PointCollection points, GrapeCity.Drawing.Pen pen, float[] compoundArray, double offset, ref int pointIndex, int segmentIndex, bool isClosedGeometries, int compoundIndex)
		{
			Point nnn, npn;
			Point startPoint;

			if (pointIndex == 0)
			{
				outFigure.StartPoint = GetParallelPoint(points, pointIndex++, isClosedGeometries, offset, out nnn, out npn);
			}

			startPoint = GetParallelPoint(points, pointIndex++, isClosedGeometries, offset, out nnn, out npn);

			var crossProduct = nnn.Y * npn.X - npn.Y * nnn.X;

			// Only line segments and the closing call can set this flag; Bezier, arc and quadratic
			// segments never get join geometry.
			var isInsideJoin = false;
			if (segmentIndex == -1)
			{
				// When crossProduct × offset is positive, the straight line to the extruded vertex
				// is skipped and the join segments below take its place. The end points of an open
				// list have zero normals, so the product is 0 and a plain line is drawn.
				if (!(isInsideJoin = crossProduct * offset > 0))
				{
					outFigure.Segments.Add(new LineSegment(startPoint, true) { IsSmoothJoin = true });
				}
			}
			else
			{
				PathSegment seg = pathFigure.Segments[segmentIndex];
				if (seg is LineSegment)
				{
					var lineSeg = (LineSegment)seg;
					if (!(isInsideJoin = crossProduct * offset > 0))
					{
						outFigure.Segments.Add(new LineSegment(startPoint, lineSeg.IsStroked) { IsSmoothJoin = true });
					}
				}
				else if (seg is BezierSegment)
				{
					// The out arguments are swapped here, but the end-point call overwrites both
					// normals afterwards.
					Point nextCtrl = GetParallelPoint(points, pointIndex++, isClosedGeometries, offset, out npn, out nnn);
					Point endPoint = GetParallelPoint(points, pointIndex++, isClosedGeometries, offset, out nnn, out npn);

					//カーブ情報は不正確だけど、線の数を合わせる
					outFigure.Segments.Add(new BezierSegment(startPoint, nextCtrl, endPoint, seg.IsStroked));
				}
				else if (seg is ArcSegment)
				{
					ArcSegment arcSeg = (ArcSegment)seg;
					// Recomputes the band offset, applying the signed square root under the
					// point-based closure flag, and adds it to both radii: radius 10 with offset
					// 2.25 becomes 12.25. Radii pushed to exactly zero turn the arc into a line,
					// and any negative radius emits nothing.
					double strokeWeight = pen.Width * (0.5 - ((compoundArray[compoundIndex] + compoundArray[compoundIndex + 1]) / 2));
					double useOffset = isClosedGeometries ? strokeWeight < 0 ? -Math.Sqrt(-strokeWeight) : Math.Sqrt(strokeWeight) : strokeWeight;
					var newXSize = arcSeg.Size.Width + useOffset;
					var newYSize = arcSeg.Size.Height + useOffset;
					if (newXSize > 0 && newYSize > 0)
					{
						Size newSize = new Size(newXSize, newYSize);
						outFigure.Segments.Add(new ArcSegment(startPoint, newSize, arcSeg.RotationAngle, arcSeg.IsLargeArc, arcSeg.SweepDirection, seg.IsStroked));
					}
					else if (newXSize >= 0 && newYSize >= 0)
					{
						outFigure.Segments.Add(new LineSegment(startPoint, arcSeg.IsStroked));
					}

				}
				else if (seg is QuadraticBezierSegment)
				{
					Point nextCtrl = GetParallelPoint(points, pointIndex++, isClosedGeometries, offset, out nnn, out npn);
					outFigure.Segments.Add(new QuadraticBezierSegment(startPoint, nextCtrl, seg.IsStroked));
				}
			}
			// The original vertex of the last point consumed; the join is built around it.
			var joinPoint = points[pointIndex - 1];
			if (isInsideJoin)
			{
				// Join values other than the three cases below add nothing.
				switch (pen.LineJoin)
				{
					// Adds a line to the vertex offset along the incoming normal. Then an arc to
					// the vertex offset along the outgoing normal, swept by the sign of the cross
					// product, with radius equal to the square root of the distance between the
					// two points. Then a line to that second point.
					case LineJoin.Flat:
						var miterInPoint = new Point(joinPoint.X + nnn.X * offset, joinPoint.Y + nnn.Y * offset);
						var miterOutPoint = new Point(joinPoint.X + npn.X * offset, joinPoint.Y + npn.Y * offset);
						double radius = Math.Sqrt(Point.Subtract(miterInPoint, miterOutPoint).Length);
						outFigure.Segments.Add(CreateLineSegment(miterOutPoint));
						outFigure.Segments.Add(CreateArcSegment(miterInPoint, new Size(radius, radius), crossProduct > 0));
						outFigure.Segments.Add(CreateLineSegment(miterInPoint));
						break;
					case LineJoin.Miter:
						// Extrudes the vertex as GetParallelPoint does. It then steps back along
						// each normal by offset times the chord between the two offset points
						// divided by MiterLimit, and draws lines to both resulting points.
						var maxLineLength = Point.Subtract(new Point(joinPoint.X + nnn.X * offset, joinPoint.Y + nnn.Y * offset), new Point(joinPoint.X + npn.X * offset, joinPoint.Y + npn.Y * offset)).Length / pen.MiterLimit;
						var tempX = nnn.X + npn.X;
						var tempY = nnn.Y + npn.Y;
						double vx, vy;
						NormalizeVector(tempX, tempY, out vx, out vy);
						var d = offset / Math.Sqrt(Math.Max((1 + nnn.X * npn.X + nnn.Y * npn.Y) / 2, 0.05));
						var vvv = new Point(joinPoint.X + d * vx, joinPoint.Y + d * vy);

						miterInPoint = new Point(vvv.X - npn.X * offset * maxLineLength, vvv.Y - npn.Y * offset * maxLineLength);
						miterOutPoint = new Point(vvv.X - nnn.X * offset * maxLineLength, vvv.Y - nnn.Y * offset * maxLineLength);

						outFigure.Segments.Add(CreateLineSegment(miterOutPoint));
						outFigure.Segments.Add(CreateLineSegment(miterInPoint));
						break;
					case LineJoin.Round:
						// Round adds two straight lines, to the points offset along the incoming
						// and then the outgoing normal.
						miterInPoint = new Point(joinPoint.X + nnn.X * offset, joinPoint.Y + nnn.Y * offset);
						miterOutPoint = new Point(joinPoint.X + npn.X * offset, joinPoint.Y + npn.Y * offset);
						outFigure.Segments.Add(CreateLineSegment(miterOutPoint));
						outFigure.Segments.Add(CreateLineSegment(miterInPoint));
						break;
				}
			}
		}

		/// <summary>
		/// The arc is rotated 90 degrees and keeps the default small-arc flag.
		/// </summary>
		private ArcSegment CreateArcSegment(Point point, Size size, bool clockWise)
		{
			ArcSegment arc = new ArcSegment();
			arc.Size = size;
			arc.Point = point;
			arc.SweepDirection = clockWise ? SweepDirection.Clockwise : SweepDirection.Counterclockwise;
			arc.RotationAngle = 90;
			return arc;
		}

		private LineSegment CreateLineSegment(Point point)
		{
			LineSegment line = new LineSegment();
			line.Point = point;
			line.IsSmoothJoin = true;
			line.IsStroked = true;
			return line;
		}

		/// <summary>
		/// Offsets one vertex of the list. Closed lists wrap indices modulo count minus one,
		/// because the last point repeats the first: with five points, index 0 takes index 3 as
		/// previous and index 1 as next. Open lists move their two end points along the single
		/// adjacent segment's normal and return zero normals.
		/// </summary>
		private Point GetParallelPoint(PointCollection points, int pointIndex, bool isClosedGeometries, double offset, out Point nnn, out Point npn)
		{
			int pointOffsetNum = points.Count;
			int countMinusOne = pointOffsetNum - 1;
			var current = points[pointIndex];
			Point next, prev;

			if (isClosedGeometries)
			{
				prev = points[(pointIndex - 1 + countMinusOne) % countMinusOne];
				next = points[(pointIndex + 1) % countMinusOne];
			}
			else
			{
				prev = pointIndex > 0 ? points[(pointIndex - 1) % pointOffsetNum] : new Point();
				next = pointIndex < pointOffsetNum - 1 ? points[pointIndex + 1] : new Point();
				if (pointIndex == 0 || pointIndex == pointOffsetNum - 1)
				{
					Point unitNormal = pointIndex == 0 ? GetUnitNormal(current, next) : GetUnitNormal(prev, current);
					npn = nnn = new Point();
					return new Point(current.X + unitNormal.X * offset, current.Y + unitNormal.Y * offset);
				}
			}
			nnn = GetUnitNormal(current, next);
			npn = GetUnitNormal(prev, current); // prev is switcheroo'd to get xn-1,yn-1 to xn,yn vector

			// Calculate extrusion vector:
			//  v = (nnn + npn) * offset / sqrt((1 + nnn dot npn) / 2);
			var tempX = nnn.X + npn.X; // (nnn + npn)
			var tempY = nnn.Y + npn.Y;
			double vx, vy;
			NormalizeVector(tempX, tempY, out vx, out vy); // normalize (nnn + npn)
														   // We could use miterLength, but the sqrt() we're already doing is about as slow as the division, and we're avoiding the multiply in the dot.
			var d = offset / Math.Sqrt(Math.Max((1 + nnn.X * npn.X + nnn.Y * npn.Y) / 2, 0.05));
			return new Point(current.X + d * vx, current.Y + d * vy);
		}

		/// <summary>
		/// A zero vector gives NaN components, since 0/0 is NaN for doubles.
		/// </summary>
		private static void NormalizeVector(double x, double y, out double u, out double v)
		{
			double mag = Math.Sqrt(x * x + y * y);
			u = x / mag;
			v = y / mag;
		}

		/// <summary>
		/// Turns the unit direction from pt1 to pt2, (vx, vy), into (vy, -vx): from (0,0) to (10,0)
		/// this gives (0,-1). Coincident points give (0,0).
		/// </summary>
		private static Point GetUnitNormal(Point pt1, Point pt2)
		{
			double vx = pt2.X - pt1.X;
			double vy = pt2.Y - pt1.Y;
			if (vx == 0.0 && vy == 0.0)
				return new Point();
			double inverseMag = 1.0 / Math.Sqrt(vx * vx + vy * vy);
			vx *= inverseMag;
			vy *= inverseMag;
			return new Point(vy, -vx);
		}


		public void DrawEffects(BelnoRex spread, DrawingContext dc, Geometry geometry, GrapeCity.Drawing.Effects.Effect[] effects)
		{
			for (int i = 0, len = effects.Length; i < len; i++)
			{
				DrawEffect( spread, dc, geometry, effects[i]);
			}
		}

		/// <summary>
		/// Only outer shadows are drawn; other effect types are ignored. The shadow is the geometry
		/// shifted by Distance along Direction degrees, minus the original shape, so it shows only
		/// outside the shape: distance 4 at 90 degrees shifts by about (0,4). The transform goes on
		/// a clone so the passed geometry is not moved.
		/// </summary>
		private void DrawEffect(BelnoRex spread, DrawingContext dc, Geometry geometry, GrapeCity.Drawing.Effects.Effect effect)
		{
			if (effect is GrapeCity.Drawing.Effects.OuterShadowEffect)
			{
				GrapeCity.Drawing.Effects.OuterShadowEffect oShadow = (GrapeCity.Drawing.Effects.OuterShadowEffect)effect;
				var shadowColor = spread.SharedObjects.GetColor(oShadow.Color);
				var shadowColorBrush = new SolidColorBrush(shadowColor);
				var distance = oShadow.Distance;
				var angle = oShadow.Direction;
				var deltaX = distance * Math.Cos(angle * Math.PI / 180);
				var deltaY = distance * Math.Sin(angle * Math.PI / 180);
				var translateGeom = geometry.Clone();
				translateGeom.Transform = new TranslateTransform(deltaX, deltaY);
				var combinedGeometry = new CombinedGeometry(GeometryCombineMode.Exclude, translateGeom, geometry);
				dc.DrawGeometry(shadowColorBrush, null, combinedGeometry);
			}
		}
	}
}
