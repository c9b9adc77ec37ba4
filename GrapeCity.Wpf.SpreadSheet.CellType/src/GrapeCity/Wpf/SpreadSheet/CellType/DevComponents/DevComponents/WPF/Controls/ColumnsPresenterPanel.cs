/*
 * Lays out a row of column headers: columns pinned right are stacked leftward from the viewport's
 * right edge, columns pinned left are stacked from zero, and unpinned columns follow them, shifted
 * by the horizontal scroll offset and clipped so they never draw under either pinned block. On
 * initialization the panel finds its owning ColumnsPresenter, subscribes to pin, scroll and
 * column-definition events, and looks up the two pin separators. Those events later invalidate
 * measure or arrange. Measure sums column widths, assigns alternation indices, and writes the
 * header height and separator widths back to the presenter, and arrange then reads those values.
 */
namespace GrapeCity.Wpf.SpreadSheet.CellType.DevComponents.DevComponents.WPF.Controls
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;

    [System.ComponentModel.DesignTimeVisible(false)]
    public class ColumnsPresenterPanel : Canvas
    {
        private ColumnsPresenter _ColumnsPresenter; // we need this because canvas are like items control and make the parent a lot more difficult to get
        /// <summary>
        /// Separators are looked up among the host control's visuals in EnsureColumnPinSeparators
        /// rather than created here; while either one is null, layout skips the steps for it.
        /// </summary>
        private PinnedColumnsSeparator _LeftPinSeparator;
        private PinnedColumnsSeparator _RightPinSeparator;

        public ColumnsPresenterPanel()
        {
            // Unpinned columns scrolled to the left are arranged at negative X, so clipping keeps
            // them inside the panel's bounds.
            ClipToBounds = true;
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // MeasureOverride and ArrangeOverride use this field without a null check, so the
            // panel relies on being the items panel of a ColumnsPresenter.
            _ColumnsPresenter = ItemsControl.GetItemsOwner(this) as ColumnsPresenter;
            if (_ColumnsPresenter == null)
            {
                // This control must be associated with a ColumnsPresenter item owner.
                return;
            }

            _ColumnsPresenter.AddHandler(ColumnPresenter.PinChangedEvent, new RoutedEventHandler(HandleColumnPinChanged));
            if (_ColumnsPresenter.ColumnScroll != null)
            {
                _ColumnsPresenter.ColumnScroll.ScrollChanged += HandleScrollChanged;
            }

            if (_ColumnsPresenter.ColumnDefinitions != null)
            {
                // Passing null as the old collection turns this into a plain subscription to the
                // current definitions' width and AlternationCount changes.
                NotifyColumnDefinitionsChanged(null, _ColumnsPresenter.ColumnDefinitions);
            }

            EnsureColumnPinSeparators();
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            int alternationIndex = 0;
            // Alternation applies only with a count of two or more; with 0 or 1, each column's
            // index is cleared instead.
            int alternationCount = _ColumnsPresenter.ColumnDefinitions != null ? _ColumnsPresenter.ColumnDefinitions.AlternationCount : 0;
            double desiredWidth = 0;
            double maxDesiredHeight = 0;
            double maxHeaderHeight = 0;
            // Ensure the order assigned to the items is the right one
            foreach (ColumnPresenter column in InternalChildren.OfType<ColumnPresenter>())
            {
                // Collapsed columns are not measured and take neither width nor an alternation
                // slot, so visible columns alternate without gaps.
                if (column.Visibility == Visibility.Collapsed)
                    continue;
                MeasureColumn(column, availableSize.Height);
                maxDesiredHeight = Math.Max(column.DesiredSize.Height, maxDesiredHeight);
                maxHeaderHeight = Math.Max(column.HeaderHeight, maxHeaderHeight);
                // NaN marks an unset width; an explicit pixel width takes precedence over the
                // measured desired width.
                if (!double.IsNaN(column.ColumnDefinition.PixelWidth))
                    desiredWidth += column.ColumnDefinition.PixelWidth;
                else
                    desiredWidth += column.DesiredSize.Width;

                if (alternationCount > 1)
                {
                    // With a count of 3, visible columns receive 0, 1, 2, 0, 1 and so on.
                    column.AlternationIndex = alternationIndex++;
                    if (alternationIndex >= alternationCount)
                        alternationIndex = 0;
                }
                else
                {
                    column.ClearValue(ColumnPresenter.AlternationIndexProperty);
                }
            }

            // The tallest header among visible columns is published so every header can share one
            // height.
            _ColumnsPresenter.HeaderHeight = maxHeaderHeight;
            if (_LeftPinSeparator != null)
            {
                // The separator is measured unconstrained to get its natural width, and that width
                // is stored on the definitions so ArrangeOverride can reserve the same space.
                _LeftPinSeparator.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                desiredWidth += _LeftPinSeparator.DesiredSize.Width;
                _ColumnsPresenter.ColumnDefinitions.LeftPinSeparatorWidth = _LeftPinSeparator.DesiredSize.Width;
            }

            if (_RightPinSeparator != null)
            {
                _RightPinSeparator.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
                desiredWidth += _RightPinSeparator.DesiredSize.Width;
                _ColumnsPresenter.ColumnDefinitions.RightPinSeparatorWidth = _RightPinSeparator.DesiredSize.Width;
            }

            // With 500 available and 620 desired, 500 is returned; with infinite available width,
            // 620 is kept.
            if (!double.IsPositiveInfinity(availableSize.Width) && availableSize.Width < desiredWidth)
            {
                desiredWidth = availableSize.Width;
            }

            return new Size(desiredWidth, maxDesiredHeight);
        }

        private void MeasureColumn(ColumnPresenter column, double measureHeight)
        {
            // Measure the column to be at least its desired width
            double measureWidth;
            double columnWidth = column.ColumnDefinition.PixelWidth;
            bool isAutoSizing = column.ColumnDefinition.IsAutoSizing;
            // Auto-sizing columns and columns without a width are measured unconstrained so their
            // content reports its natural width; fixed columns are measured at their width.
            if (isAutoSizing || double.IsNaN(columnWidth))
            {
                measureWidth = double.PositiveInfinity;
            }
            else
            {
                measureWidth = columnWidth;
            }

            column.Measure(new Size(measureWidth, measureHeight));
            if (isAutoSizing)
            {
                // The unconstrained desired width is handed to the definition so auto-sizing can
                // take this column's content into account.
                column.ColumnDefinition.RegisterWidthForAutoSize(column.DesiredSize.Width);
            }
        }

        private double GetViewportHeightPixels()
        {
            double viewportHeight = 0;
            var adv = this.GetVisualParent<AdvTabularControl>();
            if (adv != null)
            {
                var panel = adv.ItemsHost as AdvTabularControlPanel;
                if (panel != null)
                {
                    viewportHeight = panel.AvailableHeight;
                }
            }

            // A zero result, whether no host panel was found or its height is zero, falls back to
            // the scroll viewer's usable height.
            if (viewportHeight == 0)
            {
                viewportHeight = _ColumnsPresenter.ColumnScroll.UsableActualHeight();
            }

            return viewportHeight;
        }

        private double GetViewportWidthPixels()
        {
            double viewportWidth = 0;
            var adv = this.GetVisualParent<AdvTabularControl>();
            if (adv != null)
            {
                var panel = adv.ItemsHost as AdvTabularControlPanel;
                if (panel != null)
                {
                    viewportWidth = panel.AvailableWidth;
                }
            }

            // As with the height, a zero result falls back to the scroll viewer's usable width.
            if (viewportWidth == 0)
            {
                viewportWidth = _ColumnsPresenter.ColumnScroll.UsableActualWidth();
            }

            return viewportWidth;
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            List<ColumnPresenter> columns = InternalChildren.OfType<ColumnPresenter>().ToList();

            Rect arrange = new Rect(0, 0, 0, finalSize.Height);

            double leftPinnedWidth = 0;
            double rightPinPosition = finalSize.Width;
            // MinValue means no right-pinned column has been placed yet; if none exist it stays
            // MinValue, so the later test rightPinPosition < rightPinStart fails and unpinned
            // columns get no right-side clip.
            double rightPinStart = double.MinValue;

            // Position pinned right columns.
            foreach (ColumnPresenter column in columns.Where(c => c.ColumnDefinition.Pin == ColumnPin.Right).Reverse())
            {
                column.ClearValue(UIElement.ClipProperty);
                if (rightPinStart == double.MinValue)
                {
                    rightPinStart = _ColumnsPresenter.DesiredSize.Width; // desired size includes some width from the scroll area so we need to adjust to actual width.
                    // With a presenter desired width of 800, a scroll ActualWidth of 800 and a
                    // viewport of 783, the start is 800 - (800 - 783) = 783.
                    rightPinStart -= _ColumnsPresenter.ColumnScroll.ActualWidth - GetViewportWidthPixels();
                    arrange.X = rightPinStart;
                }
                arrange.Width = double.IsNaN(column.ColumnDefinition.PixelWidth) ? column.DesiredSize.Width : column.ColumnDefinition.PixelWidth;
                // Columns are taken in reverse so the last one sits flush at rightPinStart; with
                // widths 60 then 40 from 783, the 40 goes at 743 and the 60 at 683.
                arrange.X -= arrange.Width;
                column.Arrange(arrange);
                rightPinPosition = arrange.X;
            }

            double rightClipHeight = 0;
            if (_RightPinSeparator != null)
            {
                // The separator sits just left of the right-pinned block, and its left edge
                // becomes the boundary that unpinned columns must not cross.
                arrange.X -= _ColumnsPresenter.ColumnDefinitions.RightPinSeparatorWidth;
                _RightPinSeparator.RenderTransform = new TranslateTransform(arrange.X, 0);
                // The clip height leaves out the scroll viewer's non-viewport height: a final
                // height of 400, a scroll height of 400 and a viewport of 383 give 383.
                rightClipHeight = finalSize.Height - (_ColumnsPresenter.ColumnScroll.ActualHeight - GetViewportHeightPixels());
                _RightPinSeparator.Clip = new RectangleGeometry(new Rect(-10, 0, 100, rightClipHeight));
                rightPinPosition = arrange.X;
            }

            // Position left pinned columns.
            arrange.X = 0;
            // Left-pinned columns run left to right from zero, and leftPinnedWidth tracks the
            // right edge of the last one.
            foreach (ColumnPresenter column in columns.Where(c => c.ColumnDefinition.Pin == ColumnPin.Left)) // Pinned columns are always at the beginning.
            {
                column.ClearValue(UIElement.ClipProperty);
                arrange.Width = double.IsNaN(column.ColumnDefinition.PixelWidth) ? column.DesiredSize.Width : column.ColumnDefinition.PixelWidth;
                column.Arrange(arrange);
                arrange.X += arrange.Width;
                leftPinnedWidth = arrange.X;
            }

            if (_LeftPinSeparator != null)
            {
                _LeftPinSeparator.RenderTransform = new TranslateTransform(arrange.X, 0);
                // The height computed for the right separator is reused; it is only computed here
                // when it is still zero, as when there is no right separator.
                if (rightClipHeight == 0)
                {
                    rightClipHeight = finalSize.Height - (_ColumnsPresenter.ColumnScroll.ActualHeight - GetViewportHeightPixels());
                }
                _LeftPinSeparator.Clip = new RectangleGeometry(new Rect(-10, 0, 100, rightClipHeight));
                // leftPinnedWidth includes the separator, so unpinned columns are clipped at its
                // right edge.
                arrange.X += _ColumnsPresenter.ColumnDefinitions.LeftPinSeparatorWidth;
                leftPinnedWidth = arrange.X;
            }

            double offset = this._ColumnsPresenter != null && this._ColumnsPresenter.ColumnScroll != null ? this._ColumnsPresenter.ColumnScroll.HorizontalOffset : 0;
            // Unpinned columns start after the left block and shift left as the view scrolls; with
            // leftPinnedWidth 120 and an offset of 50, the first one starts at 70.
            arrange.X -= offset;
            IEnumerable<ColumnPresenter> normals = columns.Where(c => c.ColumnDefinition.Pin == ColumnPin.NotPinned);

            ColumnPresenter autofillColumn = null;
            // Only when the right block or separator has pulled the boundary inside the final
            // width is the last unpinned column a candidate to stretch.
            if (rightPinPosition < finalSize.Width)
            {
                // Make the right most column stretch to fill while not colliding with the pinned columns. 
                autofillColumn = normals.LastOrDefault();
            }

            foreach (ColumnPresenter column in normals)
            {
                double pixelWidth = 0;
                if (column.ColumnDefinition.Visibility != Visibility.Collapsed)
                {
                    pixelWidth = column.ColumnDefinition.PixelWidth;
                    if (double.IsNaN(pixelWidth))
                        pixelWidth = column.DesiredSize.Width;
                }

                // Collapsed or zero-width columns are measured with Size.Empty and skipped without
                // being arranged, so arrange.X does not advance for them.
                if (pixelWidth == 0)
                {
                    column.Measure(Size.Empty);
                    continue;
                }

                arrange.Width = pixelWidth;
                Rect clip = new Rect(0, 0, pixelWidth, arrange.Height);
                // Cut of the columns that are outside the available area
                if (rightPinPosition < rightPinStart)
                {
                    // With the boundary at 683, a column at 650 with width 80 is clipped to 33; an
                    // autofill column at 600 with width 50 is widened to 83 so that it reaches the
                    // boundary.
                    if (arrange.X + pixelWidth > rightPinPosition) // partially visible column will be clipped
                        clip.Width = Math.Max(0, rightPinPosition - arrange.X);
                    else if (column == autofillColumn)
                    {
                        arrange.Width = Math.Max(0, rightPinPosition - arrange.X);
                        clip.Width = arrange.Width;
                    }
                }
                if (leftPinnedWidth > 0 && arrange.X < leftPinnedWidth)
                {
                    // The clip is in the column's own coordinates: a column at 70 with width 100
                    // and leftPinnedWidth 120 gets clip X 50 and width 50.
                    clip.X = leftPinnedWidth - arrange.Left;
                    clip.Width = Math.Max(0, clip.Width - clip.X);
                }

                // A clip is set only when something was cut off; otherwise it is cleared so a clip
                // from an earlier scroll position does not linger.
                if (clip.X > 0 || clip.Width < arrange.Width)
                {
                    column.Clip = new RectangleGeometry(clip);
                }
                else
                {
                    column.ClearValue(UIElement.ClipProperty);

                }

                column.Arrange(arrange);
                arrange.X += arrange.Width;
            }

            return finalSize;
        }

        /// <summary>
        /// Moves the width and property subscriptions from the old collection to the new one, so
        /// the panel only reacts to the collection currently in use.
        /// </summary>
        internal void NotifyColumnDefinitionsChanged(ColumnDefinitionCollection oldDefinitions, ColumnDefinitionCollection newDefinitions)
        {
            if (oldDefinitions != null)
            {
                oldDefinitions.ColumnPixelWidthChanged -= HandleColumnPixelWidthChanged;
                oldDefinitions.PropertyChanged -= HandleColumnDefinitionsPropertyChanged;
            }

            if (newDefinitions != null)
            {
                newDefinitions.ColumnPixelWidthChanged += HandleColumnPixelWidthChanged;
                newDefinitions.PropertyChanged += HandleColumnDefinitionsPropertyChanged;
            }
        }

        private void HandleColumnDefinitionsPropertyChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Of the collection's properties, only AlternationCount affects what measure computes
            // here.
            if (e.Property == ColumnDefinitionCollection.AlternationCountProperty)
                InvalidateMeasure();
        }

        private void HandleColumnPixelWidthChanged(object sender, ColumnEventArgs e)
        {
            // Width changes before loading are ignored, since the first layout pass measures every
            // column anyway.
            if (IsLoaded)
                InvalidateMeasure();
        }

        private void HandleScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Only repsonsible to process the original source scrollviewer changes
            if (e.OriginalSource == _ColumnsPresenter.ColumnScroll)
            {
                // Measure results do not depend on the scroll offset, so only horizontal or
                // viewport-width changes need a re-arrange.
                if (e.HorizontalChange != 0 || e.ViewportWidthChange != 0)
                    InvalidateArrange();
            }
        }

        private void HandleColumnPinChanged(object sender, RoutedEventArgs e)
        {
            // A pin change can change which separators are shown, so they are updated before the
            // remeasure that uses them.
            EnsureColumnPinSeparators();
            InvalidateMeasure();
        }

        private void EnsureColumnPinSeparators()
        {
            if (_ColumnsPresenter == null || _ColumnsPresenter.ColumnDefinitions == null)
                return;

            // The collection's ShowGridLines setting is pushed down to each definition.
            Visibility visibility = _ColumnsPresenter.ColumnDefinitions.ShowGridLines ? Visibility.Visible : Visibility.Collapsed;
            foreach (ColumnDefinition definition in _ColumnsPresenter.ColumnDefinitions)
            {
                definition.GridLineVisibility = visibility;
            }

            IEnumerable<ColumnDefinition> leftPinnedColumns = _ColumnsPresenter.ColumnDefinitions.Where(c => c.Pin == ColumnPin.Left);
            IEnumerable<ColumnDefinition> rightPinnedColumns = _ColumnsPresenter.ColumnDefinitions.Where(c => c.Pin == ColumnPin.Right);
            var showLeftSeparator = leftPinnedColumns.HasItems();
            var showRightSeparator = rightPinnedColumns.HasItems();
            if (showLeftSeparator || showRightSeparator)
            {
                // The lookup only runs while something is pinned and at least one separator is
                // still unset; once found, separators are kept.
                if (_LeftPinSeparator == null || _RightPinSeparator == null)
                {
                    var adv = _ColumnsPresenter.GetVisualParent<AdvTabularControl>();
                    if (adv != null)
                    {
                        // ColumnsPresenterPanel is used by SummaryContent too, so this code must run inside AdvTabularControl
                        IEnumerable<PinnedColumnsSeparator> separators = adv.GetVisuals<PinnedColumnsSeparator>();
                        _LeftPinSeparator = separators.Where(p => p.Pin == ColumnPin.Left).FirstOrDefault();
                        _RightPinSeparator = separators.Where(p => p.Pin == ColumnPin.Right).FirstOrDefault();
                    }
                }
            }

            if (_RightPinSeparator != null)
            {
                // A separator's visibility follows whether any column is pinned on its side.
                _RightPinSeparator.Visibility = showRightSeparator ? Visibility.Visible : Visibility.Collapsed;
            }

            if (_LeftPinSeparator != null)
            {
                _LeftPinSeparator.Visibility = showLeftSeparator ? Visibility.Visible : Visibility.Collapsed;
            }

            if (showLeftSeparator && visibility == Visibility.Visible)
            {
                // Last() cannot throw here because showLeftSeparator ensures there is a
                // left-pinned column; Hidden rather than Collapsed keeps the grid line's layout
                // space.
                leftPinnedColumns.Last().GridLineVisibility = Visibility.Hidden;
            }
        }

        public T GetVisualParent<T>() => default!;
    }
}
