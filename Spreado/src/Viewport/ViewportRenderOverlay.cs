/*
 * Base adorner for viewport overlays: hit testing is off so input passes through, and each overlay
 * takes its adorned element's desired size.
 */
using System.Windows;
using System.Windows.Documents;

namespace Spreado.Viewport;

public abstract class ViewportRenderOverlay : Adorner
{
    protected ViewportRenderOverlay(UIElement adornedElement)
        : base(adornedElement)
    {
        IsHitTestVisible = false;
    }

    protected override System.Windows.Size MeasureOverride(System.Windows.Size constraint)
    {
        AdornedElement.Measure(constraint);
        return AdornedElement.DesiredSize;
    }
}
