/*
 * Draws the colored frame around one formula reference range as a panel of child rectangles: a
 * faint filled background, up to four edge strips and up to four corner handles, each handle over
 * a white square. MeasureOverride discards and rebuilds every child from the side-visibility
 * flags, the item's Color, CanChangeBoundsByUI and IgnoreMouseEvent. ArrangeOverride then places
 * the children around finalSize, mostly outside the panel's own bounds. Hover state lives on the
 * FormulaSelectionItem: the strip and corner handlers set it and ask the parent
 * FormulaSelectionLayer to refresh. GetPosition maps a hit strip or corner back to the edge or
 * corner it stands for.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet
{
    internal class FormulaSelectionFrame : System.Windows.Controls.Panel
    {
        FormulaSelectionLayer _formulaSelectionLayer;
        /// <summary>
        /// Source of Range, Color and the hover flag; the frame keeps no hover state of its own, so
        /// hover survives the child rebuilds in MeasureOverride.
        /// </summary>
        FormulaSelectionItem _selectionItem;
        /// <summary>
        /// Edge strips, created in CreateBorder only for visible sides when Color is set;
        /// ArrangeOverride places them only under the same visibility flags.
        /// </summary>
        RectangleExtend _leftBorder, _rightBorder, _topBorder, _bottomBorder;
        /// <summary>
        /// Faint fill behind the whole range with a white stroke; it is not hit-testable, so clicks
        /// inside the range are not taken by it.
        /// </summary>
        Rectangle _backgroundBorderRect;
        /// <summary>
        /// White squares drawn under the colored corner handles, one unit larger on each side,
        /// which gives every handle a white outline.
        /// </summary>
        Rectangle _leftTopBackground, _rightTopBackground, _leftBottomBackground, _rightBottomBackground;
        /// <summary>
        /// Corner handles, created only where both adjoining sides are visible.
        /// </summary>
        RectangleExtend _leftTop, _rightTop, _leftBottom, _rightBottom;
        /// <summary>
        /// Read only by MeasureOverride when it rebuilds the children and by ArrangeOverride when
        /// it places them, so a change shows after the next layout pass.
        /// </summary>
        bool _isLeftVisible, _isRightVisible, _isTopVisible, _isBottomVisible;
        /// <summary>
        /// When false, no corners are created, the strips take no mouse input, and ArrangeOverride
        /// gives them a fixed thickness that ignores hover.
        /// </summary>
        bool _canChangeBoundsByUI = true;
        /// <summary>
        /// Side length of a corner handle and thickness of an edge strip, in layout units; hover
        /// adds 1 to both.
        /// </summary>
        const int CORNER_SIZE = 5;
        const int BORDER_SIZE = 2;

        /// <summary>
        /// These setters only store the value and trigger no layout, so the new value takes effect
        /// when the frame is next measured and arranged.
        /// </summary>
        public bool IsLeftVisible { get => _isLeftVisible; set { if (_isLeftVisible != value) _isLeftVisible = value; } }
        public bool IsRightVisible { get => _isRightVisible; set { if (_isRightVisible != value) _isRightVisible = value; } }
        public bool IsTopVisible { get => _isTopVisible; set { if (_isTopVisible != value) _isTopVisible = value; } }
        public bool IsBottomVisible { get => _isBottomVisible; set { if (_isBottomVisible != value) _isBottomVisible = value; } }
        public GrapeCity.CalcEngine.RangeReference Range => _selectionItem.Range;

        /// <summary>
        /// Reads and writes the item's flag. A change asks the parent layer to refresh, and
        /// ArrangeOverride uses the flag to thicken strips and corners by 1.
        /// </summary>
        public bool IsMouseOvering
        {
            get => _selectionItem.IsMouseOvering;
            set
            {
                if (IsMouseOvering != value)
                {
                    _selectionItem.IsMouseOvering = value;
                    UpdateVisibilities();
                }
            }
        }

        public bool IsFlickering => false;

        public bool IgnoreMouseEvent { get; set; }

        /// <summary>
        /// A change asks the parent layer to refresh; the children built from this flag change only
        /// on the next measure pass.
        /// </summary>
        public bool CanChangeBoundsByUI
        {
            get => _canChangeBoundsByUI;
            set
            {
                if (_canChangeBoundsByUI != value)
                {
                    _canChangeBoundsByUI = value;
                    UpdateVisibilities();
                }
            }
        }

        public FormulaSelectionItem SelectionItem => _selectionItem;

        public FormulaSelectionFrame(FormulaSelectionLayer formulaSelectionLayer, FormulaSelectionItem selectionItem)
        {
            _formulaSelectionLayer = formulaSelectionLayer;
            // Aliased edges keep the 1- and 2-unit strips from being anti-aliased into blurred,
            // lighter lines.
            this.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
            _selectionItem = selectionItem;
        }

        public Rect Bounds { get; set; }

        void UpdateVisibilities()
        {
            // Parent must be a FormulaSelectionLayer or null. A null parent makes this a no-op,
            // while a parent of any other type makes the cast throw.
            var selectionLayer = (FormulaSelectionLayer)this.Parent;
            selectionLayer?.UpdateVisibilities();
        }

        /// <summary>
        /// Adds a white square and then a colored handle for each corner whose two sides are
        /// visible, so the handle draws on top of its square. Nothing is created without a Color,
        /// when bounds can't change from the UI, or when mouse events are ignored. Top-left and
        /// bottom-right get the NWSE resize cursor, and the other two get NESW.
        /// </summary>
        void CreateCorners(FormulaSelectionItem selectionItem)
        {
            if (selectionItem.Color != null && _canChangeBoundsByUI && !IgnoreMouseEvent)
            {
                SolidColorBrush whiteBrush = Brushes.White;
                Brush brush = selectionItem.Color;
                if (_isLeftVisible && _isTopVisible)
                {
                    _leftTopBackground = new Rectangle() { Fill = whiteBrush };
                    _leftTop = new RectangleExtend(new Rectangle() { Fill = brush });
                    _leftTop.Cursor = Cursors.SizeNWSE;
                    SetMouseOveringEvent(_leftTop);
                    this.Children.Add(_leftTopBackground);
                    this.Children.Add(_leftTop);
                }
                if (_isRightVisible && _isTopVisible)
                {
                    _rightTopBackground = new Rectangle() { Fill = whiteBrush };
                    _rightTop = new RectangleExtend(new Rectangle() { Fill = brush });
                    _rightTop.Cursor = Cursors.SizeNESW;
                    this.Children.Add(_rightTopBackground);
                    SetMouseOveringEvent(_rightTop);
                    this.Children.Add(_rightTop);
                }
                if (_isLeftVisible && _isBottomVisible)
                {
                    _leftBottomBackground = new Rectangle() { Fill = whiteBrush };
                    _leftBottom = new RectangleExtend(new Rectangle() { Fill = brush });
                    _leftBottom.Cursor = Cursors.SizeNESW;
                    SetMouseOveringEvent(_leftBottom);
                    this.Children.Add(_leftBottomBackground);
                    this.Children.Add(_leftBottom);
                }
                if (_isRightVisible && _isBottomVisible)
                {
                    _rightBottomBackground = new Rectangle() { Fill = whiteBrush };
                    _rightBottom = new RectangleExtend(new Rectangle() { Fill = brush });
                    _rightBottom.Cursor = Cursors.SizeNWSE;
                    SetMouseOveringEvent(_rightBottom);
                    this.Children.Add(_rightBottomBackground);
                    this.Children.Add(_rightBottom);
                }
            }
        }

        /// <summary>
        /// With a Color, adds the background rectangle first, so it sits under the strips and
        /// corners added after it. Without a Color, nothing is added.
        /// </summary>
        void CreateInnerBorders(FormulaSelectionItem selectionItem)
        {
            SolidColorBrush greenBrush = Brushes.Green;
            SolidColorBrush whiteBrush = Brushes.White;
            int cornerSize;
            if (selectionItem.Color != null)
            {
                // Cloning before setting Opacity leaves the item's own brush, also used for the
                // strips, fully opaque. A frozen brush such as Brushes.Black would throw if its
                // Opacity were changed directly.
                Brush bgColor = selectionItem.Color.Clone() as Brush;
                bgColor.Opacity = 0.1;
                cornerSize = 4;
                _backgroundBorderRect = new Rectangle();
                _backgroundBorderRect.IsHitTestVisible = false;
                _backgroundBorderRect.StrokeThickness = BORDER_SIZE * 1d;
                _backgroundBorderRect.Stroke = whiteBrush;
                _backgroundBorderRect.Fill = bgColor;
                this.Children.Add(_backgroundBorderRect);
            }
            else
            {
                cornerSize = BORDER_SIZE;
            }
        }

        /// <summary>
        /// Adds one strip per visible side, all in the item's brush with the moving cursor. The
        /// strips get hover and press handlers only when bounds can change from the UI and mouse
        /// events aren't ignored. Otherwise they are removed from hit testing, so neither the
        /// cursor nor the handlers take effect.
        /// </summary>
        void CreateBorder(FormulaSelectionItem selectionItem)
        {
            Brush brush = selectionItem.Color;
            if (selectionItem.Color != null)
            {
                if (_isLeftVisible)
                {
                    _leftBorder = new RectangleExtend(new Rectangle() { Fill = brush });
                    _leftBorder.Cursor = SpreadCursors.GetCursor(SpreadCursorType.Moving);
                    if (_canChangeBoundsByUI && !IgnoreMouseEvent)
                        SetMouseOveringEvent(_leftBorder);
                    else
                        _leftBorder.IsHitTestVisible = false;
                    this.Children.Add(_leftBorder);
                }
                if (IsRightVisible)
                {
                    _rightBorder = new RectangleExtend(new Rectangle() { Fill = brush });
                    _rightBorder.Cursor = SpreadCursors.GetCursor(SpreadCursorType.Moving);
                    if (_canChangeBoundsByUI && !IgnoreMouseEvent)
                        SetMouseOveringEvent(_rightBorder);
                    else
                        _rightBorder.IsHitTestVisible = false;
                    this.Children.Add(_rightBorder);
                }
                if (IsTopVisible)
                {
                    _topBorder = new RectangleExtend(new Rectangle() { Fill = brush });
                    _topBorder.Cursor = SpreadCursors.GetCursor(SpreadCursorType.Moving);
                    if (_canChangeBoundsByUI && !IgnoreMouseEvent)
                        SetMouseOveringEvent(_topBorder);
                    else
                        _topBorder.IsHitTestVisible = false;
                    this.Children.Add(_topBorder);
                }
                if (IsBottomVisible)
                {
                    _bottomBorder = new RectangleExtend(new Rectangle() { Fill = brush });
                    _bottomBorder.Cursor = SpreadCursors.GetCursor(SpreadCursorType.Moving);
                    if (_canChangeBoundsByUI && !IgnoreMouseEvent)
                        SetMouseOveringEvent(_bottomBorder);
                    else
                        _bottomBorder.IsHitTestVisible = false;
                    this.Children.Add(_bottomBorder);
                }
            }
        }

        /// <summary>
        /// Handlers are added on each call; because MeasureOverride builds new elements every pass,
        /// each element gets them once. A null element is skipped.
        /// </summary>
        void SetMouseOveringEvent(UIElement element)
        {
            if (element != null)
            {
                element.MouseEnter += UIElement_MouseEnter;
                element.MouseLeave += UIElement_MouseLeave;
                element.MouseDown += UIElement_MouseDown;
            }
        }

        void UIElement_MouseDown(object sender, MouseButtonEventArgs e)
        {
            IsMouseOvering = true;
        }

        /// <summary>
        /// Leaving a strip with the left button held keeps the hover state, so the thicker drawing
        /// stays during a drag. MouseDown and MouseEnter both set it.
        /// </summary>
        void UIElement_MouseLeave(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
                IsMouseOvering = false;
        }

        void UIElement_MouseEnter(object sender, MouseEventArgs e)
        {
            IsMouseOvering = true;
        }

        /// <summary>
        /// Each entry is divided by borderThickness: a thickness of 2 gives {3.5, 1}, 0.5 gives
        /// {14, 4}, and 0 yields infinities.
        /// </summary>
        System.Windows.Media.DoubleCollection CreateDoubleCollection(double borderThickness)
        {
            DoubleCollection doubleCollection = new DoubleCollection();
            doubleCollection.Add(7 / borderThickness);
            doubleCollection.Add(2 / borderThickness);
            return doubleCollection;
        }

        /// <summary>
        /// Clearing first discards the previous pass's elements, so changes to side visibility,
        /// Color or IgnoreMouseEvent are applied fresh each pass. Build order is drawing order:
        /// background, then strips, then each white square before its handle. Children are measured
        /// so they can be arranged, but the panel's desired size comes from the base class, not
        /// from them.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            if (this.Children.Count != 0)
                this.Children.Clear();

            CreateInnerBorders(_selectionItem);

            CreateBorder(_selectionItem);

            CreateCorners(_selectionItem);

            foreach (FrameworkElement child in this.Children)
                child.Measure(availableSize);
            return base.MeasureOverride(availableSize);
        }

        /// <summary>
        /// Places the children around finalSize, mostly outside it, so the frame surrounds the
        /// cells rather than covering them. mouseOveringSize adds 1 unit of thickness on hover.
        /// RectangleExtend.ArrangeInternal then widens the hit area of each strip and handle by 3
        /// units on every side.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            int mouseOveringSize = IsMouseOvering ? 1 : 0;
            double flickerGap = (IsFlickering && !IgnoreMouseEvent) ? 5 : 0;
            if (IsFlickering)
            {
                if (_isLeftVisible)
                {
                    if (_isTopVisible && _isBottomVisible)
                        _leftBorder?.ArrangeInternal(new Rect(-BORDER_SIZE - mouseOveringSize, -BORDER_SIZE + flickerGap, 1 + mouseOveringSize, flickerGap == 0 ? finalSize.Height + BORDER_SIZE + 1 : Math.Max(0, finalSize.Height - flickerGap - BORDER_SIZE)));
                    else if (_isTopVisible)
                        _leftBorder?.ArrangeInternal(new Rect(-BORDER_SIZE - mouseOveringSize, -BORDER_SIZE + flickerGap, 1 + mouseOveringSize, flickerGap == 0 ? finalSize.Height + BORDER_SIZE + 1 : Math.Max(0, finalSize.Height - flickerGap / 2 - BORDER_SIZE)));
                    else
                        _leftBorder?.ArrangeInternal(new Rect(-BORDER_SIZE - mouseOveringSize, 0, 1 + mouseOveringSize, flickerGap == 0 ? finalSize.Height + BORDER_SIZE + 1 : Math.Max(0, finalSize.Height - flickerGap / 2 - BORDER_SIZE)));
                }

                if (_isRightVisible)
                {
                    if (_isTopVisible && _isBottomVisible)
                        _rightBorder?.ArrangeInternal(new Rect(finalSize.Width, -BORDER_SIZE + flickerGap, 1 + mouseOveringSize, flickerGap == 0 ? finalSize.Height + BORDER_SIZE + 1 : Math.Max(0, finalSize.Height - flickerGap - BORDER_SIZE)));
                    else if (_isTopVisible)
                        _rightBorder?.ArrangeInternal(new Rect(finalSize.Width, -BORDER_SIZE + flickerGap, 1 + mouseOveringSize, flickerGap == 0 ? finalSize.Height + BORDER_SIZE + 1 : Math.Max(0, finalSize.Height - flickerGap / 2 - BORDER_SIZE)));
                    else
                        _rightBorder?.ArrangeInternal(new Rect(finalSize.Width, 0, 1 + mouseOveringSize, flickerGap == 0 ? finalSize.Height + BORDER_SIZE + 1 : Math.Max(0, finalSize.Height - flickerGap / 2 - BORDER_SIZE)));
                }

                if (_isTopVisible)
                {
                    if (_isLeftVisible && _isRightVisible)
                        _topBorder?.ArrangeInternal(new Rect(-BORDER_SIZE + flickerGap, -BORDER_SIZE - mouseOveringSize, flickerGap == 0 ? finalSize.Width + BORDER_SIZE + 1 : Math.Max(0, finalSize.Width - flickerGap - BORDER_SIZE), 1 + mouseOveringSize));
                    else if (_isLeftVisible)
                        _topBorder?.ArrangeInternal(new Rect(-BORDER_SIZE + flickerGap, -BORDER_SIZE - mouseOveringSize, flickerGap == 0 ? finalSize.Width + BORDER_SIZE + 1 : Math.Max(0, finalSize.Width - flickerGap / 2 - BORDER_SIZE), 1 + mouseOveringSize));
                    else
                        _topBorder?.ArrangeInternal(new Rect(-BORDER_SIZE + flickerGap, -BORDER_SIZE - mouseOveringSize, flickerGap == 0 ? finalSize.Width + BORDER_SIZE + 1 : Math.Max(0, finalSize.Width - flickerGap / 2 - BORDER_SIZE), 1 + mouseOveringSize));
                }

                if (_isBottomVisible)
                {
                    if (_isLeftVisible && _isRightVisible)
                        _bottomBorder?.ArrangeInternal(new Rect(-BORDER_SIZE + flickerGap, finalSize.Height, flickerGap == 0 ? finalSize.Width + BORDER_SIZE + 1 : Math.Max(0, finalSize.Width - flickerGap - BORDER_SIZE), 1 + mouseOveringSize));
                    else if (_isLeftVisible)
                        _bottomBorder?.ArrangeInternal(new Rect(-BORDER_SIZE + flickerGap, finalSize.Height, flickerGap == 0 ? finalSize.Width + BORDER_SIZE + 1 : Math.Max(0, finalSize.Width - flickerGap / 2 - BORDER_SIZE), 1 + mouseOveringSize));
                    else
                        _bottomBorder?.ArrangeInternal(new Rect(-BORDER_SIZE + flickerGap, finalSize.Height, flickerGap == 0 ? finalSize.Width + BORDER_SIZE + 1 : Math.Max(0, finalSize.Width - flickerGap / 2 - BORDER_SIZE), 1 + mouseOveringSize));
                }
            }
            else
            {
                // Example for finalSize 100x20, all sides visible, flickerGap 0 and no hover: the
                // left strip is (-2,-2,2,23), the right (99,-2,2,23), the top (-2,-2,103,2) and
                // the bottom (-2,19,103,2). Hover adds 1 unit on the outer side of every strip,
                // e.g. the left strip becomes (-3,-2,3,23).
                if (_selectionItem.Color != null)
                {
                    // The fixed strips used when bounds can't change from the UI ignore hover and
                    // neighbour visibility: for 100x20 the left strip is (-2,-2,2,23).
                    if (_isLeftVisible)
                    {
                        // When a neighbouring side is missing, the strip stops at that edge
                        // instead of running past it. With only the top visible, the left strip
                        // spans -2 to Height; with neither top nor bottom, it spans 0 to Height.
                        if (_canChangeBoundsByUI)
                        {
                            if (_isTopVisible && _isBottomVisible)
                                _leftBorder?.ArrangeInternal(new Rect(-BORDER_SIZE - mouseOveringSize, flickerGap == 0 ? -BORDER_SIZE : 1 + BORDER_SIZE, BORDER_SIZE + mouseOveringSize, flickerGap == 0 ? finalSize.Height + 1 + BORDER_SIZE : Math.Max(0, finalSize.Height - flickerGap - BORDER_SIZE)));
                            else if (_isTopVisible)
                                _leftBorder?.ArrangeInternal(new Rect(-BORDER_SIZE - mouseOveringSize, flickerGap == 0 ? -BORDER_SIZE : 1 + BORDER_SIZE, BORDER_SIZE + mouseOveringSize, flickerGap == 0 ? finalSize.Height + BORDER_SIZE : Math.Max(0, finalSize.Height - flickerGap / 2 - BORDER_SIZE)));
                            else
                                _leftBorder?.ArrangeInternal(new Rect(-BORDER_SIZE - mouseOveringSize, 0, BORDER_SIZE + mouseOveringSize, flickerGap == 0 ? finalSize.Height : Math.Max(0, finalSize.Height - flickerGap / 2 - BORDER_SIZE)));
                        }
                        else
                            _leftBorder?.ArrangeInternal(new Rect(-BORDER_SIZE, -BORDER_SIZE, 2, finalSize.Height + 1 + BORDER_SIZE));
                    }
                    // Right strips start at Width - 1, so they cover the last unit inside the
                    // range, while left strips lie fully outside. The bottom strips at Height - 1
                    // do the same against the top.
                    if (_isRightVisible)
                    {
                        if (_canChangeBoundsByUI)
                        {
                            if (_isTopVisible & _isBottomVisible)
                                _rightBorder?.ArrangeInternal(new Rect(finalSize.Width - 1, flickerGap == 0 ? -BORDER_SIZE : 1 + BORDER_SIZE, BORDER_SIZE + mouseOveringSize, flickerGap == 0 ? finalSize.Height + 1 + BORDER_SIZE : Math.Max(0, finalSize.Height - flickerGap - BORDER_SIZE)));
                            else if (_isTopVisible)
                                _rightBorder?.ArrangeInternal(new Rect(finalSize.Width - 1, flickerGap == 0 ? -BORDER_SIZE : 1 + BORDER_SIZE, BORDER_SIZE + mouseOveringSize, flickerGap == 0 ? finalSize.Height + BORDER_SIZE : Math.Max(0, finalSize.Height - flickerGap / 2 - BORDER_SIZE)));
                            else
                                _rightBorder?.ArrangeInternal(new Rect(finalSize.Width - 1, 0, BORDER_SIZE + mouseOveringSize, flickerGap == 0 ? finalSize.Height : Math.Max(0, finalSize.Height - flickerGap / 2 - BORDER_SIZE)));
                        }
                        else
                            _rightBorder?.ArrangeInternal(new Rect(finalSize.Width - 1, -BORDER_SIZE, BORDER_SIZE, finalSize.Height + 1 + BORDER_SIZE));
                    }
                    if (_isTopVisible)
                    {
                        if (_canChangeBoundsByUI)
                        {
                            // In the full case the top strip runs from -2 to Width + 1, covering
                            // the ends of the left strip (-2..0) and the right strip
                            // (Width-1..Width+1).
                            if (_isLeftVisible && _isRightVisible)
                                _topBorder?.ArrangeInternal(new Rect(flickerGap == 0 ? -BORDER_SIZE : 1 + BORDER_SIZE, -BORDER_SIZE - mouseOveringSize, flickerGap == 0 ? finalSize.Width + BORDER_SIZE + 1 : Math.Max(0, finalSize.Width - flickerGap - BORDER_SIZE), BORDER_SIZE + mouseOveringSize));
                            else if (_isLeftVisible)
                                _topBorder?.ArrangeInternal(new Rect(flickerGap == 0 ? -BORDER_SIZE : 1 + BORDER_SIZE, -BORDER_SIZE - mouseOveringSize, flickerGap == 0 ? finalSize.Width + BORDER_SIZE : Math.Max(0, finalSize.Width - flickerGap / 2 - BORDER_SIZE), BORDER_SIZE + mouseOveringSize));
                            else
                                _topBorder?.ArrangeInternal(new Rect(0, -BORDER_SIZE - mouseOveringSize, flickerGap == 0 ? finalSize.Width : Math.Max(0, finalSize.Width - flickerGap / 2 - BORDER_SIZE), BORDER_SIZE + mouseOveringSize));
                        }
                        else
                            _topBorder?.ArrangeInternal(new Rect(0, -BORDER_SIZE, finalSize.Width, BORDER_SIZE));
                    }
                    if (_isBottomVisible)
                    {
                        if (_canChangeBoundsByUI)
                        {
                            if (_isLeftVisible && _isRightVisible)
                                _bottomBorder?.ArrangeInternal(new Rect(flickerGap == 0 ? -BORDER_SIZE : 1 + BORDER_SIZE, finalSize.Height - 1, flickerGap == 0 ? finalSize.Width + BORDER_SIZE + 1 : Math.Max(0, finalSize.Width - flickerGap - BORDER_SIZE), BORDER_SIZE + mouseOveringSize));
                            else if (_isLeftVisible)
                                _bottomBorder?.ArrangeInternal(new Rect(flickerGap == 0 ? -BORDER_SIZE : 1 + BORDER_SIZE, finalSize.Height - 1, flickerGap == 0 ? finalSize.Width + BORDER_SIZE : Math.Max(0, finalSize.Width - flickerGap / 2 - BORDER_SIZE), BORDER_SIZE + mouseOveringSize));
                            else
                                _bottomBorder?.ArrangeInternal(new Rect(0, finalSize.Height - 1, flickerGap == 0 ? finalSize.Width : Math.Max(0, finalSize.Width - flickerGap / 2 - BORDER_SIZE), BORDER_SIZE + mouseOveringSize));
                        }
                        else
                            _bottomBorder?.ArrangeInternal(new Rect(0, finalSize.Height - 1, finalSize.Width, BORDER_SIZE));
                    }

                }
            }

            // The background and corners are placed only when Color is set and mouse events aren't
            // ignored. A corner that CreateCorners skipped is null, and the null-conditional call
            // skips it.
            if (_selectionItem.Color != null && !IgnoreMouseEvent)
            {
                // For 100x20 this gives (-1,-1,101,21), starting one unit out on the left and top.
                Rect backgroundRect = new Rect(-1, -1, finalSize.Width + .5 + .5, finalSize.Height + .5 + .5);
                _backgroundBorderRect.Arrange(backgroundRect);

                // The white backing squares are 7 units (8 on hover) and are offset so each
                // encloses its 5-unit (6 on hover) handle with a 1-unit ring. For example, the
                // top-left backing spans -4..3 and its handle -3..2.
                double size = CORNER_SIZE + BORDER_SIZE + mouseOveringSize;
                _leftTopBackground?.Arrange(new Rect(-size + BORDER_SIZE + 1, -size + BORDER_SIZE + 1, size, size));
                _rightTopBackground?.Arrange(new Rect(finalSize.Width - CORNER_SIZE + 1, -size + BORDER_SIZE + 1, size, size));
                _leftBottomBackground?.Arrange(new Rect(-size + BORDER_SIZE + 1, finalSize.Height - CORNER_SIZE + 1, size, size));
                _rightBottomBackground?.Arrange(new Rect(finalSize.Width - CORNER_SIZE + 1, finalSize.Height - CORNER_SIZE + 1, size, size));

                // Handles cover the strip crossings: for width 100 the top-right handle spans
                // 97..102 across the right strip at 99..101.
                size = CORNER_SIZE + mouseOveringSize;
                _leftTop?.ArrangeInternal(new Rect(-size + BORDER_SIZE, -size + BORDER_SIZE, size, size));
                _rightTop?.ArrangeInternal(new Rect(finalSize.Width - CORNER_SIZE + BORDER_SIZE, -size + BORDER_SIZE, size, size));
                _leftBottom?.ArrangeInternal(new Rect(-size + BORDER_SIZE, finalSize.Height - CORNER_SIZE + BORDER_SIZE, size, size));
                _rightBottom?.ArrangeInternal(new Rect(finalSize.Width - CORNER_SIZE + BORDER_SIZE, finalSize.Height - CORNER_SIZE + BORDER_SIZE, size, size));
            }

            return base.ArrangeOverride(finalSize);
        }

        /// <summary>
        /// Compares the element by reference against the current strips and handles to tell which
        /// edge or corner it stands for. An element that matches none of them falls back to Left.
        /// </summary>
        internal PositionSelection GetPosition(RectangleExtend rectangleExtend)
        {
            if (rectangleExtend == _leftBorder)
                return PositionSelection.Left;
            else if (rectangleExtend == _rightBorder)
                return PositionSelection.Right;
            else if (rectangleExtend == _topBorder)
                return PositionSelection.Top;
            else if (rectangleExtend == _bottomBorder)
                return PositionSelection.Bottom;
            else if (rectangleExtend == _leftTop)
                return PositionSelection.LeftTop;
            else if (rectangleExtend == _rightTop)
                return PositionSelection.RightTop;
            else if (rectangleExtend == _leftBottom)
                return PositionSelection.LeftBottom;
            else if (rectangleExtend == _rightBottom)
                return PositionSelection.RightBottom;
            return PositionSelection.Left;
        }
    }
}
