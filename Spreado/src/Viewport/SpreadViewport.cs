using System.Windows;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet;

namespace Spreado.Viewport;

/// <summary>
/// One pane's cell viewport of a spreadsheet control: its visual, the on-screen bounds of model
/// ranges, and render overlays drawn over it.
/// </summary>
public sealed class SpreadViewport
{
    private readonly BelnoRex _spread;
    private readonly object _viewport;

    private SpreadViewport(BelnoRex spread, object viewport)
    {
        _spread = spread;
        _viewport = viewport;
    }

    public UIElement Visual => ViewportInternals.GetViewportVisual(_viewport);

    /// <summary>
    /// False while the control has no laid-out pane at that position, for example right after a
    /// load; callers try again later.
    /// </summary>
    public static bool TryGet(BelnoRex spread, int paneRow, int paneColumn, out SpreadViewport? viewport)
    {
        viewport = null;
        if (spread is null || !ViewportInternals.TryEnsurePanesReady(spread))
            return false;

        try
        {
            viewport = new SpreadViewport(spread, ViewportInternals.GetViewport(spread, paneRow, paneColumn));
            return true;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }

    /// <summary>
    /// Bounds of a model range in the viewport visual. Throws InvalidOperationException when the
    /// range has no place in the view, for example when its rows are hidden.
    /// </summary>
    public Rect GetRangeBounds(Reference modelRange, bool truncatable) =>
        ViewportInternals.GetRangeBounds(_viewport, ViewportInternals.ToViewReference(_spread, modelRange), truncatable);

    /// <summary>
    /// The logical bounds are those of the whole range; the physical bounds are the part inside
    /// the viewport's cell area when clipToViewport is set. False when nothing of the range is
    /// shown.
    /// </summary>
    public bool TryGetVisibleRangeBounds(Reference modelRange, bool clipToViewport, out Rect physicalBounds, out Rect logicalBounds)
    {
        physicalBounds = Rect.Empty;
        logicalBounds = Rect.Empty;
        try
        {
            logicalBounds = GetRangeBounds(modelRange, truncatable: false);
        }
        catch (InvalidOperationException)
        {
            return false;
        }

        physicalBounds = clipToViewport
            ? ViewportInternals.ClipToViewportCellArea(logicalBounds, ViewportInternals.GetViewportCellClipBounds(_viewport))
            : logicalBounds;
        return !physicalBounds.IsEmpty && physicalBounds.Width > 0 && physicalBounds.Height > 0;
    }

    public void SetRenderOverlay(ViewportRenderOverlay overlay) =>
        ViewportInternals.AttachRenderOverlay((FrameworkElement)Visual, overlay);

    public void DetachRenderOverlay(ViewportRenderOverlay overlay) =>
        ViewportInternals.DetachRenderOverlay((FrameworkElement)Visual, overlay);
}
