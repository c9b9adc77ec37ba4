/*
 * Builds WPF path geometry for the end caps of spreadsheet shape lines. ArrowHeadSize pairs a
 * width choice with a length choice. LineCap first turns that pair into a box scaled by the line
 * thickness, then draws its chosen style inside that box with the origin at the top-left. It then
 * rotates the figure about a style-specific pivot and translates that pivot onto the requested
 * point. LineCapType and LineCapSize must be set before GetGeometry is called.
 */
using GrapeCity.Drawing;
using System;
using System.Windows;
using System.Windows.Media;
using Rect = System.Windows.Rect;
using Point = System.Windows.Point;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet.Shapes
{
    internal struct ArrowHeadSize
    {
        internal ArrowheadLength Length;

        internal ArrowheadWidth Width;

        internal ArrowHeadSize(ArrowheadWidth width, ArrowheadLength length)
        {
            this.Length = length;
            this.Width = width;
        }

        /// <summary>
        /// Medium on both axes, which gives a box of five line thicknesses square.
        /// </summary>
        internal static ArrowHeadSize Default = new ArrowHeadSize
        {
            Width = ArrowheadWidth.Medium,
            Length = ArrowheadLength.Medium
        };
    }

    internal class LineCap
    {
        /// <summary>
        /// These are multiples of the line thickness. The same three values serve both axes:
        /// narrow, medium and wide for the spread, and short, medium and long for the length.
        /// </summary>
        private const double NARROW_SIZE = 3;

        private const double MEDIUM_SIZE = 5;

        private const double WIDE_SIZE = 7;

        private const double NARROW_ARROW = 3;

        private const double MEDIUM_ARROW = 5;

        private const double WIDE_ARROW = 7;

        internal ArrowheadStyle LineCapType
        {
            get;
            set;
        }

        internal ArrowHeadSize LineCapSize
        {
            get; set;
        }  

        /// <summary>
        /// Height comes from the width setting and Width from the length setting, because the cap
        /// points along +X. For example, Wide width with Short length at thickness 2 gives Height
        /// 14 and Width 6. An enum value matched by no case leaves that side at 0.
        /// </summary>
        internal Rect GetPaintingRect(double pathThickness)
        {
            Rect rect = new Rect();

            switch (LineCapSize.Width)
            {
                case ArrowheadWidth.Medium:
                    rect.Height = MEDIUM_SIZE * pathThickness;
                    break;
                case ArrowheadWidth.Narrow:
                    rect.Height = NARROW_SIZE * pathThickness;
                    break;
                case ArrowheadWidth.Wide:
                    rect.Height = WIDE_SIZE * pathThickness;
                    break;
            }

            switch (LineCapSize.Length)
            {
                case ArrowheadLength.Medium:
                    rect.Width = MEDIUM_SIZE * pathThickness;
                    break;
                case ArrowheadLength.Short:
                    rect.Width = NARROW_SIZE * pathThickness;
                    break;
                case ArrowheadLength.Long:
                    rect.Width = WIDE_SIZE * pathThickness;
                    break;
            }

            return rect;
        }

        /// <summary>
        /// Returns the figure with a rotate-then-translate transform attached, so the geometry's
        /// own coordinates stay box-relative.
        /// </summary>
        internal PathGeometry GetGeometry(Point centerPoint, double pathThickness, double rotateAngle)
        {
            Point rotateCenter = new Point();

            Rect rect = GetPaintingRect(pathThickness);

            PathGeometry pathGeometry = new PathGeometry();

            PathFigure pathFigure = new PathFigure();

            TransformGroup transformGroup = new TransformGroup();

            double offsetX = 0;

            double offsetY = 0;

            switch (LineCapType)
            {
                case ArrowheadStyle.Triangle:
                    double width = rect.Width / 2;
                    double height = rect.Height / 2;

                    pathFigure.StartPoint = new Point();
                    // The tip sits at (Width, Height/2) and the base lies on x = 0. Passing false
                    // for isStroked leaves the edges unstroked, so the filled closed figure gives
                    // the visible shape.
                    pathFigure.Segments.Add(new LineSegment(new Point(rect.Width, height), false));
                    pathFigure.Segments.Add(new LineSegment(new Point(0, rect.Height), false));
                    pathFigure.IsClosed = true;

                    pathGeometry.Figures.Add(pathFigure);

                    rotateCenter = new Point(width, height);

                    var radiun = GeometryHelper.ToRadians(rotateAngle);

                    // The offset moves the box back along the rotation direction. For example, a
                    // 10x10 box at thickness 2 and angle 0 gives offsetX = -(5-2) = -3 and offsetY
                    // = 0.
                    offsetX = -(width - pathThickness) * Math.Cos(radiun);
                    offsetY = -(height - pathThickness) * Math.Sin(radiun);

                    break;
                case ArrowheadStyle.Stealth:
                    height = rect.Height / 2;

                    pathFigure.StartPoint = new Point();
                    pathFigure.Segments.Add(new LineSegment(new Point(rect.Width, height), false));
                    pathFigure.Segments.Add(new LineSegment(new Point(0, rect.Height), false));
                    // The fourth point at one third of the width, on the centre line, cuts the
                    // notch into the back of the arrow.
                    pathFigure.Segments.Add(new LineSegment(new Point(rect.Width * 1 / 3, height), false));
                    pathFigure.IsClosed = true;

                    pathGeometry.Figures.Add(pathFigure);

                    // The pivot is the notch point, so the offsets below use the remaining two
                    // thirds of each side.
                    rotateCenter = new Point(rect.Width * 1 / 3, height);

                    offsetX = -(rect.Width * 2 / 3 - pathThickness) * Math.Cos(GeometryHelper.ToRadians(rotateAngle));
                    offsetY = -(rect.Height * 2 / 3 - pathThickness) * Math.Sin(GeometryHelper.ToRadians(rotateAngle));

                    break;
                case ArrowheadStyle.Diamond:
                    // Diamond and Oval set no offset, so their box centre lands exactly on
                    // centerPoint.
                    pathFigure.StartPoint = new Point(0, rect.Height / 2);
                    pathFigure.Segments.Add(new LineSegment(new Point(rect.Width / 2, rect.Height), false));
                    pathFigure.Segments.Add(new LineSegment(new Point(rect.Width, rect.Height / 2), false));
                    pathFigure.Segments.Add(new LineSegment(new Point(rect.Width / 2, 0), false));
                    pathFigure.IsClosed = true;

                    rotateCenter = new Point(rect.Width / 2, rect.Height / 2);

                    pathGeometry.Figures.Add(pathFigure);
                    break;
                case ArrowheadStyle.Oval:
                    pathGeometry.AddGeometry(new EllipseGeometry(rect));

                    rotateCenter = new Point(rect.Width / 2, rect.Height / 2);

                    break;
                case ArrowheadStyle.Open:
                    // Here the segments are stroked and the figure stays open, so the cap is a V
                    // drawn as two lines rather than a filled shape.
                    pathFigure.StartPoint = new Point(-pathThickness / 2, 0);
                    // The tip is pulled back by thickness times Width/Height. For example, a 10x10
                    // box at thickness 2 puts the tip at x = 8.
                    pathFigure.Segments.Add(new LineSegment(new Point(rect.Width - pathThickness * (rect.Width / rect.Height), rect.Height / 2), true));
                    pathFigure.Segments.Add(new LineSegment(new Point(-pathThickness / 2, rect.Height), true));

                    pathGeometry.Figures.Add(pathFigure);

                    rotateCenter = new Point(rect.Width / 2 + pathThickness, rect.Height / 2);

                    var angle = GeometryHelper.ToRadians(rotateAngle);

                    offsetX = -(pathThickness) * Math.Cos(angle);
                    offsetY = -(pathThickness) * Math.Sin(angle);
                    break;
            }

            // Rotation is skipped for any multiple of 360, including negative ones, because C# %
            // keeps the sign and -360 % 360 is 0.
            if (rotateAngle % 360 != 0)
            {
                transformGroup.Children.Add(new RotateTransform(rotateAngle, rotateCenter.X, rotateCenter.Y));
            }

            // Rotating about the pivot leaves the pivot fixed, so this translation puts the pivot
            // at centerPoint, plus the style offset.
            transformGroup.Children.Add(new TranslateTransform(centerPoint.X - rotateCenter.X + offsetX, centerPoint.Y - rotateCenter.Y + offsetY));

            pathGeometry.Transform = transformGroup;

            return pathGeometry;
        }
    }
}
