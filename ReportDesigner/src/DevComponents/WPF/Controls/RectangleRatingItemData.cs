using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DevComponents.WPF.Controls
{
    /// <summary>
    /// Describes a rating item that is displayed using a rectangle.
    /// </summary>
    public class RectangleRatingItemData : PathRatingItemData
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RectangleRatingItemData"/> class.
        /// </summary>
        public RectangleRatingItemData()
        {
            // Both default to 20 so a square is drawn when no size is given.
            this.Width = this.Height = 20.0;
        }

        /// <summary>
        /// Gets or sets the width of the rectangle rating item.
        /// </summary>
        public Double Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the rectangle rating item.
        /// </summary>
        public Double Height { get; set; }

        /// <summary>
        /// Gets or sets the Path Data of this item.
        /// </summary>
        public override Geometry PathData
        {
            get
            {
                // The geometry is built lazily on the first read and cached. Width and Height
                // changes after that have no effect unless PathData is set to null, which rebuilds
                // it on the next read.
                if (base.PathData == null) base.PathData = this.CreateRectangleGeometry();
                return base.PathData;
            }
            set
            {
                base.PathData = value;
            }
        }

        private PathGeometry CreateRectangleGeometry()
        {
            // Create a single PathFigure (sub path) that will keep track of all
            // the lines for the rectangle. This path figure will start at {0,0} and
            // finish at {0,0} (technically it will end at {0,Height}) causing it
            // to be closed and thus draw the shape correctly without losing track
            // of where the drawing cursor is.
            var figure = new PathFigure { StartPoint = new Point(0.0, 0.0) };

            var lines = figure.Segments;
            // The last point returns to the start, so the outline closes visually even though the
            // figure's IsClosed stays false.
            lines.Add(new PolyLineSegment
            {
                Points = new PointCollection(new[] 
                { 
                    new Point(this.Width, 0.0), 
                    new Point(this.Width, this.Height), 
                    new Point(0.0, this.Height), 
                    new Point(0.0, 0.0)
                })
            });

            return new PathGeometry { Figures = new PathFigureCollection { figure } };
        }
    }
}
