using System.Windows;
using System.Windows.Media;

namespace Spreado.Viewport;

/// <summary>
/// Outlines the cells that belong to the current sample and compound over the report view's
/// viewport.
/// </summary>
public sealed class NavigationBoundsOverlay : ViewportRenderOverlay
{
    private static readonly Brush FillBrush = CreateFrozenBrush(Color.FromArgb(28, 0, 120, 215));
    private static readonly Pen OutlinePen = CreateFrozenPen(Color.FromArgb(220, 0, 120, 215), 2);

    private Rect _physicalBounds = Rect.Empty;
    private Rect _logicalBounds = Rect.Empty;

    public NavigationBoundsOverlay(UIElement adornedElement)
        : base(adornedElement)
    {
    }

    /// <summary>
    /// The physical bounds are the shown part of the range and clip the drawing; the logical bounds
    /// are the whole range, so an edge scrolled out of view is not drawn as a border. Empty bounds
    /// hide the overlay.
    /// </summary>
    public void SetBounds(Rect physicalBounds, Rect logicalBounds)
    {
        if (_physicalBounds == physicalBounds && _logicalBounds == logicalBounds)
            return;

        _physicalBounds = physicalBounds;
        _logicalBounds = logicalBounds;
        InvalidateVisual();
    }

    protected override void OnRender(DrawingContext drawingContext)
    {
        if (_physicalBounds.IsEmpty || _logicalBounds.IsEmpty)
            return;

        drawingContext.PushClip(new RectangleGeometry(_physicalBounds));
        drawingContext.DrawRectangle(FillBrush, OutlinePen, _logicalBounds);
        drawingContext.Pop();
    }

    private static Brush CreateFrozenBrush(Color color)
    {
        var brush = new SolidColorBrush(color);
        brush.Freeze();
        return brush;
    }

    private static Pen CreateFrozenPen(Color color, double thickness)
    {
        var pen = new Pen(CreateFrozenBrush(color), thickness);
        pen.Freeze();
        return pen;
    }
}
