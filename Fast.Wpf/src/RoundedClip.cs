/*
 * Clips a FrameworkElement to a rounded rectangle using two attached properties, where a Corners
 * value with any positive corner takes precedence over Radius. A change to either property first
 * detaches the earlier handlers. If some corner is then positive, it subscribes to SizeChanged and
 * Loaded, so Apply rebuilds the geometry once the real size is known and again whenever it
 * changes; otherwise it removes the clips. For a Border, Apply also clips the Child with smaller
 * corners and watches the child's own size changes.
 */
#nullable enable
namespace Fast.Wpf;

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

/// <summary>
/// WPF 附加属性：把指定 <see cref="FrameworkElement"/> 裁成圆角矩形。
///
/// 特殊点：<see cref="Border"/> 的子控件内容会"抢出"背景圆角之外；
/// 所以裁切对象如果是 <see cref="Border"/>，会把同样的形状也套到它的 <see cref="Border.Child"/> 上
/// （圆角半径会扣掉边框宽度，让圆角和背景边缘对齐），
/// 这样在 Border 上设 <see cref="RadiusProperty"/> / <see cref="CornersProperty"/> 就能把背景、
/// 描边、内容一起裁成圆角。
///
/// 属性语义：
/// <list type="bullet">
///   <item><see cref="RadiusProperty"/>：double 类型，任意控件的统一圆角半径。</item>
///   <item><see cref="CornersProperty"/>：<see cref="CornerRadius"/> 类型，四角分别设（优先生效）。</item>
/// </list>
/// </summary>
public static class RoundedClip
{
    public static readonly DependencyProperty RadiusProperty =
        DependencyProperty.RegisterAttached(
            "Radius", typeof(double), typeof(RoundedClip),
            new PropertyMetadata(0d, OnClipParamChanged));

    public static readonly DependencyProperty CornersProperty =
        DependencyProperty.RegisterAttached(
            "Corners", typeof(CornerRadius), typeof(RoundedClip),
            new PropertyMetadata(new CornerRadius(0), OnClipParamChanged));

    /// <summary>
    /// Marks a Border child whose SizeChanged already carries OnChildSizeChanged, so repeated Apply
    /// calls subscribe only once; UnhookChild resets it.
    /// </summary>
    private static readonly DependencyProperty ChildHookProperty =
        DependencyProperty.RegisterAttached(
            "ChildHook", typeof(bool), typeof(RoundedClip),
            new PropertyMetadata(false));

    public static void SetRadius(DependencyObject element, double value) =>
        element.SetValue(RadiusProperty, value);

    public static double GetRadius(DependencyObject element) =>
        (double)element.GetValue(RadiusProperty);

    public static void SetCorners(DependencyObject element, CornerRadius value) =>
        element.SetValue(CornersProperty, value);

    public static CornerRadius GetCorners(DependencyObject element) =>
        (CornerRadius)element.GetValue(CornersProperty);

    private static void OnClipParamChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        if (d is not FrameworkElement fe) return;

        // Removing the handlers before adding them keeps at most one subscription per element,
        // however often the properties change; removing a handler that is not attached does
        // nothing.
        fe.SizeChanged -= OnSizeChanged;
        fe.Loaded -= OnLoaded;
        UnhookChild(fe);

        if (HasClip(fe))
        {
            fe.SizeChanged += OnSizeChanged;
            fe.Loaded += OnLoaded;
            Apply(fe);
        }
        else
        {
            Clear(fe);
        }
    }

    private static void OnLoaded(object sender, RoutedEventArgs e)
    {
        var fe = (FrameworkElement)sender;
        Apply(fe);
    }

    private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        var fe = (FrameworkElement)sender;
        Apply(fe);
    }

    private static void OnChildSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // The parent comes from the visual tree, so for a Border's child it is the Border, and
        // Apply rebuilds the clips of both.
        if (sender is FrameworkElement child && VisualTreeHelper.GetParent(child) is FrameworkElement parent)
            Apply(parent);
    }

    private static bool HasClip(FrameworkElement fe)
    {
        var corners = ResolveCorners(fe);
        return corners != null && MaxCorner(corners.Value) > 0;
    }

    /// <summary>
    /// Corners wins when any of its corners is positive; otherwise a positive Radius becomes a
    /// uniform CornerRadius, and null means no rounding. Example: Corners (0,0,0,0) with Radius 8
    /// gives CornerRadius(8).
    /// </summary>
    private static CornerRadius? ResolveCorners(FrameworkElement fe)
    {
        var corners = GetCorners(fe);
        if (MaxCorner(corners) > 0) return corners;
        var radius = GetRadius(fe);
        return radius > 0 ? new CornerRadius(radius) : null;
    }

    private static void Apply(FrameworkElement fe)
    {
        var corners = ResolveCorners(fe);
        // Before layout ActualWidth and ActualHeight are 0, so the clip is cleared here and the
        // Loaded or SizeChanged handler tries again later.
        if (corners == null || fe.ActualWidth <= 0 || fe.ActualHeight <= 0)
        {
            Clear(fe);
            return;
        }

        fe.Clip = CreateClip(fe.ActualWidth, fe.ActualHeight, corners.Value);

        if (fe is Border border && border.Child is FrameworkElement child)
        {
            HookChild(child);

            // The widest side of the border sets one inset for every corner. Example:
            // BorderThickness 2 and corners of 10 give an inset of 2.5 and inner corners of 7.5;
            // Shrink never goes below 0.
            double t = MaxThickness(border.BorderThickness);
            double inset = t + 0.5;
            var inner = Shrink(corners.Value, inset);

            double cw = child.ActualWidth;
            double ch = child.ActualHeight;
            // If the child has not been measured yet, this falls back to the border's inner box:
            // its size minus the left and right, and the top and bottom, thicknesses. The child's
            // clip is in the child's own coordinates.
            if (cw <= 0 || ch <= 0)
            {
                cw = Math.Max(0, border.ActualWidth - border.BorderThickness.Left - border.BorderThickness.Right);
                ch = Math.Max(0, border.ActualHeight - border.BorderThickness.Top - border.BorderThickness.Bottom);
            }

            if (cw <= 0 || ch <= 0)
            {
                child.Clip = null;
                return;
            }

            child.Clip = CreateClip(cw, ch, inner);
        }
    }

    private static Geometry CreateClip(double w, double h, CornerRadius cr)
    {
        // Each radius is capped at half the shorter side so that opposite arcs cannot overlap.
        // Example: at 100x40 a radius of 30 becomes 20.
        double tl = Clamp(cr.TopLeft, w, h);
        double tr = Clamp(cr.TopRight, w, h);
        double br = Clamp(cr.BottomRight, w, h);
        double bl = Clamp(cr.BottomLeft, w, h);

        // With four equal radii a RectangleGeometry is enough; mixed radii need the path below.
        if (tl == tr && tr == br && br == bl)
            return new System.Windows.Media.RectangleGeometry(new System.Windows.Rect(0, 0, w, h), tl, tl);

        // A zero radius draws a straight line to the corner point, which leaves that corner
        // square.
        static void Arc(StreamGeometryContext ctx, double x, double y, double rx, double ry)
        {
            if (rx > 0 && ry > 0)
                ctx.ArcTo(new Point(x, y), new System.Windows.Size(rx, ry), 0, false, SweepDirection.Clockwise, true, false);
            else
                ctx.LineTo(new Point(x, y), true, false);
        }

        var sg = new StreamGeometry();
        using (var ctx = sg.Open())
        {
            // The figure starts just after the top-left arc and runs clockwise: top edge,
            // top-right arc, right edge, and so on, until the final arc closes it at the start
            // point.
            ctx.BeginFigure(new Point(tl, 0), true, true);
            ctx.LineTo(new Point(w - tr, 0), true, false);
            Arc(ctx, w, tr, tr, tr);
            ctx.LineTo(new Point(w, h - br), true, false);
            Arc(ctx, w - br, h, br, br);
            ctx.LineTo(new Point(bl, h), true, false);
            Arc(ctx, 0, h - bl, bl, bl);
            ctx.LineTo(new Point(0, tl), true, false);
            Arc(ctx, tl, 0, tl, tl);
        }
        // Freezing makes the geometry immutable, so WPF does not have to track changes to it.
        sg.Freeze();
        return sg;
    }

    private static double Clamp(double r, double w, double h) =>
        Math.Max(0, Math.Min(r, Math.Min(w, h) / 2));

    private static CornerRadius Shrink(CornerRadius r, double inset) => new(
        Math.Max(0, r.TopLeft - inset),
        Math.Max(0, r.TopRight - inset),
        Math.Max(0, r.BottomRight - inset),
        Math.Max(0, r.BottomLeft - inset));

    private static double MaxCorner(CornerRadius r) =>
        Math.Max(Math.Max(r.TopLeft, r.TopRight), Math.Max(r.BottomRight, r.BottomLeft));

    private static void HookChild(FrameworkElement child)
    {
        // The flag stops a second subscription when Apply runs again on the same child.
        if ((bool)child.GetValue(ChildHookProperty)) return;
        child.SetValue(ChildHookProperty, true);
        child.SizeChanged += OnChildSizeChanged;
    }

    private static void UnhookChild(FrameworkElement fe)
    {
        if (fe is Border border && border.Child is FrameworkElement child)
        {
            // Only children flagged by HookChild are unsubscribed, and the flag is reset so the
            // child can be hooked again later.
            if (!(bool)child.GetValue(ChildHookProperty)) return;
            child.SizeChanged -= OnChildSizeChanged;
            child.SetValue(ChildHookProperty, false);
        }
    }

    private static void Clear(FrameworkElement fe)
    {
        UnhookChild(fe);
        if (fe is Border border && border.Child is FrameworkElement child)
            child.Clip = null;
        fe.Clip = null;
    }

    private static double MaxThickness(Thickness t) =>
        Math.Max(Math.Max(t.Left, t.Right), Math.Max(t.Top, t.Bottom));

    /// <summary>便捷方法：统一圆角，贯穿构建流程，零 XAML 游离。</summary>
    public static void ApplyTo(FrameworkElement fe, double radius)
    {
        ArgumentNullException.ThrowIfNull(fe);
        // Corners is reset first because a nonzero Corners would otherwise override the new
        // Radius.
        SetCorners(fe, new CornerRadius(0));
        SetRadius(fe, radius);
        // Apply is called directly as well, so the clip is rebuilt even when Radius already held
        // this value and no change callback fires.
        if (radius > 0) Apply(fe);
    }

    /// <summary>便捷方法：四角独立，贯穿构建流程，零 XAML 游离。</summary>
    public static void ApplyTo(FrameworkElement fe, CornerRadius corners)
    {
        ArgumentNullException.ThrowIfNull(fe);
        // Radius is zeroed so that, if every value in corners is 0, no old Radius stays in effect.
        SetRadius(fe, 0);
        SetCorners(fe, corners);
        if (MaxCorner(corners) > 0) Apply(fe);
    }
}
