/*
 * Virtualizing panel that creates only the list item containers needed to fill the visible area of
 * its ancestor GcListBox, and that serves as that list's IScrollInfo. Vertical scrolling is
 * counted in items: the offset, extent height and viewport height are item counts, and _firstIndex
 * and _lastIndex hold fractional item positions of the top and bottom edges. Horizontal scrolling
 * is counted in pixels. Scroll commands only record a ScrollMode and a target index and then
 * invalidate measure; MeasureOverride picks a forward, backward or around-selection pass that
 * realizes containers, trims the rest and recomputes the indices. ArrangeOverride stacks the
 * realized rows, resets the mode and posts an owner update with the row and column edges. The
 * focused item and its nearest enabled neighbours stay realized even off screen, and the Quickpath
 * members shift the indices directly when the owner reports inserted or removed items.
 */
using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Linq;
using System.ComponentModel;
using System.Collections;
using System.Collections.Generic;

namespace GrapeCity.Wpf.SpreadSheet.CellType.Editors
{
    [DesignTimeVisible(false)]
    public sealed class ListItemsPresenter : VirtualizingPanel, IScrollInfo
    {
        /// <summary>
        /// Y coordinates built by ArrangeOverride: the top of the first arranged row followed by
        /// the bottom of every arranged row, so N shown rows give N+1 edges. It becomes null after
        /// ClearOffsets.
        /// </summary>
        internal double[] RowEdges { get { return _rowEdges; } }
        /// <summary>
        /// X coordinates of column boundaries built by ArrangeOverride, starting at the negated
        /// horizontal offset. The array is empty in single-column mode.
        /// </summary>
        internal double[] ColumnEdges { get { return _columnEdges; } }
        /// <summary>
        /// Fractional item positions of the viewport's top and bottom edges; 3.25 means a quarter
        /// of item 3 is scrolled off the top. Either one is set to -1 as a marker that the next
        /// measure pass must compute it, and UpdateScrollInfo copies _firstIndex into _offset.Y.
        /// </summary>
        double _firstIndex, _lastIndex;
        Point _offset = new Point(0, 0);
        /// <summary>
        /// _extent and _viewport are what IScrollInfo reports, with width in pixels and height in
        /// items. _viewportSize is the pixel viewport used to clamp the horizontal offset, and
        /// _desiredSize is the pixel size of the content found by the last measure pass.
        /// </summary>
        Size _extent = new Size(0, 0),
            _desiredSize = new Size(0, 0),
            _viewport = new Size(0, 0),
            _viewportSize = new Size(0, 0);
        /// <summary>
        /// Written by the scroll commands and read by MeasureOverride to choose the direction of
        /// the pass. ArrangeOverride and every measure pass that realizes something reset it to
        /// None.
        /// </summary>
        ScrollMode _scrollMode;
        double[] _rowEdges, _columnEdges;
        bool _canHorizontallyScroll, _canVerticallyScroll;
        GcListBox _ownerListBox;
        double _savedVerticalOffset;

        public ListItemsPresenter()
        {
            // The handler is added without handledEventsToo, so OnKeyDown sees only key presses
            // that no child has already handled.
            AddHandler(UIElement.KeyDownEvent,
                (KeyEventHandler)OnKeyDown);
        }

        /// <summary>
        /// Fully detaches the current containers: each child is released, then removed, and all
        /// scroll and size state is zeroed.
        /// </summary>
        internal void ClearItems()
        {
            foreach (ListItemBase item in Children)
                item.Release();
            RemoveInternalChildRange(0, Children.Count);
            ResetLayoutState();
            // Clearing the local Visibility value lets the panel fall back to its styled or
            // inherited visibility.
            ClearValue(UIElement.VisibilityProperty);
        }

        /// <summary>
        /// Zeroes every index, offset and size while leaving the children in place, so the values
        /// stay zero until the next measure rebuilds them. It also calls m_ezi on each child.
        /// </summary>
        internal void ResetLayoutState()
        {
            foreach (ListItemBase item in Children)
                item.m_ezi();
            _firstIndex = 0;
            _lastIndex = 0;
            _offset = new Point(0, 0);
            _extent = new Size(0, 0);
            _desiredSize = new Size(0, 0);
            _viewport = new Size(0, 0);
            _viewportSize = new Size(0, 0);
        }

        /// <summary>
        /// Unlike ClearItems, this only removes the children: Release is not called and the indices
        /// and sizes are kept.
        /// </summary>
        internal void ClearChildren()
        {
            RemoveInternalChildRange(0, Children.Count);
        }
        #region IScrollInfo implementation

        /// <summary>
        /// The setter ignores its value. The owner is always the ScrollViewer of the owning
        /// GcListBox, or null while no owner is attached.
        /// </summary>
        ScrollViewer IScrollInfo.ScrollOwner
        {
            get { return OwnerListBox == null ? null : OwnerListBox.ScrollViewer; }
            set { }
        }
        bool IScrollInfo.CanHorizontallyScroll
        { get { return _canHorizontallyScroll; } set { _canHorizontallyScroll = value; } }
        bool IScrollInfo.CanVerticallyScroll
        { get { return _canVerticallyScroll; } set { _canVerticallyScroll = value; } }
        double IScrollInfo.ExtentHeight
        { get { return _extent.Height; } }
        double IScrollInfo.ExtentWidth
        { get { return _extent.Width; } }
        double IScrollInfo.HorizontalOffset
        { get { return _offset.X; } }
        double IScrollInfo.VerticalOffset
        { get { return _offset.Y; } }
        double IScrollInfo.ViewportHeight
        { get { return _viewport.Height; } }
        double IScrollInfo.ViewportWidth
        { get { return _viewport.Width; } }

        /// <summary>
        /// One line horizontally is the owner's FontSize in pixels: an offset of 30 with FontSize
        /// 12 becomes 18, then SetHorizontalOffset clamps it.
        /// </summary>
        void IScrollInfo.LineLeft()
        {
            if (OwnerListBox == null || OwnerListBox.HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled)
                return;
            var ds = OwnerListBox.FontSize;
            ScrollInfo.SetHorizontalOffset(_offset.X - ds);
        }
        void IScrollInfo.LineRight()
        {
            if (OwnerListBox == null || OwnerListBox.HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled)
                return;
            var ds = OwnerListBox.FontSize;
            ScrollInfo.SetHorizontalOffset(_offset.X + ds);
        }
        /// <summary>
        /// One page horizontally is the viewport width in pixels; clamping at 0 and at the right
        /// edge happens in SetHorizontalOffset.
        /// </summary>
        void IScrollInfo.PageLeft()
        {
            if (OwnerListBox == null)
                return;
            double ds = _offset.X - _viewport.Width;
            ScrollInfo.SetHorizontalOffset(ds);
        }
        void IScrollInfo.PageRight()
        {
            if (OwnerListBox == null)
                return;
            double ds = _offset.X + _viewport.Width;
            ScrollInfo.SetHorizontalOffset(ds);
        }
        /// <summary>
        /// Does nothing when every item already fits, because the viewport height (items in view)
        /// is at least the extent height (Items.Count). The new first index is the m_nk value of
        /// the item m_emp returns searching backward from the truncated first index. Mode Up with a
        /// non-negative first index makes MeasureOverride run a forward pass from that index.
        /// </summary>
        void IScrollInfo.LineUp()
        {
            if (OwnerListBox == null || ScrollInfo.ViewportHeight >= ScrollInfo.ExtentHeight)
                return;
            ListItemBase item = OwnerListBox.m_emp((int)_firstIndex, GeneratorDirection.Backward, false);
            if (item == null)
                return;
            var index = OwnerListBox.m_nk(item);
            // m_emp returned the item that is already at the top, so there is nothing to scroll.
            if (_firstIndex == index)
                return;
            _scrollMode = ScrollMode.Up;
            _firstIndex = index;
            _lastIndex = -1;
            ScrollInfo.SetVerticalOffset(_firstIndex);
        }
        void IScrollInfo.LineDown()
        {
            if (OwnerListBox == null || ScrollInfo.ViewportHeight >= ScrollInfo.ExtentHeight)
                return;
            ListItemBase item = OwnerListBox.m_emp((int)_firstIndex, GeneratorDirection.Forward, false);
            if (item == null)
                return;
            var index = OwnerListBox.m_nk(item);
            if (_firstIndex == index)
                return;
            _scrollMode = ScrollMode.Down;
            _firstIndex = index;
            _lastIndex = -1;
            ScrollInfo.SetVerticalOffset(_firstIndex);
        }
        /// <summary>
        /// Puts the item just above the current top at the bottom of the new view: from a top of
        /// 10.4, _lastIndex becomes 9 and _firstIndex the -1 marker. MeasureOverride then runs
        /// MeasureBackward, which fills the view upward from item 9.
        /// </summary>
        void IScrollInfo.PageUp()
        {
            if (OwnerListBox == null)
                return;
            // Already showing item 0 at the top.
            if (_firstIndex <= 0)
                return;
            _scrollMode = ScrollMode.Up;
            _lastIndex = (int)_firstIndex - 1;
            _firstIndex = -1;
            ScrollInfo.SetVerticalOffset(_firstIndex);
        }
        /// <summary>
        /// The next page starts right after the last item in view: with last 17.5 and 40 items, the
        /// first index becomes min(18, 39) = 18. The method does nothing when the last item is
        /// already in view or when _lastIndex still holds the -1 marker.
        /// </summary>
        void IScrollInfo.PageDown()
        {
            if (OwnerListBox == null)
                return;
            var c = OwnerListBox.Items.Count;
            if (_lastIndex == c - 1)
                return;
            if (_lastIndex == -1)
                return;
            _scrollMode = ScrollMode.Down;
            // With exactly one item counted in view, the page advances from the first index
            // instead: with first 5.5 and last 6.5 this gives 6 rather than 7, so item 6 is not
            // skipped.
            if (GetViewportItemCount() == 1)
            {
                _firstIndex = Math.Min((int)_firstIndex + 1, c - 1);
            }
            else
            {
                _firstIndex = Math.Min((int)_lastIndex + 1, c - 1);
            }
            _lastIndex = -1;
            ScrollInfo.SetVerticalOffset(_firstIndex);
        }
        /// <summary>
        /// Each wheel notch scrolls exactly one line in the matching direction.
        /// </summary>
        void IScrollInfo.MouseWheelUp()
        {
            ScrollInfo.LineUp();
        }
        void IScrollInfo.MouseWheelDown()
        {
            ScrollInfo.LineDown();
        }
        void IScrollInfo.MouseWheelLeft()
        {
            ScrollInfo.LineLeft();
        }
        void IScrollInfo.MouseWheelRight()
        {
            ScrollInfo.LineRight();
        }
        /// <summary>
        /// Ignored while horizontal scrolling is disabled on the owner. The offset is clamped to
        /// [0, extent − viewport] in pixels, so a request of 450 with extent 500 and viewport 200
        /// becomes 300. The header presenter is re-arranged as well, so headers move with the rows.
        /// </summary>
        void IScrollInfo.SetHorizontalOffset(double ds)
        {
            if (OwnerListBox == null || OwnerListBox.HorizontalScrollBarVisibility == ScrollBarVisibility.Disabled)
                return;
            _offset.X = ds;
            CoerceHorizontalOffset();
            if (_offset.X < 0)
                _offset.X = 0;
            if (ScrollInfo.ScrollOwner != null)
                ScrollInfo.ScrollOwner.InvalidateScrollInfo();
            InvalidateArrange();
            if (OwnerListBox.ListHeadersPresenter != null)
                OwnerListBox.ListHeadersPresenter.InvalidateArrange();
        }
        /// <summary>
        /// The value is in items. The scroll commands in this class set _scrollMode before calling,
        /// so the value is used only when the mode is None, as for a call from the ScrollViewer.
        /// The actual _offset.Y is then set by UpdateScrollInfo during measure.
        /// </summary>
        void IScrollInfo.SetVerticalOffset(double ds)
        {
            if (OwnerListBox == null)
                return;
            // When OwnerListBox._elc equals ThumbPosition, a finite value is truncated, so
            // dragging the thumb to 12.7 scrolls to item 12 exactly.
            if (OwnerListBox._elc == System.Windows.Controls.Primitives.ScrollEventType.ThumbPosition &&
                !double.IsInfinity(ds) && !double.IsNaN(ds))
            {
                ds = (int)ds;
            }
            // An external request becomes an Absolute scroll to ds clamped to [0, Count−1]; 57.3
            // with 50 items gives 49. The previous offset is kept in SavedVerticalOffset.
            if (_scrollMode == ScrollMode.None)
            {
                _scrollMode = ScrollMode.Absolute;
                SavedVerticalOffset = _offset.Y;
                _firstIndex = Math.Max(Math.Min(OwnerListBox.Items.Count - 1, ds), 0);
                _lastIndex = -1;
            }
            if (_offset.Y < 0)
                _offset.Y = 0;
            if (ScrollInfo.ScrollOwner != null)
                ScrollInfo.ScrollOwner.InvalidateScrollInfo();
            InvalidateMeasure();
        }

        /// <summary>
        /// The right edge is clamped first and the left edge second, so content narrower than the
        /// viewport always ends at 0: extent 150 and viewport 200 give −50, which becomes 0.
        /// </summary>
        private void CoerceHorizontalOffset()
        {
            if (_offset.X + _viewportSize.Width > _extent.Width)
            {
                _offset.X = _extent.Width - _viewportSize.Width;
            }
            if (_offset.X < 0)
            {
                _offset.X = 0;
            }
        }

        /// <summary>
        /// Returns Rect.Empty and scrolls nothing; scrolling to an item is done by index through
        /// BringFocusIntoView and MakeIndexVisible.
        /// </summary>
        Rect IScrollInfo.MakeVisible(Visual visual, Rect rectangle)
        {
            return Rect.Empty;
        }

        #endregion

        #region Panel override

        protected override Size MeasureOverride(Size availableSize)
        {
            // On the first measure without an owner, the panel finds the nearest GcListBox
            // ancestor and registers itself as that list's ItemsPresenter. A previously registered
            // presenter loses its children and its owner, so only one presenter per list produces
            // containers. Without such an ancestor the base measure result is returned.
            if (OwnerListBox == null)
            {
                RemoveInternalChildRange(0, Children.Count);
                OwnerListBox = VisualTreeUtilities.FindAncestor<GcListBox>(this);
                if (OwnerListBox == null)
                    return base.MeasureOverride(availableSize);
                if (OwnerListBox.ItemsPresenter != null)
                {
                    OwnerListBox.ItemsPresenter.ClearChildren();
                    OwnerListBox.ItemsPresenter.OwnerListBox = null;
                }
                OwnerListBox.ItemsPresenter = this;
            }

            // In multi-column mode this records whether the view is scrolled exactly to the right
            // edge before re-measuring, so the offset can be pinned to the new right edge
            // afterwards. With viewport 200, extent 500 and offset 300 the flag is true; if the
            // extent then grows to 600, the offset becomes 400.
            bool proceedToIdealState = false;
            if (OwnerListBox.UseMultipleColumn)
            {
                var presenterWidth = _viewport.Width;
                var columnTotalWidth = this._extent.Width;
                if (presenterWidth < columnTotalWidth && _offset.X > 0)
                {
                    proceedToIdealState = (presenterWidth + _offset.X) == columnTotalWidth;
                }
            }

            // Pass choice: when p_erc is set, the around-selection pass runs; ScrollMode.Up with
            // the −1 first marker runs backward; every other mode runs forward from the truncated
            // first index. The flag is true only when at least one container was realized.
            bool hasChildrenAddedOrRemoved = false;
            if (OwnerListBox.Items.Count == 0)
            {
                // Empty.
            }
            else if (OwnerListBox.p_erc)
            {
                hasChildrenAddedOrRemoved = MeasureAroundSelection(availableSize);
                // After the around-selection pass, the pixel viewport it computed, capped by
                // p_erd, replaces the available size for the scroll info and the returned size.
                if (hasChildrenAddedOrRemoved)
                    availableSize = _viewportSize;
            }
            else
            {
                if (_scrollMode == ScrollMode.None)
                {
                    // Default action.
                    hasChildrenAddedOrRemoved = MeasureForward(availableSize, true);
                }
                else if (_scrollMode == ScrollMode.Absolute)
                {
                    hasChildrenAddedOrRemoved = MeasureForward(availableSize, true);
                }
                else if (_scrollMode == ScrollMode.Up && _firstIndex == -1)
                {
                    hasChildrenAddedOrRemoved = MeasureBackward(availableSize, true);
                }
                else
                {
                    hasChildrenAddedOrRemoved = MeasureForward(availableSize, true);
                }
            }

            // When nothing was realized, all children are dropped and the sizes are estimated from
            // width alone: the available width (0 if infinite) or, in multi-column mode, the
            // larger of that and Columns.m_gng(false), with every height 0. In multi-column mode a
            // non-positive m_gng result leaves the previous sizes unchanged.
            if (OwnerListBox.Items.Count == 0 || !hasChildrenAddedOrRemoved)
            {
                RemoveInternalChildRange(0, Children.Count);
                // Estimate extent.
                var extentWidth = double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width;
                if (OwnerListBox.UseMultipleColumn)
                {
                    var columnsWidth = OwnerListBox.Columns.m_gng(false);
                    if (columnsWidth > 0)
                    {
                        extentWidth = Math.Max(extentWidth, columnsWidth);
                        _extent = new Size(extentWidth, 0);
                        _desiredSize = new Size(extentWidth, 0);
                        if (double.IsInfinity(availableSize.Width))
                        {
                            _viewport = new Size(extentWidth, 0);
                            _viewportSize = new Size(extentWidth, 0);
                        }
                        else
                        {
                            _viewport = new Size(availableSize.Width, 0);
                            _viewportSize = new Size(availableSize.Width, 0);
                        }
                    }
                }
                else
                {
                    _extent = new Size(extentWidth, 0);
                    _desiredSize = new Size(extentWidth, 0);
                    _viewport = new Size(extentWidth, 0);
                    _viewportSize = new Size(extentWidth, 0);
                }
                // Still runs in the empty case, so the extent height follows Items.Count and the
                // vertical offset follows _firstIndex.
                UpdateScrollInfo(availableSize);

                if (OwnerListBox.UseMultipleColumn)
                {
                    if (proceedToIdealState)
                    {
                        _offset.X = _extent.Width - _viewport.Width;
                        CoerceHorizontalOffset();
                    }
                }

                return _desiredSize;
            }

            // Infinite constraints are replaced by the measured content size, because
            // MeasureOverride must return a finite size and UpdateScrollInfo records only a finite
            // pixel viewport.
            if (double.IsInfinity(availableSize.Height))
                availableSize = new Size(availableSize.Width, _desiredSize.Height);
            if (double.IsInfinity(availableSize.Width))
                availableSize = new Size(_desiredSize.Width, availableSize.Height);
            UpdateScrollInfo(availableSize);
            if (OwnerListBox.UseMultipleColumn && proceedToIdealState)
            {
                _offset.X = _extent.Width - _viewport.Width;
                CoerceHorizontalOffset();
            }
            // With auto height, the list shrinks to its content only when the view starts at item
            // 0 or p_ero is set, and it is further capped at p_erd when p_erc is set. Otherwise it
            // takes the full available height; with auto width it reports the content width
            // instead of the available width.
            if (LayoutHelper.IsAutoHeight(OwnerListBox))
            {
                double height = availableSize.Height;
                if (_firstIndex == 0 || OwnerListBox.p_ero)
                {
                    height = (OwnerListBox.p_erc) ?
                        Math.Min(_desiredSize.Height, OwnerListBox.p_erd) : _desiredSize.Height;
                }

                if (LayoutHelper.IsAutoWidth(OwnerListBox))
                    return new Size(_desiredSize.Width, height);
                else
                    return new Size(availableSize.Width, height);
            }
            else
            {
                if (LayoutHelper.IsAutoWidth(OwnerListBox))
                    return new Size(_desiredSize.Width, availableSize.Height);
                else
                    return availableSize;
            }
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Resetting the mode here makes the next SetVerticalOffset that arrives from the
            // ScrollViewer count as an Absolute scroll.
            _scrollMode = ScrollMode.None;
            if (ScrollInfo.ScrollOwner != null)
                ScrollInfo.ScrollOwner.InvalidateScrollInfo();
            // With no owner or no items, the row and column edges are cleared (posting an owner
            // update if any existed) and nothing is arranged.
            if (OwnerListBox == null || OwnerListBox.Items.Count == 0)
            {
                ClearOffsets();
                return base.ArrangeOverride(finalSize);
            }

            // The fractional part of the first index shifts the first row up by that fraction of
            // its height: with first 3.25 and rows 20 high, the row starts at −5.
            var firstRealizedIndex = (int)_firstIndex;
            var offsetAdjustment = _firstIndex - (int)_firstIndex;
            // X is the negated horizontal offset, so every row slides left as the view scrolls
            // right.
            var itemTopOffset = new Rect(new Point(-_offset.X, 0), finalSize);
            var first = true;
            var itemTopOffsets = new List<double>();
            var columnsLeftX = new List<double>();

            // Row width: in multi-column mode, the sum of the DisplayValue widths of the
            // non-collapsed columns, but no narrower than finalSize; in single-column mode, the
            // wider of finalSize and the content. A NaN result falls back to finalSize.Width.
            double w = 0;
            if (OwnerListBox.UseMultipleColumn)
            {
                // Column edges accumulate RenderedWidth from the scrolled left edge: with offset
                // 30 and columns 100 and 80 wide they are −30, 70 and 150.
                columnsLeftX.Add(itemTopOffset.Left);
                foreach (ListColumn col in OwnerListBox.Columns)
                {
                    if (col.VisibilityInternal != Visibility.Collapsed)
                    {
                        w += col.Width.DisplayValue;
                        columnsLeftX.Add(columnsLeftX[columnsLeftX.Count - 1]
                            + col.RenderedWidth);
                    }
                }
                w = Math.Max(w, finalSize.Width);
            }
            else
            {
                w = Math.Max(finalSize.Width, _desiredSize.Width);
            }
            if (double.IsNaN(w))
                w = finalSize.Width;
            // Children are kept ordered by index. Those outside the truncated first index to
            // GetLastRealizedIndex, such as off-screen focus neighbours, are arranged into an
            // empty rectangle so they take no space.
            foreach (ListItemBase item in Children)
            {
                int itemIndex = OwnerListBox.m_nk(item);
                if (itemIndex < (int)_firstIndex || itemIndex > GetLastRealizedIndex())
                {
                    item.Arrange(new Rect(0, 0, 0, 0));
                    continue;
                }
                Size itemDesiredSize = item.DesiredSize;
                // Collapsed rows and rows of zero height are not placed and add no row edge.
                if (item.Visibility != Visibility.Collapsed
                    && item.Height != 0 && itemDesiredSize.Height != 0)
                {
                    // In multi-column mode, whenever the p_gnl column has a positive ActualWidth,
                    // each row's arrange is invalidated before the row is placed.
                    if (OwnerListBox.UseMultipleColumn && OwnerListBox.Columns.p_gnl.ActualWidth > 0)
                    {
                        item.InvalidateArrange();
                    }
                    // Only the first placed row also records its top edge, so _rowEdges starts
                    // with a top and then holds one bottom edge per row.
                    if (first)
                    {
                        first = false;
                        double offset = offsetAdjustment * itemDesiredSize.Height;
                        itemTopOffset.Y -= offset;
                        itemTopOffset.Height += offset;
                        var rect = new Rect(itemTopOffset.X, itemTopOffset.Y, w,
                            itemDesiredSize.Height);
                        item.Arrange(rect);
                        itemTopOffsets.Add(itemTopOffset.Y);
                        itemTopOffset.Y += itemDesiredSize.Height;
                        if (itemTopOffset.Height > itemDesiredSize.Height)
                            itemTopOffset.Height -= itemDesiredSize.Height;
                    }
                    else
                    {
                        var rect = new Rect(itemTopOffset.X, itemTopOffset.Y, w,
                            itemDesiredSize.Height);
                        item.Arrange(rect);
                        itemTopOffset.Y += itemDesiredSize.Height;
                        if (itemTopOffset.Height > itemDesiredSize.Height)
                            itemTopOffset.Height -= itemDesiredSize.Height;
                    }
                    itemTopOffsets.Add(itemTopOffset.Y);
                }
            }
            // The edges are published together, and the posted owner update runs after this
            // arrange completes.
            _rowEdges = itemTopOffsets.ToArray();
            _columnEdges = columnsLeftX.ToArray();

            ScheduleOwnerUpdate();
            return finalSize;
        }

        #endregion

        /// <summary>
        /// Realizes containers from the truncated first index downward until their heights cover
        /// the available height, counting only the visible fraction of the first one: with first
        /// 3.25 and a 20-high item it adds 15. A height of 0 takes a single visible item, and an
        /// infinite height takes every item. The method returns false when nothing was realized;
        /// with allowFallback it may call MeasureBackward to fill space left at the bottom.
        /// </summary>
        private bool MeasureForward(Size availableSize, bool allowFallback)
        {
            var children = new List<UIElement>();
            var itemsGenerator = OwnerListBox.ItemsGenerator;
            int startingIndex = (int)_firstIndex;
            ListItemBase item = null;
            double y = 0;
            using (itemsGenerator.BeginSession(
                startingIndex, GeneratorDirection.Forward))
            {
                var firstItem = true;
                var alternateForOffsetAdjustment = _firstIndex - (int)_firstIndex;
                while (y < availableSize.Height || availableSize.Height == 0)
                {
                    item = itemsGenerator.GetNextContainer() as ListItemBase;
                    if (item == null)
                        break;
                    InsertChild(item);
                    var autoMeasureItemHeight = LayoutHelper.IsAutoHeight(item);
                    // A fixed Height is used when the item has one; otherwise the height is taken
                    // from the item's DesiredSize after MeasureItem. Collapsed containers stay
                    // children but add no height.
                    double itemHeight = double.PositiveInfinity;
                    if (!autoMeasureItemHeight)
                    {
                        itemHeight = item.Height;
                    }
                    MeasureItem(item, availableSize);
                    children.Add(item);
                    if (item.Visibility != Visibility.Collapsed)
                    {
                        var itemDesiredSize = item.DesiredSize;
                        if (autoMeasureItemHeight)
                            itemHeight = itemDesiredSize.Height;
                        if (firstItem)
                        {
                            y += itemHeight * (1 - alternateForOffsetAdjustment);
                            firstItem = false;
                        }
                        else
                        {
                            y += itemHeight;
                        }
                        // MaxItemWidth only ever grows here, so the content width does not shrink
                        // when wide items scroll out of view.
                        OwnerListBox.MaxItemWidth = Math.Max(OwnerListBox.MaxItemWidth, itemDesiredSize.Width);
                        if (availableSize.Height == 0)
                            break;
                    }
                }
            }

            // Add extra items if they are in visible area.
            ListItemBase lastItem = null;
            // When the last realized child is the item m_emp returns for the final index searching
            // backward, the generator continues forward from it and every container it still
            // yields is realized.
            if (!double.IsInfinity(availableSize.Height))
            {
                lastItem = OwnerListBox.m_emp(
                    OwnerListBox.Items.Count - 1, GeneratorDirection.Backward, true);
                if (lastItem != null && (lastItem == children.LastOrDefault() as ListItemBase))
                {
                    var lastItemIndex = itemsGenerator.GetIndex(lastItem);
                    using (itemsGenerator.BeginSession(lastItemIndex, GeneratorDirection.Forward))
                    {
                        while (true)
                        {
                            item = itemsGenerator.GetNextContainer() as ListItemBase;
                            if (item == null)
                                break;
                            InsertChild(item);
                            children.Add(item);
                        }
                    }
                }
            }

            // Cleanup extra containers.
            RemoveUnusedChildren(children);
            // Runs after trimming so the focused item and its enabled neighbours are realized even
            // when they lie outside the filled range.
            EnsureFocusNeighbors();

            var firstRealizedItem = children.FirstOrDefault() as ListItemBase;
            var lastRealizedItem = children.LastOrDefault() as ListItemBase;
            if (firstRealizedItem == null || lastRealizedItem == null)
            {
                return false;
            }

            _scrollMode = ScrollMode.None;
            _desiredSize = new Size(OwnerListBox.MaxItemWidth, y);
            // With an infinite height everything was realized, so the pixel viewport equals the
            // content height and the last index is the last realized item's index.
            if (double.IsInfinity(availableSize.Height))
            {
                _viewportSize = new Size(availableSize.Width, y);
                _lastIndex = itemsGenerator.GetIndex(lastRealizedItem);
            }
            else
            {
                // With a finite height, _lastIndex includes the visible fraction of the last item.
                // With y 110, available 100 and a last item at index 9 that is 20 high, the
                // shortage is 20 − 10 = 10, giving 8 + 0.5 = 8.5; a shortage of 0 or less gives 9.
                if (lastItem == null)
                {
                    lastItem = OwnerListBox.m_emp(
                        OwnerListBox.Items.Count - 1, GeneratorDirection.Backward, true);
                }
                var lastRealizedItemIndex = itemsGenerator.GetIndex(lastRealizedItem);
                // When the last realized item is the final item in the list, its size is taken
                // from the item m_emp returns for the final index.
                if (lastRealizedItemIndex == OwnerListBox.Items.Count - 1 &&
                    lastItem != null)
                    lastRealizedItem = lastItem;
                Size lastRealizedItemSize = lastRealizedItem.DesiredSize;
                var spaceShortage = lastRealizedItemSize.Height - (y - availableSize.Height);
                if (spaceShortage > 0)
                    _lastIndex = (lastRealizedItemIndex - 1) + (spaceShortage / lastRealizedItemSize.Height);
                else
                    _lastIndex = lastRealizedItemIndex;
                // The index is clamped to Count−1, then AdjustLastIndex may snap it to a whole
                // index when only one item is counted in view.
                _lastIndex = Math.Min(OwnerListBox.Items.Count - 1, _lastIndex);
                AdjustLastIndex();
            }

            // When m_emq holds for the last realized item and m_emr does not hold for the first,
            // and the height is finite, the item before the first is examined. If the remaining
            // height from GetAvailableHeight can hold it, MeasureBackward refills the view upward
            // from the last realized item. False disables any further fallback, so the two passes
            // call each other at most once.
            if (
                allowFallback
                && OwnerListBox.m_emq(lastRealizedItem)
                && !OwnerListBox.m_emr(firstRealizedItem)
                )
            {
                if (!double.IsInfinity(availableSize.Height))
                {
                    var remainItem = OwnerListBox.m_emp(
                        (int)_firstIndex, GeneratorDirection.Backward, false);
                    if (remainItem != null)
                    {
                        if (!Children.Contains(remainItem))
                            InsertChild(remainItem);
                        // The candidate's height is its fixed Height, or else its desired height,
                        // measuring it first if it has never been measured.
                        var autoMeasureItemHeight = LayoutHelper.IsAutoHeight(remainItem);
                        double remainItemHeight = 0;
                        if (!autoMeasureItemHeight)
                        {
                            remainItemHeight = remainItem.Height;
                        }
                        else
                        {
                            if (remainItem.DesiredSize.Height == 0)
                                MeasureItem(remainItem, availableSize);
                            remainItemHeight = remainItem.DesiredSize.Height;
                        }
                        var spaceShortage = GetAvailableHeight(availableSize, y);
                        if (spaceShortage >= remainItemHeight &&
                            !MeasureBackward(availableSize, false))
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Realizes containers from GetLastRealizedIndex upward, so after PageUp, where last is
        /// first−1, the view ends on that item. Each container is inserted at the front, so the
        /// list stays in ascending order. The first index is then chosen, and with allowFallback a
        /// forward pass may fill space below.
        /// </summary>
        private bool MeasureBackward(Size availableSize, bool allowFallback)
        {
            var children = new List<UIElement>();
            var endingIndex = GetLastRealizedIndex();
            var itemsGenerator = OwnerListBox.ItemsGenerator;
            int startingIndex = endingIndex;
            ListItemBase item = null;
            double y = 0;
            using (itemsGenerator.BeginSession(startingIndex, GeneratorDirection.Backward))
            {
                while (y < availableSize.Height || availableSize.Height == 0)
                {
                    item = itemsGenerator.GetNextContainer() as ListItemBase;
                    if (item == null)
                        break;
                    InsertChild(item);
                    var autoMeasureItemHeight = LayoutHelper.IsAutoHeight(item);
                    double itemHeight = double.PositiveInfinity;
                    if (!autoMeasureItemHeight)
                    {
                        itemHeight = item.Height;
                    }
                    MeasureItem(item, availableSize);
                    children.Insert(0, item);
                    if (item.Visibility != Visibility.Collapsed)
                    {
                        var itemDesiredSize = item.DesiredSize;
                        if (autoMeasureItemHeight)
                            itemHeight = itemDesiredSize.Height;
                        y += itemHeight;
                        OwnerListBox.MaxItemWidth = Math.Max(OwnerListBox.MaxItemWidth, itemDesiredSize.Width);
                        if (availableSize.Height == 0)
                            break;
                    }
                }
            }

            // Cleanup extra containers.
            RemoveUnusedChildren(children);
            EnsureFocusNeighbors();

            var firstRealizedItem = children.FirstOrDefault() as ListItemBase;
            var lastRealizedItem = children.LastOrDefault() as ListItemBase;
            if (firstRealizedItem == null || lastRealizedItem == null)
            {
                return false;
            }

            _scrollMode = ScrollMode.None;
            _desiredSize = new Size(OwnerListBox.MaxItemWidth, y);
            // With an infinite height everything fits, so the view always starts at item 0.
            if (double.IsInfinity(availableSize.Height))
            {
                _viewportSize = new Size(availableSize.Width, y);
                _firstIndex = 0;
                _lastIndex = itemsGenerator.GetIndex(lastRealizedItem);
            }
            else
            {
                // In the MeasureHelper.m_brj case the first realized index is used as is. In the
                // m_brk case the same index is used, and when m_emq does not hold for the last
                // realized item a forward pass without fallback runs as well.
                var lastRealizedItemSize = lastRealizedItem.DesiredSize;
                if (MeasureHelper.m_brj(y, availableSize.Height))
                {
                    _firstIndex = itemsGenerator.GetIndex(firstRealizedItem);
                }
                else if (MeasureHelper.m_brk(y, availableSize.Height))
                {
                    _firstIndex = itemsGenerator.GetIndex(firstRealizedItem);
                    if (!OwnerListBox.m_emq(lastRealizedItem))
                    {
                        if (allowFallback && !MeasureForward(availableSize, false))
                            return false;
                    }
                }
                else
                {
                    // Otherwise: with one item in view, or content no taller than the space, the
                    // first realized item becomes the top. When the content overflows, the top
                    // becomes the index of the item m_emp finds forward from the first realized
                    // one, and the fill check below is still forced.
                    var firstItemIndex = itemsGenerator.GetIndex(firstRealizedItem);
                    var itemsInView = GetViewportItemCount(firstItemIndex, _lastIndex);
                    var skipTheCheck = false;
                    if (itemsInView == 1)
                    {
                        _firstIndex = firstItemIndex;
                    }
                    else if (y <= availableSize.Height)
                    {
                        _firstIndex = firstItemIndex;
                    }
                    else
                    {
                        var preFirstIndex = OwnerListBox.m_emp(
                            itemsGenerator.GetIndex(firstRealizedItem),
                                GeneratorDirection.Forward, false);
                        if (preFirstIndex != null)
                        {
                            _firstIndex = itemsGenerator.GetIndex(preFirstIndex);
                            skipTheCheck = true;
                        }
                    }
                    // Check if we need to add more items.
                    {
                        // The forward fill is skipped when the content overflowed and the top was
                        // not moved, or when the items in view already number Items.Count.
                        var needAdding = true;
                        if ((!skipTheCheck && y > availableSize.Height) || itemsInView == OwnerListBox.Items.Count)
                            needAdding = false;
                        if (needAdding && allowFallback)
                        {
                            if (!MeasureForward(availableSize, false))
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Realizes items starting at SelectedIndex, or at 0 when nothing is selected, going
        /// forward until p_erb visible items are counted or the height reaches min(available,
        /// p_erd). If both limits are still unmet, it continues backward from the item before the
        /// start, inserting at the front. With a proposed height of 0 both limits are ignored: a
        /// zero available height stops after one visible item; otherwise generation runs until the
        /// generator yields nothing more.
        /// </summary>
        private bool MeasureAroundSelection(Size availableSize)
        {
            var children = new List<UIElement>();
            var itemsGenerator = OwnerListBox.ItemsGenerator;
            ListItemBase item = null;
            int startingIndex = (OwnerListBox.SelectedIndex >= 0) ?
                (int)OwnerListBox.SelectedIndex : 0;
            var proposedHeight = Math.Min(availableSize.Height, OwnerListBox.p_erd);
            double y = 0;
            double totalChildrenNumber = 0;
            using (itemsGenerator.BeginSession(startingIndex, GeneratorDirection.Forward))
            {
                while ((totalChildrenNumber < OwnerListBox.p_erb && y < proposedHeight)
                    || proposedHeight == 0)
                {
                    item = itemsGenerator.GetNextContainer() as ListItemBase;
                    if (item == null)
                        break;
                    InsertChild(item);
                    var autoMeasureItemHeight = LayoutHelper.IsAutoHeight(item);
                    double itemHeight = double.PositiveInfinity;
                    if (!autoMeasureItemHeight)
                    {
                        itemHeight = item.Height;
                    }
                    MeasureItem(item, availableSize);
                    children.Add(item);
                    if (item.Visibility != Visibility.Collapsed)
                    {
                        totalChildrenNumber++;
                        var itemDesiredSize = item.DesiredSize;
                        if (autoMeasureItemHeight)
                            itemHeight = itemDesiredSize.Height;
                        y += itemHeight;
                        OwnerListBox.MaxItemWidth = Math.Max(OwnerListBox.MaxItemWidth, itemDesiredSize.Width);
                        if (availableSize.Height == 0)
                            break;
                    }
                }
            }

            // The backward phase is skipped when the proposed height is 0.
            if (totalChildrenNumber < OwnerListBox.p_erb && proposedHeight != 0)
            {
                using (itemsGenerator.BeginSession(startingIndex - 1, GeneratorDirection.Backward))
                {
                    while (totalChildrenNumber < OwnerListBox.p_erb && y < proposedHeight)
                    {
                        item = itemsGenerator.GetNextContainer() as ListItemBase;
                        if (item == null)
                            break;
                        InsertChild(item);
                        var autoMeasureItemHeight = LayoutHelper.IsAutoHeight(item);
                        double itemHeight = double.PositiveInfinity;
                        if (!autoMeasureItemHeight)
                        {
                            itemHeight = item.Height;
                        }
                        MeasureItem(item, availableSize);
                        children.Insert(0, item);
                        if (item.Visibility != Visibility.Collapsed)
                        {
                            totalChildrenNumber++;
                            var itemDesiredSize = item.DesiredSize;
                            if (autoMeasureItemHeight)
                                itemHeight = itemDesiredSize.Height;
                            y += itemHeight;
                            OwnerListBox.MaxItemWidth = Math.Max(OwnerListBox.MaxItemWidth, itemDesiredSize.Width);
                        }
                    }
                }
            }

            // Cleanup extra containers.
            RemoveUnusedChildren(children);
            EnsureFocusNeighbors();

            var firstRealizedItem = children.FirstOrDefault() as ListItemBase;
            var lastRealizedItem = children.LastOrDefault() as ListItemBase;
            if (firstRealizedItem == null || lastRealizedItem == null)
            {
                return false;
            }

            _firstIndex = itemsGenerator.GetIndex(firstRealizedItem);
            // If everything fits under the proposed height, the last realized index is used
            // directly; otherwise the visible fraction of the last item is added exactly as in
            // MeasureForward, but measured against the proposed height.
            if (y < proposedHeight)
            {
                _lastIndex = itemsGenerator.GetIndex(lastRealizedItem);
            }
            else
            {
                var lastRealizedItemSize = lastRealizedItem.DesiredSize;
                var spaceShortage = lastRealizedItemSize.Height - (y - proposedHeight);
                var lastRealizedItemIndex = itemsGenerator.GetIndex(lastRealizedItem);
                if (spaceShortage > 0)
                    _lastIndex = (lastRealizedItemIndex - 1) + (spaceShortage / lastRealizedItemSize.Height);
                else
                    _lastIndex = lastRealizedItemIndex;
                _lastIndex = Math.Min(OwnerListBox.Items.Count - 1, _lastIndex);
                AdjustLastIndex();
            }

            _scrollMode = ScrollMode.None;
            _desiredSize = new Size(OwnerListBox.MaxItemWidth, y);
            // The pixel viewport height is the smaller of the content and the proposed height:
            // content 300 with available 500 and p_erd 200 gives 200.
            _viewportSize = new Size(availableSize.Width, Math.Min(y, proposedHeight));
            return true;
        }

        /// <summary>
        /// Counts the items in view as last − first + 1: 3 and 7.5 give 5.5. Values strictly
        /// between 0 and 1 become 1, so one partly shown item counts as one. A −1 marker can make
        /// the result 0 or negative, and such values are returned unchanged.
        /// </summary>
        private double GetViewportItemCount(double first, double last)
        {
            double itemCount = last - first + 1.0;
            if (0.0 < itemCount && itemCount < 1.0)
            {
                itemCount = 1.0;
            }
            return itemCount;
        }
        private double GetViewportItemCount()
        {
            return GetViewportItemCount(_firstIndex, _lastIndex);
        }

        /// <summary>
        /// Index of the bottom-most item that needs a container: first 3 with last 7.5 gives 8
        /// (clamped to Count−1), with last 7 it gives 7. With exactly one item in view it gives the
        /// truncated first index.
        /// </summary>
        private int GetLastRealizedIndex()
        {
            var items = GetViewportItemCount();
            if (items == 1)
                return (int)_firstIndex;
            if (_lastIndex - (int)_lastIndex == 0)
                return (int)_lastIndex;
            return Math.Min((int)_lastIndex + 1, OwnerListBox.Items.Count - 1);
        }

        /// <summary>
        /// Applies only when exactly one item is counted in view: if m_emp finds nothing forward
        /// from the last realized index, _lastIndex is set to that whole index.
        /// </summary>
        private void AdjustLastIndex()
        {
            if (OwnerListBox == null)
                return;
            if (GetViewportItemCount() != 1)
                return;
            var last = GetLastRealizedIndex();
            var lastItem = OwnerListBox.m_emp(last, GeneratorDirection.Forward, false);
            if (lastItem == null)
                _lastIndex = last;
        }

        /// <summary>
        /// A ListItem for which m_eyd() holds has its measure invalidated, so Measure recomputes it
        /// instead of returning the cached result. Height is constrained to the item's fixed
        /// Height, or left infinite for auto height.
        /// </summary>
        private void MeasureItem(ListItemBase item, Size availableSize)
        {
            var listItem = item as ListItem;
            if (listItem != null)
            {
                if (listItem.m_eyd())
                {
                    listItem.InvalidateMeasure();
                }
            }

            var autoMeasureItemHeight = LayoutHelper.IsAutoHeight(item);
            double itemHeight = double.PositiveInfinity;
            if (!autoMeasureItemHeight)
            {
                itemHeight = item.Height;
            }
            // Multi-column rows are constrained to the available width. Single-column rows get
            // infinite width, so their desired width is their natural width, which feeds
            // MaxItemWidth.
            if (OwnerListBox.UseMultipleColumn)
            {
                item.Measure(new Size(availableSize.Width, itemHeight));
            }
            else
            {
                item.Measure(new Size(double.PositiveInfinity, itemHeight));
            }
        }
        #region Property

        internal GcListBox OwnerListBox
        {
            get { return _ownerListBox; }
            set { _ownerListBox = value; }
        }

        /// <summary>
        /// Exposes this panel as IScrollInfo so its explicit interface members can be called from
        /// inside the class.
        /// </summary>
        internal IScrollInfo ScrollInfo
        {
            get { return this; }
        }

        /// <summary>
        /// Compared in the reported units: pixels horizontally, items vertically; 8.5 items in view
        /// out of 50 counts as vertical overflow.
        /// </summary>
        internal bool HasHorizontalOverflow
        {
            get
            {
                return ScrollInfo.ViewportWidth < ScrollInfo.ExtentWidth;
            }
        }

        internal bool HasVerticalOverflow
        {
            get
            {
                return ScrollInfo.ViewportHeight < ScrollInfo.ExtentHeight;
            }
        }

        /// <summary>
        /// The vertical offset, in items, held just before the most recent Absolute scroll
        /// requested through SetVerticalOffset.
        /// </summary>
        internal double SavedVerticalOffset
        {
            get { return _savedVerticalOffset; }
            private set { _savedVerticalOffset = value; }
        }

        #endregion

        #region KeyEvent
        /// <summary>
        /// Enter with no modifiers while p_ero is set executes DropDownWindow.SubmitCommand, and
        /// nothing else is processed for that key.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (OwnerListBox == null) return;

            // <Enter> to complete
            if (OwnerListBox != null &&
                OwnerListBox.p_ero &&
                e.Key == Key.Enter &&
                Keyboard.Modifiers == ModifierKeys.None)
            {
                DropDownWindow.SubmitCommand.Execute(null, this);
                e.Handled = true;
            }
            if (e.Handled)
                return;

            // Navigation keys go to the owner's m_eph only while an item has focus. Marking them
            // handled keeps the ScrollViewer from also acting on them.
            if (IsNavigationKey(e.Key) && OwnerListBox.p_erh.FocusedItem != null)
            {
                OwnerListBox.m_eph(e);
                e.Handled = true;
            }
        }
        #endregion

        #region Quickpath

        /// <summary>
        /// index is the insertion position and items the inserted objects. Inserting above the
        /// viewport while it overflows shifts both indices by the count so the same items stay on
        /// screen: first 10 and last 15.5 with 3 items inserted at 2 give 13 and 18.5. The scroll
        /// info is then refreshed without a size and m_eps(false) is called; the other cases call
        /// m_epq(true).
        /// </summary>
        internal void AddItems(int index, IList items)
        {
            if (OwnerListBox == null || index == -1 || items == null || items.Count == 0)
                return;

            var count = items.Count;
            if (index < _firstIndex)
            {
                // Above the viewport.
                if (!HasVerticalOverflow)
                {
                    OwnerListBox.m_epq(true);
                    return;
                }
                _firstIndex = _firstIndex + count;
                _lastIndex = _lastIndex + count;
                UpdateScrollInfo(false, Size.Empty);
                OwnerListBox.m_eps(false);
            }
            else if (_firstIndex <= index && index <= _lastIndex)
            {
                // In the viewport.
                OwnerListBox.m_epq(true);
            }
            else
            {
                // Below the viewport.
                if (_extent.Height > _viewport.Height)
                {
                    // An append at the end of the list, or any insertion while nothing overflows,
                    // goes to m_epq(true). Otherwise, if the index m_emw reports for the item
                    // m_emp finds backward from the insertion point is past _lastIndex, only the
                    // scroll info is refreshed.
                    if (index + items.Count == OwnerListBox.Items.Count)
                    {
                        OwnerListBox.m_epq(true);
                        return;
                    }
                    var removedItem = OwnerListBox.m_emp(index, GeneratorDirection.Backward, false, null, false);
                    int removedIndex = 0;
                    if (removedItem != null)
                        removedIndex = OwnerListBox.m_emw(removedItem);
                    if (removedIndex > _lastIndex)
                    {
                        UpdateScrollInfo(false, Size.Empty);
                        OwnerListBox.m_eps(false);
                        return;
                    }
                    OwnerListBox.m_epq(true);
                }
                else
                {
                    OwnerListBox.m_epq(true);
                }
            }
        }

        /// <summary>
        /// Mirrors AddItems for removals. Above an overflowing viewport the indices shift down by
        /// the count, so first 10 and last 15.5 with 3 removed give 7 and 12.5. When the first
        /// index is smaller than the count, as with first 2 and 5 removed, shifting would go
        /// negative, so m_epq(true) is called instead.
        /// </summary>
        internal void RemoveItems(int index, IList items)
        {
            if (OwnerListBox == null || index == -1 || items == null || items.Count == 0)
                return;
            var count = items.Count;
            if (index < _firstIndex)
            {
                // Above the viewport.
                if (!HasVerticalOverflow)
                {
                    // No scrollbar.
                    OwnerListBox.m_epq(true);
                    return;
                }
                if (_firstIndex < count)
                {
                    OwnerListBox.m_epq(true);
                    return;
                }
                _firstIndex = _firstIndex - count;
                _lastIndex = _lastIndex - count;
                UpdateScrollInfo(false, Size.Empty);
                OwnerListBox.m_eps();
            }
            else if (_firstIndex <= index && index <= _lastIndex)
            {
                // When the single item in view is removed, the top moves to the index m_emw
                // reports for the item m_emp returns for the final index, or to 0 when m_emp finds
                // none, before m_epq(true).
                if (_firstIndex == _lastIndex && index == _firstIndex)
                {
                    var lastItem = OwnerListBox.m_emp(
                        OwnerListBox.Items.Count - 1, GeneratorDirection.Backward, true);
                    if (lastItem == null)
                        _firstIndex = 0;
                    else
                        _firstIndex = OwnerListBox.m_emw(lastItem);
                }
                // In the viewport.
                OwnerListBox.m_epq(true);
            }
            else
            {
                // Removals below the viewport leave the indices alone; only the extent and the
                // owner are refreshed.
                UpdateScrollInfo(false, Size.Empty);
                OwnerListBox.m_eps();
            }
        }

        /// <summary>
        /// Uses the item's position from Items.IndexOf and compares it only with _lastIndex, so
        /// items above the viewport also give true.
        /// </summary>
        internal bool IsItemInView(object item, int index)
        {
            if (OwnerListBox == null)
                return false;
            var itemIndex = OwnerListBox.Items.IndexOf(item);
            return itemIndex <= _lastIndex;
        }

        private void UpdateScrollInfo(Size viewportSize)
        {
            UpdateScrollInfo(true, viewportSize);
        }

        /// <summary>
        /// Extent height is always Items.Count and extent width is in pixels; viewport height is
        /// the item count in view, and the vertical offset is set to the first index. With 50 items
        /// shown from 10 to 17.5, the extent is 50, the viewport 8.5 and the offset 10. With
        /// sizeSpecified false, the previous viewport width and pixel viewport are kept.
        /// </summary>
        private void UpdateScrollInfo(bool sizeSpecified, Size viewportSize)
        {
            Size extent = Size.Empty;
            if (OwnerListBox.UseMultipleColumn)
            {
                extent = new Size(OwnerListBox.Columns.m_gng(false),
                    OwnerListBox.Items.Count);
                // In multi-column mode the content width is the total column width, whatever the
                // rows measured.
                _desiredSize = new Size(extent.Width, _desiredSize.Height);
            }
            else
            {
                extent = new Size(_desiredSize.Width, OwnerListBox.Items.Count);
            }

            // Update the ExtentLogical value based on generated elements
            if (_extent != extent)
                _extent = extent;
            if (sizeSpecified &&
                !double.IsInfinity(viewportSize.Height) && !double.IsInfinity(viewportSize.Width))
            {
                if (_viewportSize != viewportSize)
                    _viewportSize = viewportSize;
            }

            var ViewportLogical = GetViewportItemCount();
            extent = sizeSpecified ? new Size(viewportSize.Width, ViewportLogical) :
                new Size(_viewport.Width, ViewportLogical);

            // Update the ViewportLogical value based on the viewport size.
            if (_viewport != extent)
                _viewport = extent;

            // Update the Offset.Y.
            if (_offset.Y != _firstIndex)
                _offset.Y = _firstIndex;

            // Clamps the horizontal offset again, because the extent or the viewport may just have
            // shrunk.
            CoerceHorizontalOffset();
        }

        /// <summary>
        /// Keeps Children ordered by their m_nk values: the item goes before the first child with a
        /// larger value, or at the end. It does nothing for a child already present, a null item or
        /// a missing owner. ArrangeOverride stacks rows in child order, so this ordering decides
        /// the visual order.
        /// </summary>
        private void InsertChild(ListItemBase item)
        {
            if (Children.Contains(item))
            {
                return;
            }
            if (item == null || OwnerListBox == null)
                return;
            int i = OwnerListBox.m_nk(item);
            bool flag = false;
            for (int j = 0; j < Children.Count; j++)
            {
                int childIndex = OwnerListBox.m_nk(Children[j] as ListItemBase);
                if (i < childIndex)
                {
                    InsertChildAt(j, item);
                    return;
                }
            }
            if (!flag)
            {
                AddChild(item);
            }
        }

        /// <summary>
        /// Keeps the focused item realized even when it is off screen, together with the items
        /// before and after it up to the nearest enabled one on each side, so keyboard navigation
        /// always has a container to move to.
        /// </summary>
        private void EnsureFocusNeighbors()
        {
            var focusedItem = OwnerListBox.p_erh.FocusedItem;
            if (focusedItem == null)
                return;

            var focusedIndex = OwnerListBox.m_nk(focusedItem);
            var focusedChildIndex = Children.IndexOf(focusedItem);
            if (focusedChildIndex == -1)
            {
                InsertChild(focusedItem);
                focusedChildIndex = Children.IndexOf(focusedItem);
            }

            // The focused item's position is looked up again because inserting earlier items
            // shifts it.
            EnsurePreviousItems(focusedItem, focusedIndex, focusedChildIndex);
            focusedChildIndex = Children.IndexOf(focusedItem);
            if (focusedChildIndex == -1)
            {
                return;
            }
            EnsureNextItems(focusedItem, focusedIndex, focusedChildIndex);
        }

        /// <summary>
        /// Walks backward from the focused index, inserting each missing item at the focused item's
        /// child position, which puts it before the items already inserted and keeps ascending
        /// order. It stops at the first enabled item or when m_emp returns null.
        /// </summary>
        private void EnsurePreviousItems(
            ListItemBase focusedItem, int focusedIndex, int childIndex)
        {
            for (var firstIndex = focusedIndex; firstIndex >= 0; firstIndex--)
            {
                var first = OwnerListBox.m_emp(firstIndex, GeneratorDirection.Backward, false);
                if (first == null)
                    break;

                if (first != null && !Children.Contains(first))
                {
                    InsertChildAt(childIndex, first);
                }
                if (first.IsEnabled)
                {
                    break;
                }
            }
        }

        /// <summary>
        /// Walks forward from the focused index, inserting each missing item right after the
        /// previous one by advancing childIndex. It stops at the first enabled item, at the end of
        /// the list, or when m_emp returns null.
        /// </summary>
        private void EnsureNextItems(ListItemBase focusedItem, int focusedIndex, int childIndex)
        {
            var lastIndex = OwnerListBox.Items.Count;
            for (var last = focusedIndex; last < lastIndex; last++)
            {
                var next = OwnerListBox.m_emp(last, GeneratorDirection.Forward, false);
                if (next == null)
                    break;

                if (next != null && !Children.Contains(next))
                {
                    InsertChildAt(childIndex + 1, next);
                }
                if (next.IsEnabled)
                {
                    break;
                }
                childIndex++;
            }
        }

        /// <summary>
        /// True for the focused item itself when includeFocused is set, or for the item m_emp
        /// returns on either side of the focused index. Without a focused item it is always false.
        /// </summary>
        private bool IsFocusNeighbor(ListItemBase item, bool includeFocused)
        {
            var focusedItem = OwnerListBox.p_erh.FocusedItem;
            if (focusedItem == null)
            {
                return false;
            }
            if (includeFocused && item == focusedItem)
                return true;

            var focusedIndex = OwnerListBox.m_nk(focusedItem);

            var previous = OwnerListBox.m_emp(
                focusedIndex, GeneratorDirection.Backward,
                false, true);
            if (previous == item)
                return true;

            var next = OwnerListBox.m_emp(
                focusedIndex, GeneratorDirection.Forward,
                false, true);
            if (next == item)
                return true;

            return false;
        }

        /// <summary>
        /// Walks from the end so that removing a child does not shift positions still to be
        /// visited. Children in keep and focus neighbours survive; removed ones are released only
        /// in multi-column mode.
        /// </summary>
        private void RemoveUnusedChildren(List<UIElement> keep)
        {
            for (int index = Children.Count - 1; index >= 0; index--)
            {
                var item = Children[index] as ListItemBase;
                if (!keep.Contains(item) && !IsFocusNeighbor(item, true))
                {
                    if (OwnerListBox.UseMultipleColumn)
                        item.Release();
                    RemoveInternalChildRange(index, 1);
                }
            }
        }

        /// <summary>
        /// Removes all children unless there is an owner, clearAll is false, and the focused item
        /// is a child; in that case only the focused item remains.
        /// </summary>
        internal void ClearChildrenExceptFocus(bool clearAll)
        {
            if (OwnerListBox == null
                || clearAll)
            {
                RemoveInternalChildRange(0, Children.Count);
                return;
            }
            var focusedItem = OwnerListBox.p_erh.FocusedItem;
            if (focusedItem == null || !Children.Contains(focusedItem))
            {
                RemoveInternalChildRange(0, Children.Count);
                return;
            }
            for (int index = Children.Count - 1; index >= 0; index--)
            {
                if (Children[index] != focusedItem)
                {
                    RemoveInternalChildRange(index, 1);
                }
            }
        }
        /// <summary>
        /// IsAttaching is true only while AddInternalChild runs, and the finally block resets it
        /// even if adding throws.
        /// </summary>
        private void AddChild(ListItemBase item)
        {
            var listItem = item as ListItem;
            if (listItem != null)
            {
                listItem.IsAttaching = true;
                try
                {
                    AddInternalChild(item);
                }
                finally
                {
                    listItem.IsAttaching = false;
                }
            }
            else
            {
                AddInternalChild(item);
            }
        }

        /// <summary>
        /// Same IsAttaching bracket as AddChild, for insertion at a position.
        /// </summary>
        private void InsertChildAt(int index, ListItemBase item)
        {
            var listItem = item as ListItem;
            if (listItem != null)
            {
                listItem.IsAttaching = true;
                try
                {
                    InsertInternalChild(index, item);
                }
                finally
                {
                    listItem.IsAttaching = false;
                }
            }
            else
            {
                InsertInternalChild(index, item);
            }
        }

        /// <summary>
        /// Posts the owner's m_eox call asynchronously: at Render priority at run time, at the
        /// default priority in the designer. Every call posts a new operation.
        /// </summary>
        private void ScheduleOwnerUpdate()
        {
            if (DesignerProperties.GetIsInDesignMode(this))
            {
                Dispatcher.BeginInvoke(new Action(OnDesignModeUpdate));
                return;
            }

            Dispatcher.BeginInvoke(new Action(OnRenderUpdate),
                DispatcherPriority.Render);
        }

        /// <summary>
        /// Posts an update only when edges existed, so repeated empty arranges do not queue further
        /// operations.
        /// </summary>
        internal void ClearOffsets()
        {
            if (_rowEdges != null || _columnEdges != null)
            {
                _rowEdges = null;
                _columnEdges = null;
                ScheduleOwnerUpdate();
            }
        }

        /// <summary>
        /// Skipped while either index holds the −1 marker, which means a scroll is waiting for its
        /// measure pass.
        /// </summary>
        internal void BringFocusIntoView(ListItemBase item)
        {
            if (item == null || OwnerListBox == null)
                return;
            if (_lastIndex == -1 || _firstIndex == -1)
                return;
            var id = OwnerListBox.m_nk(item);
            MakeIndexVisible(id);
        }

        /// <summary>
        /// An index already between the truncated first and last indices is left alone; 3.25 to 7.5
        /// covers 3 through 7.
        /// </summary>
        internal void MakeIndexVisible(int index)
        {
            var ViewportLogical = GetViewportItemCount();
            if (ViewportLogical == 1 && index == _firstIndex)
                return;
            if ((int)_firstIndex <= index && index <= (int)_lastIndex)
                return;
            // Above the view, the item becomes the new top through a forward pass. Below it, the
            // item becomes the new last index with the first-index marker, so a backward pass puts
            // it at the bottom. Both directions use ScrollMode.Up, because the −1 first index is
            // what selects the backward pass.
            if (index < (int)_firstIndex)
            {
                _scrollMode = ScrollMode.Up;
                _firstIndex = index;
                _lastIndex = -1;
                ScrollInfo.SetVerticalOffset(_firstIndex);
            }
            else if ((int)_lastIndex < index)
            {
                _scrollMode = ScrollMode.Up;
                _lastIndex = index;
                _firstIndex = -1;
                ScrollInfo.SetVerticalOffset(_firstIndex);
            }
            // Runs measure and arrange synchronously, so the indices are final when this method
            // returns.
            UpdateLayout();
        }

        /// <summary>
        /// When the target is already the last visible item, or the only item in view, the list
        /// scrolls a page and then, at ContextIdle after layout, hands m_epk the item at the new
        /// last (or first) index. ViewportLogical is captured before the scroll and decides which
        /// index is used. Otherwise the current last visible item is handed over without scrolling.
        /// </summary>
        internal void PageDownToIndex(int index, bool extendSelection)
        {
            if (OwnerListBox == null)
                return;
            var ViewportLogical = GetViewportItemCount();
            if (index == (int)_lastIndex
                || ViewportLogical == 1 && index == (int)_firstIndex)
            {
                ScrollInfo.PageDown();
                // The delegate runs after the layout pass started by PageDown, so it reads the
                // updated indices.
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate()
                {
                    int itemIndex = -1;
                    if (ViewportLogical == 1)
                        itemIndex = (int)_firstIndex;
                    else
                        itemIndex = (int)_lastIndex;

                    ListItemBase item = FindItemForPageDown(itemIndex);
                    OwnerListBox.m_epk(item, extendSelection);
                }));
                return;
            }
            ListItemBase lastVisibleItem = FindItemForPageDown((int)_lastIndex);
            OwnerListBox.m_epk(lastVisibleItem, extendSelection);
        }

        /// <summary>
        /// Mirror of PageDownToIndex: when the target is the top item the list scrolls a page up
        /// first, and the item at the new first index is handed to m_epk after layout.
        /// </summary>
        internal void PageUpToIndex(int index, bool extendSelection)
        {
            if (OwnerListBox == null)
                return;
            if (index == (int)_firstIndex)
            {
                ScrollInfo.PageUp();
                Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, new Action(delegate()
                {
                    var item = FindItemForPageUp((int)_firstIndex);
                    OwnerListBox.m_epk(item, extendSelection);
                }));
                return;
            }
            ListItemBase firstVisibleItem = FindItemForPageUp((int)_firstIndex);
            OwnerListBox.m_epk(firstVisibleItem, extendSelection);
        }

        /// <summary>
        /// Searches forward from the index with m_emp. If nothing is found and an item has focus,
        /// it searches backward instead, but rejects an item whose m_emw index is below m_eoq().
        /// </summary>
        private ListItemBase FindItemForPageDown(int index)
        {
            ListItemBase item = OwnerListBox.m_emp(index, GeneratorDirection.Forward, true, true);
            if (item == null && OwnerListBox.p_erh.FocusedItem != null)
            {
                item = OwnerListBox.m_emp(index, GeneratorDirection.Backward, true, true);
                if (item != null)
                {
                    int itemIndex = OwnerListBox.m_eoq();
                    if (OwnerListBox.m_emw(item) < itemIndex)
                        item = null;
                }
            }
            return item;
        }

        /// <summary>
        /// Mirror of FindItemForPageDown: backward first, then forward, rejecting an item whose
        /// m_emw index is above m_eoq().
        /// </summary>
        private ListItemBase FindItemForPageUp(int index)
        {
            ListItemBase item = OwnerListBox.m_emp(index, GeneratorDirection.Backward, true, true);
            if (item == null && OwnerListBox.p_erh.FocusedItem != null)
            {
                item = OwnerListBox.m_emp(index, GeneratorDirection.Forward, false, true);
                if (item != null)
                {
                    int itemIndex = OwnerListBox.m_eoq();
                    if (OwnerListBox.m_emw(item) > itemIndex)
                        item = null;
                }
            }
            return item;
        }

        /// <summary>
        /// Key.Next and Key.Prior are WPF's names for PageDown and PageUp.
        /// </summary>
        internal static bool IsArrowKey(Key key)
        {
            switch (key)
            {
                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                case Key.Next:
                case Key.Prior:
                case Key.Home:
                case Key.End:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// The same keys as IsArrowKey, plus Space.
        /// </summary>
        internal static bool IsNavigationKey(Key key)
        {
            switch (key)
            {
                case Key.Space:
                case Key.Up:
                case Key.Down:
                case Key.Left:
                case Key.Right:
                case Key.Next:
                case Key.Prior:
                case Key.Home:
                case Key.End:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Remaining height is the total minus the used height. For an auto-height list whose Auto
        /// horizontal bar is collapsed, the bar's height is subtracted when the content is wider
        /// than the width, since the bar would then appear: 100 − 80 = 20, minus a 17-high bar,
        /// leaves 3.
        /// </summary>
        private double GetAvailableHeight(
            Size actualListBoxSize, double usedHeight)
        {
            double availableHeight = actualListBoxSize.Height - usedHeight;
            if (LayoutHelper.IsAutoHeight(OwnerListBox)
                && ScrollInfo.ScrollOwner != null
                && ScrollInfo.ScrollOwner.HorizontalScrollBarVisibility == ScrollBarVisibility.Auto
                && OwnerListBox.HorizontalScrollBar != null
                && OwnerListBox.HorizontalScrollBar.Visibility == Visibility.Collapsed)
            {
                double contentWidth = 0;
                if (OwnerListBox.UseMultipleColumn)
                    contentWidth = OwnerListBox.Columns.m_gng(false);
                else
                    contentWidth = _desiredSize.Width;
                // The width is reduced by the vertical bar's width when that bar is Auto and
                // collapsed and m_emp finds an item backward from the first index.
                double width = actualListBoxSize.Width;
                if (ScrollInfo.ScrollOwner.VerticalScrollBarVisibility == ScrollBarVisibility.Auto
                    && OwnerListBox.VerticalScrollBar != null
                    && OwnerListBox.VerticalScrollBar.Visibility == Visibility.Collapsed
                    && OwnerListBox.m_emp((int)_firstIndex, GeneratorDirection.Backward, false) != null)
                {
                    width -= OwnerListBox.VerticalScrollBar.Width;
                }
                if (contentWidth > width)
                {
                    availableHeight -= OwnerListBox.HorizontalScrollBar.Height;
                }
            }
            return availableHeight;
        }
        #endregion

        /// <summary>
        /// Both callbacks call m_eox; ScheduleOwnerUpdate chooses which one to post based on design
        /// mode.
        /// </summary>
        private void OnDesignModeUpdate()
        {
            OwnerListBox.m_eox();
        }

        private void OnRenderUpdate()
        {
            OwnerListBox.m_eox();
        }

        /// <summary>
        /// None and Absolute run a forward pass from the first index; Down does too. Up runs a
        /// backward pass only when the first index holds the −1 marker.
        /// </summary>
        private enum ScrollMode
        {
            None = 0,
            Absolute = 1,
            Down = 2,
            Up = 3,
        }
    }
}
