/*
 * Wraps a Rectangle in a transparent Canvas whose hit area reaches EXTEND_SIZE units past the
 * drawn shape on every side, which makes thin strips and small corners easier to grab. The inner
 * Rectangle ignores hit tests, so mouse events come from the canvas, whose transparent background
 * still receives them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    class RectangleExtend : Canvas
    {
        private Rectangle _rectangle;
        private const int EXTEND_SIZE = 3;

        internal RectangleExtend(Rectangle rectangle)
        {
            _rectangle = rectangle;
            _rectangle.IsHitTestVisible = false;
            this.Background = Brushes.Transparent;
            this.Children.Add(_rectangle);
        }

        /// <summary>
        /// Example: (10,0,2,20) becomes (7,-3,8,26). The edges are saved as Canvas attached values
        /// so ArrangeOverride can put the rectangle back at (3,3,2,20) inside the canvas.
        /// </summary>
        internal void ArrangeInternal(Rect rect)
        {
            Rect newRect = new Rect(rect.X - EXTEND_SIZE, rect.Y - EXTEND_SIZE, rect.Width + EXTEND_SIZE * 2, rect.Height + EXTEND_SIZE * 2);
            SetTop(this, newRect.Top);
            SetLeft(this, newRect.Left);
            SetRight(this, newRect.Right);
            SetBottom(this, newRect.Bottom);
            Arrange(newRect);
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            double top = GetTop(this);
            double left = GetLeft(this);
            double right = GetRight(this);
            double bottom = GetBottom(this);
            double x = EXTEND_SIZE;
            double y = EXTEND_SIZE;
            double width = right - left - EXTEND_SIZE * 2;
            double height = bottom - top - EXTEND_SIZE * 2;
            _rectangle.Arrange(new Rect(x, y, width, height));
            return new Size(right - left, bottom - top);
        }

        protected override Size MeasureOverride(Size constraint)
        {
            _rectangle.Measure(constraint);
            return constraint;
        }
    }
}
