/*
 * Draws horizontal and vertical grid lines as a Canvas overlay on the item area of a GcListBox. A
 * change to any of the four grid-line dependency properties, or to the canvas size, calls Refresh.
 * Refresh guards against reentry and runs RefreshCore. RefreshCore measures the scroll content
 * area and places three LinePresenter children over it. Between BeginRefresh and EndRefresh it
 * feeds them lines at offsets taken from the base-line arrays the owner returns, and UpdateZOrder
 * then decides whether horizontal lines stack above or below vertical ones.
 */
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace GrapeCity.Windows.InputMan.Internal
{
    internal sealed class ListBoxGridLinePresenter : Canvas
    {
        /// <summary>
        /// Shared zero-length result for the base-line getters, so RefreshCore can test Length
        /// without checking for null.
        /// </summary>
        private static double[] EMPTY_DOUBLE_ARRAY = (new double[0]);
        #region Properties

        /// <summary>
        /// Brush for the light half of Raised and Inset lines; it is set only by its white
        /// SolidColorBrush field initializer.
        /// </summary>
        private Brush HighlightLineBrush
        {
            get { return _highlightLineBrush; }
        }

        /// <summary>
        /// Set once by the constructor; RefreshCore does nothing while this or its ItemsPresenter
        /// is null.
        /// </summary>
        internal GcListBox OwnerListBox { get; private set; }

        public Brush HorizontalGridLineBrush
        {
            get { return (Brush)GetValue(HorizontalGridLineBrushProperty); }
            set { SetValue(HorizontalGridLineBrushProperty, value); }
        }

        public Brush VerticalGridLineBrush
        {
            get { return (Brush)GetValue(VerticalGridLineBrushProperty); }
            set { SetValue(VerticalGridLineBrushProperty, value); }
        }

        public LineStyle HorizontalGridLineStyle
        {
            get { return (LineStyle)GetValue(HorizontalGridLineStyleProperty); }
            set { SetValue(HorizontalGridLineStyleProperty, value); }
        }

        public LineStyle VerticalGridLineStyle
        {
            get { return (LineStyle)GetValue(VerticalGridLineStyleProperty); }
            set { SetValue(VerticalGridLineStyleProperty, value); }
        }

        #endregion

        #region static property

        /// <summary>
        /// Each of the four properties redraws through OnGridLinePropertyChanged. The null brush
        /// and LineStyle.None defaults leave a direction undrawn, because RefreshCore needs both a
        /// non-None style and a non-null brush.
        /// </summary>
        public static readonly DependencyProperty HorizontalGridLineBrushProperty = DependencyProperty.Register(
            "HorizontalGridLineBrush",
            typeof(Brush),
            typeof(ListBoxGridLinePresenter),
            new PropertyMetadata((Brush)null, new PropertyChangedCallback(OnGridLinePropertyChanged)));

        public static readonly DependencyProperty VerticalGridLineBrushProperty = DependencyProperty.Register(
            "VerticalGridLineBrush",
            typeof(Brush),
            typeof(ListBoxGridLinePresenter),
            new PropertyMetadata((Brush)null, new PropertyChangedCallback(OnGridLinePropertyChanged)));

        public static readonly DependencyProperty HorizontalGridLineStyleProperty = DependencyProperty.Register(
            "HorizontalGridLineStyle",
            typeof(LineStyle),
            typeof(ListBoxGridLinePresenter),
            new PropertyMetadata(LineStyle.None, new PropertyChangedCallback(OnGridLinePropertyChanged)));

        public static readonly DependencyProperty VerticalGridLineStyleProperty = DependencyProperty.Register(
            "VerticalGridLineStyle",
            typeof(LineStyle),
            typeof(ListBoxGridLinePresenter),
            new PropertyMetadata(LineStyle.None, new PropertyChangedCallback(OnGridLinePropertyChanged)));

        /// <summary>
        /// Ignores senders of any other type; for this presenter a property change leads to a full
        /// redraw.
        /// </summary>
        private static void OnGridLinePropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            ListBoxGridLinePresenter view = sender as ListBoxGridLinePresenter;

            if (view != null)
            {
                view.Refresh();
            }
        }

        #endregion

        #region ctor

        /// <summary>
        /// Children stack by ZIndex: vertical lines at 1 and highlight lines at 3 are fixed. The
        /// horizontal presenter starts at the default 0, and UpdateZOrder sets it to 0 or 2 after
        /// each redraw.
        /// </summary>
        public ListBoxGridLinePresenter(GcListBox owner)
        {
            OwnerListBox = owner;

            this.Children.Add(_verticalLinePresenter);
            this.Children.Add(_horizontalLinePresenter);
            this.Children.Add(_highlightLinePresenter);

            _verticalLinePresenter.SetValue(Panel.ZIndexProperty, 1);
            _highlightLinePresenter.SetValue(Panel.ZIndexProperty, 3);

            // Resizing changes the area the lines must cover, so every size change redraws.
            SizeChanged += (object o, SizeChangedEventArgs e) => Refresh();
        }

        private Brush _highlightLineBrush = new SolidColorBrush(Colors.White);
        private LinePresenter _horizontalLinePresenter = new LinePresenter();
        private LinePresenter _verticalLinePresenter = new LinePresenter();
        private LinePresenter _highlightLinePresenter = new LinePresenter();

        #endregion

        #region method

        /// <summary>
        /// _isRefreshing marks a redraw in progress; _needRefresh records that another Refresh call
        /// arrived during it.
        /// </summary>
        private bool _isRefreshing;
        private bool _needRefresh;

        /// <summary>
        /// A call that arrives while RefreshCore is running only sets _needRefresh. When the
        /// running pass ends, one more pass is queued on the dispatcher instead of recursing, so
        /// several nested requests collapse into a single follow-up.
        /// </summary>
        public void Refresh()
        {
            if (_isRefreshing)
            {
                _needRefresh = true;
                return;
            }

            _needRefresh = false;
            _isRefreshing = true;
            try
            {
                RefreshCore();
            }
            finally
            {
                // Clearing the flag in finally keeps later calls from being ignored if RefreshCore
                // throws; in that case the queued follow-up is not posted, because the exception
                // leaves the method first.
                _isRefreshing = false;
            }

            if (_needRefresh)
            {
                base.Dispatcher.BeginInvoke(new Action(() => Refresh()));
            }
        }
        /// <summary>
        /// Content area in this canvas's coordinates, kept so the clip regions added by the update
        /// methods can span its full width or height.
        /// </summary>
        private Rect _bounds;

        public void RefreshCore()
        {
            if (OwnerListBox == null || OwnerListBox.ItemsPresenter == null)
            {
                return;
            }

            _bounds = GetBounds();

            // Presenters are opened with BeginRefresh before any line or clip region is added and
            // closed with EndRefresh at the end, even when one receives nothing in this pass.
            _horizontalLinePresenter.BeginRefresh();
            _verticalLinePresenter.BeginRefresh();
            _highlightLinePresenter.BeginRefresh();

            // All three presenters sit at the content area's origin and get bounds starting at
            // zero, so base-line values are used as offsets from that origin.
            _horizontalLinePresenter.SetValue(Canvas.LeftProperty, _bounds.X);
            _horizontalLinePresenter.SetValue(Canvas.TopProperty, _bounds.Y);
            _verticalLinePresenter.SetValue(Canvas.LeftProperty, _bounds.X);
            _verticalLinePresenter.SetValue(Canvas.TopProperty, _bounds.Y);
            _highlightLinePresenter.SetValue(Canvas.LeftProperty, _bounds.X);
            _highlightLinePresenter.SetValue(Canvas.TopProperty, _bounds.Y);

            _horizontalLinePresenter.SetBounds(new Rect(new Point(), new Point(_bounds.Width, _bounds.Height)));
            _verticalLinePresenter.SetBounds(new Rect(new Point(), new Point(_bounds.Width, _bounds.Height)));
            _highlightLinePresenter.SetBounds(new Rect(new Point(), new Point(_bounds.Width, _bounds.Height)));

            var horizontalBaseLines = GetHorizontalBaseLines();
            var verticalBaseLines = GetVerticalBaseLines();
            // The first entry of each array acts as the leading edge. It becomes the start
            // coordinate of lines in the other direction and is never drawn itself, since both
            // update loops start at index 1.
            var paddingLeft = verticalBaseLines.Length != 0 ? verticalBaseLines[0] : 0;
            var paddingTop = horizontalBaseLines.Length != 0 ? horizontalBaseLines[0] : 0;
            var rightEdge = _bounds.Width;
            var bottomEdge = _bounds.Height;

            // A direction is drawn only when its style is not None, its base-line array is
            // non-empty and its brush is not null.
            if (VerticalGridLineStyle != LineStyle.None && verticalBaseLines.Length != 0 && VerticalGridLineBrush != null)
            {
                // Example: base lines {0, 50, 100, 150} with width 150 give false, so only 50 and
                // 100 are drawn; with width 200 the line for 150 is drawn too.
                bool drawLastLine = verticalBaseLines[verticalBaseLines.Length - 1] < rightEdge;
                // Vertical lines run from paddingTop to the bottom edge; for example, paddingTop 2
                // and height 100 give a length of 98.
                var length = bottomEdge - paddingTop;

                UpdateVerticalGridLines(verticalBaseLines, paddingTop, rightEdge, length, drawLastLine);
            }

            if (HorizontalGridLineStyle != LineStyle.None && horizontalBaseLines.Length != 0 && HorizontalGridLineBrush != null)
            {
                // Horizontal lines run from paddingLeft to the right edge of the content area.
                var length = rightEdge - paddingLeft;

                UpdateHorizontalGridLines(horizontalBaseLines, paddingLeft, bottomEdge, length);
            }

            _horizontalLinePresenter.EndRefresh();
            _verticalLinePresenter.EndRefresh();
            _highlightLinePresenter.EndRefresh();

            // Z order is settled after the lines so it matches the current pair of styles.
            UpdateZOrder();
        }

        [Flags]
        enum LineClipMode
        {
            None = 0,
            Partial_ClipHorizontal = 1 << 0,
            ClipHorizontal = 1 << 1,
            Partial_ClipVertical = 1 << 2,
            ClipVertical = 1 << 3,
            Both_Partial = Partial_ClipHorizontal | Partial_ClipVertical,
            Both_HorizontalOnTop = Partial_ClipHorizontal | ClipVertical,
            Both_VerticalOnTop = ClipHorizontal | Partial_ClipVertical,
            Both = ClipHorizontal | ClipVertical,
        }

        /// <summary>
        /// Offsets are measured back from each base line. A single line goes at base-1 and Thick at
        /// base-2. Raised puts the highlight at base-2 and the grid line at base-1, while Inset
        /// swaps them.
        /// </summary>
        private void UpdateVerticalGridLines(
            double[] vBaseLines,
            double topEdge,
            double rightEdge,
            double lineLength,
            bool drawLastLine)
        {
            var loopCount = vBaseLines.Length;
            // Dropping the last entry keeps a line that would sit on or past the right edge from
            // being drawn.
            if (!drawLastLine)
            {
                loopCount--;
            }

            for (var k = 1; k < loopCount; k++)
            {
                // Negative base lines lie before the content origin and are skipped.
                if (vBaseLines[k] < 0)
                    continue;

                switch (VerticalGridLineStyle)
                {
                    // For a base line at 50, lines go at 47 and 49. The horizontal presenter is
                    // clipped out at x 48, width 1, which is the gap between them. The highlight
                    // presenter is clipped out over x 47 to 50.
                    case LineStyle.Double:
                        _verticalLinePresenter.AddLine(vBaseLines[k] - 3, topEdge, lineLength, Orientation.Vertical, VerticalGridLineBrush, VerticalGridLineStyle);
                        _verticalLinePresenter.AddLine(vBaseLines[k] - 1, topEdge, lineLength, Orientation.Vertical, VerticalGridLineBrush, VerticalGridLineStyle);
                        _horizontalLinePresenter.AddClipOutRegion(new Rect(Math.Round(vBaseLines[k]) - 2, 0, 1, this._bounds.Height));
                        _highlightLinePresenter.AddClipOutRegion(new Rect(Math.Round(vBaseLines[k]) - 3, 0, 3, this._bounds.Height));
                        break;
                    case LineStyle.Raised:
                        _highlightLinePresenter.AddLine(vBaseLines[k] - 2, topEdge, lineLength, Orientation.Vertical, HighlightLineBrush, VerticalGridLineStyle);
                        _verticalLinePresenter.AddLine(vBaseLines[k] - 1, topEdge, lineLength, Orientation.Vertical, VerticalGridLineBrush, VerticalGridLineStyle);
                        break;
                    case LineStyle.Inset:
                        _verticalLinePresenter.AddLine(vBaseLines[k] - 2, topEdge, lineLength, Orientation.Vertical, VerticalGridLineBrush, VerticalGridLineStyle);
                        _highlightLinePresenter.AddLine(vBaseLines[k] - 1, topEdge, lineLength, Orientation.Vertical, HighlightLineBrush, VerticalGridLineStyle);
                        break;
                    case LineStyle.Thick:
                        _verticalLinePresenter.AddLine(vBaseLines[k] - 2, topEdge, lineLength, Orientation.Vertical, VerticalGridLineBrush, VerticalGridLineStyle);
                        break;
                    default:
                        _verticalLinePresenter.AddLine(vBaseLines[k] - 1, topEdge, lineLength, Orientation.Vertical, VerticalGridLineBrush, VerticalGridLineStyle);
                        break;
                }

                // Stops after the first line at or beyond the right edge; later base lines would
                // fall outside the area.
                if (vBaseLines[k] >= rightEdge)
                    break;
            }
        }
        
        /// <summary>
        /// Mirrors UpdateVerticalGridLines with x and y swapped, but has no drawLastLine rule. A
        /// base line at or past the bottom edge is still drawn, at its offset, before the loop
        /// stops.
        /// </summary>
        private void UpdateHorizontalGridLines(double[] hBaseLines, double leftEdge, double bottomEdge, double lineLength)
        {
            for (var k = 1; k < hBaseLines.Length; k++)
            {
                if (hBaseLines[k] < 0)
                    continue;

                switch (HorizontalGridLineStyle)
                {
                    case LineStyle.Double:
                        _horizontalLinePresenter.AddLine(leftEdge, hBaseLines[k] - 3, lineLength, Orientation.Horizontal, HorizontalGridLineBrush, HorizontalGridLineStyle);
                        _horizontalLinePresenter.AddLine(leftEdge, hBaseLines[k] - 1, lineLength, Orientation.Horizontal, HorizontalGridLineBrush, HorizontalGridLineStyle);
                        // For a base line at 30, the vertical presenter is clipped out over y 28,
                        // height 1, and the highlight presenter over y 27 to 30.
                        _verticalLinePresenter.AddClipOutRegion(new Rect(0, Math.Round((double)hBaseLines[k]) - 2, this._bounds.Width, 1));
                        _highlightLinePresenter.AddClipOutRegion(new Rect(0, Math.Round((double)hBaseLines[k]) - 3, this._bounds.Width, 3));
                        break;
                    case LineStyle.Raised:
                        _highlightLinePresenter.AddLine(leftEdge, hBaseLines[k] - 2, lineLength, Orientation.Horizontal, HighlightLineBrush, HorizontalGridLineStyle);
                        _horizontalLinePresenter.AddLine(leftEdge, hBaseLines[k] - 1, lineLength, Orientation.Horizontal, HorizontalGridLineBrush, HorizontalGridLineStyle);
                        break;
                    case LineStyle.Inset:
                        _horizontalLinePresenter.AddLine(leftEdge, hBaseLines[k] - 2, lineLength, Orientation.Horizontal, HorizontalGridLineBrush, HorizontalGridLineStyle);
                        _highlightLinePresenter.AddLine(leftEdge, hBaseLines[k] - 1, lineLength, Orientation.Horizontal, HighlightLineBrush, HorizontalGridLineStyle);
                        break;
                    case LineStyle.Thick:
                        _horizontalLinePresenter.AddLine(leftEdge, hBaseLines[k] - 2, lineLength, Orientation.Horizontal, HorizontalGridLineBrush, HorizontalGridLineStyle);
                        break;
                    default:
                        _horizontalLinePresenter.AddLine(leftEdge, hBaseLines[k] - 1, lineLength, Orientation.Horizontal, HorizontalGridLineBrush, HorizontalGridLineStyle);
                        break;
                }

                if (hBaseLines[k] >= bottomEdge)
                    break;
            }
        }

        /// <summary>
        /// Maps the origin of the owner's ScrollContentPresenter into this canvas and pairs it with
        /// that presenter's actual size. When there is no such presenter, the canvas's own size at
        /// 0,0 is used.
        /// </summary>
        private Rect GetBounds()
        {
            var listBoxItemsPresenter = OwnerListBox.ScrollContentPresenter;
            if (OwnerListBox != null && listBoxItemsPresenter != null)
            {
                var parentBottomLeft = VisualTreeUtilities.TransformPointViaWindow(
                    listBoxItemsPresenter,
                    this,
                    OwnerListBox,
                    new Point());

                return new Rect(parentBottomLeft.X, parentBottomLeft.Y, listBoxItemsPresenter.ActualWidth, listBoxItemsPresenter.ActualHeight);
            }
            return new Rect(0, 0, ActualWidth, ActualHeight);
        }

        /// <summary>
        /// Returns the owner's m_eoy result, or the shared empty array when there is no owner or
        /// the result is null; RefreshCore treats these values as horizontal base lines.
        /// </summary>
        private double[] GetHorizontalBaseLines()
        {
            double[] lines = null;
            if (OwnerListBox != null)
            {
                lines = OwnerListBox.m_eoy();
            }

            if (lines != null)
            {
                return lines;
            }

            return EMPTY_DOUBLE_ARRAY;
        }

        /// <summary>
        /// Returns the owner's m_eoz result, or the shared empty array, for use as vertical base
        /// lines.
        /// </summary>
        private double[] GetVerticalBaseLines()
        {
            double[] lines = null;
            if (OwnerListBox != null)
            {
                lines = OwnerListBox.m_eoz();
            }
            if (lines != null)
            {
                return lines;
            }
            return EMPTY_DOUBLE_ARRAY;
        }

        /// <summary>
        /// Styles rank Double, Raised, Inset, Thick, then any other, and horizontal lines go on top
        /// when their style ranks at least as high as the vertical style. For example, horizontal
        /// Inset with vertical Thick gives true, while horizontal Inset with vertical Raised gives
        /// false; equal styles favour horizontal.
        /// </summary>
        private void UpdateZOrder()
        {
            var condition = false;

            switch (HorizontalGridLineStyle)
            {
                case LineStyle.Double:
                    condition = true;

                    break;
                case LineStyle.Raised:
                    if (VerticalGridLineStyle != LineStyle.Double)
                    {
                        condition = true;
                    }

                    break;
                case LineStyle.Inset:
                    if (VerticalGridLineStyle != LineStyle.Raised && VerticalGridLineStyle != LineStyle.Double)
                    {
                        condition = true;
                    }

                    break;
                case LineStyle.Thick:
                    if (VerticalGridLineStyle != LineStyle.Inset && VerticalGridLineStyle != LineStyle.Raised && VerticalGridLineStyle != LineStyle.Double)
                    {
                        condition = true;
                    }

                    break;
                default:
                    if (VerticalGridLineStyle != LineStyle.Thick && VerticalGridLineStyle != LineStyle.Inset && VerticalGridLineStyle != LineStyle.Raised && VerticalGridLineStyle != LineStyle.Double)
                    {
                        condition = true;
                    }

                    break;
            }

            // ZIndex 2 puts horizontal lines above the vertical presenter at 1, and 0 puts them
            // below it; the highlight presenter at 3 stays on top either way.
            if (condition)
            {
                _horizontalLinePresenter.SetValue(Panel.ZIndexProperty, 2);
            }
            else
            {
                _horizontalLinePresenter.SetValue(Panel.ZIndexProperty, 0);
            }
        }

        #endregion
    }
}
