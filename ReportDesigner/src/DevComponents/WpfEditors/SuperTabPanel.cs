/*
 * Lays out tab headers for a tab control template in one of three ways chosen by LayoutType. The
 * first is a single overlapping row that pushes overflow out of view. The second is a balanced set
 * of rows that each fill the width. Any other value gives a single row whose headers shrink to
 * fit. Each measure pass stores shared state in fields (total header length, visible count, row
 * count, row height and the IsOversized flag), and the following arrange pass reads it, so arrange
 * must follow a measure of the same children. Headers overlap by TabTuck and get z-indexes that
 * decide which one draws on top in the overlap. When a border brush is set, a two-unit strip is
 * reserved on the content side, and OnRender draws lines there with a gap under the selected
 * header; selection and header-change events trigger that redraw.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace DevComponents.WpfEditors
{
    #region SuperTabPanel
    /// <summary>
    /// Expects to sit inside a TabControl template: TabStripPlacement and the selected-tab lookup
    /// both read TemplatedParent, and without one the strip is treated as docked to the top.
    /// </summary>
    [DesignTimeVisible(false)]
    public class SuperTabPanel : Panel
    {
        #region Static members

        /// <summary>
        /// Key used to write IsOversized; in this class only MeasureOverride sets it, and code
        /// outside the assembly can only read it.
        /// </summary>
        private static readonly DependencyPropertyKey IsOversizedPropertyKey;
        public static readonly DependencyProperty IsOversizedProperty;
        /// <summary>
        /// Registered to affect both measure and arrange, so changing the layout type relays out
        /// the headers; SingleLine is the default.
        /// </summary>
        public static readonly DependencyProperty LayoutTypeProperty;
        /// <summary>
        /// Overlap in units between neighbouring headers, default 2; every running total and
        /// arrange position subtracts it once per header, so changing it relays out the panel.
        /// </summary>
        public static readonly DependencyProperty TabTuckProperty;

        /// <summary>
        /// Both border brushes use plain UI metadata with change callbacks; the callbacks rebuild
        /// the cached pens and the size of the reserved strip.
        /// </summary>
        public static readonly DependencyProperty BorderBrushProperty;

        #region BorderBrush

        /// <summary>
        /// Thickness of the border strip reserved beside the headers: 2 when either border brush is
        /// set, else 0. Measure adds it across the strip, arrange shrinks or shifts headers by it,
        /// and OnRender draws nothing while it is 0.
        /// </summary>
        private int _BaseHeight;

        public static readonly DependencyProperty InnerBorderBrushProperty;

        /// <summary>
        /// Pens are built once per brush change and reused by every OnRender; a null pen means that
        /// line is not drawn.
        /// </summary>
        private Pen _BorderPen;

        private Pen _InnerBorderPen;

        #endregion

        /// <summary>
        /// Sum of header lengths along the strip from the latest MeasureSingleLine, with tucks
        /// subtracted and padding excluded; the shrink layout divides by it to get its reduction
        /// factor.
        /// </summary>
        private double _UnconstrainedTabWidth;
        /// <summary>
        /// Written by MeasureMultiLine and read by the multi-line arrange methods: the visible
        /// count sizes the width array, the row count sizes the distribution arrays, and the row
        /// height is the tallest header without margin.
        /// </summary>
        private int _VisibleTabsCount;
        private int _RowsCount;
        private double _RowHeight;

        /// <summary>
        /// Class handlers run for these routed events whenever they pass through any panel
        /// instance, so selecting a tab or changing a header repaints the border gap without a
        /// per-instance subscription.
        /// </summary>
        static SuperTabPanel()
        {
            IsOversizedPropertyKey = DependencyProperty.RegisterReadOnly("IsOversized", typeof(Boolean),
                typeof(SuperTabPanel), new UIPropertyMetadata(false));
            IsOversizedProperty = IsOversizedPropertyKey.DependencyProperty;

            LayoutTypeProperty = DependencyProperty.Register("LayoutType", typeof(eSuperTabControlLayoutType),
                typeof(SuperTabPanel), new FrameworkPropertyMetadata(eSuperTabControlLayoutType.SingleLine,
                    FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure));

            TabTuckProperty = DependencyProperty.Register("TabTuck", typeof(double),
                typeof(SuperTabPanel), new FrameworkPropertyMetadata(2.0,
                    FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsMeasure));

            BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(SuperTabPanel),
                new UIPropertyMetadata(null, OnBorderBrushChanged));
            InnerBorderBrushProperty = DependencyProperty.Register("InnerBorderBrush", typeof(Brush), typeof(SuperTabPanel),
                new UIPropertyMetadata(null, OnInnerBorderBrushChanged));
            
            EventManager.RegisterClassHandler(typeof (SuperTabPanel), Selector.SelectedEvent,
                new RoutedEventHandler(OnSelected));

            EventManager.RegisterClassHandler(typeof (SuperTabPanel), SuperTabItem.HeaderChangedEvent,
                new RoutedEventHandler(OnItemHeaderChanged));
        }

        /// <summary>
        /// Only repaints: the gap in the border follows the selected header's layout slot, which
        /// OnRender reads on each render.
        /// </summary>
        private static void OnSelected(object sender, RoutedEventArgs e)
        {
            ((SuperTabPanel)sender).InvalidateVisual();
        }

        /// <summary>
        /// Repaints so the gap is redrawn from the current layout slots; it does not invalidate
        /// measure or arrange by itself.
        /// </summary>
        private static void OnItemHeaderChanged(object sender, RoutedEventArgs e)
        {
            ((SuperTabPanel)sender).InvalidateVisual();
        }

        #endregion

        /// <summary>
        /// True after a SingleLine measure whose headers needed more length than was available;
        /// GetChildren then reorders headers so the selected one stays in view. Every other layout
        /// type resets it to false on measure.
        /// </summary>
        public bool IsOversized
        {
            get
            {
                return (bool)GetValue(IsOversizedProperty);
            }
            internal set
            {
                SetValue(IsOversizedPropertyKey, value);
            }
        }

        #region LayoutType

        public eSuperTabControlLayoutType LayoutType
        {
            get
            {
                return (eSuperTabControlLayoutType)GetValue(LayoutTypeProperty);
            }
            set
            {
                SetValue(LayoutTypeProperty, value);
            }
        }

        #endregion

        #region TabTuck

        public double TabTuck
        {
            get
            {
                return (double)GetValue(TabTuckProperty);
            }
            set
            {
                SetValue(TabTuckProperty, value);
            }
        }

        #endregion

        #region BorderBrush

        /// <summary>
        /// The static callback forwards old and new brush to the virtual instance method; the cast
        /// guard returns quietly for any owner that is not this panel type.
        /// </summary>
        private static void OnBorderBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SuperTabPanel panel = o as SuperTabPanel;
            if (panel == null)
            {
                return;
            }
            panel.OnBorderBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        /// <summary>
        /// Rebuilds the outer pen at 1 unit wide, or clears it for a null brush, then lets
        /// UpdateBaseHeight decide whether layout must change.
        /// </summary>
        protected virtual void OnBorderBrushChanged(Brush oldValue, Brush newValue)
        {
            _BorderPen = (newValue == null) ? null : new Pen(newValue, 1.0);
            UpdateBaseHeight();
        }

        /// <summary>
        /// Recomputes the reserved strip: either brush gives 2, neither gives 0, and both together
        /// still give 2. Measure is invalidated only when the value actually changes, so swapping
        /// one non-null brush for another does not relayout.
        /// </summary>
        private void UpdateBaseHeight()
        {
            int oldBaseHeight = _BaseHeight;

            _BaseHeight = 0;

            if (BorderBrush != null)
                _BaseHeight = 2;
            if (InnerBorderBrush != null)
                _BaseHeight = 2;

            if (oldBaseHeight == _BaseHeight)
                return;

            InvalidateMeasure();
        }

        public Brush BorderBrush
        {
            get
            {
                return (Brush)GetValue(BorderBrushProperty);
            }
            set
            {
                SetValue(BorderBrushProperty, value);
            }
        }

        private static void OnInnerBorderBrushChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            SuperTabPanel panel = o as SuperTabPanel;
            if (panel == null)
                return;
            panel.OnInnerBorderBrushChanged((Brush)e.OldValue, (Brush)e.NewValue);
        }

        /// <summary>
        /// Same pattern as the outer border: cache a 1-unit pen or clear it, then refresh the strip
        /// size.
        /// </summary>
        protected virtual void OnInnerBorderBrushChanged(Brush oldValue, Brush newValue)
        {
            _InnerBorderPen = null;
            if (newValue != null)
            {
                _InnerBorderPen = new Pen(newValue, 1);
            }
            UpdateBaseHeight();
        }

        public Brush InnerBorderBrush
        {
            get
            {
                return (Brush)GetValue(InnerBorderBrushProperty);
            }
            set
            {
                SetValue(InnerBorderBrushProperty, value);
            }
        }

        #endregion
        #region Measure
        /// <summary>
        /// Measures headers according to the layout type, then adds the border strip across the
        /// headers and publishes IsOversized. Only SingleLine clamps to the available length and
        /// flags overflow; the shrink layout instead re-measures the headers smaller so they fit.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            eSuperTabControlLayoutType layoutType = LayoutType;
            bool isVertical = (TabStripPlacement == Dock.Left || TabStripPlacement == Dock.Right);
            bool unconstrained = false; // Will be true when tab headers are larger then available size
            Size measureSize;

            switch (layoutType)
            {
                case eSuperTabControlLayoutType.SingleLine:
                    {
                        // A zero reduction means every header is measured against the full
                        // available size.
                        measureSize = MeasureSingleLine(availableSize, 0);
                        if (!isVertical)
                        {
                            // Clamping keeps the reported width within what is offered, and
                            // surplus headers are shifted out of view at arrange time. An infinite
                            // available width never clamps.
                            if (measureSize.Width > availableSize.Width)
                            {
                                measureSize.Width = availableSize.Width;
                                unconstrained = true;
                            }
                        }
                        else
                        {
                            if (measureSize.Height > availableSize.Height)
                            {
                                unconstrained = true;
                                measureSize.Height = availableSize.Height;
                            }
                        }
                        break;
                    }
                case eSuperTabControlLayoutType.Multiline:
                    {
                        measureSize = MeasureMultiLine(availableSize);
                        break;
                    }
                // Any other layout type: measure at natural size first, and if that overflows,
                // shrink every header by the share of the total length that fits.
                default:
                    {
                        Size unconstrainedSize = MeasureSingleLine(availableSize, 0);

                        if (isVertical)
                        {
                            // The check on _UnconstrainedTabWidth keeps the division below from
                            // using zero, which happens when no header reached the tuck size.
                            if (unconstrainedSize.Height > availableSize.Height && _UnconstrainedTabWidth > 0)
                            {
                                double reduction = (_UnconstrainedTabWidth - (unconstrainedSize.Height - availableSize.Height)) / _UnconstrainedTabWidth;
                                measureSize = MeasureSingleLine(availableSize, reduction);
                            }
                            else
                            {
                                measureSize = unconstrainedSize;
                            }
                        }
                        else
                        {
                            if (unconstrainedSize.Width > availableSize.Width && _UnconstrainedTabWidth > 0)
                            {
                                // Reduction is the fraction of the header total that fits.
                                // Example: headers total 500 and 400 is available, so the overflow
                                // is 100 and (500 - 100) / 500 = 0.8; each header is re-measured
                                // at 80% of its natural width, but never below 22.
                                double reduction = (_UnconstrainedTabWidth - (unconstrainedSize.Width - availableSize.Width)) / _UnconstrainedTabWidth;
                                measureSize = MeasureSingleLine(availableSize, reduction);
                            }
                            else
                            {
                                measureSize = unconstrainedSize;
                            }
                        }
                        break;
                    }
            }
            // Adds the border strip across the headers and rounds up. Example: docked top, headers
            // 23.4 high with a 2-unit strip give Math.Ceiling(25.4) = 26. Left and Right docking
            // widen the size instead.
            switch(TabStripPlacement)
            {
                case Dock.Top:
                case Dock.Bottom:
                    measureSize.Height = Math.Ceiling( measureSize.Height + _BaseHeight);
                        break;
                default:
                    measureSize.Width = Math.Ceiling( measureSize.Width + _BaseHeight);
                        break;
            }
            
            LayoutHelpers.NormalizeMeasureBounds(ref measureSize);
            // Set once the size is final, because GetChildren reads it during the arrange that
            // follows.
            IsOversized = unconstrained;

            return measureSize;
        }
        #endregion

        #region Arrange
        /// <summary>
        /// Multiline uses the row-based arrange; SingleLine and every other layout type share the
        /// single-line arrange, which places headers at the possibly shrunken DesiredSize from
        /// measure.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            if (LayoutType == eSuperTabControlLayoutType.Multiline)
                return ArrangeMultiLine(finalSize);
            return ArrangeSingleLine(finalSize);
        }
        #endregion

        #region MeasureSingleLine
        /// <summary>
        /// Sums header lengths along the strip with overlaps removed and takes the largest header
        /// across it. Example, docked top with TabTuck 2: widths 60, 80 and 70 give 60 + 78 + 68 =
        /// 206. A non-zero reduction scales each header's current DesiredSize, so an unreduced pass
        /// must have run first.
        /// </summary>
        private Size MeasureSingleLine(Size availableSize, double reduction)
        {
            // Reset on every call; the shrink path calls this twice, and the second call replaces
            // the total with the reduced sizes.
            _UnconstrainedTabWidth = 0;

            Size maxSize = new Size();
            UIElementCollection children = base.InternalChildren;
            bool usingConstraining = !LayoutHelpers.IsZero(reduction);
            bool isVertical = (TabStripPlacement == Dock.Left || TabStripPlacement == Dock.Right);

            double tabTuck = TabTuck;
            bool firstTab = true;

            foreach (UIElement child in children)
            {
                if (child.Visibility == Visibility.Collapsed)
                    continue;
                Size availableChildSize = availableSize;
                if (usingConstraining)
                {
                    // Starts from the rounded size of the previous pass and scales only the length
                    // along the strip; Math.Max keeps each header at least 22 long, so many tiny
                    // tabs can still overflow.
                    availableChildSize = child.DesiredSize;
                    availableChildSize.Width = Math.Round(availableChildSize.Width);
                    availableChildSize.Height = Math.Round(availableChildSize.Height);
                    if (isVertical)
                    {
                        availableChildSize.Height = Math.Max(22, Math.Floor(availableChildSize.Height * reduction));
                    }
                    else
                    {
                        availableChildSize.Width = Math.Max(22, Math.Floor(availableChildSize.Width * reduction));
                    }
                }
                child.Measure(availableChildSize);
                Size childSize = child.DesiredSize;
                // Sizes are rounded before summing, so the totals and the tuck comparisons work on
                // whole units.
                childSize.Width = Math.Round(childSize.Width);
                childSize.Height = Math.Round(childSize.Height);
                // Headers shorter than the tuck are still measured, but they are neither counted
                // nor allowed to become the first tab, so they add nothing to the total.
                if (childSize.Width < tabTuck && !isVertical || (childSize.Height < tabTuck && isVertical))
                    continue;
                
                if (isVertical)
                {
                    if (maxSize.Width < childSize.Width)
                        maxSize.Width = childSize.Width;
                    // Only the first counted header contributes its full length; each later one
                    // overlaps the one before it by the tuck.
                    maxSize.Height += childSize.Height - (firstTab ? 0 : tabTuck);
                    _UnconstrainedTabWidth += childSize.Height - (firstTab ? 0 : tabTuck);
                }
                else
                {
                    if (maxSize.Height < childSize.Height)
                        maxSize.Height = childSize.Height;
                    maxSize.Width += childSize.Width - (firstTab ? 0 : tabTuck);
                    _UnconstrainedTabWidth += childSize.Width - (firstTab ? 0 : tabTuck);
                }
                firstTab = false;
            }

            // Padding is the zero thickness declared at the end of the class, so these lines add
            // nothing as written.
            maxSize.Width += _Padding.Left + _Padding.Right;
            maxSize.Height += _Padding.Top + _Padding.Bottom;

            return maxSize;
        }
        #endregion

        #region GetSelectedTab
        /// <summary>
        /// Prefers the owning SuperTabControl's SelectedIndex, mapped to a container through its
        /// generator; that result can be null when no container exists or it is not a SuperTabItem.
        /// Only without such an owner, or with no selection, does it scan children for the first
        /// selected SuperTabItem.
        /// </summary>
        private SuperTabItem GetSelectedTab()
        {
            SuperTabControl st = (TemplatedParent as SuperTabControl);
            if (st != null && st.SelectedIndex >= 0)
            {
                return (st.ItemContainerGenerator.ContainerFromIndex(st.SelectedIndex) as SuperTabItem);
            }
            else
            {
                foreach (var child in InternalChildren)
                {
                    var tabItem = (child as SuperTabItem);
                    if (tabItem != null)
                    {
                        if (tabItem.IsSelected)
                            return tabItem;
                    }
                }
            }
            return null;
        }
        #endregion

        #region GetChildren
        /// <summary>
        /// Returns the order in which the single-line arrange places headers; collapsed children
        /// are left out. Without overflow it is the panel's own collection. Otherwise non-selected
        /// headers keep their order, and the selected header takes the slot of the last header that
        /// started while the selected one would still fit; the displaced headers move after it and
        /// are pushed out of view.
        /// </summary>
        private IList GetChildren(Size finalSize)
        {
            if (!IsOversized)
                return InternalChildren;

            List<UIElement> children = new List<UIElement>(InternalChildren.Count);
            double widthSum = 0;
            double heightSum = 0;
            double innerHeight = finalSize.Height - (_Padding.Top + _Padding.Bottom);
            double innerWidth = finalSize.Width - (_Padding.Left + _Padding.Right);
            bool isVertical = (TabStripPlacement == Dock.Left || TabStripPlacement == Dock.Right);
            bool childAdded = false;
            double tabTuck = TabTuck;

            SuperTabItem selectedTab = GetSelectedTab();
            int selectedInsertIndex = 0;
            Size selectedDesiredSize = (selectedTab == null
                ? new Size()
                : selectedTab.DesiredSize);
            
            for (var index = 0; index < InternalChildren.Count; index++)
            {
                UIElement child = InternalChildren[index];
                if (child.Visibility == Visibility.Collapsed)
                    continue;
                SuperTabItem item = (child as SuperTabItem);
                if (item != null && item.IsSelected)
                {
                    // The selected header forces a reordered list if it would overflow from the
                    // current running total; otherwise a reorder is needed only if an earlier
                    // header already overflowed.
                    if ((!isVertical && widthSum + selectedDesiredSize.Width - tabTuck > innerWidth) ||
                        (isVertical && heightSum + selectedDesiredSize.Height - tabTuck > innerHeight))
                        childAdded = true;
                        
                    if (!childAdded)
                        return InternalChildren; // Selected child is last in the render list and no header was removed and never will

                    // Insert selected child right after child we have removed
                    children.Insert(selectedInsertIndex, child);
                }
                else
                {
                    // Non-selected children are added first
                    children.Add(child);
                }

                // Example, tuck 0, inner width 150, headers A 50, B 100 and selected S 100: S fits
                // at A's start and at B's start (50 + 100 = 150), but not after B, so S is
                // inserted at B's slot, giving A, S, B, and B lands outside the panel.
                if (isVertical)
                {
                    // Tested before this header's length is added, so the recorded slot is this
                    // header's own index whenever the selected header could still start where this
                    // one starts.
                    if (heightSum + selectedDesiredSize.Height - tabTuck <= innerHeight)
                    {
                        // Move insert selected index forward
                        selectedInsertIndex = children.Count - 1;
                    }

                    // Unlike measure, the tuck is subtracted for the first header too, so this
                    // running total is one tuck shorter than measure's.
                    heightSum += child.DesiredSize.Height - tabTuck;
                    if (heightSum > innerHeight)
                        childAdded = true;
                }
                else
                {
                    if (widthSum + selectedDesiredSize.Width - tabTuck <= innerWidth)
                    {
                        // Move insert selected index forward
                        selectedInsertIndex = children.Count - 1;
                    }

                    widthSum += child.DesiredSize.Width - TabTuck;
                    if (widthSum > innerWidth)
                        childAdded = true;
                }
            }
            return children;
        }
        #endregion

        #region ArrangeSingleLine
        /// <summary>
        /// Places headers one after another along the strip, each overlapping the one before by the
        /// tuck and stretched across the strip's full depth. A header whose overlapped end would
        /// pass the end of the strip is shifted one whole strip length further, which puts it and
        /// every later header outside the panel.
        /// </summary>
        protected virtual Size ArrangeSingleLine(Size finalSize)
        {
            double x = _Padding.Left;
            double y = _Padding.Top;
            double height = finalSize.Height - (_Padding.Top + _Padding.Bottom);
            // An inner height with no fractional part gets half a unit added; for example 24
            // becomes 24.5, while 24.3 stays as it is.
            if ((height - Math.Round(height) == 0)) height += 0.5d;
            double width = finalSize.Width - (_Padding.Left + _Padding.Right);

            IList children = GetChildren(finalSize);

            Dock dock = TabStripPlacement;
            bool isVertical = (dock == Dock.Left || dock == Dock.Right);

            // Reserves the border strip on the side facing the content, where OnRender draws:
            // right for Left, bottom for Top, left for Right and top for Bottom. Right and Bottom
            // also move the start past the strip; Left gives back one unit, so a 2-unit strip
            // narrows the headers by only 1.
            switch (dock)
            {
                case Dock.Left:
                    width -= _BaseHeight-1;
                    break;
                case Dock.Top:
                    height -= _BaseHeight;
                    break;
                case Dock.Right:
                    width -= _BaseHeight;
                    x += _BaseHeight;
                    break;
                case Dock.Bottom:
                    height -= _BaseHeight;
                    y += _BaseHeight;
                    break;
            }

            double tabTuck = TabTuck;
            // Horizontal strips count z-index down from Count + 1, so each header draws over the
            // next one in the overlap; vertical strips count up from 1, so each draws over the
            // previous one. The selected header keeps its existing z-index, and skipping it uses
            // up no value.
            int zIndex = (isVertical ? 1 : children.Count + 1);
            foreach (UIElement child in children)
            {
                if (child.Visibility == Visibility.Collapsed)
                    continue;
                Size childSize = child.DesiredSize;
                TabItem ti = (child as TabItem);
                if (isVertical)
                {
                    if (y + (childSize.Height - tabTuck) > height)
                        y += height;
                    child.Arrange(new Rect(x, y, width, childSize.Height));

                    y += childSize.Height - tabTuck;
                }
                else
                {
                    // Example: width 150, x at 100, header 60 wide, tuck 2: 100 + 58 = 158 > 150,
                    // so it is arranged at x = 250, and x keeps growing from there, so later
                    // headers stay out of view too.
                    if (x + (childSize.Width - tabTuck) > width)
                        x += width;
                    child.Arrange(new Rect(x, y, childSize.Width, height));

                    x += childSize.Width - tabTuck;
                }

                if (ti == null || !ti.IsSelected)
                {
                    Panel.SetZIndex(child, zIndex);
                    zIndex += (isVertical ? 1 : -1);
                }
            }
            return finalSize;
        }
        #endregion

        #region MeasureMultiLine
        /// <summary>
        /// Vertical strips stack every visible header and take the widest one. Horizontal strips
        /// break headers into rows greedily, starting a new row when the next header would exceed
        /// the width and the row already holds one. Sizes exclude margins and ignore the tuck. Also
        /// stores the visible count, row count and row height for the multi-line arrange.
        /// </summary>
        protected virtual Size MeasureMultiLine(Size constraint)
        {
            Size maxSize = new Size();
            Dock dock = TabStripPlacement;
            _RowsCount = 1;
            _VisibleTabsCount = 0;
            _RowHeight = 0;

            switch (dock)
            {
                // With multine vertical tabs we just simply stack them one after another, so that there will be as many rows as UI layout will allow
                case Dock.Left:
                case Dock.Right:
                    {
                        foreach (UIElement child in base.InternalChildren)
                        {
                            if (child.Visibility == Visibility.Collapsed)
                                continue;
                            _VisibleTabsCount++;

                            child.Measure(constraint);
                            Size childDesiredSize = GetDesiredSizeWithoutMargin(child);

                            if (maxSize.Width < childDesiredSize.Width)
                                maxSize.Width = childDesiredSize.Width;
                            maxSize.Height += childDesiredSize.Height;
                        }
                        break;
                    }
                case Dock.Top:
                case Dock.Bottom:
                    {
                        //With multiline horizontal tabs we need to split them in refined rows instead of one large row, therefore we need to perform a mathematical equation
                        //to find out the best row count and distribution of headers in those rows
                        int rowItemCount = 0;
                        double rowWidth = 0, potencialWidth = 0;

                        foreach (UIElement child in base.InternalChildren)
                        {
                            if (child.Visibility == Visibility.Collapsed)
                                continue;
                            _VisibleTabsCount++;

                            child.Measure(constraint);
                            Size childDesiredSize = GetDesiredSizeWithoutMargin(child);

                            if (_RowHeight < childDesiredSize.Height)
                                _RowHeight = childDesiredSize.Height;

                            // The rowItemCount test lets a header wider than the constraint sit
                            // alone on its row rather than open an empty row.
                            if (rowWidth + childDesiredSize.Width > constraint.Width && rowItemCount > 0)
                            {
                                if (potencialWidth < rowWidth)
                                    potencialWidth = rowWidth;
                                rowWidth = childDesiredSize.Width;
                                rowItemCount = 1;
                                _RowsCount++;
                            }
                            else
                            {
                                rowWidth += childDesiredSize.Width;
                                rowItemCount++;
                            }
                        }

                        if (potencialWidth < rowWidth)
                            potencialWidth = rowWidth;

                        // Example: width 200, headers 80, 90, 70 and 60 form rows of 170 and 130,
                        // so the height is twice the row height and the reported width is the
                        // widest row, 170, because it is under 200; a widest row at or over the
                        // constraint reports the constraint width.
                        maxSize.Height = _RowHeight * _RowsCount;

                        // If we have single row we will give minimal width to all rows, otherwise we will take the available width so tabs will look 
                        // better aligned
                        if (double.IsInfinity(maxSize.Width) || double.IsNaN(maxSize.Width) || potencialWidth < constraint.Width)
                            maxSize.Width = potencialWidth;
                        else
                            maxSize.Width = constraint.Width;
                        break;
                    }
            }

            return maxSize;
        }

        /// <summary>
        /// Desired size minus margin, with each dimension floored at zero. Example: desired 100 ×
        /// 24 with a margin of 2 on every side gives 96 × 20.
        /// </summary>
        private Size GetDesiredSizeWithoutMargin(UIElement element)
        {
            Thickness margin = (Thickness)element.GetValue(MarginProperty);
            return new Size
            {
                Height = Math.Max(0, element.DesiredSize.Height - margin.Top - margin.Bottom),
                Width = Math.Max(0, element.DesiredSize.Width - margin.Left - margin.Right)
            };
        }

        /// <summary>
        /// Read from the templated parent TabControl, falling back to Top when there is none; each
        /// measure, arrange and render call reads it afresh.
        /// </summary>
        private Dock TabStripPlacement
        {
            get
            {
                Dock tabStripPlacement = Dock.Top;
                TabControl ownerTabControl = (TemplatedParent as TabControl);
                if (ownerTabControl != null)
                    tabStripPlacement = ownerTabControl.TabStripPlacement;
                return tabStripPlacement;
            }
        }

        #endregion

        #region ArrangeMultiLine
        /// <summary>
        /// Dispatches on the strip side; every path returns the size given, so in multi-line mode
        /// the panel always takes all the space it is offered.
        /// </summary>
        protected virtual Size ArrangeMultiLine(Size arrangeSize)
        {
            Dock dock = TabStripPlacement;
            switch (dock)
            {
                case Dock.Left:
                case Dock.Right:
                    ArrangeMultiLineVertical(arrangeSize);
                    break;
                case Dock.Top:
                case Dock.Bottom:
                    ArrangeMultiLineHorizontal(arrangeSize);
                    return arrangeSize;
            }
            return arrangeSize;
        }

        #region GetHeadersSize
        /// <summary>
        /// Sized from _VisibleTabsCount of the last MeasureMultiLine, so the set of visible
        /// children must not have changed since then. Widths exclude margins and follow visible
        /// child order.
        /// </summary>
        private double[] GetHeadersSize()
        {
            double[] headerSize = new double[_VisibleTabsCount];
            int i = 0;
            foreach (UIElement child in base.InternalChildren)
            {
                if (child.Visibility == Visibility.Collapsed)
                    continue;
                Size desiredSize = GetDesiredSizeWithoutMargin(child);
                headerSize[i] = desiredSize.Width;
                i++;
            }
            return headerSize;
        }
        #endregion

        #region ArrangeMultiLineHorizontal
        /// <summary>
        /// Lays headers out in rows of _RowHeight, left to right with tucks. With more than one
        /// row, widths come from the balanced distribution, the last header of each row stretches
        /// to the right edge, and rows are ordered so the row holding the selected header sits next
        /// to the content.
        /// </summary>
        private void ArrangeMultiLineHorizontal(Size arrangeSize)
        {
            Dock dock = TabStripPlacement;
            bool multipleRowsActive = _RowsCount > 1;
            int activeRowIndex = 0;
            int[] solution = new int[0];
            Vector point = new Vector();

            double[] headerWidth = GetHeadersSize();
            double tabTuck = TabTuck;

            if (multipleRowsActive)
            {
                solution = CalculateHeaderDistribution(arrangeSize.Width, headerWidth);
                // Example with three rows and the selected header in row 1: docked top, Y starts
                // at h, so row 0 is drawn at h, row 1 at 2h next to the content, and row 2 wraps
                // to 0. Docked bottom, row 0 starts at 2h plus the strip, the selected row 1 wraps
                // to 0, and row 2 follows at h.
                activeRowIndex = GetActiveRow(solution);
                // Move point down by calculated active row count so that selected tab is always on the bottom 
                if (dock == Dock.Top)
                    point.Y = (_RowsCount - 1 - activeRowIndex) * _RowHeight;
                // With bottom dock style set selected tab to be first row so that panel background does not interfere with tabs
                if (dock == Dock.Bottom && activeRowIndex != 0)
                    point.Y = (_RowsCount - activeRowIndex) * _RowHeight;
            }
            // Bottom-docked rows start below the border strip, which arrange and OnRender place
            // along the top edge.
            if (dock == Dock.Bottom)
            {
                point.Y += _BaseHeight;
            }

            int visibleChildIndex = 0;
            int currentRowIndex = 0;
            int zIndex = base.InternalChildren.Count + 1;

            foreach (UIElement child in base.InternalChildren)
            {
                if (child.Visibility == Visibility.Collapsed)
                    continue;
                Thickness margin = (Thickness)child.GetValue(MarginProperty);
                double marginLeft = margin.Left;
                double marginRight = margin.Right;
                double marginTop = margin.Top;
                double marginBottom = margin.Bottom;

                // A header ends its row when its visible index equals the row's breakpoint or when
                // it is the last visible header; with a single row nothing ends a row, so no
                // header is stretched.
                bool lastOneInRow = multipleRowsActive && (currentRowIndex < solution.Length && solution[currentRowIndex] == visibleChildIndex ||
                                                          visibleChildIndex == _VisibleTabsCount - 1);

                // Every header gets the full row height; with several rows its width already
                // includes its row's share of spare space from CalculateHeaderDistribution.
                Size childSize = new Size(headerWidth[visibleChildIndex], _RowHeight);

                // The last header in a row takes whatever is left up to the right edge, which also
                // absorbs the tucks that the distribution did not count.
                if (lastOneInRow)
                    childSize.Width = arrangeSize.Width - point.X;

                child.Arrange(new Rect(point.X, point.Y, childSize.Width, childSize.Height));

                Size deflatedSize = childSize;
                deflatedSize.Height = Math.Max(0, (deflatedSize.Height - marginTop - marginBottom));
                deflatedSize.Width = Math.Max(0, (deflatedSize.Width - marginLeft - marginRight));

                point.X += childSize.Width - tabTuck;

                // After a row ends, X returns to 0 and Y either steps down a row or wraps to 0
                // right after the selected row (Top) or the row before it (Bottom), matching the
                // start offsets chosen above.
                if (lastOneInRow)
                {
                    if ((currentRowIndex == activeRowIndex && dock == Dock.Top) ||
                        (currentRowIndex == activeRowIndex - 1 && dock == Dock.Bottom))
                    {
                        point.Y = 0;
                    }
                    else
                    {
                        point.Y += _RowHeight;
                    }
                    point.X = 0;
                    currentRowIndex++;
                }
                visibleChildIndex++;

                // Z-index counts down in child order so earlier headers draw over later ones; the
                // selected header keeps its existing value.
                if (!(child is TabItem) || !((TabItem)child).IsSelected)
                {
                    Panel.SetZIndex(child, zIndex);
                    zIndex--;
                }
            }
        }
        #endregion

        #region ArrangeMultiLineVertical
        /// <summary>
        /// Stacks headers from the top at full panel width, each overlapping the one before by the
        /// tuck. Here the variable named x holds the vertical position and y the horizontal one, as
        /// the Rect arguments show; Right docking moves headers past the strip on the left.
        /// </summary>
        private void ArrangeMultiLineVertical(Size arrangeSize)
        {
            double x = 0, y = 0;
            Dock dock = TabStripPlacement;
            double tabTuck = TabTuck;

            if (dock == Dock.Right)
            {
                y += _BaseHeight;
            }
            int zIndex = base.InternalChildren.Count + 1;

            foreach (UIElement child in base.InternalChildren)
            {
                if (child.Visibility == Visibility.Collapsed)
                    continue;
                Size childSize = GetDesiredSizeWithoutMargin(child);

                child.Arrange(new Rect(y, x, arrangeSize.Width, childSize.Height));

                x += childSize.Height - tabTuck;

                if (!(child is TabItem) || !((TabItem)child).IsSelected)
                {
                    Panel.SetZIndex(child, zIndex);
                    zIndex--;
                }
            }
        }
        #endregion

        #region CalculateHeaderDistribution

        /// <summary>
        /// We are going to solve a NP problem using a simple evolutionary algorithm
        /// </summary>
        private int[] CalculateHeaderDistribution(double rowWidthLimit, double[] headerWidth)
        {
            // Starts from the same greedy row breaks as measure, then repeatedly moves the last
            // header of the preceding row into the row with the most spare width per header. It
            // keeps the arrangement whose worst per-header spare width is smallest, and stops when
            // the worst row is the first row or when the move would overflow that row.
            double maxWaste = 0;
            int tabs = headerWidth.Length;
            int lastRowIndex = _RowsCount - 1;
            double rowWidth = 0;
            int rowItemCount = 0;

            // The breakpoint arrays hold, for every row but the last, the index of that row's
            // final header; all arrays are sized from _RowsCount of the last measure, so the
            // greedy pass here is expected to yield the same number of rows.
            int[] currentSol = new int[lastRowIndex];
            int[] bestBreakpointdist = new int[lastRowIndex];
            int[] currentHeaderDist = new int[_RowsCount];
            double[] currentWidth = new double[_RowsCount];
            double[] currentWaste = new double[_RowsCount];
            double[] bestSol = new double[_RowsCount];

            int breakpointIndex = 0;

            // Creation of first solution
            for (int i = 0; i < tabs; i++)
            {
                if (rowWidth + headerWidth[i] > rowWidthLimit && rowItemCount > 0)
                {
                    currentWidth[breakpointIndex] = rowWidth;
                    currentHeaderDist[breakpointIndex] = rowItemCount;
                    // Waste is the row's unused width divided by its header count, floored at 0
                    // for rows that break early.
                    double avgWaste = Math.Max(0, (rowWidthLimit - rowWidth) / rowItemCount);
                    currentWaste[breakpointIndex] = avgWaste;
                    currentSol[breakpointIndex] = i - 1;

                    if (maxWaste < avgWaste) maxWaste = avgWaste;

                    breakpointIndex++;
                    rowWidth = headerWidth[i];
                    rowItemCount = 1;
                }
                else
                {
                    rowWidth += headerWidth[i];
                    // In this branch a zero-width header joins the row without counting toward its
                    // header total.
                    if (headerWidth[i] != 0)
                        rowItemCount++;
                }
            }

            // No break means every header fits on one row; an empty result leaves the arrange
            // without stretching.
            if (breakpointIndex == 0)
                return new int[0];

            currentWidth[breakpointIndex] = rowWidth;
            currentHeaderDist[breakpointIndex] = rowItemCount;
            double lastRowWaste = (rowWidthLimit - rowWidth) / rowItemCount;
            currentWaste[breakpointIndex] = lastRowWaste;

            if (maxWaste < lastRowWaste) maxWaste = lastRowWaste;

            currentSol.CopyTo(bestBreakpointdist, 0);
            currentWaste.CopyTo(bestSol, 0);

            // Now we are going to try to improve it
            while (true)
            {
                int nodeIndex = 0;
                double expectedFitness = 0;

                // We are going to modify the node with the worst fitness
                for (int j = 0; j < _RowsCount; j++)
                {
                    // The strict comparison keeps the first row on ties, and row 0 is chosen when
                    // no row has positive waste.
                    if (expectedFitness < currentWaste[j])
                    {
                        expectedFitness = currentWaste[j];
                        nodeIndex = j;
                    }
                }

                if (nodeIndex == 0) break;  // There is no need to modify the first node anymore

                int prevNodeIndex = nodeIndex - 1;

                // Transfer last item of the previous row to this node
                int break_idx = currentSol[prevNodeIndex];
                // Example: limit 200, headers 80, 90, 70 and 60 give rows of 170 and 130 with
                // waste 15 and 35; row 1 is the worst, and taking the 90 would make it 220 > 200,
                // so the loop stops with the greedy result.
                double width = headerWidth[break_idx];
                currentWidth[nodeIndex] += width;

                // If the overweight is created, stop
                if (currentWidth[nodeIndex] > rowWidthLimit)
                    break;

                // Create new configuration and update weights
                currentSol[prevNodeIndex]--;
                currentHeaderDist[nodeIndex]++;
                currentWidth[prevNodeIndex] -= width;
                currentHeaderDist[prevNodeIndex]--;
                currentWaste[prevNodeIndex] = (rowWidthLimit - currentWidth[prevNodeIndex]) / currentHeaderDist[prevNodeIndex];
                currentWaste[nodeIndex] = (rowWidthLimit - currentWidth[nodeIndex]) / currentHeaderDist[nodeIndex];

                double waste = 0;
                for (int j = 0; j < _RowsCount; j++)
                {
                    if (waste < currentWaste[j])
                        waste = currentWaste[j];
                }
                // Only a strictly lower worst-case waste replaces the saved solution.
                if (waste < maxWaste)
                {
                    maxWaste = waste;
                    currentSol.CopyTo(bestBreakpointdist, 0);
                    currentWaste.CopyTo(bestSol, 0);
                }
            }

            // Until now we were messing with distributions not real sizes so now lets modify header widths to fix the remaining deltas
            int headerIndex = 0;
            // Each header gains its row's best waste, so every row becomes exactly the limit wide;
            // continuing the example gives 95 and 105 in row 0 and 105 and 95 in row 1.
            // headerWidth is changed in place, which is how the arrange sees the new widths.
            for (int i = 0; i < tabs; i++)
            {
                headerWidth[i] += bestSol[headerIndex];
                // The row index advances only after the row's final header has received its share.
                if (headerIndex < lastRowIndex && bestBreakpointdist[headerIndex] == i)
                    headerIndex++;
            }

            return bestBreakpointdist;
        }

        #region GetActiveRow
        /// <summary>
        /// Walks visible headers, advancing the row index past each breakpoint, and returns the row
        /// of the first header whose IsSelected is true. The counter named currentRowIndex counts
        /// visible headers, matching the breakpoint indexes. With no selected header or no
        /// breakpoints, Top docking picks the last row and other sides pick row 0.
        /// </summary>
        private int GetActiveRow(int[] solution)
        {
            int activeRowIndex = 0;
            int currentRowIndex = 0;

            if (solution.Length > 0)
            {
                foreach (UIElement child in base.InternalChildren)
                {
                    if (child.Visibility == Visibility.Collapsed)
                        continue;
                    if ((bool)child.GetValue(Selector.IsSelectedProperty))
                        return activeRowIndex;

                    if (activeRowIndex < solution.Length && solution[activeRowIndex] == currentRowIndex)
                        activeRowIndex++;

                    currentRowIndex++;
                }
            }

            if (TabStripPlacement == Dock.Top)
                activeRowIndex = _RowsCount - 1;

            return activeRowIndex;
        }
        #endregion

        #endregion

        #endregion
        #region OnRender
        /// <summary>
        /// Draws the border strip as two segments per line, leaving a gap across the selected
        /// header's layout slot. The outer line uses the border pen, and the inner line, one unit
        /// nearer the content, uses the inner pen; the .5 offsets centre the 1-unit pens on
        /// whole-unit rows.
        /// </summary>
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            if (_BaseHeight == 0)
                return;
            Dock dock = TabStripPlacement;
            Rect bounds = new Rect(RenderSize);
            // Is an empty Rect at the origin when nothing is selected, so the first segment has
            // zero length and the second spans the whole edge.
            Rect selectedItemBounds = GetSelectedItemBounds();

            Point[] points = new Point[4];
            Point[] innerPoints = new Point[4];

            //Draw border
            switch (dock)
            {
                case Dock.Left:
                    {
                        double left = bounds.Right - _BaseHeight + .5;
                        points[0] = new Point(left, 0);
                        points[1] = new Point(left, selectedItemBounds.Y);
                        points[2] = new Point(left, selectedItemBounds.Bottom);
                        points[3] = new Point(left, bounds.Bottom);
                        double right = left + 1;
                        for (int i = 0; i < innerPoints.Length; i++)
                        {
                            innerPoints[i] = new Point(right, points[i].Y);
                        }
                        // The inner line starts one unit in from the panel edge unless its first
                        // segment is empty, and it ends one unit short of the far edge.
                        if (innerPoints[1] != innerPoints[0])
                            innerPoints[0].Y += 1;
                        if (innerPoints[3].Y > 0)
                            innerPoints[3].Y -= 1;
                        break;
                    }
                case Dock.Top:
                    {
                        // Example, docked top, 300 wide and 26 high, with the selected slot from
                        // 50 to 120: the outer line runs at y = 24.5 from 0 to 50 and from 120 to
                        // 300, and the inner line at 25.5 from 1 to 50 and from 120 to 299.
                        double bottom = bounds.Bottom - _BaseHeight + .5;
                        points[0] = new Point(0, bottom);
                        points[1] = new Point(selectedItemBounds.X, bottom);
                        points[2] = new Point(selectedItemBounds.Right, bottom);
                        points[3] = new Point(bounds.Right, bottom);
                        double top = bottom + 1;
                        for (int i = 0; i < innerPoints.Length; i++)
                        {
                            innerPoints[i] = new Point(points[i].X, top);
                        }
                        if (innerPoints[1] != innerPoints[0])
                            innerPoints[0].X += 1;
                        if (innerPoints[3].X > 0)
                            innerPoints[3].X -= 1;
                        break;
                    }
                case Dock.Right:
                    {
                        // Right and Bottom draw along the starting edge, which is where arrange
                        // left the strip for those sides.
                        double right = 0.5 + 1;
                        points[0] = new Point(right, 0);
                        points[1] = new Point(right, selectedItemBounds.Y);
                        points[2] = new Point(right, selectedItemBounds.Bottom);
                        points[3] = new Point(right, bounds.Bottom);
                        double left = right - 1;
                        for (int i = 0; i < innerPoints.Length; i++)
                        {
                            innerPoints[i] = new Point(left, points[i].Y);
                        }
                        if (innerPoints[1] != innerPoints[0])
                            innerPoints[0].Y += 1;
                        if (innerPoints[3].Y > 0)
                            innerPoints[3].Y -= 1;
                        break;
                    }
                case Dock.Bottom:
                    {
                        double top = bounds.Y + 1.5;
                        points[0] = new Point(0, top);
                        points[1] = new Point(selectedItemBounds.X, top);
                        points[2] = new Point(selectedItemBounds.Right, top);
                        points[3] = new Point(bounds.Right, top);
                        double bottom = top - 1;
                        for (int i = 0; i < innerPoints.Length; i++)
                        {
                            innerPoints[i] = new Point(points[i].X, bottom);
                        }
                        if (innerPoints[1] != innerPoints[0])
                            innerPoints[0].X += 1;
                        if (innerPoints[3].X > 0)
                            innerPoints[3].X -= 1;
                        break;
                    }

            }
            if (_BorderPen != null)
            {
                dc.DrawLine(_BorderPen, points[0], points[1]);
                dc.DrawLine(_BorderPen, points[2], points[3]);
            }
            if (_InnerBorderPen != null)
            {
                // Skipped when the gap begins at the first point, so no zero-length inner segment
                // is drawn.
                if (innerPoints[1] != innerPoints[0])
                    dc.DrawLine(_InnerBorderPen, innerPoints[0], innerPoints[1]);

                dc.DrawLine(_InnerBorderPen, innerPoints[2], innerPoints[3]);
            }
        }
        #endregion

        #region GetSelectedItemBounds
        /// <summary>
        /// Returns the slot that the last arrange gave the first selected TabItem among Children,
        /// in this panel's coordinates.
        /// </summary>
        private Rect GetSelectedItemBounds()
        {
            Rect selectedItemBounds = new Rect();

            foreach (var child in Children)
            {
                TabItem tab = (child as TabItem);
                if (tab != null && tab.IsSelected)
                {
                    selectedItemBounds = LayoutInformation.GetLayoutSlot(tab);
                    break;
                }
            }

            return selectedItemBounds;
        }
        #endregion

        /// <summary>
        /// Stays zero, since nothing in the class assigns it; every padding term in measure,
        /// GetChildren and arrange therefore adds nothing.
        /// </summary>
        private Thickness _Padding = new Thickness(0, 0, 0, 0);

    }
    #endregion
}
