/*
 * Draws a copy of a supplied visual over the adorned element, painted through a VisualBrush at an
 * anchor point, and keeps itself registered in the element's current adorner layer. SetVisual
 * checks the layer registration and sets the brush content, SetAnchor places it, and Show or Hide
 * toggle visibility and force a repaint through OnRender. EnsureInLayer, RefreshLayer and
 * OnVisualParentChanged all read or reset the same cached layer field. Hit testing is disabled,
 * and the cursor shown over the adorner is taken from the editor's UiScope element.
 */
using System.Windows;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using GrapeCity.Windows.Views;

internal class CaretAdorner : Adorner
{
    /// <summary>
    /// Top-left of the drawn rectangle; an X of exactly 0 makes OnRender switch to right alignment.
    /// </summary>
    private System.Windows.Point _anchor;
    private GrapeCity.Windows.Views.FieldsEditor _editor;
    private AdornerLayer _layer;
    /// <summary>
    /// Created lazily by SetVisual; while it is null, OnRender draws nothing.
    /// </summary>
    private VisualBrush _brush;
    public CaretAdorner(AdornedTarget target, GrapeCity.Windows.Views.FieldsEditor editor) : base(target)
    {
        this._editor = editor;
        base.Focusable = false;
    }
    /// <summary>
    /// Reconciles registration with the layer found now. When no layer is found, the adorner is
    /// removed from the cached one. When a different layer is found, the adorner moves there. When
    /// the same layer is found, the adorner is added again only if the layer's list for the element
    /// lacks this instance, so repeated calls never add it twice.
    /// </summary>
    private void EnsureInLayer()
    {
        AdornerLayer layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(base.AdornedElement);
        if (layer != null)
        {
            if (layer != this._layer)
            {
                if (this._layer != null)
                {
                    this._layer.Remove(this);
                }
                this._layer = layer;
                this._layer.Add(this);
                return;
            }
            Adorner[] adorners = layer.GetAdorners(base.AdornedElement);
            if (adorners == null)
            {
                layer.Add(this);
                return;
            }
            bool found = false;
            foreach (Adorner adorner in adorners)
            {
                if (adorner == this)
                {
                    found = true;
                }
            }
            if (!found)
            {
                layer.Add(this);
                return;
            }
        }
        else if (this._layer != null)
        {
            this._layer.Remove(this);
            this._layer = null;
        }
    }
    internal void Show()
    {
        if (base.Visibility != Visibility.Visible)
        {
            base.Visibility = Visibility.Visible;
        }
        // Repaints even when visibility was already Visible, so a changed anchor or visual gets
        // drawn.
        base.InvalidateVisual();
    }
    internal void Hide()
    {
        if (base.Visibility != Visibility.Hidden)
        {
            base.Visibility = Visibility.Hidden;
        }
        base.InvalidateVisual();
    }
    internal void SetAnchor(System.Windows.Point anchor)
    {
        this._anchor = anchor;
    }
    internal void SetVisual(System.Windows.Media.Visual visual)
    {
        // Registration is checked on every call, so a change of adorner layer is picked up here.
        EnsureInLayer();
        if (this._brush == null)
        {
            this._brush = new VisualBrush();
            this._brush.AlignmentY = AlignmentY.Top;
            this._brush.Stretch = Stretch.Uniform;
            this._brush.AlignmentX = AlignmentX.Left;
        }
        this._brush.Visual = visual;
    }
    protected override HitTestResult HitTestCore(PointHitTestParameters hitTestParameters)
    {
        // Returning null keeps the adorner out of hit testing, so mouse input reaches the elements
        // beneath it.
        return null;
    }
    protected override void OnRender(DrawingContext drawingContext)
    {
        if (base.AdornedElement != null && this._brush != null && base.Visibility == Visibility.Visible)
        {
            double width = (base.AdornedElement as FrameworkElement).ActualWidth;
            double height = (base.AdornedElement as FrameworkElement).ActualHeight;
            if (width == 0.0)
            {
                // A zero-width element still gets a caret-wide rectangle.
                width = SystemParameters.CaretWidth;
            }
            // Works on a clone so that the right alignment set below never changes the shared
            // brush used on later renders.
            VisualBrush brush = this._brush.Clone();
            if (this._anchor.X == 0.0)
            {
                brush.AlignmentX = AlignmentX.Right;
                // The rectangle ends at CaretWidth: with a width of 40 and a caret width of 1, it
                // spans X from -39 to 1, so right-aligned content extends leftward from the
                // element's left edge.
                System.Windows.Point origin = new System.Windows.Point(SystemParameters.CaretWidth - width, this._anchor.Y);
                RectangleGeometry bounds = new RectangleGeometry(new System.Windows.Rect(origin, new System.Windows.Size(width, height)));
                drawingContext.DrawGeometry(brush, null, bounds);
            }
            else
            {
                RectangleGeometry anchoredBounds = new RectangleGeometry(new System.Windows.Rect(this._anchor, new System.Windows.Size(width, height)));
                drawingContext.DrawGeometry(brush, null, anchoredBounds);
            }
        }
    }
    protected override void OnQueryCursor(QueryCursorEventArgs e)
    {
        if (this._editor != null)
        {
            e.Cursor = ((System.Windows.FrameworkElement)this._editor.UiScope).Cursor;
        }
    }
    internal void RefreshLayer()
    {
        AdornerLayer layer = this._layer;
        if (layer != null)
        {
            // Asks the layer to re-layout and repaint only when this instance is still among the
            // adorners it holds for the element.
            Adorner[] adorners = layer.GetAdorners(base.AdornedElement);
            if (adorners != null)
            {
                for (int index = 0; index < adorners.Length; index++)
                {
                    if (adorners[index] == this)
                    {
                        layer.Update(base.AdornedElement);
                        layer.InvalidateVisual();
                        return;
                    }
                }
            }
        }
    }
    protected override void OnVisualParentChanged(System.Windows.DependencyObject oldParent)
    {
        base.OnVisualParentChanged(oldParent);
        // Keeps the cached layer in step after re-parenting; the field becomes null when no layer
        // is found.
        this._layer = System.Windows.Documents.AdornerLayer.GetAdornerLayer(base.AdornedElement);
    }
}
