/*
 * Draws a cell's background rectangle and, when a hover brush is configured, repaints it with that
 * brush while it is highlighted. Mouse enter and leave report the element to the spread's
 * Highlight method. The IBackgroundHoverSupport Highlight and Clear members switch _activeBrush
 * between HoverBackground and null, so OnRender falls back to Background after a clear. During
 * arrange, a DrawingBrush background is shifted to the cell's absolute position so its tiles line
 * up with those of neighbouring cells. HeaderMergedCellBackground draws the same fill for merged
 * header cells and adds one gridline on the edge next to the header.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Wpf.SpreadSheet.Controls.Sheet;
using GrapeCity.Wpf.SpreadSheet.UI;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;

namespace GrapeCity.Wpf.SpreadSheet.CellType
{
    /// <summary>
    /// A class to deal with the cell backgroundes.
    /// </summary>
    [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
    public class CellBackground : UIElement, IIndexedControlPresenter, IBackgroundHoverSupport
    {
        /// <summary>
        /// Supplies the spread and the cell positions. It is null after the parameterless
        /// constructor, and both mouse handlers then do nothing.
        /// </summary>
        private protected Viewport _viewport;
        /// <summary>
        /// With _column, locates the cell in the viewport when a pattern brush is aligned in
        /// ArrangeCore.
        /// </summary>
        protected internal int _row;
        protected internal int _column;
        /// <summary>
        /// Written only through the two SetIndex methods and read back through both Index
        /// properties.
        /// </summary>
        protected internal int _index;
        /// <summary>
        /// When non-null this overrides Background in OnRender. HighlightInternal sets it and
        /// ClearInternal resets it to null.
        /// </summary>
        private protected Brush _activeBrush;

        internal CellBackground(Viewport viewport, int row, int column, Brush background, Brush hoverBackground)
        {
            _viewport = viewport;
            _row = row;
            _column = column;
            Background = background;
            HoverBackground = hoverBackground;
            // Aliased edges keep the rectangle on whole pixels, so no antialiased seam appears
            // between adjacent cell backgrounds.
            RenderOptions.SetEdgeMode(this, EdgeMode.Aliased);
        }

        /// <summary>
        /// No viewport and no hover brush here, so HighlightInternal leaves _activeBrush null and
        /// hover never changes the painting.
        /// </summary>
        public CellBackground()
        {
            Background = Brushes.Transparent;
        }

        /// <summary>
        /// Returns the index.
        /// </summary>
        internal int Index
        {
            get { return _index; }
        }

        int IIndexedControlPresenter.Index
        {
            get { return _index; }
        }

        /// <summary>
        /// Private setter: ArrangeCore may swap in a translated clone of a frozen pattern brush.
        /// </summary>
        internal Brush Background { get; private set; }
        internal Brush HoverBackground { get; private set; }

        internal void SetIndex(int index)
        {
            _index = index;
        }

        void IIndexedControlPresenter.SetIndex(int index)
        {
            _index = index;
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            var viewport = _viewport;
            if (viewport != null)
            {
                BelnoRex spread = viewport.Spread;
                // Hover is only reported once the spread's controls exist and a hover background
                // is set.
                if (spread.ControlsCreated && spread.HoverCellBackground != null)
                {
                    viewport.Spread.Highlight(this, true);
                }
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            var viewport = _viewport;
            if (viewport != null)
            {
                BelnoRex spread = viewport.Spread;
                if (spread.ControlsCreated && spread.HoverCellBackground != null)
                {
                    // Passing null with false ends the current highlight.
                    spread.Highlight(null, false);
                }
            }
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var renderSize = this.RenderSize;
            // The rectangle reaches one unit past the top and left edges. For a 64×20 render size
            // it covers x from −1 to 64 and y from −1 to 20.
            drawingContext.DrawRectangle(_activeBrush ?? Background, null, new Rect(-1, -1, renderSize.Width + 1, renderSize.Height + 1));
        }

        protected sealed override Size MeasureCore(Size availableSize)
        {
            // The element claims all the space it is offered.
            return availableSize;
        }

        protected sealed override void ArrangeCore(Rect finalRect)
        {
            // Only DrawingBrush patterns need alignment. Solid brushes look the same at any
            // offset.
            var pattern = Background as DrawingBrush;
            if (pattern != null)
            {
                double x, y;
                _viewport.GetCellAbsolutePosition(_row, _column, out x, out y);
                // The −1 offsets match the −1 origin of the rectangle drawn in OnRender.
                var alignedPattern = AlignPatternBrush(pattern, x - 1, y - 1);
                // The references differ only when AlignPatternBrush had to clone a frozen brush.
                // An unfrozen brush was already changed in place.
                if (alignedPattern != pattern)
                    Background = alignedPattern;
            }
            base.ArrangeCore(finalRect);
        }

        /// <summary>
        /// Shifts the pattern by the cell position modulo one tile. With an 8×8 tile viewport and
        /// x=21, y=16, the offsets are 5 and 0, giving TranslateTransform(−5, 0). A zero offset
        /// returns the brush untouched. A frozen brush cannot be modified, so it is cloned,
        /// transformed and frozen again. An unfrozen brush is transformed in place, which affects
        /// every user of that instance.
        /// </summary>
        internal static DrawingBrush AlignPatternBrush(DrawingBrush drawingBrush, double x, double y)
        {
            var viewport = drawingBrush.Viewport;
            x %= viewport.Width;
            y %= viewport.Height;
            if (x != 0 || y != 0)
            {
                if (drawingBrush.IsFrozen)
                {
                    drawingBrush = drawingBrush.Clone();
                    drawingBrush.Transform = new TranslateTransform(-x, -y);
                    drawingBrush.Freeze();
                }
                else
                {
                    drawingBrush.Transform = new TranslateTransform(-x, -y);
                }
            }
            return drawingBrush;
        }

        void IBackgroundHoverSupport.Clear()
        {
            ClearInternal();
        }

        void IBackgroundHoverSupport.Highlight()
        {
            HighlightInternal();
        }

        internal void HighlightInternal()
        {
            // A null HoverBackground leaves _activeBrush null, so no repaint is needed.
            _activeBrush = HoverBackground;
            if (_activeBrush != null)
                InvalidateVisual();
        }

        internal void ClearInternal()
        {
            // Without a hover brush, _activeBrush was never set, so there is nothing to clear.
            if (HoverBackground != null)
            {
                _activeBrush = null;
                InvalidateVisual();
            }
        }

        /// <summary>
        /// Returns the viewport's spread. Assignments are ignored.
        /// </summary>
        IBackgroundHoverManager IBackgroundHoverSupport.HoverManager 
        { 
            get => _viewport?.Spread; 
            set { }
        }
    }
    /// <summary>
    /// Merged header cell background. A column header extends its fill one unit upward and draws a
    /// horizontal gridline at y = −0.5. A row header extends one unit leftward and draws a vertical
    /// gridline at x = −0.5. The half-unit coordinate centres a one-pixel pen on a pixel row or
    /// column.
    /// </summary>
    internal sealed class HeaderMergedCellBackground : CellBackground
    {
        bool _isColumnHeader;

        public HeaderMergedCellBackground(Viewport viewport, int row, int column, bool isColumnHeader,
            Brush background, Brush hoverBackground) : base(viewport, row, column, background, hoverBackground)
        {
            _isColumnHeader = isColumnHeader;
        }
        protected override void OnRender(DrawingContext drawingContext)
        {
            // A null GridlineStroke skips the line and paints only the fill.
            var pen = _viewport.GridlineStroke;
            var renderSize = this.RenderSize;
            if (_isColumnHeader)
            {
                drawingContext.DrawRectangle(_activeBrush ?? Background, null, new Rect(0, -1, renderSize.Width, renderSize.Height + 1));
                if (pen != null)
                {
                    drawingContext.DrawLine(pen, new Point(0, -0.5), new Point(renderSize.Width, -0.5));
                }
            }
            else
            {
                drawingContext.DrawRectangle(_activeBrush ?? Background, null, new Rect(-1, 0, renderSize.Width + 1, renderSize.Height));
                if (pen != null)
                {
                    drawingContext.DrawLine(pen, new Point(-0.5, 0), new Point(-0.5, renderSize.Height));
                }
            }

        }
    }
}
