using System.Windows;
using System.Windows.Media;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    /// <summary>
    /// Small dot marking a point where a connector can attach to the shape.
    /// </summary>
    class ConnectionSiteAdorner : BaseAdornerElement
    {
        Point _location;
        internal int _index;
        internal ConnectionSiteAdorner(ShapeAdorner shapeAdorner, int index)
            : base(shapeAdorner)
        {
            _index = index;
            // Location is computed once at construction, from the shape's size with the origin at
            // the shape's top-left corner, as the other adorners place their handles.
            GrapeCity.Drawing.Rectangle shapeRect = new Drawing.Rectangle(0, 0, base.Bounds.Width, base.Bounds.Height);
            var connectPoint = GcShape.GetConnectionSiteLocation(index, shapeRect);
            _location = new Point(connectPoint.X, connectPoint.Y);
        }

        protected internal override Rect Bounds
        {
            get
            {
                var connectPoint = _location;
                double x = connectPoint.X - 5;
                double y = connectPoint.Y - 5;
                // A 10x10 box centred on the connection point.
                return new Rect(x, y, 10, 10);
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (!Visible)
            {
                return;
            }
            Rect bounds = new Rect(new Point(), Bounds.Size);
            bounds.X -= 0.5;
            bounds.Y -= 0.5;
            bounds.Width += 0.5;
            bounds.Height += 0.5;

            var color = Color.FromArgb(0x7f, 0xff, 0xff, 0xff);
            Color fillColor = Colors.Silver; 
            fillColor.A = 0xbf;

            Pen strokePen = new Pen(new SolidColorBrush(color), 2);
            SolidColorBrush dotBrush = new SolidColorBrush(fillColor);

            int size = 5;

            Point pos = new Point(Bounds.Width / 2, Bounds.Height / 2);
            // The dot is drawn at the centre of the local box shifted by the -0.5 bounds offset, with radius 5.
            pos.Offset(bounds.X, bounds.Y);
            drawingContext.DrawEllipse(dotBrush, strokePen, pos, size, size);
        }
    }
}
