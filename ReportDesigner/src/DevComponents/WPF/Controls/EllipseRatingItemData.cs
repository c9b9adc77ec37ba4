/*
 * Supplies a circle outline for rating items, built from Diameter the first time PathData is read
 * unless a geometry was assigned first.
 */
using System.Windows;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Path item that produces circle as the element drawn by the <see cref="RatingItem"/>.
    /// </summary>
    public class EllipseRatingItemData : PathRatingItemData
    {
        /// <summary>
        /// Creates a new instance of <see cref="EllipseRatingItemData"/>.
        /// </summary>
        public EllipseRatingItemData()
        {
            // Default circle is 20 units across.
            Diameter = 20;
        }
        public double Diameter { get; set; }

        public override Geometry PathData
        {
            get
            {
                // The geometry is built once and stored; changing Diameter afterwards has no
                // effect unless PathData is first set back to null.
                if (base.PathData == null)
                    base.PathData = CreateEllipsePathData();
                return base.PathData;
            }
            set
            {
                base.PathData = value;
            }
        }
        private PathGeometry CreateEllipsePathData()
        {
            double halfDiameter = Diameter / 2;
            // The circle fits a box from 0 to Diameter on both axes and starts at top centre; with
            // Diameter 20 the start is (10, 0) and the radius 10.
            PathFigure figure = new PathFigure() { StartPoint = new Point(halfDiameter, 0) };

            // An arc whose end equals its start draws nothing, so the end is moved 0.001 to the
            // left and the large clockwise arc sweeps almost the whole circle.
            var arcSegment = new ArcSegment() { Point = new Point(halfDiameter - .001, 0), Size = new Size(halfDiameter, halfDiameter), SweepDirection = SweepDirection.Clockwise, IsLargeArc = true };
            figure.Segments.Add(arcSegment);

            PathGeometry geo = new PathGeometry();
            geo.Figures = new PathFigureCollection();
            geo.Figures.Add(figure);

            return geo;
        }
    }
}
