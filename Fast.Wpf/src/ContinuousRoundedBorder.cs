/*
 * Draws a decorator whose background and stroke follow a rounded rectangle with its own top corner
 * radius, and whose stroke can leave an opening along one edge. Layout insets the single child by
 * the border thickness on every side. Hit testing and the layout clip both use the same outer
 * rounded rectangle that the background fills. OnRender fills the background, then either widens
 * the whole closed outline into a filled ribbon or, when TryGetGap reports an opening, draws the
 * edge holding the gap as two straight pieces plus an open path for the other three sides.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Fast.Wpf;

/// <summary>带圆角背景和描边的 Border 装饰器。</summary>
public sealed class ContinuousRoundedBorder : Decorator
{
    /// <summary>
    /// When null, OnRender skips the fill. HitTestCore does not read this value, so the rounded
    /// area still registers hits without a background.
    /// </summary>
    public static readonly DependencyProperty BackgroundProperty = DependencyProperty.Register(
        nameof(Background),
        typeof(Brush),
        typeof(ContinuousRoundedBorder),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// When null, OnRender draws no stroke at all, with or without a gap.
    /// </summary>
    public static readonly DependencyProperty BorderBrushProperty = DependencyProperty.Register(
        nameof(BorderBrush),
        typeof(Brush),
        typeof(ContinuousRoundedBorder),
        new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Marked AffectsMeasure because MeasureOverride adds twice this value to the child's size and
    /// ArrangeOverride insets the child by it. Every reader clamps negative values to zero.
    /// </summary>
    public static readonly DependencyProperty BorderThicknessProperty = DependencyProperty.Register(
        nameof(BorderThickness),
        typeof(double),
        typeof(ContinuousRoundedBorder),
        new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.AffectsRender | FrameworkPropertyMetadataOptions.AffectsMeasure));

    /// <summary>
    /// Always sets the bottom corners, and also the top corners while TopCornerRadius is NaN. It is
    /// clamped to half the smaller render dimension before use.
    /// </summary>
    public static readonly DependencyProperty CornerRadiusProperty = DependencyProperty.Register(
        nameof(CornerRadius),
        typeof(double),
        typeof(ContinuousRoundedBorder),
        new FrameworkPropertyMetadata(6d, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// Setting this explicitly to zero or less also turns off gap drawing, because TryGetGap
    /// returns false in that case whatever the edge.
    /// </summary>
    public static readonly DependencyProperty TopCornerRadiusProperty = DependencyProperty.Register(
        nameof(TopCornerRadius),
        typeof(double),
        typeof(ContinuousRoundedBorder),
        new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// For Top and Bottom the gap coordinates are x values; for Left and Right they are y values.
    /// </summary>
    public static readonly DependencyProperty GapEdgeProperty = DependencyProperty.Register(
        nameof(GapEdge),
        typeof(TabStripPlacement),
        typeof(ContinuousRoundedBorder),
        new FrameworkPropertyMetadata(TabStripPlacement.Top, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// NaN means there is no gap. The value is in the element's own coordinates, not relative to
    /// the edge's start.
    /// </summary>
    public static readonly DependencyProperty GapStartProperty = DependencyProperty.Register(
        nameof(GapStart),
        typeof(double),
        typeof(ContinuousRoundedBorder),
        new FrameworkPropertyMetadata(double.NaN, FrameworkPropertyMetadataOptions.AffectsRender));

    /// <summary>
    /// A length of 0.5 or less disables the gap, as does a gap that shrinks to 0.5 or less after
    /// clamping to the stroke.
    /// </summary>
    public static readonly DependencyProperty GapLengthProperty = DependencyProperty.Register(
        nameof(GapLength),
        typeof(double),
        typeof(ContinuousRoundedBorder),
        new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.AffectsRender));

    public Brush? Background
    {
        get => (Brush?)GetValue(BackgroundProperty);
        set => SetValue(BackgroundProperty, value);
    }

    public Brush? BorderBrush
    {
        get => (Brush?)GetValue(BorderBrushProperty);
        set => SetValue(BorderBrushProperty, value);
    }

    public double BorderThickness
    {
        get => (double)GetValue(BorderThicknessProperty);
        set => SetValue(BorderThicknessProperty, value);
    }

    public double CornerRadius
    {
        get => (double)GetValue(CornerRadiusProperty);
        set => SetValue(CornerRadiusProperty, value);
    }

    /// <summary>顶部圆角半径；<c>NaN</c> 表示与 <see cref="CornerRadius"/> 相同。</summary>
    public double TopCornerRadius
    {
        get => (double)GetValue(TopCornerRadiusProperty);
        set => SetValue(TopCornerRadiusProperty, value);
    }

    /// <summary>描边缺口所在的边。</summary>
    public TabStripPlacement GapEdge
    {
        get => (TabStripPlacement)GetValue(GapEdgeProperty);
        set => SetValue(GapEdgeProperty, value);
    }

    public double GapStart
    {
        get => (double)GetValue(GapStartProperty);
        set => SetValue(GapStartProperty, value);
    }

    public double GapLength
    {
        get => (double)GetValue(GapLengthProperty);
        set => SetValue(GapLengthProperty, value);
    }

    /// <summary>
    /// These four values are the stroke centre lines OnRender uses: with thickness 2 and width 100,
    /// the left centre is 1 and the right centre is 99. Max(0, ...) keeps them non-negative when
    /// the element is thinner than the stroke.
    /// </summary>
    public double TopStrokeCenterY => Math.Max(0d, BorderThickness) * 0.5;

    public double LeftStrokeCenterX => Math.Max(0d, BorderThickness) * 0.5;

    public double RightStrokeCenterX => Math.Max(0d, RenderSize.Width - Math.Max(0d, BorderThickness) * 0.5);

    public double BottomStrokeCenterY => Math.Max(0d, RenderSize.Height - Math.Max(0d, BorderThickness) * 0.5);

    /// <summary>清除描边缺口。</summary>
    public void ClearGap()
    {
        // Either assignment alone would make TryGetGap return false. GapEdge is left as it was.
        GapStart = double.NaN;
        GapLength = 0d;
    }

    /// <summary>在指定边设置一个描边缺口。</summary>
    public void SetGap(TabStripPlacement edge, double start, double length)
    {
        // Each assignment is a separate AffectsRender property change, so the element may be
        // invalidated up to three times.
        GapEdge = edge;
        GapStart = start;
        GapLength = length;
    }

    /// <summary>清除描边缺口，等同于 <see cref="ClearGap"/>。</summary>
    public void ClearTopGap()
    {
        ClearGap();
    }

    /// <summary>在顶部设置描边缺口。</summary>
    public void SetTopGap(double start, double width)
    {
        // The width becomes GapLength, so the same 0.5 minimum applies.
        SetGap(TabStripPlacement.Top, start, width);
    }

    /// <summary>
    /// With a child, it deflates the constraint by the thickness on both sides, measures the child,
    /// then adds the thickness back. Example: constraint 200 wide, thickness 2, child wants 50,
    /// alignment Left: width = 54.
    /// </summary>
    protected override Size MeasureOverride(Size constraint)
    {
        var thickness = Math.Max(0d, BorderThickness);
        var child = Child;

        double width;
        double height;

        if (child == null)
        {
            // With no child and an unbounded axis, the desired size is just the two border widths;
            // a bounded axis takes the whole constraint.
            width = double.IsInfinity(constraint.Width) ? thickness * 2d : constraint.Width;
            height = double.IsInfinity(constraint.Height) ? thickness * 2d : constraint.Height;
            return new Size(Math.Max(0d, width), Math.Max(0d, height));
        }

        var inner = new Size(
            Math.Max(0d, constraint.Width - thickness * 2d),
            Math.Max(0d, constraint.Height - thickness * 2d));
        child.Measure(inner);

        width = child.DesiredSize.Width + thickness * 2d;
        height = child.DesiredSize.Height + thickness * 2d;

        // A stretched element with a finite constraint claims the full available width instead of
        // the child's size plus border.
        if (!double.IsInfinity(constraint.Width) && HorizontalAlignment == HorizontalAlignment.Stretch)
        {
            width = constraint.Width;
        }

        if (!double.IsInfinity(constraint.Height) && VerticalAlignment == VerticalAlignment.Stretch)
        {
            height = constraint.Height;
        }

        return new Size(width, height);
    }

    /// <summary>
    /// The child always gets the rectangle inset by the thickness on every side, even at zero size.
    /// The rounded clipping comes from GetLayoutClip rather than from the child.
    /// </summary>
    protected override Size ArrangeOverride(Size finalSize)
    {
        var thickness = Math.Max(0d, BorderThickness);
        var innerWidth = Math.Max(0d, finalSize.Width - thickness * 2d);
        var innerHeight = Math.Max(0d, finalSize.Height - thickness * 2d);

        if (Child != null)
        {
            Child.Arrange(new Rect(thickness, thickness, innerWidth, innerHeight));
            // Clears any clip on the child, so the child is only cut by this element's layout
            // clip.
            Child.Clip = null;
        }

        return finalSize;
    }

    /// <summary>
    /// Hits are tested against the filled outer rounded rectangle, so points in the rounded-off
    /// corners fall through to elements underneath.
    /// </summary>
    protected override HitTestResult? HitTestCore(PointHitTestParameters hitTestParameters)
    {
        var point = hitTestParameters.HitPoint;
        var w = RenderSize.Width;
        var h = RenderSize.Height;

        // A quick bounds check avoids building geometry for points that are plainly outside.
        if (point.X < 0 || point.Y < 0 || point.X > w || point.Y > h)
        {
            return null;
        }

        var topR = ResolveTopRadius(w, h);
        var bottomR = ResolveBottomRadius(w, h);
        var outerPath = BuildRoundedRect(0, 0, w, h, topR, bottomR);

        return outerPath.FillContains(point)
            ? new PointHitTestResult(this, point)
            : null;
    }

    /// <summary>
    /// Uses RenderSize rather than layoutSlotSize, so the clip matches the shape that OnRender
    /// actually fills.
    /// </summary>
    protected override Geometry? GetLayoutClip(Size layoutSlotSize)
    {
        var width = RenderSize.Width;
        var height = RenderSize.Height;

        // No clip for an empty size: a zero or negative size would make a degenerate rounded rect.
        if (width <= 0d || height <= 0d)
        {
            return null;
        }

        return BuildClipGeometry(width, height, ResolveTopRadius(width, height), ResolveBottomRadius(width, height));
    }

    /// <summary>
    /// The background covers the full render size with the outer radii. The stroke's centre line is
    /// inset by half the thickness, so the whole stroke stays inside the bounds.
    /// </summary>
    protected override void OnRender(DrawingContext dc)
    {
        var w = RenderSize.Width;
        var h = RenderSize.Height;

        if (w <= 0 || h <= 0)
        {
            return;
        }

        var strokeThickness = Math.Max(0d, BorderThickness);
        var topR = ResolveTopRadius(w, h);
        var bottomR = ResolveBottomRadius(w, h);

        if (Background != null)
        {
            dc.DrawGeometry(Background, null, BuildRoundedRect(0, 0, w, h, topR, bottomR));
        }

        if (BorderBrush == null || strokeThickness <= 0d)
        {
            return;
        }

        // Example: thickness 2 and radius 6 give a stroke path from 1 to w-1 with radius 5, so the
        // stroke's outer edge follows the background's radius-6 curve.
        var half = strokeThickness * 0.5;
        var left = half;
        var top = half;
        var right = w - half;
        var bottom = h - half;
        // Clamped at zero so that a stroke thicker than twice the radius still produces square
        // stroke corners rather than negative radii.
        var strokeTop = Math.Max(0d, topR - half);
        var strokeBottom = Math.Max(0d, bottomR - half);

        // The round caps matter at the gap: each straight piece ends in a half-circle reaching
        // half the thickness past its endpoint. With thickness 2, a gap from 90 to 99.5 shows an
        // opening of about 91 to 98.5.
        var pen = new Pen(BorderBrush, strokeThickness)
        {
            StartLineCap = PenLineCap.Round,
            EndLineCap = PenLineCap.Round,
            LineJoin = PenLineJoin.Round,
            MiterLimit = 2
        };
        pen.Freeze();

        // The gap coordinates come back clamped to the stroke centre lines computed just above.
        if (TryGetGap(left, top, right, bottom, out var gapEdge, out var gapA, out var gapB))
        {
            DrawGappedStroke(dc, BorderBrush, pen, left, top, right, bottom, strokeTop, strokeBottom,
                gapEdge, gapA, gapB);
            return;
        }

        DrawRibbon(dc, BorderBrush, pen,
            BuildRoundedRectOutline(left, top, right - left, bottom - top, strokeTop, strokeBottom));
    }

    /// <summary>
    /// NaN falls back to CornerRadius. The result is clamped to [0, half the smaller side]: w=100,
    /// h=20 and radius 30 give 10.
    /// </summary>
    private double ResolveTopRadius(double w, double h)
    {
        return Math.Max(0d, Math.Min(double.IsNaN(TopCornerRadius) ? CornerRadius : TopCornerRadius,
            Math.Min(w, h) * 0.5));
    }

    /// <summary>
    /// Same clamping as ResolveTopRadius, but always based on CornerRadius.
    /// </summary>
    private double ResolveBottomRadius(double w, double h)
    {
        return Math.Max(0d, Math.Min(CornerRadius, Math.Min(w, h) * 0.5));
    }

    /// <summary>
    /// The geometry is frozen so it can be returned as a layout clip without further changes.
    /// </summary>
    private static Geometry BuildClipGeometry(double w, double h, double topR, double bottomR)
    {
        var geometry = BuildRoundedRect(0, 0, w, h, topR, bottomR);
        geometry.Freeze();
        return geometry;
    }

    /// <summary>
    /// GetWidenedPathGeometry turns the pen's outline of the path, caps and joins included, into an
    /// area. That area is then filled with the brush and drawn with no pen.
    /// </summary>
    private static void DrawRibbon(DrawingContext dc, Brush brush, Pen pen, Geometry path)
    {
        var ribbon = path.GetWidenedPathGeometry(pen);
        ribbon.Freeze();
        dc.DrawGeometry(brush, null, ribbon);
    }

    /// <summary>
    /// An unfilled, open single segment, used for the straight pieces on either side of a gap.
    /// </summary>
    private static StreamGeometry BuildLineGeometry(double x1, double y1, double x2, double y2)
    {
        var g = new StreamGeometry();
        using (var ctx = g.Open())
        {
            ctx.BeginFigure(new Point(x1, y1), isFilled: false, isClosed: false);
            ctx.LineTo(new Point(x2, y2), isStroked: true, isSmoothJoin: false);
        }
        g.Freeze();
        return g;
    }

    /// <summary>
    /// 返回当前缺口所在的边及其起止坐标，坐标被限制在描边范围内。
    /// </summary>
    private bool TryGetGap(double left, double top, double right, double bottom,
        out TabStripPlacement edge, out double gapA, out double gapB)
    {
        // The edge is written out even when false is returned, but callers only use it after a
        // true result.
        edge = GapEdge;
        gapA = gapB = 0d;

        // An explicit top radius of zero or less disables gaps on every edge, not only the top.
        if (!double.IsNaN(TopCornerRadius) && TopCornerRadius <= 0d)
        {
            return false;
        }

        var start = GapStart;
        var length = GapLength;
        if (double.IsNaN(start) || length <= 0.5)
        {
            return false;
        }

        // Horizontal edges clamp the range to [left, right] and vertical edges to [top, bottom].
        // Example: left 0.5, right 99.5, start 90, length 20 gives 90 and 99.5.
        switch (edge)
        {
            case TabStripPlacement.Top:
            case TabStripPlacement.Bottom:
                gapA = Math.Max(left, Math.Min(right, start));
                gapB = Math.Max(left, Math.Min(right, start + length));
                break;
            default:
                gapA = Math.Max(top, Math.Min(bottom, start));
                gapB = Math.Max(top, Math.Min(bottom, start + length));
                break;
        }

        // Orders the pair so gapA is the lower coordinate, as DrawGappedStroke expects.
        if (gapB < gapA)
        {
            (gapA, gapB) = (gapB, gapA);
        }

        // A gap narrowed by clamping to 0.5 or less counts as no gap, and the full outline is
        // drawn instead.
        return gapB - gapA > 0.5;
    }

    /// <summary>
    /// Each piece is widened and filled on its own, and the round caps cover the seams where the
    /// pieces meet at the corners.
    /// </summary>
    private static void DrawGappedStroke(DrawingContext dc, Brush brush, Pen pen,
        double left, double top, double right, double bottom, double topR, double bottomR,
        TabStripPlacement edge, double gapA, double gapB)
    {
        // The Left and Right cases use one radius for all four corners, the larger of the two.
        // Their straight pieces start and stop at that radius.
        var cornerJoin = Math.Max(topR, bottomR);
        switch (edge)
        {
            case TabStripPlacement.Top:
                // Pieces of 0.1 or less are skipped, so a gap touching a corner draws nothing on
                // that side. The top pieces run from the end of the top-left arc to gapA, and from
                // gapB to the start of the top-right arc.
                if (gapA - (left + topR) > 0.1) DrawRibbon(dc, brush, pen, BuildLineGeometry(left + topR, top, gapA, top));
                if (right - topR - gapB > 0.1) DrawRibbon(dc, brush, pen, BuildLineGeometry(gapB, top, right - topR, top));
                // Draws the rest of the outline, everything except the straight top edge.
                DrawRibbon(dc, brush, pen, BuildOpenTop(left, top, right, bottom, topR, bottomR));
                break;
            case TabStripPlacement.Bottom:
                if (gapA - (left + bottomR) > 0.1) DrawRibbon(dc, brush, pen, BuildLineGeometry(left + bottomR, bottom, gapA, bottom));
                if (right - bottomR - gapB > 0.1) DrawRibbon(dc, brush, pen, BuildLineGeometry(gapB, bottom, right - bottomR, bottom));
                DrawRibbon(dc, brush, pen, BuildOpenBottom(left, top, right, bottom, topR, bottomR));
                break;
            // Vertical pieces run from the end of the upper arc to gapA, and from gapB to the
            // start of the lower arc.
            case TabStripPlacement.Left:
                if (gapA - (top + cornerJoin) > 0.1) DrawRibbon(dc, brush, pen, BuildLineGeometry(left, top + cornerJoin, left, gapA));
                if (bottom - cornerJoin - gapB > 0.1) DrawRibbon(dc, brush, pen, BuildLineGeometry(left, gapB, left, bottom - cornerJoin));
                DrawRibbon(dc, brush, pen, BuildOpenLeft(left, top, right, bottom, cornerJoin));
                break;
            case TabStripPlacement.Right:
                if (gapA - (top + cornerJoin) > 0.1) DrawRibbon(dc, brush, pen, BuildLineGeometry(right, top + cornerJoin, right, gapA));
                if (bottom - cornerJoin - gapB > 0.1) DrawRibbon(dc, brush, pen, BuildLineGeometry(right, gapB, right, bottom - cornerJoin));
                DrawRibbon(dc, brush, pen, BuildOpenRight(left, top, right, bottom, cornerJoin));
                break;
        }
    }

    /// <summary>
    /// Runs counterclockwise from where the top-left arc meets the top edge, down the left side,
    /// along the bottom and up the right side. It ends at right minus topR on the top edge, so only
    /// the straight top edge is left out.
    /// </summary>
    private static StreamGeometry BuildOpenTop(double left, double top, double right, double bottom,
        double topR, double bottomR)
    {
        var g = new StreamGeometry();
        using (var ctx = g.Open())
        {
            ctx.BeginFigure(new Point(left + topR, top), isFilled: false, isClosed: false);
            if (topR > 0d) ctx.ArcTo(new Point(left, top + topR), new Size(topR, topR), 0d, false, SweepDirection.Counterclockwise, true, false);
            else ctx.LineTo(new Point(left, top), true, false);
            ctx.LineTo(new Point(left, bottom - bottomR), isStroked: true, isSmoothJoin: false);
            if (bottomR > 0d) ctx.ArcTo(new Point(left + bottomR, bottom), new Size(bottomR, bottomR), 0d, false, SweepDirection.Counterclockwise, true, false);
            ctx.LineTo(new Point(right - bottomR, bottom), isStroked: true, isSmoothJoin: false);
            if (bottomR > 0d) ctx.ArcTo(new Point(right, bottom - bottomR), new Size(bottomR, bottomR), 0d, false, SweepDirection.Counterclockwise, true, false);
            ctx.LineTo(new Point(right, top + topR), isStroked: true, isSmoothJoin: false);
            if (topR > 0d) ctx.ArcTo(new Point(right - topR, top), new Size(topR, topR), 0d, false, SweepDirection.Counterclockwise, true, false);
        }
        g.Freeze();
        return g;
    }

    /// <summary>
    /// The mirror of BuildOpenTop. It runs clockwise from the bottom-left arc over the left, top
    /// and right sides and stops at right minus bottomR, leaving out only the straight bottom edge.
    /// </summary>
    private static StreamGeometry BuildOpenBottom(double left, double top, double right, double bottom,
        double topR, double bottomR)
    {
        var g = new StreamGeometry();
        using (var ctx = g.Open())
        {
            ctx.BeginFigure(new Point(left + bottomR, bottom), isFilled: false, isClosed: false);
            if (bottomR > 0d) ctx.ArcTo(new Point(left, bottom - bottomR), new Size(bottomR, bottomR), 0d, false, SweepDirection.Clockwise, true, false);
            else ctx.LineTo(new Point(left, bottom), true, false);
            ctx.LineTo(new Point(left, top + topR), isStroked: true, isSmoothJoin: false);
            if (topR > 0d) ctx.ArcTo(new Point(left + topR, top), new Size(topR, topR), 0d, false, SweepDirection.Clockwise, true, false);
            ctx.LineTo(new Point(right - topR, top), isStroked: true, isSmoothJoin: false);
            if (topR > 0d) ctx.ArcTo(new Point(right, top + topR), new Size(topR, topR), 0d, false, SweepDirection.Clockwise, true, false);
            ctx.LineTo(new Point(right, bottom - bottomR), isStroked: true, isSmoothJoin: false);
            if (bottomR > 0d) ctx.ArcTo(new Point(right - bottomR, bottom), new Size(bottomR, bottomR), 0d, false, SweepDirection.Clockwise, true, false);
        }
        g.Freeze();
        return g;
    }

    /// <summary>
    /// Runs clockwise from the top of the left edge, across the top, down the right and along the
    /// bottom. It ends at the bottom of the left edge, leaving out only the straight left edge, and
    /// uses the same radius r for every corner.
    /// </summary>
    private static StreamGeometry BuildOpenLeft(double left, double top, double right, double bottom,
        double r)
    {
        var g = new StreamGeometry();
        using (var ctx = g.Open())
        {
            ctx.BeginFigure(new Point(left, top + r), isFilled: false, isClosed: false);
            if (r > 0d) ctx.ArcTo(new Point(left + r, top), new Size(r, r), 0d, false, SweepDirection.Clockwise, true, false);
            else ctx.LineTo(new Point(left, top), true, false);
            ctx.LineTo(new Point(right - r, top), isStroked: true, isSmoothJoin: false);
            if (r > 0d) ctx.ArcTo(new Point(right, top + r), new Size(r, r), 0d, false, SweepDirection.Clockwise, true, false);
            ctx.LineTo(new Point(right, bottom - r), isStroked: true, isSmoothJoin: false);
            if (r > 0d) ctx.ArcTo(new Point(right - r, bottom), new Size(r, r), 0d, false, SweepDirection.Clockwise, true, false);
            ctx.LineTo(new Point(left + r, bottom), isStroked: true, isSmoothJoin: false);
            if (r > 0d) ctx.ArcTo(new Point(left, bottom - r), new Size(r, r), 0d, false, SweepDirection.Clockwise, true, false);
        }
        g.Freeze();
        return g;
    }

    /// <summary>
    /// Runs counterclockwise from the top of the right edge over the top, left and bottom sides,
    /// ending at the bottom of the right edge. Only the straight right edge is left out.
    /// </summary>
    private static StreamGeometry BuildOpenRight(double left, double top, double right, double bottom,
        double r)
    {
        var g = new StreamGeometry();
        using (var ctx = g.Open())
        {
            ctx.BeginFigure(new Point(right, top + r), isFilled: false, isClosed: false);
            if (r > 0d) ctx.ArcTo(new Point(right - r, top), new Size(r, r), 0d, false, SweepDirection.Counterclockwise, true, false);
            else ctx.LineTo(new Point(right, top), true, false);
            ctx.LineTo(new Point(left + r, top), isStroked: true, isSmoothJoin: false);
            if (r > 0d) ctx.ArcTo(new Point(left, top + r), new Size(r, r), 0d, false, SweepDirection.Counterclockwise, true, false);
            ctx.LineTo(new Point(left, bottom - r), isStroked: true, isSmoothJoin: false);
            if (r > 0d) ctx.ArcTo(new Point(left + r, bottom), new Size(r, r), 0d, false, SweepDirection.Counterclockwise, true, false);
            ctx.LineTo(new Point(right - r, bottom), isStroked: true, isSmoothJoin: false);
            if (r > 0d) ctx.ArcTo(new Point(right, bottom - r), new Size(r, r), 0d, false, SweepDirection.Counterclockwise, true, false);
        }
        g.Freeze();
        return g;
    }

    /// <summary>
    /// A closed, filled figure used for the background, the hit test and the layout clip.
    /// </summary>
    private static StreamGeometry BuildRoundedRect(double x, double y, double w, double h, double topR, double bottomR)
    {
        var g = new StreamGeometry();
        using (var ctx = g.Open())
        {
            AppendRoundedRect(ctx, x, y, w, h, topR, bottomR, isClosed: true);
        }

        g.Freeze();
        return g;
    }

    /// <summary>
    /// Builds the same closed figure as BuildRoundedRect. OnRender passes the inset stroke
    /// rectangle to it and widens the result into the full stroke.
    /// </summary>
    private static StreamGeometry BuildRoundedRectOutline(double x, double y, double w, double h, double topR, double bottomR)
    {
        var g = new StreamGeometry();
        using (var ctx = g.Open())
        {
            AppendRoundedRect(ctx, x, y, w, h, topR, bottomR, isClosed: true);
        }

        g.Freeze();
        return g;
    }

    private static void AppendRoundedRect(StreamGeometryContext ctx, double x, double y, double w, double h, double topR,
        double bottomR, bool isClosed)
    {
        // The radii are clamped again against this rectangle, so the inset stroke rectangle, which
        // is one thickness smaller, can lower them further.
        topR = Math.Max(0d, Math.Min(topR, Math.Min(w, h) * 0.5));
        bottomR = Math.Max(0d, Math.Min(bottomR, Math.Min(w, h) * 0.5));

        // The figure starts just after the top-left corner and goes clockwise. The final top-left
        // arc returns to the start point, and a zero top radius is closed by isClosed instead.
        ctx.BeginFigure(new Point(x + topR, y), true, isClosed);

        // 顶部水平边
        ctx.LineTo(new Point(x + w - topR, y), isStroked: true, isSmoothJoin: false);
        // 右上圆角
        if (topR > 0)
        {
            ctx.ArcTo(new Point(x + w, y + topR), new Size(topR, topR), 0, false, SweepDirection.Clockwise, true, false);
        }
        else
        {
            ctx.LineTo(new Point(x + w, y), true, false);
        }

        // 右侧垂直边
        ctx.LineTo(new Point(x + w, y + h - bottomR), isStroked: true, isSmoothJoin: false);
        // 右下圆角
        if (bottomR > 0)
        {
            ctx.ArcTo(new Point(x + w - bottomR, y + h), new Size(bottomR, bottomR), 0, false, SweepDirection.Clockwise, true, false);
        }
        else
        {
            ctx.LineTo(new Point(x + w, y + h), true, false);
        }

        // 底部水平边
        ctx.LineTo(new Point(x + bottomR, y + h), isStroked: true, isSmoothJoin: false);
        // 左下圆角
        if (bottomR > 0)
        {
            ctx.ArcTo(new Point(x, y + h - bottomR), new Size(bottomR, bottomR), 0, false, SweepDirection.Clockwise, true, false);
        }
        else
        {
            ctx.LineTo(new Point(x, y + h), true, false);
        }

        // 左侧垂直边
        ctx.LineTo(new Point(x, y + topR), isStroked: true, isSmoothJoin: false);
        // 左上圆角
        if (topR > 0)
        {
            ctx.ArcTo(new Point(x + topR, y), new Size(topR, topR), 0, false, SweepDirection.Clockwise, true, false);
        }
    }
}
