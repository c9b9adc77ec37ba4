using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Controls;

/// <summary>
/// Adorner type that renders an image that indicates the drop location
/// for a drag and drop operation.
/// </summary>
internal class DragPreviewAdorner : Adorner
{
    VisualBrush _brush;
    Point _point;
    AdornerLayer _adornerLayer;
    /// <summary>
    /// Creates a new drag and drop indicator which is used to render
    /// a custom image at a certain position over the given adorned element.
    /// </summary>
    /// <param name="container">
    /// The adorned element.
    /// </param>
    public DragPreviewAdorner( AdornedTarget container )
        : base( container)
    {
        base.SnapsToDevicePixels = true;

        base.Focusable = false;
    }

    /// <summary>
    /// Updates the layout of this adorner.
    /// </summary>
    private void UpdateLayout()
    {
        // Attach this adorner to the current adorner layer of the adorned element,
        // moving it over from a previous layer if the layer has changed.
        AdornerLayer adornerLayer = AdornerLayer.GetAdornerLayer( base.AdornedElement );
        if( adornerLayer != null )
        {
            if( adornerLayer != _adornerLayer )
            {
                // Remove from the old layer before joining the new one, or the adorner would be
                // added twice and drawn in both places.
                if( _adornerLayer != null ) _adornerLayer.Remove( this );
                _adornerLayer = adornerLayer;
                _adornerLayer.Add( this );
            }
        }
        else
        {
            // Ensure that the adorner is removed again once the adorned element
            // has been removed from the visual tree.
            if( _adornerLayer != null )
            {
                _adornerLayer.Remove( this );
                _adornerLayer = null;
            }
        }
    }

    /// <summary>
    /// Sets the given visual as indicator. The visual is rendered through a brush,
    /// so later changes to the visual are reflected in the indicator.
    /// </summary>
    /// <param name="visual">
    /// The visual to render over the other adorned element.
    /// </param>
    internal void SetPreviewVisual( Visual visual )
    {
        // Re-resolving the layer on every update lets the adorner follow the element into a new
        // layer or drop out once the element is gone.
        UpdateLayout();
        if( _brush == null )
        {
            _brush = new VisualBrush();
            _brush.AlignmentX = AlignmentX.Left;
            _brush.AlignmentY = AlignmentY.Top;
            _brush.Stretch = Stretch.None;
            _brush.TileMode = TileMode.None;
        }

        // The brush is reused, so swapping visuals only changes what it points at and keeps its
        // settings.
        _brush.Visual = visual;
        InvalidateVisual();
    }

    /// <summary>
    /// Updates the point over which the indicator is rendered.
    /// </summary>
    /// <param name="point">
    /// The new drag position.
    /// </param>
    internal void SetPreviewOffset( Point point )
    {
        UpdateLayout();
        // The offset is relative to the adorned element's top-left corner.
        _point = point;
        InvalidateVisual();
    }

    /// <summary>
    /// Renders the real-time feedback during a drag and drop operation.
    /// </summary>
    /// <param name="drawingContext">
    /// The drawing context for the adorner.
    /// </param>
    protected override void OnRender( DrawingContext drawingContext )
    {
        // Check that the element to which we are attached is part of a visual tree.
        Visual parent = VisualTreeHelper.GetParent( AdornedElement ) as Visual;
        // Nothing is drawn until a visual is set. A detached element has no parent, so a stale
        // frame is not painted.
        if( parent != null && _brush != null && _brush.Visual != null )
        {
            // The rectangle has the adorned element's size, placed at the offset. With
            // Stretch.None and top-left alignment the visual keeps its natural size from that
            // corner, and any part past the rectangle is clipped.
            drawingContext.DrawRectangle( _brush, null, new Rect( _point, AdornedElement.RenderSize ) );
        }
    }

    /// <summary>
    /// Opts out of hit testing.
    /// </summary>
    /// <param name="hitTestParameters">
    /// The hit test parameters.
    /// </param>
    protected override HitTestResult HitTestCore( PointHitTestParameters hitTestParameters )
    {
        // Returning null keeps the pointer from ever landing on this adorner, so clicks and
        // drag-over events reach the element underneath.
        return null;
    }
}
