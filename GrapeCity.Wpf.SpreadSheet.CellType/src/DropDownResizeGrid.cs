/*
 * Lets the user resize a drop-down window by dragging corner grips, keeping this grid and the
 * owner window the same size in both directions. Thumb drag events bubble up to the class
 * handlers. The start of a drag records the current rendered size as a base. Each delta adds the
 * change for that corner to the base, clamps the result to a minimum, and writes it to both the
 * grid and the owner. Owner changes flow back through OnOwnerSizePropertyChanged, and
 * _isUpdatingOwner blocks that echo while the grid itself writes the owner.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Wpf.SpreadSheet.CellType.Editors;
using System.Windows.Controls.Primitives;
using GrapeCity.Wpf.SpreadSheet.CellType;

internal class DropDownResizeGrid : Grid
{
    static DropDownResizeGrid()
    {
        Type t = typeof(DropDownResizeGrid);

        SnapsToDevicePixelsProperty.OverrideMetadata(t, new FrameworkPropertyMetadata(true));
        EventManager.RegisterClassHandler(t, Thumb.DragStartedEvent, new DragStartedEventHandler(OnDragStarted));
        EventManager.RegisterClassHandler(t, Thumb.DragDeltaEvent, new DragDeltaEventHandler(OnDragDelta));
    }
    DropDownWindow _window;
    /// <summary>
    /// These are the width and height the next drag delta is added to. They are set at drag start,
    /// after each applied delta, and when ArrangeOverride takes the decorator's desired size.
    /// </summary>
    double _dragWidth;
    double _dragHeight;
    bool _isUpdatingOwner;
    public DropDownResizeGrid(DropDownWindow dropDown)
    {
        _window = dropDown;

        // Later owner changes are sent to OnOwnerSizePropertyChanged, and the sync below copies
        // the values the owner already holds.
        _window.e_d += OnOwnerSizePropertyChanged;
        SyncSizeFromOwner();
    }

    public DropDownWindow OwnerWindow
    {
        get { return _window; }
        set { _window = value; }
    }

    static void OnDragStarted(object sender, DragStartedEventArgs e)
    {
        var dropContent = sender as DropDownResizeGrid;
        if (dropContent != null)
        {
            // The base is the rendered size rather than Width and Height, so a grid with no
            // explicit size starts from what it shows.
            dropContent._dragWidth = dropContent.ActualWidth;
            dropContent._dragHeight = dropContent.ActualHeight;
        }
    }

    static void OnDragDelta(object sender, DragDeltaEventArgs e)
    {
        var dropContent = sender as DropDownResizeGrid;
        if (dropContent != null)
        {
            var grip = e.OriginalSource as ResizeGripThumb;
            if (grip != null)
            {
                // Deltas are negated for left and top grips so that dragging outward grows the
                // size. For example, a TopLeft drag of (-10, -5) gives deltaHorizontal 10 and
                // deltaVertical 5. Any other location leaves both deltas at 0.
                double deltaVertical = 0, deltaHorizontal = 0;
                Rect rect0 = dropContent.OwnerWindow.m_dkj();
                switch (grip.Location)
                {
                    case GripLocation.BottomRight:
                        deltaVertical = e.VerticalChange;
                        deltaHorizontal = e.HorizontalChange;
                        break;
                    case GripLocation.BottomLeft:
                        deltaVertical = e.VerticalChange;
                        deltaHorizontal = -e.HorizontalChange;
                        break;
                    case GripLocation.TopLeft:
                        deltaVertical = -e.VerticalChange;
                        deltaHorizontal = -e.HorizontalChange;
                        break;
                    case GripLocation.TopRight:
                        deltaVertical = -e.VerticalChange;
                        deltaHorizontal = e.HorizontalChange;
                        break;
                }
                Rect newRect = dropContent.OwnerWindow.m_dkm(deltaHorizontal, deltaVertical);
                //need enough space to display the new window
                var intersection = Rect.Intersect(rect0, newRect);
                // When the proposed rect from m_dkm is not fully covered by rect0, allowing 0.01
                // on each side length, m_dle gets rect0, the overlap and both deltas by reference,
                // so it can change the deltas.
                if (Math.Abs(intersection.Width - newRect.Width) > 0.01 || Math.Abs(intersection.Height - newRect.Height) > 0.01)
                {
                    dropContent.OwnerWindow.m_dle(rect0, intersection, ref deltaHorizontal, ref deltaVertical);
                }

                // From here on, the deltas hold absolute target sizes: a base width of 200 with a
                // deltaHorizontal of 30 gives 230.
                deltaVertical += dropContent._dragHeight;
                deltaHorizontal += dropContent._dragWidth;

                // The minimum is p_dli's rendered size, or 17 by 17 when p_dli is missing.
                // add_height holds the minimum width and add_width the minimum height, so a target
                // width of 10 becomes 17. The clamped size also becomes the new base.
                Size originalMinSize = (dropContent.OwnerWindow != null && dropContent.OwnerWindow.p_dli != null) ? dropContent.OwnerWindow.p_dli.RenderSize : new Size(17, 17);
                var add_height = originalMinSize.Width;
                var add_width = originalMinSize.Height;
                dropContent.Width = deltaHorizontal > add_height ? deltaHorizontal : add_height;
                dropContent.Height = deltaVertical > add_width ? deltaVertical : add_width;
                dropContent._dragWidth = dropContent.Width;
                dropContent._dragHeight = dropContent.Height;
                // The flag is raised while the owner's Width and Height are written, so the
                // resulting notifications are not written back to this grid.
                dropContent._isUpdatingOwner = true;
                dropContent.OwnerWindow.Width = dropContent.Width;
                dropContent.OwnerWindow.Height = dropContent.Height;
                dropContent._isUpdatingOwner = false;
                e.Handled = true;
            }
            // This runs for every delta that reaches the grid. When the source is not a grip, e
            // stays unhandled.
            dropContent.NotifySizeChanged();
        }
    }

    /// <summary>
    /// An empty hook that derived classes can override to react after each drag delta.
    /// </summary>
    virtual internal void NotifySizeChanged()
    {

    }
        
    protected override Size ArrangeOverride(Size finalSize)
    {
        // When the decorator arranged a size that AreClose matches, use its desired size instead and
        // store it as the new explicit size and drag base.
        var window = (VisualParent as SizeTrackingDecorator);
        // The adjustment happens only when the visual parent is a SizeTrackingDecorator; otherwise
        // finalSize passes through unchanged.
        if (window != null)
        {
            double width = finalSize.Width;
            double height = finalSize.Height;

            if (MeasureHelper.AreClose(width, window.ArrangedSize.Width))
            {
                width = window.DesiredSize.Width;
                this.Width = width;
                _dragWidth = width;
            }

            if (MeasureHelper.AreClose(height, window.ArrangedSize.Height))
            {
                height = window.DesiredSize.Height;
                this.Height = height;
                _dragHeight = height;
            }
            finalSize = new Size(width, height);
        }
        return base.ArrangeOverride(finalSize);
    }

    /// <summary>
    /// Each of the six size values is copied only when the owner's value has a source other than
    /// the default, so values the owner never set are left alone here.
    /// </summary>
    void SyncSizeFromOwner()
    {
        if (OwnerWindow != null)
        {
            if (DependencyPropertyHelper.GetValueSource(OwnerWindow, WidthProperty).BaseValueSource != BaseValueSource.Default)
            {
                this.Width = OwnerWindow.Width;
            }

            if (DependencyPropertyHelper.GetValueSource(OwnerWindow, MaxWidthProperty).BaseValueSource != BaseValueSource.Default)
            {
                this.MaxWidth = OwnerWindow.MaxWidth;
            }

            if (DependencyPropertyHelper.GetValueSource(OwnerWindow, MinWidthProperty).BaseValueSource != BaseValueSource.Default)
            {
                this.MinWidth = OwnerWindow.MinWidth;
            }

            if (DependencyPropertyHelper.GetValueSource(OwnerWindow, HeightProperty).BaseValueSource != BaseValueSource.Default)
            {
                this.Height = OwnerWindow.Height;
            }

            if (DependencyPropertyHelper.GetValueSource(OwnerWindow, MaxHeightProperty).BaseValueSource != BaseValueSource.Default)
            {
                this.MaxHeight = OwnerWindow.MaxHeight;
            }

            if (DependencyPropertyHelper.GetValueSource(OwnerWindow, MinHeightProperty).BaseValueSource != BaseValueSource.Default)
            {
                this.MinHeight = OwnerWindow.MinHeight;
            }
        }
    }

    /// <summary>
    /// Copies the changed value to the matching size property of this grid and ignores changes to
    /// any other property.
    /// </summary>
    void OnOwnerSizePropertyChanged(object sender, DependencyValueChangedEventArgs e)
    {
        if (_isUpdatingOwner)
        {
            return;
        }

        if (e.Property == FrameworkElement.WidthProperty)
        {
            this.Width = (double)e.NewValue;
            return;
        }

        if (e.Property == FrameworkElement.MaxWidthProperty)
        {
            this.MaxWidth = (double)e.NewValue;
            return;
        }

        if (e.Property == FrameworkElement.MinWidthProperty)
        {
            this.MinWidth = (double)e.NewValue;
            return;
        }

        if (e.Property == FrameworkElement.HeightProperty)
        {
            this.Height = (double)e.NewValue;
            return;
        }

        if (e.Property == FrameworkElement.MaxHeightProperty)
        {
            this.MaxHeight = (double)e.NewValue;
            return;
        }

        if (e.Property == FrameworkElement.MinHeightProperty)
        {
            this.MinHeight = (double)e.NewValue;
            return;
        }
    }
}
