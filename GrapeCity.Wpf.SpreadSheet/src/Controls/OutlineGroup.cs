/*
 * Draws one outline group: a bracket line along a run of rows or columns, with an optional
 * expand/collapse button as its first child and nested OutlineGroup children after it. SetData
 * stores model indexes. ConvertToViewIndexes then rewrites Index and Index2 as view indexes across
 * the tree, drops groups with nothing left in view and hides buttons whose item is not visible.
 * Measure and arrange clip each child to the pane's visible range, and ArrangeInternal records the
 * rectangle and visible size that OnRender walks up through the parent groups to clip its lines.
 * OnRender draws the line, an end tick and one dot per item that no child group covers. A
 * collapsed group forces its visible children collapsed during measure.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Markup;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Views;
using GrapeCity.Wpf.SpreadSheet.Views.Spreadsheet;
using Panel = System.Windows.Controls.Panel;
using Button = System.Windows.Controls.Button;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    [DebuggerDisplay("[{Level}][{Index}-{Index2}] - [Collapsed: {Collapsed}] - [Hide Button: {HideButton}]")]
    internal class OutlineGroup : Panel
    {
        /// <summary>
        /// Backs the public Collapsed wrapper. It is registered with a default of false, so a new
        /// group starts expanded unless SetData passes true.
        /// </summary>
        private static readonly DependencyProperty CollapsedProperty;
        static OutlineGroup()
        {
            // Points the default style key at this type, so a style keyed by OutlineGroup applies
            // to it.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(OutlineGroup), new FrameworkPropertyMetadata(typeof(OutlineGroup)));
            CollapsedProperty = DependencyProperty.Register("Collapsed", typeof(bool), typeof(OutlineGroup), new FrameworkPropertyMetadata(false));
        }

        public OutlineGroup(Outline outline, int index, int index2, int level, bool collapsed, bool horizontal, bool summaryAtEnd, LayoutData layoutData)
        {
            _outline = outline;
            // reinit is false here, so Collapsed is only written when it is true, and the property
            // default covers the expanded case.
            SetData(index, index2, level, collapsed, horizontal, summaryAtEnd, layoutData, false);
        }

        /// <summary>
        /// Index and ModelIndex get the same value here; ConvertToViewIndexes later overwrites only
        /// Index and Index2, so ModelIndex2 still holds the model position that OnRender compares
        /// with the worksheet's row or column count. Without reinit, a false collapsed value is
        /// ignored, so a refresh cannot expand a group that is already collapsed.
        /// </summary>
        internal void SetData(int index, int index2, int level, bool collapsed, bool horizontal, bool summaryAtEnd, LayoutData layoutData, bool reinit)
        {
            Index = ModelIndex = index;
            Index2 = ModelIndex2 = index2;
            Level = level;
            if (collapsed || reinit)
            {
                Collapsed = collapsed;
            }
            _layoutData = layoutData;
            _horizontal = horizontal;
            SummaryAtEnd = summaryAtEnd;
        }

        #region Properties
        public bool Collapsed
        {
            get { return (bool)GetValue(CollapsedProperty); }
            set { SetValue(CollapsedProperty, value); }
        }
        public bool SummaryAtEnd { get; private set; }
        public bool HideButton { get; set; }
        public int ModelIndex { get; set; }
        public int ModelIndex2 { get; set; }
        public int Index { get; set; }
        public int Index2 { get; set; }
        /// <summary>
        /// With a visible button and the summary at the end, the button occupies the item after the
        /// range, so the displayed range grows by one: Index2 7 gives 8.
        /// </summary>
        public int DisplayIndex2
        {
            get
            {
                return !HideButton && SummaryAtEnd ? Index2 + 1 : Index2;
            }
        }
        /// <summary>
        /// With a visible button and the summary at the start, the button sits on the item before
        /// the range: Index 3 gives 2.
        /// </summary>
        public int DisplayIndex
        {
            get
            {
                return !HideButton && !SummaryAtEnd ? Index - 1 : Index;
            }
        }
        public int Level { get; private set; }
        public bool HideLine { get; set; }
        public bool HideDot { get; internal set; }
        #endregion

        private Outline _outline;
        private LayoutData _layoutData;
        private bool _horizontal;
        private const double THICKNESS = 2.0;
        /// <summary>
        /// Set by ArrangeInternal. The Adjust*Painting methods add these offsets up the parent
        /// chain to turn local coordinates into coordinates in the outermost group's visible area.
        /// </summary>
        private Rect _arrangeRect;
        private Size _parentVisibleSize;

        public bool IsHorizontalOutline()
        {
            return _horizontal;
        }

        /// <summary>
        /// When HideButton is false, child 0 is kept as a Button and every later child is cast to
        /// OutlineGroup. The method returns availableSize unchanged, whatever the children ask for.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            bool horizontal = _horizontal;
            UIElementCollection children = Children;
            int count = children.Count;

            int first;
            //the button
            if (HideButton)
            {
                first = 0;
            }
            else
            {
                first = 1;
                // If child 0 is not a Button, a new button is inserted in front, which shifts the
                // groups up by one so that the loop below starts at 1.
                var button = count != 0 ? children[0] as Button : null;
                if (button == null)
                {
                    button = new Button();
                    if (count == 0)
                    {
                        children.Add(button);
                        ++count;
                    }
                    else
                    {
                        children.Insert(0, button);
                        ++count;
                    }
                }
            }

            // size is the button's thickness across the outline axis, and sizeInner is what
            // remains for deeper levels: an available height of 60 with a 20-high button leaves
            // 40.
            double size = horizontal ? _outline.ButtonSize.Height : _outline.ButtonSize.Width;
            double sizeInner = (horizontal ? availableSize.Height : availableSize.Width) - size;
            LayoutData layoutData = _layoutData;
            LayoutModel layoutModel = horizontal ? layoutData.GetColumnLayoutModel(ViewportType.Cell) : layoutData.GetRowLayoutModel(ViewportType.Cell);
            bool collapsed = Collapsed;
            SpreadsheetPane pane = _outline.Pane;
            for (; first < count; first++)
            {
                OutlineGroup child = (OutlineGroup)children[first];
                if (child.Visibility != Visibility.Visible) continue;

                // Collapse only spreads downward here; a child is never expanded or given its
                // button back by this loop.
                if (collapsed)
                {
                    child.Collapsed = collapsed;
                    child.HideButton = true;
                }

                if (horizontal)
                {
                    // The child's range is clipped to the pane's visible columns. A child spanning
                    // 3..10 in a viewport of 5..8 is measured over 5..8, and a child wholly
                    // outside the viewport is not measured at all.
                    int index2 = pane.GetViewportColumn2();
                    int index = layoutModel.GetLeftColumnViewIndex(pane.PaneColumn);
                    int lower = Math.Max(child.Index, index);
                    int upper = Math.Min(child.Index2, index2);
                    if (lower <= upper)
                    {
                        double width = Math.Abs(layoutModel.GetSize(lower, upper));
                        // This matches the margin that ArrangeOverride adds to the child's left
                        // edge in a pane after the first, so the shifted child keeps the same
                        // right edge.
                        if (SummaryAtEnd && child.Index == index && pane.PaneColumn > 0 && child.Index != Index)
                        {
                            width -= Outline.MARGIN_LEVELBUTTON_OUTLINE_GROUP;
                        }
                        child.Measure(new Size(width, sizeInner));
                    }
                }
                else
                {
                    int index2 = pane.GetViewportRow2();
                    int index = layoutModel.GetTopRowViewIndex(pane.PaneRow);
                    int lower = Math.Max(child.Index, index);
                    int upper = Math.Min(child.Index2, index2);
                    if (lower <= upper)
                    {
                        double height = Math.Abs(layoutModel.GetSize(lower, upper));
                        if (SummaryAtEnd && child.Index == index && pane.PaneRow > 0 && child.Index != Index)
                        {
                            height -= Outline.MARGIN_LEVELBUTTON_OUTLINE_GROUP;
                        }
                        child.Measure(new Size(sizeInner, height));
                    }
                }
            }

            return availableSize;
        }

        /// <summary>
        /// The rectangle and the parent's visible size must be stored before Arrange runs, because
        /// ArrangeOverride and OnRender read them.
        /// </summary>
        internal void ArrangeInternal(Rect rect, Size visibleSize)
        {
            _arrangeRect = rect;
            _parentVisibleSize = visibleSize;
            Arrange(rect);
        }

        /// <summary>
        /// Places the button on the item that holds it, and places each visible child at the
        /// distance from this group's first visible item to the child's first visible item. Deeper
        /// levels are stepped across the axis by one button size per level.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            bool horizontal = _horizontal;
            LayoutData layoutData = _layoutData;
            Worksheet worksheet = layoutData.Worksheet;
            LayoutManager layoutManager = worksheet.LayoutManager;
            LayoutModel layoutModel = horizontal ? layoutData.GetColumnLayoutModel(ViewportType.Cell) : layoutData.GetRowLayoutModel(ViewportType.Cell);
            var children = Children;
            double size = horizontal ? _outline.ButtonSize.Height : _outline.ButtonSize.Width;
            var pane = _outline.Pane;
            if (!HideButton)
            {
                int leftIndex = layoutModel.GetLeftColumnViewIndex(pane.PaneColumn);
                int rightIndex = pane.GetViewportColumn2();
                int topIndex = layoutModel.GetTopRowViewIndex(pane.PaneRow);
                int bottomIndex = pane.GetViewportRow2();

                // The button is arranged only when its item is in view: at Index2 when the summary
                // is at the end, otherwise at Index. When it is out of view, the button keeps its
                // last arrangement.
                if ((SummaryAtEnd && horizontal && Index2 <= rightIndex)
                    || (SummaryAtEnd && !horizontal && Index2 <= bottomIndex)
                    || (!SummaryAtEnd && horizontal && Index >= leftIndex)
                    || (!SummaryAtEnd && !horizontal && Index >= topIndex))
                {
                    var button = (Button)children[0];
                    Rect r;
                    double width;
                    if (_horizontal)
                    {
                        width = finalSize.Width;
                        if (SummaryAtEnd)
                        {
                            // The button is centred in the last item's width at the far end: with
                            // a width of 100, an item of 30 and a button of 16, paintSize is 16
                            // and the centring term is 100 - 16 - 7 = 77.
                            width = layoutModel.GetSize(Index2);
                            double paintSize = Math.Min(width, size);
                            double start = Math.Max(finalSize.Width - width - Outline.MARGIN_LEVELBUTTON_OUTLINE_GROUP, finalSize.Width - paintSize - ((width - paintSize) / 2));
                            r = new Rect(start, 0, paintSize, size);
                        }
                        else
                        {
                            width = layoutModel.GetSize(Index);
                            // The button is centred in the first item and shrinks to fit a narrow
                            // one: an item of 30 with a button of 16 gives x 7 and width 16, while
                            // an item of 10 gives x 0 and width 10.
                            r = new Rect(Math.Max(0, (width - size) / 2), 0, Math.Min(width, size), size);
                        }
                    }
                    else
                    {
                        var height = finalSize.Height;
                        if (SummaryAtEnd)
                        {
                            height = layoutModel.GetSize(Index2);
                            double paintSize = Math.Min(height, size);
                            double start = Math.Max(finalSize.Height - height - Outline.MARGIN_LEVELBUTTON_OUTLINE_GROUP, finalSize.Height - paintSize - ((height - paintSize) / 2));
                            r = new Rect(0, start, size, paintSize);
                        }
                        else
                        {
                            height = layoutModel.GetSize(Index);
                            r = new Rect(0, Math.Max(0, (height - size) / 2), size, Math.Min(height, size));
                        }
                    }
                    button.Arrange(r);
                }
            }

            int childrenCount = children.Count;
            int first = !HideButton ? 1 : 0;
            if (first < childrenCount)
            {
                Size visibleSize = _parentVisibleSize;
                double top = _arrangeRect.Top;
                // When the group starts above the visible top, the visible height passed to the
                // children grows by that overflow: a top of -15 with a height of 200 gives 215.
                if (top < 0) visibleSize.Height -= top;
                if (horizontal)
                {
                    var firstIndex = layoutModel.GetLeftColumnViewIndex(pane.PaneColumn);
                    do
                    {
                        var child = (OutlineGroup)children[first];
                        if (child.Visibility == Visibility.Visible)
                        {
                            // Both ends are clamped to the first visible column, so a child that
                            // begins before the viewport is placed at 0 rather than at a negative
                            // offset.
                            var lower = Math.Max(Index, firstIndex);
                            var upper = Math.Max(child.Index, firstIndex);
                            var left = layoutModel.GetDistance(lower, upper);
                            if (SummaryAtEnd && child.Index == firstIndex && pane.PaneColumn > 0 && child.Index != Index)
                            {
                                left += Outline.MARGIN_LEVELBUTTON_OUTLINE_GROUP;
                            }
                            var desiredSize = child.DesiredSize;
                            // A level-2 child inside a level-1 group with a button size of 16 is
                            // offset 16 down.
                            child.ArrangeInternal(new Rect(left, (child.Level - Level) * size, desiredSize.Width, desiredSize.Height), visibleSize);
                        }
                    } while (++first < childrenCount);
                }
                else
                {
                    var firstIndex = layoutModel.GetTopRowViewIndex(pane.PaneRow);
                    do
                    {
                        var child = (OutlineGroup)children[first];
                        if (child.Visibility == Visibility.Visible)
                        {
                            var lower = Math.Max(Index, firstIndex);
                            var upper = Math.Max(child.Index, firstIndex);
                            var top2 = layoutModel.GetDistance(lower, upper);
                            if (SummaryAtEnd && child.Index == firstIndex && pane.PaneRow > 0 && child.Index != Index)
                            {
                                top2 += Outline.MARGIN_LEVELBUTTON_OUTLINE_GROUP;
                            }
                            var desiredSize = child.DesiredSize;
                            child.ArrangeInternal(new Rect((child.Level - Level) * size, top2, desiredSize.Width, desiredSize.Height), visibleSize);
                        }

                    } while (++first < childrenCount);
                }
            }

            return finalSize;
        }

        /// <summary>
        /// Adds the arrange tops of this group and each ancestor OutlineGroup to move y and y2 into
        /// the outermost group's coordinates. It clamps them to 0 and that group's visible height,
        /// then moves them back: own top 10 and a parent top of -50 give -40, so a local y of 0
        /// becomes 40.
        /// </summary>
        private void AdjustVerticalPainting(ref double y, ref double y2)
        {
            double adjust = _arrangeRect.Top;
            double screenHieght = _parentVisibleSize.Height;
            for (OutlineGroup group = Parent as OutlineGroup; group != null; group = group.Parent as OutlineGroup)
            {
                adjust += group._arrangeRect.Top;
                screenHieght = group._parentVisibleSize.Height;
            }
            y += adjust;
            y2 += adjust;
            if (y < 0) y = 0;
            if (y2 > screenHieght) y2 = screenHieght;
            y -= adjust;
            y2 -= adjust;
        }

        /// <summary>
        /// The horizontal counterpart of AdjustVerticalPainting, summing Left offsets and clamping
        /// to the outermost group's visible width.
        /// </summary>
        private void AdjustHorizontalPainting(ref double x, ref double x2)
        {
            double adjust = _arrangeRect.Left;
            double screenWidth = _parentVisibleSize.Width;
            for (OutlineGroup group = Parent as OutlineGroup; group != null; group = group.Parent as OutlineGroup)
            {
                adjust += group._arrangeRect.Left;
                screenWidth = group._parentVisibleSize.Width;
            }
            x += adjust;
            x2 += adjust;
            if (x < 0) x = 0;
            if (x2 > screenWidth) x2 = screenWidth;
            x -= adjust;
            x2 -= adjust;
        }

        /// <summary>
        /// A collapsed group paints nothing; the nested groups draw themselves. The pen uses the
        /// panel's Background brush.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            if (Collapsed) return;

            var layoutData = _layoutData;
            var layoutModel = _horizontal ? layoutData.GetColumnLayoutModel(ViewportType.Cell) : _layoutData.GetRowLayoutModel(ViewportType.Cell);
            var pen = new Pen(Background, THICKNESS);
            var pane = _outline.Pane;
            var horizontal = _horizontal;
            var hideButton = HideButton;

            var size = horizontal ? _outline.ButtonSize.Height : _outline.ButtonSize.Width;
            double y;
            double y2;
            double x;
            double x2;
            if (horizontal)
            {
                x = 0;
                // 6 is the length of the end ticks; the bracket line runs at the start of the tick
                // span, so a 16-pixel strip puts it at 5.
                y = (size - 6) / 2;
                x2 = ActualWidth;
                y2 = size;
            }
            else
            {
                x = (size - 6) / 2;
                y = 0;
                x2 = size;
                y2 = ActualHeight;
            }

            // dist is the size of the item that holds the button. It is zero when there is no
            // button or when that item is scrolled out of view, so the line then starts at the
            // edge.
            double dist = hideButton ? 0 : layoutModel.GetSize(SummaryAtEnd ? Index2 : Index);
            int index = layoutModel.GetLeftColumnViewIndex(pane.PaneColumn);
            int index2 = pane.GetViewportColumn2();
            int topIndex = layoutModel.GetTopRowViewIndex(pane.PaneRow);
            int bottomIndex = pane.GetViewportRow2();
            if (SummaryAtEnd && horizontal && Index2 > index2
                || SummaryAtEnd && !horizontal && Index2 > bottomIndex
                || !SummaryAtEnd && horizontal && Index < index
                || !SummaryAtEnd && !horizontal && Index < topIndex)
            {
                dist = 0;
            }

            // The line is drawn when there is a button, or when lines are not hidden and the group
            // does not end on the worksheet's last row or column.
            if (!hideButton || (!HideLine && ModelIndex2 < ((horizontal ? layoutData.Worksheet.ColumnCount : layoutData.Worksheet.RowCount) - 1)))
            {
                if (horizontal)
                {
                    var minDist = Math.Min(size, dist);
                    if (SummaryAtEnd)
                    {
                        // The line stops just before the centred button: x2 100, dist 30 and size
                        // 16 give 100 - 16 - 7 = 77. Without a button it runs to x2 - 1.
                        var pos = hideButton ? x2 - 1 : Math.Round(x2 - minDist - ((dist - minDist) / 2), MidpointRounding.AwayFromZero);
                        AdjustHorizontalPainting(ref x, ref pos);
                        if (x <= pos)
                        {
                            dc.DrawLine(pen, new Point(x, y), new Point(pos, y));

                            // The start tick at x 1 is drawn only when the group's first item is
                            // in view and clipping has not moved the start away.
                            if (x >= -2 && Index >= index)
                            {
                                var pos2 = (y2 - 6) / 2;
                                dc.DrawLine(pen, new Point(1, pos2), new Point(1, pos2 + 6));
                            }
                        }
                    }
                    else
                    {
                        // When the group's end is in view, the line is shortened by the margin so
                        // that the end tick stays clear of the neighbouring item.
                        if (Index2 <= index2)
                        {
                            x2 -= Outline.MARGIN_LEVELBUTTON_OUTLINE_GROUP;
                        }

                        // firstPos is one pixel short of the centred button's far edge: dist 30
                        // and size 16 give 30 - 7 - 1 = 22, so the line begins under the button.
                        var firstPos = Math.Round(dist - ((dist - minDist) / 2) - 1, MidpointRounding.AwayFromZero);
                        x = dist;
                        var pos = x2;
                        AdjustHorizontalPainting(ref x, ref pos);
                        x = Math.Min(x, firstPos);

                        if (x <= pos)
                        {
                            dc.DrawLine(pen, new Point(x, y), new Point(pos, y));

                            // The end tick is drawn only when clipping left pos within 2 pixels of
                            // x2, that is when the group's end is really on screen.
                            if (x2 <= pos + 2 && Index2 <= index2)
                            {
                                var pos2 = (y2 - 6) / 2;
                                --x2;
                                dc.DrawLine(pen, new Point(x2, pos2), new Point(x2, pos2 + 6));
                            }
                        }
                    }
                }
                else
                {
                    var minDist = Math.Min(size, dist);
                    if (SummaryAtEnd)
                    {
                        var pos = hideButton ? y2 - 1 : Math.Round(y2 - minDist - ((dist - minDist) / 2), MidpointRounding.AwayFromZero);
                        AdjustVerticalPainting(ref y, ref pos);
                        if (y <= pos)
                        {
                            dc.DrawLine(pen, new Point(x, y), new Point(x, pos));

                            if (y >= -2 && Index >= topIndex)
                            {
                                var pos2 = (x2 - 6) / 2;
                                dc.DrawLine(pen, new Point(pos2, 1), new Point(pos2 + 6, 1));
                            }
                        }
                    }
                    else
                    {
                        if (Index2 <= bottomIndex)
                        {
                            y2 -= Outline.MARGIN_LEVELBUTTON_OUTLINE_GROUP;
                        }

                        var firstPos = Math.Round(dist - ((dist - minDist) / 2) - 1, MidpointRounding.AwayFromZero);
                        y = dist;
                        var pos = y2;
                        AdjustVerticalPainting(ref y, ref pos);
                        y = Math.Min(dist, firstPos);

                        if (y <= pos)
                        {
                            dc.DrawLine(pen, new Point(x, y), new Point(x, pos));

                            if (y2 <= pos + 2 && Index2 <= bottomIndex)
                            {
                                var pos2 = (x2 - 6) / 2;
                                --y2;
                                dc.DrawLine(pen, new Point(pos2, y2), new Point(pos2 + 6, y2));
                            }
                        }
                    }
                }
            }

            // Dots go one level deeper than the line, centred in the next strip, and mark each
            // item of this group that no child group covers.
            if (!HideDot)
            {
                if (horizontal)
                {
                    x = 0;
                    y = size + ((size - 6) / 2);
                }
                else
                {
                    y = 0;
                    x = size + ((size - 6) / 2);
                }

                var childCollection = base.Children;
                var childCount = childCollection.Count;
                var position = hideButton ? 0 : 1;
                var child = (position < childCount) ? (OutlineGroup)childCollection[position] : null;
                // int.MaxValue stands for "no further child", so equality tests against a view
                // index never match once the children run out.
                var childIndex = child == null ? System.Int32.MaxValue : child.Index;

                var viewIndex = Index;
                var lastIndex = Index2;

                if (horizontal)
                {
                    viewIndex = Math.Max(layoutModel.GetLeftColumnViewIndex(pane.PaneColumn), viewIndex);
                }
                else
                {
                    viewIndex = Math.Max(layoutModel.GetTopRowViewIndex(pane.PaneRow), viewIndex);
                }

                // With the summary at the start and a button shown, the first item holds the
                // button and gets no dot.
                if (!SummaryAtEnd && !hideButton)
                {
                    if (horizontal)
                    {
                        x += layoutModel.GetSize(viewIndex);
                    }
                    else
                    {
                        y += layoutModel.GetSize(viewIndex);
                    }
                    viewIndex++;
                }
                // last is exclusive. With the summary at the end and a button shown, Index2 holds
                // the button and is excluded; otherwise Index2 + 1. It is then capped just past
                // the last visible item.
                var last = (hideButton || !SummaryAtEnd) ? lastIndex + 1 : lastIndex;

                var viewport = pane.Viewport;
                var firstVisibleIndex = horizontal ? viewport.Column : viewport.Row;
                var lastVisibleIndex = horizontal ? pane.GetViewportColumn2() : pane.GetViewportRow2();
                if (last > lastVisibleIndex)
                {
                    last = lastVisibleIndex + 1;
                }

                // skip the children and the items before the first visible one
                while (true)
                {
                    // An index that starts a child range jumps past that child's Index2, adding
                    // its extent to the position, and the next child becomes the one to watch.
                    if (viewIndex == childIndex)
                    {
                        var item = child.Index2;
                        viewIndex = item + 1;
                        if (horizontal)
                        {
                            x += layoutModel.GetDistance(childIndex, viewIndex);
                        }
                        else
                        {
                            y += layoutModel.GetDistance(childIndex, viewIndex);
                        }
                        if (++position < childCount)
                        {
                            child = (OutlineGroup)childCollection[position];
                            childIndex = child.Index;
                        }
                        else
                        {
                            childIndex = System.Int32.MaxValue;
                        }
                        continue;
                    }

                    // The search stops once no child remains or the current index is already
                    // visible.
                    if (childIndex == int.MaxValue || viewIndex >= firstVisibleIndex)
                    {
                        break;
                    }

                    // A child that starts before the viewport must still be skipped by the next
                    // loop, so the index is moved only to the item just before it; that item gets
                    // no dot because it is not visible.
                    if (childIndex < firstVisibleIndex)
                    {
                        if (viewIndex < childIndex)
                        {
                            var idx = childIndex - 1;
                            if (viewIndex < idx)
                            {
                                if (horizontal)
                                {
                                    x += layoutModel.GetSize(viewIndex, idx - 1);
                                }
                                else
                                {
                                    y += layoutModel.GetSize(viewIndex, idx - 1);
                                }
                            }
                            viewIndex = idx;
                        }
                        break;
                    }

                    // Otherwise, items from viewIndex up to the first visible one are skipped in
                    // one step; the loop repeats only if that lands on the start of a child.
                    if (horizontal)
                    {
                        x += layoutModel.GetSize(viewIndex, firstVisibleIndex - 1);
                    }
                    else
                    {
                        y += layoutModel.GetSize(viewIndex, firstVisibleIndex - 1);
                    }
                    viewIndex = firstVisibleIndex;
                    if (viewIndex != childIndex)
                        break;
                }

                while (viewIndex < last)
                {
                    bool paint = viewIndex >= firstVisibleIndex && viewIndex <= lastVisibleIndex;
                    // A dot is suppressed when the item falls in a child's range. Children are
                    // scanned in order, and the scan stops at the first child that does not end
                    // before the item.
                    if ((childCount > 0 && hideButton) || (childCount > 1 && !hideButton))
                    {
                        for (int i = hideButton ? 0 : 1; i < childCount; i++)
                        {
                            var c = (OutlineGroup)childCollection[i];
                            if (c.Index2 >= viewIndex)
                            {
                                if (c.Index <= viewIndex)
                                {
                                    paint = false;
                                    break;
                                }
                                break;
                            }
                        }
                    }

                    var paintDist = layoutModel.GetSize(viewIndex);
                    if (horizontal)
                    {
                        if (paint)
                            dc.DrawLine(pen, new Point(x + (paintDist / 2) - 1, y), new Point(x + (paintDist / 2) + 1, y));
                        x += paintDist;
                    }
                    else
                    {
                        if (paint)
                            dc.DrawLine(pen, new Point(x, y + (paintDist / 2) - 1), new Point(x, y + (paintDist / 2) + 1));
                        y += paintDist;
                    }
                    // After each item, any child starting at the next index is skipped whole, and
                    // the loop keeps going while adjacent children start right after it.
                    if (++viewIndex == childIndex)
                    {
                        do
                        {
                            var item = child.Index2;
                            viewIndex = item + 1;
                            if (horizontal)
                            {
                                x += layoutModel.GetDistance(childIndex, viewIndex);
                            }
                            else
                            {
                                y += layoutModel.GetDistance(childIndex, viewIndex);
                            }
                            if (++position < childCount)
                            {
                                child = (OutlineGroup)childCollection[position];
                                childIndex = child.Index;
                            }
                            else
                            {
                                childIndex = System.Int32.MaxValue;
                            }
                        } while (viewIndex == childIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Walks the children from last to first, so removing an empty group does not shift the
        /// indexes still to be visited. The walk stops at the first entry that is not an
        /// OutlineGroup, which is the button at index 0.
        /// </summary>
        internal static void ConvertToViewIndexes(UIElementCollection children, LayoutData layoutData, bool horizontal)
        {
            int count = children.Count;
            LayoutModel layoutModel = horizontal ? layoutData.GetColumnLayoutModel(ViewportType.Cell) : layoutData.GetRowLayoutModel(ViewportType.Cell);
            int modelMax = layoutModel.Count - 1;
            LayoutManager layoutManager = layoutData.Worksheet.LayoutManager;
            IndexBitmap hidden = horizontal ? layoutManager.GetColumnAxisVisibility() : layoutManager.GetRowAxisVisibility();
            
            for (int i = count - 1; i >= 0 ; i--)
            {
                OutlineGroup group = children[i] as OutlineGroup;
                if (group == null) break;

                var index = group.Index;
                var index2 = group.Index2;

                if (group.Collapsed)
                {
                    // A collapsed group whose range is not completely filled in the axis bitmap is
                    // marked expanded.
                    if (!hidden.IsFilled(index, index2))
                    {
                        group.Collapsed = false;
                    }
                }

                int lower = layoutModel.GetViewIndex(index);
                // A negative view index is complemented into the position to use: -4 gives 3.
                if (lower < 0) lower = ~lower;

                int upper;
                //Buttons before
                if (group.HideButton)
                {
                    upper = layoutModel.GetViewIndex(index2);
                    // For the upper bound, the complement is stepped back one item: -6 gives 5 and
                    // then 4.
                    if (upper < 0) upper = ~upper - 1;
                }
                else if (group.SummaryAtEnd)
                {
                    // The summary item after the group holds the button. If that item has no view
                    // index, the button is hidden and the group's own end is used, capped at the
                    // last index. Otherwise the range extends to include the summary item.
                    var index2_2 = index2 + 1;
                    var upper2 = layoutModel.GetViewIndex(index2_2);

                    if (upper2 < 0)
                    {
                        group.HideButton = true;
                        upper = layoutModel.GetViewIndex(index2);
                        if (upper < 0) upper = Math.Min(~upper - 1, modelMax);
                    }
                    else
                    {
                        upper = upper2;
                    }
                }
                else
                {
                    // With the summary at the start, the button item is the one before the group.
                    // If it has no view index, the button is hidden; otherwise the range starts at
                    // that item.
                    var lower2 = index - 1;
                    var upper2 = layoutModel.GetViewIndex(lower2);

                    if (upper2 < 0)
                    {
                        group.HideButton = true;
                        lower = layoutModel.GetViewIndex(index);
                        if (lower < 0) lower = ~lower;
                    }
                    else
                    {
                        lower = upper2;
                    }
                    upper = layoutModel.GetViewIndex(index2);
                    if (upper < 0) upper = ~upper - 1;
                }

                if (lower <= upper)
                {
                    group.Index = lower;
                    group.Index2 = upper;
                }
                else
                {
                    // A group with nothing left in view is removed from its parent and not
                    // recursed into.
                    var parent = (Panel)group.Parent;
                    parent.Children.Remove(group);
                    continue;
                }
                ConvertToViewIndexes(group.Children, layoutData, horizontal);
            }
        }
    }
}
