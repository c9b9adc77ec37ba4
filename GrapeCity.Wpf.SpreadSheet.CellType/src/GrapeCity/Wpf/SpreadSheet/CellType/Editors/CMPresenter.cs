/*
 * Lays out a mask's char boxes in one row, applying a scroll viewport, content alignment and
 * borders. It places the input container's scroll viewer over the box being edited: as a 3-pixel
 * caret once input is completed, or as a white area sized to the text during IME composition.
 * SyncCharBox rebuilds the child list from the char boxes, adds the scroll viewer last, and finds
 * the box being edited. UpdateCaret records the edit index and the caret side, which
 * ArrangeOverride and SynCaretFace then read. The viewport is clamped on each arrange and written
 * back to the controller.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Windows.Media;


namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    internal class CMPresenter : Panel
    {
        private GcCharMask _gcCharMask;
        private CMInputContainer _inputContainer;

        /// <summary>
        /// Index of the char box being edited. When it is -1, ArrangeOverride shrinks the scroll
        /// viewer to an empty rect.
        /// </summary>
        private int _currentEditIndex = -1;
        /// <summary>
        /// True when the caret sits on the left edge of the current box, false for the right edge.
        /// </summary>
        private bool _caretAtLeft = true;
        /// <summary>
        /// Horizontal viewport offset taken from the last arrange. A nonzero value makes size
        /// changes trigger a fresh arrange.
        /// </summary>
        private double _realLayoutOffset;
        /// <summary>
        /// Set after the first arrange, so that the right-to-left scroll to the caret is queued
        /// only once.
        /// </summary>
        private bool _initializted;

        public CMPresenter(GcCharMask charMask, CMInputContainer inputContainer)
        {
            _gcCharMask = charMask;
            _inputContainer = inputContainer;
            this.SizeChanged += new SizeChangedEventHandler(CMPresenter_SizeChanged);
        }
        #region


        private GcCharMask CharMask
        {
            get { return _gcCharMask; }
        }

        private ScrollViewer ScrollViewer
        {
            get
            {
                return this.InputContainer.ScrollViewer;
            }
        }

        private CMInputContainer InputContainer
        {
            get
            {
                return _inputContainer;
            }
        }

        #endregion

        #region


        internal double RealLayoutOffset
        {
            get
            {
                return _realLayoutOffset;
            }
        }



        #endregion

        /// <summary>
        /// Places each char box with ArrangeLayoutCore, shifted left and up by the clamped
        /// viewport, and then positions the scroll viewer relative to the current box's content
        /// bounds. The whole final size is always reported as used.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (CharMask.DesignMode) return finalSize;
            var baseArrangeOverride = base.ArrangeOverride(finalSize);
            Rect viewport = AdjustViewPort();
            // The clamped viewport is written back, so the controller's ViewOffset never points
            // past the content.
            CharMask.EditBoxContraller.ViewOffset = viewport;
            double x = -viewport.X;
            double y = -viewport.Y;
            double hr = 0;
            double vr = 0;
            double boxWidth = 0;
            double boxHeight = 0;
            double maxLeft = 0;
            double maxTop = 0;
            // First pass: the total width includes each box's left and right borders, while the
            // height is the tallest logic height without borders. The largest left and top border
            // widths are also recorded.
            for (int i = 0; i < CharMask.CharBoxes.Count; i++)
            {
                double boxLogicWidth = CharMask.CharBoxes[i].LogicWidth;
                double boxLogicHeight = CharMask.CharBoxes[i].LogicHeight;
                boxWidth += boxLogicWidth + CharMask.CharBoxes[i].BorderThickness.Left + CharMask.CharBoxes[i].BorderThickness.Right;
                boxHeight = Math.Max(boxHeight, boxLogicHeight);
                maxLeft = Math.Max(maxLeft, CharMask.CharBoxes[i].BorderThickness.Left);
                maxTop = Math.Max(maxTop, CharMask.CharBoxes[i].BorderThickness.Top);
            }
            // Example: three boxes 20 wide with 1-pixel side borders and a spacing of 2 give 3 ×
            // 22 + 2 × 2 = 70.
            boxWidth += Math.Max(0, CharMask.CharBoxes.Count - 1) * CharMask.CharBoxSpacing;
            // Alignment applies only when the row is narrower than the panel. With a width of 100,
            // a row of 70 and Center alignment, hr starts at 15; Left and Stretch leave it at 0.
            if (boxWidth < finalSize.Width)
            {
                switch (CharMask.HorizontalContentAlignment)
                {
                    case HorizontalAlignment.Center:
                        hr = (finalSize.Width - boxWidth) / 2;
                        break;
                    case HorizontalAlignment.Right:
                        hr = finalSize.Width - boxWidth;
                        break;
                }
            }
            if (boxHeight < finalSize.Height)
            {
                switch (CharMask.VerticalContentAlignment)
                {
                    case VerticalAlignment.Center:
                        {
                            vr = (finalSize.Height - boxHeight) / 2;
                        }
                        break;
                    case VerticalAlignment.Bottom:
                        {
                            vr = finalSize.Height - boxHeight;
                        }
                        break;
                }

            }
            // Second pass: hr gains each box's left border before placement, then advances by
            // width, spacing and right border.
            for (int i = 0; i < CharMask.CharBoxes.Count; i++)
            {
                hr += CharMask.CharBoxes[i].BorderThickness.Left;
                double boxLogicWidth = CharMask.CharBoxes[i].LogicWidth;
                double boxLogicHeight = CharMask.CharBoxes[i].LogicHeight;

                double boxOffsetY = 0;
                double yr = 0;

                // Bottom places the box at height minus logic height, no higher than maxTop, and
                // lifts it by its bottom border. Center centres it and also keeps hr at least
                // maxLeft. Top and Stretch shift it down by the top border only.
                switch (CharMask.VerticalContentAlignment)
                {
                    case VerticalAlignment.Bottom:
                        {
                            yr = -CharMask.CharBoxes[i].BorderThickness.Bottom;
                            boxOffsetY = finalSize.Height - boxLogicHeight;
                            boxOffsetY = Math.Max(boxOffsetY, maxTop);
                            break;
                        }
                    case VerticalAlignment.Center:
                        {
                            hr = Math.Max(hr, maxLeft);
                            boxOffsetY = (finalSize.Height - boxLogicHeight) / 2;
                            boxOffsetY = Math.Max(boxOffsetY, maxTop);
                            yr = CharMask.CharBoxes[i].BorderThickness.Top - CharMask.CharBoxes[i].BorderThickness.Bottom;
                            break;
                        }
                    case VerticalAlignment.Top:
                    case VerticalAlignment.Stretch:
                        {
                            yr = CharMask.CharBoxes[i].BorderThickness.Top;
                            break;
                        }

                }
                Rect boxRect = Rect.Empty;
                // When layout rounding is off, position and size are rounded to whole pixels by
                // hand.
                if (!_gcCharMask.UseLayoutRounding)
                    boxRect = new Rect(Math.Round(x + hr), Math.Round(y + boxOffsetY + yr), Math.Round(boxLogicWidth), Math.Round(boxLogicHeight));
                else
                    boxRect = new Rect(x + hr, y + boxOffsetY + yr, boxLogicWidth, boxLogicHeight);
                CharMask.CharBoxes[i].ArrangeLayoutCore(boxRect);
                hr += boxLogicWidth + CharMask.CharBoxSpacing + CharMask.CharBoxes[i].BorderThickness.Right;
            }

            // The caret is placed only when the edit index points at an existing box. The height
            // is capped at the scroll viewer's desired height and floored at 0.
            if (_currentEditIndex != -1 && CharMask.CharBoxes.Count > _currentEditIndex)
            {
                Rect rect = this.CharMask.CharBoxes[_currentEditIndex].ContentBounds;
                double rw = rect.Width;
                double rh = rect.Height;
                double scrollViewerDesiredHeight = ScrollViewer.DesiredSize.Height;
                double _trueHeight = Math.Max(0, Math.Min(rect.Height, scrollViewerDesiredHeight));
                double rt_y = rect.Y;
                double rt_x = rect.X;

                // A completed input shows a 3-pixel bar with no background. On the left side it
                // starts 1.5 before the content's X, so it straddles the edge. On the right side
                // the second Arrange replaces the first and puts it at X + 0.5 + width − 3.
                if (this.InputContainer.IsTextInputCompleted)
                {
                    if (_caretAtLeft)
                    {
                        rt_x -= 1.5;
                    }
                    else
                    {
                        rt_x += 0.5;
                    }
                    double _trueWidth = rh;
                    ScrollViewer.Arrange(new Rect(rt_x, rt_y, 3, _trueHeight));
                    ScrollViewer.Background = null;
                    if (!_caretAtLeft)
                        ScrollViewer.Arrange(new Rect(rt_x + rw - 3, rt_y, 3, _trueHeight));
                }
                else if (this.InputContainer.UpdateTextBox)
                {
                    ScrollViewer.Background = IMEWindowBackground;
                    double _trueWidth = this.ScrollViewer.DesiredSize.Width;
                    ScrollViewer.Arrange(new Rect(rt_x, rt_y, _trueWidth, scrollViewerDesiredHeight));
                    double xinput = rt_x;
                    if (xinput + _trueWidth > this.ActualWidth)
                    {
                        xinput = this.ActualWidth - _trueWidth;
                        xinput = Math.Max(xinput, 0);

                        double actualWidth = _trueWidth;
                        actualWidth = Math.Min(_trueWidth, this.ActualWidth);
                        ScrollViewer.Arrange(new Rect(xinput, rt_y, actualWidth, scrollViewerDesiredHeight));
                    }
                    // The flag is cleared, so later passes keep this arrangement until
                    // IsTextInputCompleted is assigned again.
                    this.InputContainer.UpdateTextBox = false;
                }
            }
            else
            {
                ScrollViewer.Arrange(new Rect(0, 0, 0, 0));
            }

            // Clips the drawing to the panel so that scrolled boxes do not draw outside it.
            base.Clip = new RectangleGeometry { Rect = new Rect(0, 0, finalSize.Width, finalSize.Height) };
            if (!_initializted)
            {
                if (_gcCharMask.InputDirection == CharMaskInputDirection.RightToLeft)
                {
                    // The call is queued on the dispatcher, so it runs after the current layout
                    // pass rather than inside it.
                    this.Dispatcher.BeginInvoke(new Action(_gcCharMask.EditBoxContraller.ScrollToCaret));
                }
                _initializted = true;
            }
            _realLayoutOffset = viewport.X;
            return finalSize;
        }

        /// <summary>
        /// Measures every child first: edit visuals, borders and the scroll viewer. It then sums
        /// each char box's measured size together with all four borders and the spacing, clamping
        /// to the available size only when that size is positive. Unlike arrange, the height here
        /// includes the top and bottom borders.
        /// </summary>
        protected override System.Windows.Size MeasureOverride(System.Windows.Size availableSize)
        {
            var children = this.Children;
            for (int i = 0; i < children.Count; i++)
            {
                children[i].Measure(availableSize);
            }
            double boxWidth = 0;
            double boxHeight = 0;
            var charBoxes = CharMask.CharBoxes;
            for (int i = 0; i < charBoxes.Count; i++)
            {
                var boxSize = charBoxes[i].MeasureCore(availableSize);
                boxWidth += boxSize.Width + charBoxes[i].BorderThickness.Left + charBoxes[i].BorderThickness.Right;
                boxHeight = Math.Max(boxHeight, boxSize.Height + charBoxes[i].BorderThickness.Top + charBoxes[i].BorderThickness.Bottom);
            }
            boxWidth += _gcCharMask.CharBoxSpacing * Math.Max(0, charBoxes.Count - 1);
            if (availableSize.Width > 0)
            {
                boxWidth = Math.Min(availableSize.Width, boxWidth);
            }
            if (availableSize.Height > 0)
            {
                boxHeight = Math.Min(availableSize.Height, boxHeight);
            }
            boxWidth = Math.Max(0, boxWidth);
            boxHeight = Math.Max(0, boxHeight);
            return new Size(boxWidth, boxHeight);
        }

        /// <summary>
        /// Copies the current box's font to the input container, so that composed text matches the
        /// box; separator boxes use the mask's own font. When input is complete, the box is
        /// remeasured without limits and the font size becomes its logic height, but never below 10
        /// (a logic height of 8 gives 10).
        /// </summary>
        internal void SyncCharBoxFont(bool isTextInputComplete)
        {
            if (_currentEditIndex >= 0 && _currentEditIndex < _gcCharMask.CharBoxes.Count)
            {
                var normalCharBox = _gcCharMask.CharBoxes[_currentEditIndex] as CharBoxEditable;
                var passwordCharBox = _gcCharMask.CharBoxes[_currentEditIndex] as CharBoxLiteral;
                var separatorbox = _gcCharMask.CharBoxes[_currentEditIndex] as SeparatorShapePresenter;
                if (normalCharBox != null)
                {
                    this.InputContainer.FontFamily = normalCharBox.FontFamily;
                    this.InputContainer.FontSize = normalCharBox.FontSize;
                    this.InputContainer.FontStretch = normalCharBox.FontStretch;
                    this.InputContainer.FontStyle = normalCharBox.FontStyle;
                    this.InputContainer.FontWeight = normalCharBox.FontWeight;

                    if (isTextInputComplete)
                    {
                        normalCharBox.MeasureCore(new Size(Double.MaxValue, Double.MaxValue));
                        this.InputContainer.FontSize = Math.Max(10, normalCharBox.LogicHeight);
                    }
                }
                else if (passwordCharBox != null)
                {
                    this.InputContainer.FontFamily = passwordCharBox.FontFamily;
                    this.InputContainer.FontSize = passwordCharBox.FontSize;
                    this.InputContainer.FontStretch = passwordCharBox.FontStretch;
                    this.InputContainer.FontStyle = passwordCharBox.FontStyle;
                    this.InputContainer.FontWeight = passwordCharBox.FontWeight;

                    if (isTextInputComplete)
                    {
                        passwordCharBox.MeasureCore(new Size(Double.MaxValue, Double.MaxValue));
                        this.InputContainer.FontSize = Math.Max(10, passwordCharBox.LogicHeight);
                    }
                }
                else if (separatorbox != null)
                {
                    this.InputContainer.FontFamily = this.CharMask.FontFamily;
                    this.InputContainer.FontSize = this.CharMask.FontSize;
                    this.InputContainer.FontStretch = this.CharMask.FontStretch;
                    this.InputContainer.FontStyle = this.CharMask.FontStyle;
                    this.InputContainer.FontWeight = this.CharMask.FontWeight;

                    if (isTextInputComplete)
                    {
                        separatorbox.MeasureCore(new Size(Double.MaxValue, Double.MaxValue));
                        this.InputContainer.FontSize = Math.Max(10, separatorbox.LogicHeight);
                    }
                }

            }
        }


        /// <summary>
        /// Size changes re-arrange only while the viewport is scrolled, so that AdjustViewPort can
        /// pull the offset back when more content now fits.
        /// </summary>
        private void CMPresenter_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_realLayoutOffset != 0)
            {
                InvalidateArrange();
            }
        }

        /// <summary>
        /// Clamps the controller's viewport so that no empty space shows past the content end, and
        /// resets an axis to 0 when the content fits on it. Example: content 200, editor 80, X 150
        /// gives 150 + 80 &gt; 200, so X becomes 150 + (200 − 150 − 80) = 120.
        /// </summary>
        private Rect AdjustViewPort()
        {
            Rect viewport = this.CharMask.EditBoxContraller.ViewOffset;
            Rect translateRect = this.CharMask.EditBoxContraller.GetEditorBounds();
            Size logicSize = GetLogicSize();
            if (logicSize.Width > translateRect.Width && viewport.X + translateRect.Width > logicSize.Width)
            {
                viewport.X += logicSize.Width - viewport.X - translateRect.Width;
            }
            if (logicSize.Height > translateRect.Height && viewport.Y + translateRect.Height > logicSize.Height)
            {
                viewport.Y += logicSize.Height - viewport.Y - translateRect.Height;
            }
            if (logicSize.Width <= translateRect.Width && viewport.X > 0)
            {
                viewport.X = 0;
            }
            if (logicSize.Height <= translateRect.Height && viewport.Y > 0)
            {
                viewport.Y = 0;
            }
            return viewport;
        }

        /// <summary>
        /// Sums logic widths plus spacing and takes the tallest logic height, leaving borders out.
        /// The Max keeps an empty mask from yielding a negative width when the spacing is positive.
        /// </summary>
        internal Size GetLogicSize()
        {
            Size newSize = new Size();
            for (int i = 0; i < CharMask.CharBoxes.Count; i++)
            {
                newSize.Width += CharMask.CharBoxes[i].LogicWidth;
                newSize.Height = Math.Max(newSize.Height, CharMask.CharBoxes[i].LogicHeight);
            }
            newSize.Width += Math.Max(0, (this.CharMask.CharBoxes.Count - 1) * CharMask.CharBoxSpacing);
            return newSize;
        }

        /// <summary>
        /// Rebuilds the children from the char boxes. A visual that still has a parent has that
        /// parent's children cleared first, and the parent is assumed to be a CMPresenter. Each
        /// box's borders are added after its visuals. The scroll viewer goes last, so it is drawn
        /// above the boxes.
        /// </summary>
        internal void SyncCharBox()
        {
            var list = this.CharMask.CharBoxes;
            var childrenList = this.Children;
            this.Children.Clear();
            foreach (var charbox in list)
            {
                var charboxes = charbox.EditVisuals;
                for (int i = 0; i < charboxes.Length; i++)
                {
                    if (charboxes[i].Parent != null)
                    {
                        (charboxes[i].Parent as CMPresenter).Children.Clear();
                    }
                    childrenList.Add(charboxes[i]);
                }
                var borders = charbox.Borders;
                foreach (var border in borders)
                {
                    childrenList.Add(border);
                }
            }
            childrenList.Add(this.ScrollViewer);
            foreach (var charbox in list)
            {
                var editable = charbox as CharBoxEditable;
                if (editable != null)
                {
                    editable.UpdateContent();
                }
            }
            // The caret goes to the left of the first box marked as editing. If no box is marked,
            // the edit index is reset to -1.
            bool finded = false;
            for (int i = 0; i < list.Count; i++)
            {
                if (list[i].IsEditing)
                {
                    this.UpdateCaret(i, true);
                    finded = true;
                    break;
                }
            }

            if (!finded)
                _currentEditIndex = -1;
        }

        /// <summary>
        /// Indexes outside the box list are ignored. Arrange and caret visibility are refreshed
        /// only when the index or the side changes, but the font is always re-synced as completed
        /// input.
        /// </summary>
        internal void UpdateCaret(int charBoxIndex, bool atLeft)
        {
            if (charBoxIndex < 0 || charBoxIndex >= CharMask.CharBoxes.Count)
            {
                return;
            }
            if (_caretAtLeft != atLeft || _currentEditIndex != charBoxIndex)
            {
                _caretAtLeft = atLeft;
                _currentEditIndex = charBoxIndex;
                this.InvalidateArrange();
                SynCaretFace();
            }
            this.SyncCharBoxFont(true);
        }

        /// <summary>
        /// Removes the separator's visuals and borders. It is paired with
        /// AfterSeparatorBoxShapeChanged, which adds the new ones back.
        /// </summary>
        internal void BeforeSeparatorBoxShapeChanged(SeparatorShapePresenter charbox)
        {
            var elements = charbox.EditVisuals;
            for (int i = 0; i < elements.Length; i++)
            {
                this.Children.Remove(elements[i]);
            }
            var borders = charbox.Borders;
            foreach (var border in borders)
            {
                this.Children.Remove(border);
            }
        }

        /// <summary>
        /// The re-added elements go to the end of Children, which places them after the scroll
        /// viewer.
        /// </summary>
        internal void AfterSeparatorBoxShapeChanged(SeparatorShapePresenter charbox)
        {
            var elements = charbox.EditVisuals;
            for (int i = 0; i < elements.Length; i++)
            {
                this.Children.Add(elements[i]);
            }
            var borders = charbox.Borders;
            foreach (var border in borders)
            {
                this.Children.Add(border);
            }
        }
        /// <summary>
        /// One white brush shared by all instances, used as the scroll viewer background during
        /// composition.
        /// </summary>
        private static Brush IMEWindowBackground = new SolidColorBrush(Colors.White);

        /// <summary>
        /// Collapses the scroll viewer when the current box's SeparatorFlag is
        /// EnglishCharOrNoUsedChar and input is completed, and shows it otherwise. It does nothing
        /// when there is no valid edit index or when running in the designer.
        /// </summary>
        internal void SynCaretFace()
        {
            if (_currentEditIndex != -1 && CharMask.CharBoxes.Count > _currentEditIndex && !DesignerProperties.GetIsInDesignMode(this))
            {
                if (CharMask.CharBoxes[_currentEditIndex].SeparatorFlag == CharBoxMode.EnglishCharOrNoUsedChar && this.InputContainer.IsTextInputCompleted)
                {
                    this.ScrollViewer.Visibility = Visibility.Collapsed;
                }
                else
                {
                    this.ScrollViewer.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
