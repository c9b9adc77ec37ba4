/*
 * Draws the backing of a tab item, either as a folder tab fused with a page border or as a
 * free-standing rounded shape. OnRender is the single entry point. It clamps the radii and
 * resolves the baseline where the tab meets the page, first by projecting the page frame's stroke
 * into local coordinates and otherwise from the tab's negative margin. It then hands the seam's
 * extent to PublishPageGap and builds fill and stroke paths from one shared silhouette for each
 * placement. The page frame is found by walking visual ancestors on each call. When a selected tab
 * is hidden, has no size or switches to the stand-alone look, it asks that frame to clear its gap.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;

namespace Fast.Wpf
{
    /// <summary>
    /// Renders a single TabItem as a document-folder tab: when connected, the
    /// tab outline flows into the page border through small concave scoops
    /// at the baseline, mimicking a paper tab pulled on top of the page.
    ///
    /// Geometry per placement (w = width along the strip, h = depth):
    ///   * The tab spans the full strip width and the full backing depth.
    ///   * A concave arc of radius S is carved on each side where the tab
    ///     meets the page baseline; the far edge rounds with corner radius
    ///     outer. A short tail beyond each scoop seals the seam with the page.
    ///   * When scoop S is zero, the arcs are replaced with straight edges at
    ///     the baseline (folder silhouette only).
    /// Stand-alone tabs are drawn as a rounded pill.
    /// </summary>
    public sealed partial class FolderTabChrome : Decorator
    {
        /// <summary>
        /// Every property below is registered with AffectsRender, so any change invalidates the
        /// visual and re-runs OnRender. OnRender then recomputes radii, baseline, seam and geometry
        /// from scratch. None of them affects measure or arrange.
        /// </summary>
        public static readonly DependencyProperty BackgroundProperty =
            DependencyProperty.Register(
                nameof(Background), typeof(Brush), typeof(FolderTabChrome),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty BorderBrushProperty =
            DependencyProperty.Register(
                nameof(BorderBrush), typeof(Brush), typeof(FolderTabChrome),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// This is a single uniform width, not a Thickness. OnRender treats a negative value as 0,
        /// and 0 turns off the stroke in both the connected and the stand-alone paths.
        /// </summary>
        public static readonly DependencyProperty BorderThicknessProperty =
            DependencyProperty.Register(
                nameof(BorderThickness), typeof(double), typeof(FolderTabChrome),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty CornerRadiusProperty =
            DependencyProperty.Register(
                nameof(CornerRadius), typeof(double), typeof(FolderTabChrome),
                new FrameworkPropertyMetadata(6.0, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// The default is 6. ClampRadii caps it at 45% of the tab's depth. A value of 0 turns the
        /// scoops into square corners and also makes tipExtend 0, which drops the seam tails.
        /// </summary>
        public static readonly DependencyProperty ScoopRadiusProperty =
            DependencyProperty.Register(
                nameof(ScoopRadius), typeof(double), typeof(FolderTabChrome),
                new FrameworkPropertyMetadata(6.0, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty IsFolderConnectedProperty =
            DependencyProperty.Register(
                nameof(IsFolderConnected), typeof(bool), typeof(FolderTabChrome),
                new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsRender));

        /// <summary>
        /// Selects the silhouette and baseline rules. Every switch and conditional in this class
        /// treats any value other than Bottom, Left and Right as Top.
        /// </summary>
        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.Register(
                nameof(Placement), typeof(TabStripPlacement), typeof(FolderTabChrome),
                new FrameworkPropertyMetadata(TabStripPlacement.Top, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush Background
        {
            get => (Brush)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public Brush BorderBrush
        {
            get => (Brush)GetValue(BorderBrushProperty);
            set => SetValue(BorderBrushProperty, value);
        }

        public double BorderThickness
        {
            get => (double)GetValue(BorderThicknessProperty);
            set => SetValue(BorderThicknessProperty, value);
        }

        /// <summary>
        /// Outer corner radius of the folder silhouette and of the
        /// stand-alone pill geometry.
        /// </summary>
        public double CornerRadius
        {
            get => (double)GetValue(CornerRadiusProperty);
            set => SetValue(CornerRadiusProperty, value);
        }

        /// <summary>
        /// Radius of the concave scoop on the page border that the connected
        /// tip fits into.
        /// </summary>
        public double ScoopRadius
        {
            get => (double)GetValue(ScoopRadiusProperty);
            set => SetValue(ScoopRadiusProperty, value);
        }

        /// <summary>
        /// When true, the tab's backing fill/stroke are drawn as part of the
        /// folder silhouette (scoops + outer edge) joined to the page border;
        /// otherwise the tab is drawn as a stand-alone pill.
        /// </summary>
        public bool IsFolderConnected
        {
            get => (bool)GetValue(IsFolderConnectedProperty);
            set => SetValue(IsFolderConnectedProperty, value);
        }

        public TabStripPlacement Placement
        {
            get => (TabStripPlacement)GetValue(PlacementProperty);
            set => SetValue(PlacementProperty, value);
        }

        public FolderTabChrome()
        {
            // When IsVisible turns false, a selected tab clears the page frame's gap so none is
            // left for a tab that is no longer drawn. Turning visible again does nothing here; the
            // gap is published only from OnRender.
            IsVisibleChanged += (_, e) =>
            {
                if (e.NewValue is bool v && !v)
                    ClearPageGapIfSelected();
            };
        }

        protected override Geometry GetLayoutClip(Size layoutSlotSize)
        {
            // Disable WPF's rectangular layout clip so the scoops and the seam
            // tail can draw outside the layout slot.
            return null;
        }

        /// <summary>
        /// Sizing comes purely from the child: the border thickness, radii and scoops add nothing
        /// to the desired size. With no child the chrome asks for 0 x 0, which, unless the parent
        /// stretches it, sends OnRender into its empty-size branch.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            var child = Child;
            if (child == null) return default;
            child.Measure(constraint);
            return child.DesiredSize;
        }

        /// <summary>
        /// The child gets the whole final rectangle with no inset for the stroke, so content sits
        /// under the drawn outline. The scoops and tails reach outside this rectangle and depend on
        /// GetLayoutClip returning null.
        /// </summary>
        protected override Size ArrangeOverride(Size finalSize)
        {
            Child?.Arrange(new Rect(finalSize));
            return finalSize;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // RenderSize is the arranged size. A zero or negative extent draws nothing, and a
            // selected tab also clears the gap so the page frame holds none for it.
            var w = RenderSize.Width;
            var h = RenderSize.Height;
            if (w <= 0 || h <= 0)
            {
                ClearPageGapIfSelected();
                return;
            }

            // Skip painting while this chrome or its tab is hidden or collapsed.
            var templatedParent = TemplatedParent as UIElement;
            // Besides this element's own IsVisible, the templated parent is checked for Collapsed
            // and for IsVisible false. With no UIElement templated parent, both ?. comparisons are
            // false and only IsVisible counts.
            if (!IsVisible
                || templatedParent?.Visibility == Visibility.Collapsed
                || templatedParent?.IsVisible == false)
            {
                ClearPageGapIfSelected();
                return;
            }

            // A negative thickness is treated as 0, which disables stroking below. The clamped
            // value also feeds tipExtend.
            var bt = Math.Max(0, BorderThickness);
            var placement = Placement;

            if (IsFolderConnected)
            {
                // Both radii are floored at 0 and then capped by ClampRadii. The clamped values
                // must exist before ResolvePageBaseline runs, because its fallback clamp uses
                // outerR + scoop + 1.
                var scoop = Math.Max(0, ScoopRadius);
                var outerR = Math.Max(0, CornerRadius);

                ClampRadii(w, h, placement, ref outerR, ref scoop);

                // For Top and Left the baseline lies near the far end of the depth (h or w); for
                // Bottom and Right it lies near 0. The silhouette builders depend on that
                // orientation.
                var baseline = ResolvePageBaseline(w, h, outerR, scoop, placement);

                // Tab tail overlap: 4 px of overlap beyond the scoop plus the
                // stroke thickness so there is no page line under the selected
                // tab's joint.
                var tipExtend = scoop > 0 ? 4.0 + Math.Max(bt, 1.0) : 0.0;
                // Example: scoop 6 with thickness 1 gives tipExtend 4 + 1 = 5, and thickness 0.5
                // still gives 5 because of the Math.Max with 1. The seam is published before any
                // drawing, whether or not Background or BorderBrush is set.
                PublishPageGap(w, h, baseline, scoop, tipExtend, placement);

                // Fill and stroke share one silhouette. The fill figure is closed, so its final
                // straight segment runs back along the baseline under the tab. The stroke figure
                // is left open, so no line is drawn across the joint with the page.
                var fillGeo =
                    BuildFolderFill(w, h, baseline, outerR, scoop, tipExtend, placement);
                if (Background != null)
                    dc.DrawGeometry(Background, null, fillGeo);

                // The widened open path ends at the two tail tips, and the round caps give those
                // ends rounded rather than square terminations.
                if (BorderBrush != null && bt > 0)
                {
                    var strokeGeo = BuildFolderStroke(
                        w, h, baseline, outerR, scoop, tipExtend, placement);

                    // Widen the stroke into a fillable outline so it renders as a
                    // uniform-thickness ring.
                    var pen = new Pen(BorderBrush, bt)
                    {
                        StartLineCap = PenLineCap.Round,
                        EndLineCap = PenLineCap.Round,
                        LineJoin = PenLineJoin.Round,
                        MiterLimit = 2.0
                    };
                    // Freezing makes the pen and the widened outline immutable. A new pen and
                    // outline are built on every render pass.
                    pen.Freeze();
                    var widened = strokeGeo.GetWidenedPathGeometry(pen);
                    widened.Freeze();
                    dc.DrawGeometry(BorderBrush, null, widened);
                }
                return;
            }

            // Reaching here means the tab is not folder-connected. Any gap a selected tab held in
            // the page frame is cleared, so switching IsFolderConnected off releases it on the
            // next render.
            ClearPageGapIfSelected();

            // Standalone (non-connected) tabs: pill geometry.
            var standaloneR = Math.Max(0, CornerRadius);

            // With a border, the pill is inset by half the thickness so the centred stroke stays
            // inside the render bounds. For example, width 80, height 24 and thickness 2 give a
            // path from (1, 1) to (79, 23). The fill uses the same inset path, so it ends at the
            // stroke's centre line.
            if (BorderBrush != null && bt > 0)
            {
                var inset = bt * 0.5;
                var outer = BuildPillGeometry(w, h, standaloneR, inset);
                if (Background != null)
                    dc.DrawGeometry(Background, null, outer);

                // Flat caps are enough here because the pill is a closed figure with no open ends.
                var pen = new Pen(BorderBrush, bt)
                {
                    StartLineCap = PenLineCap.Flat,
                    EndLineCap = PenLineCap.Flat,
                    LineJoin = PenLineJoin.Round
                };
                pen.Freeze();
                var widened = outer.GetWidenedPathGeometry(pen);
                widened.Freeze();
                dc.DrawGeometry(BorderBrush, null, widened);
            }
            else if (Background != null)
            {
                // Without a border, the fill uses BuildOuterRoundedGeometry. That shape rounds
                // only the corners on the placement's outer side, unlike the fully rounded pill
                // used when a border is drawn.
                var geo = BuildOuterRoundedGeometry(w, h, standaloneR, placement);
                dc.DrawGeometry(Background, null, geo);
            }
        }

        private void ClearPageGapIfSelected()
        {
            // Only a tab that is currently selected acts, and only if FindPageFrame locates a
            // frame. Unselected tabs and chromes outside a TabItem template never touch the gap.
            if (TemplatedParent is System.Windows.Controls.TabItem tab && tab.IsSelected)
                FindPageFrame()?.ClearGap();
        }

        /// <summary>
        /// Finds where the tab meets the attached page's border, in this
        /// control's coordinates. Falls back to the tab's negative margin
        /// when the page frame can't be projected.
        /// </summary>
        private double ResolvePageBaseline(
            double w,
            double h,
            double outerR,
            double scoop,
            TabStripPlacement placement)
        {
            // This is the default baseline when nothing better is found: the strip edge nearest
            // the page, which is 0 for Bottom and Right, w for Left and h for Top.
            var symmetricFallback = placement == TabStripPlacement.Bottom ? 0.0
                : placement == TabStripPlacement.Left ? w
                : placement == TabStripPlacement.Right ? 0.0
                : h;
            double backingBaseline = symmetricFallback;
            var pageRectResolved = false;

            var pageFrame = FindPageFrame();
            if (pageFrame != null)
            {
                // The point chosen in frame coordinates lies on the frame's stroke centre line on
                // the side facing this tab: the top stroke for Top, the left stroke for Left, and
                // so on. Only the coordinate across the strip is kept after translation; the other
                // is 0 and is discarded below.
                try
                {
                    // Project the page frame's stroke centre line into this
                    // control's coordinate space.
                    var tabPoint = new Point(
                        placement == TabStripPlacement.Bottom ? 0.0
                            : placement == TabStripPlacement.Left ? pageFrame.LeftStrokeCenterX
                            : placement == TabStripPlacement.Right ? pageFrame.RightStrokeCenterX
                            : 0.0,
                        placement == TabStripPlacement.Bottom ? pageFrame.BottomStrokeCenterY
                            : placement == TabStripPlacement.Left ? 0.0
                            : placement == TabStripPlacement.Right ? 0.0
                            : pageFrame.TopStrokeCenterY);
                    var framePoint = pageFrame.TranslatePoint(tabPoint, this);

                    // Left and Right strips measure depth along X and Top and Bottom along Y, so
                    // only that coordinate of the projected point is kept.
                    var axis = (placement == TabStripPlacement.Left || placement == TabStripPlacement.Right)
                        ? framePoint.X
                        : framePoint.Y;
                    var fieldExtent = (placement == TabStripPlacement.Left || placement == TabStripPlacement.Right) ? w : h;
                    // Reject values that didn't project near the expected edge
                    // (TranslatePoint can also throw when the visuals are not
                    // connected yet).
                    var axisInBounds = placement == TabStripPlacement.Bottom
                        ? axis >= -3 && axis <= 8
                        : placement == TabStripPlacement.Left
                            ? axis >= fieldExtent - 8 && axis <= fieldExtent + 3
                            : placement == TabStripPlacement.Right
                                ? axis >= -3 && axis <= 8
                                : axis >= fieldExtent - 8 && axis <= fieldExtent + 3;
                    // The window is 8 units inward of the expected edge and 3 beyond it. For Top
                    // with h = 30, a projected Y from 22 to 33 is accepted, while NaN, infinity or
                    // anything else keeps the fallback. An accepted value is used as is; the clamp
                    // below applies only to fallback values.
                    if (!double.IsNaN(axis) && !double.IsInfinity(axis) && axisInBounds)
                    {
                        backingBaseline = axis;
                        pageRectResolved = true;
                    }
                }
                catch (System.InvalidOperationException)
                {
                    // Keep the symmetric fallback.
                }
            }

            // Fallback: a negative margin on the page-facing side is read as how far the tab
            // overlaps the page. That side is Bottom for Top, Top for Bottom, Right for Left and
            // Left for Right. The baseline is placed that far in from the edge, shifted half a
            // unit toward the page.
            if (!pageRectResolved)
            {
                var selfForMargin = TemplatedParent as FrameworkElement
                                    ?? VisualTreeHelper.GetParent(this) as FrameworkElement;
                if (selfForMargin != null)
                {
                    var margin = placement == TabStripPlacement.Bottom
                        ? Math.Max(0.0, -selfForMargin.Margin.Top)
                        : placement == TabStripPlacement.Left
                            ? Math.Max(0.0, -selfForMargin.Margin.Right)
                            : placement == TabStripPlacement.Right
                                ? Math.Max(0.0, -selfForMargin.Margin.Left)
                                : Math.Max(0.0, -selfForMargin.Margin.Bottom);
                    // Example for Top with h = 30 and Margin.Bottom = -2: margin is 2, so the
                    // baseline becomes 30 - 2 + 0.5 = 28.5. A zero or positive margin leaves the
                    // symmetric fallback unchanged.
                    if (margin > 0)
                    {
                        backingBaseline = placement == TabStripPlacement.Bottom
                            ? margin - 0.5
                            : placement == TabStripPlacement.Left
                                ? w - margin + 0.5
                                : placement == TabStripPlacement.Right
                                    ? margin - 0.5
                                    : h - margin + 0.5;
                    }
                }
                // The fallback baseline is kept at least outerR + scoop + 1 from the outer edge so
                // the corner arc and the scoop both fit. With both radii at 6 that distance is 13,
                // so Top keeps 28.5, while Bottom with h = 30 caps the value at 17 and floors it
                // at 0. Left is also capped at w; Top has no upper cap.
                backingBaseline = placement == TabStripPlacement.Bottom
                    ? Math.Min(h - (outerR + scoop + 1), Math.Max(0, backingBaseline))
                    : placement == TabStripPlacement.Right
                        ? Math.Min(w - (outerR + scoop + 1), Math.Max(0, backingBaseline))
                        : placement == TabStripPlacement.Left
                            ? Math.Max(outerR + scoop + 1, Math.Min(w, backingBaseline))
                            : Math.Max(outerR + scoop + 1, backingBaseline);
            }

            return backingBaseline;
        }

        private ContinuousRoundedBorder FindPageFrame()
        {
            // Walks up from the visual parent and returns at the first match. A TabControl yields
            // its PageFrame, even a null one, and that ends the search. Otherwise, a Control whose
            // applied template has a part named ContentPanel of type ContinuousRoundedBorder is
            // used. Nothing is cached, so the walk repeats on each call.
            for (DependencyObject parent = VisualTreeHelper.GetParent(this);
                 parent != null;
                 parent = VisualTreeHelper.GetParent(parent))
            {
                if (parent is TabControl tabControl)
                    return tabControl.PageFrame;

                if (parent is Control control)
                {
                    var frame = control.Template?.FindName("ContentPanel", control)
                                as ContinuousRoundedBorder;
                    if (frame != null) return frame;
                }
            }
            return null;
        }

        private static StreamGeometry BuildFolderFill(
            double w, double h, double baseline, double outerR, double scoop,
            double tipExtend, TabStripPlacement placement)
        {
            // This is the closed, filled outline. The implicit closing segment runs straight along
            // the baseline from the trailing tail tip back to the start point, sealing the tab's
            // page side.
            var g = new StreamGeometry { FillRule = FillRule.Nonzero };
            using (var ctx = g.Open())
            {
                ctx.BeginFigure(StartPoint(w, h, baseline, scoop, tipExtend, placement),
                    isFilled: true, isClosed: true);
                AppendFolderSilhouette(ctx, w, h, baseline, outerR, scoop, tipExtend, placement);
            }
            g.Freeze();
            return g;
        }

        private static StreamGeometry BuildFolderStroke(
            double w, double h, double baseline, double outerR, double scoop,
            double tipExtend, TabStripPlacement placement)
        {
            // This is the same path as the fill but open and unfilled. Once widened in OnRender it
            // outlines the edges and scoops and leaves the baseline side undrawn.
            var g = new StreamGeometry();
            using (var ctx = g.Open())
            {
                ctx.BeginFigure(StartPoint(w, h, baseline, scoop, tipExtend, placement),
                    isFilled: false, isClosed: false);
                AppendFolderSilhouette(ctx, w, h, baseline, outerR, scoop, tipExtend, placement);
            }
            g.Freeze();
            return g;
        }

        private static Point StartPoint(
            double w,
            double h,
            double baseline,
            double scoop,
            double tipExtend,
            TabStripPlacement placement)
        {
            // The start lies on the baseline, scoop + tipExtend before the strip begins, so the
            // leading tail and scoop sit outside the 0 to w (or 0 to h) range; w and h have no
            // effect on it. With scoop 6 and tipExtend 5, a Top tab starts at (-11, baseline).
            return placement == TabStripPlacement.Left || placement == TabStripPlacement.Right
                ? new Point(baseline, -scoop - tipExtend)
                : new Point(-scoop - tipExtend, baseline);
        }

        private static void AppendFolderSilhouette(
            StreamGeometryContext ctx,
            double w,
            double h,
            double baseline,
            double outerR,
            double scoop,
            double tipExtend,
            TabStripPlacement placement)
        {
            // Each builder assumes the figure began at StartPoint. It ends at the mirrored point,
            // scoop + tipExtend past the far end of the strip.
            switch (placement)
            {
                case TabStripPlacement.Bottom:
                    AppendBottomSilhouette(ctx, w, h, baseline, outerR, scoop, tipExtend);
                    break;
                case TabStripPlacement.Left:
                    AppendLeftSilhouette(ctx, h, baseline, outerR, scoop, tipExtend);
                    break;
                case TabStripPlacement.Right:
                    AppendRightSilhouette(
                        ctx, w, h, baseline, outerR, scoop, tipExtend);
                    break;
                default:
                    AppendTopSilhouette(ctx, w, baseline, outerR, scoop, tipExtend);
                    break;
            }
        }

        private static void AppendTopSilhouette(
            StreamGeometryContext ctx,
            double w,
            double baseline,
            double topR,
            double scoop,
            double tipExtend)
        {
            // Trace for w = 80, baseline = 30, topR = 6, scoop = 6, tipExtend = 5. From (-11, 30)
            // a tail runs to (-6, 30), then a counterclockwise scoop to (0, 24). The path goes up
            // the left edge to (0, 6), through a clockwise corner to (6, 0) and across to (74, 0).
            // A corner leads to (80, 6), then down to (80, 24), a counterclockwise scoop to (86,
            // 30) and a tail to (91, 30).
            if (tipExtend > 0)
                ctx.LineTo(new Point(-scoop, baseline), isStroked: true, isSmoothJoin: false);

            // When scoop is 0, OnRender has also set tipExtend to 0. The path then starts at (0,
            // baseline) and this step is a zero-length line.
            if (scoop > 0)
                ctx.ArcTo(
                    new Point(0, baseline - scoop),
                    new Size(scoop, scoop), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Counterclockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(0, baseline), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(0, topR), isStroked: true, isSmoothJoin: false);
            // With topR = 0, the corner becomes a line to (0, 0), giving a square outer corner.
            if (topR > 0)
                ctx.ArcTo(
                    new Point(topR, 0),
                    new Size(topR, topR), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(0, 0), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(w - topR, 0), isStroked: true, isSmoothJoin: false);
            if (topR > 0)
                ctx.ArcTo(
                    new Point(w, topR),
                    new Size(topR, topR), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(w, 0), isStroked: true, isSmoothJoin: false);

            // The trailing side mirrors the leading one. Its scoop again sweeps counterclockwise,
            // bending the path outward past x = w along the page line.
            ctx.LineTo(new Point(w, baseline - scoop), isStroked: true, isSmoothJoin: false);
            if (scoop > 0)
                ctx.ArcTo(
                    new Point(w + scoop, baseline),
                    new Size(scoop, scoop), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Counterclockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(w, baseline), isStroked: true, isSmoothJoin: false);

            if (tipExtend > 0)
                ctx.LineTo(new Point(w + scoop + tipExtend, baseline),
                    isStroked: true, isSmoothJoin: false);
        }

        private static void AppendBottomSilhouette(
            StreamGeometryContext ctx,
            double w,
            double h,
            double baseline,
            double bottomR,
            double scoop,
            double tipExtend)
        {
            // This mirrors the Top silhouette across the strip: the page lies at low Y and the
            // outer edge at y = h. The scoops sweep clockwise and the outer corners
            // counterclockwise, so the tab bulges downward. With baseline 1.5 and scoop 6, the
            // leading scoop ends at (0, 7.5).
            if (tipExtend > 0)
                ctx.LineTo(new Point(-scoop, baseline), isStroked: true, isSmoothJoin: false);

            if (scoop > 0)
                ctx.ArcTo(
                    new Point(0, baseline + scoop),
                    new Size(scoop, scoop), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(0, baseline), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(0, h - bottomR), isStroked: true, isSmoothJoin: false);
            if (bottomR > 0)
                ctx.ArcTo(
                    new Point(bottomR, h),
                    new Size(bottomR, bottomR), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Counterclockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(0, h), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(w - bottomR, h), isStroked: true, isSmoothJoin: false);
            if (bottomR > 0)
                ctx.ArcTo(
                    new Point(w, h - bottomR),
                    new Size(bottomR, bottomR), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Counterclockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(w, h), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(w, baseline + scoop), isStroked: true, isSmoothJoin: false);
            if (scoop > 0)
                ctx.ArcTo(
                    new Point(w + scoop, baseline),
                    new Size(scoop, scoop), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(w, baseline), isStroked: true, isSmoothJoin: false);

            if (tipExtend > 0)
                ctx.LineTo(new Point(w + scoop + tipExtend, baseline),
                    isStroked: true, isSmoothJoin: false);
        }

        private static void AppendLeftSilhouette(
            StreamGeometryContext ctx,
            double h,
            double baseline,
            double leftR,
            double scoop,
            double tipExtend)
        {
            // The strip runs along Y, with the page to the right at x = baseline (near w) and the
            // outer edge at x = 0. The path goes from the upper tail through a clockwise scoop to
            // (baseline - scoop, 0), then left along the top to the rounded outer corners. It
            // continues down the outer edge, back right along the bottom, and out through a second
            // scoop to a tail below y = h.
            if (tipExtend > 0)
                ctx.LineTo(new Point(baseline, -scoop), isStroked: true, isSmoothJoin: false);

            if (scoop > 0)
                ctx.ArcTo(
                    new Point(baseline - scoop, 0),
                    new Size(scoop, scoop), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(baseline, 0), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(leftR, 0), isStroked: true, isSmoothJoin: false);
            if (leftR > 0)
                ctx.ArcTo(
                    new Point(0, leftR),
                    new Size(leftR, leftR), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Counterclockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(0, 0), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(0, h - leftR), isStroked: true, isSmoothJoin: false);
            if (leftR > 0)
                ctx.ArcTo(
                    new Point(leftR, h),
                    new Size(leftR, leftR), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Counterclockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(0, h), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(baseline - scoop, h), isStroked: true, isSmoothJoin: false);
            if (scoop > 0)
                ctx.ArcTo(
                    new Point(baseline, h + scoop),
                    new Size(scoop, scoop), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(baseline, h), isStroked: true, isSmoothJoin: false);

            if (tipExtend > 0)
                ctx.LineTo(new Point(baseline, h + scoop + tipExtend), isStroked: true, isSmoothJoin: false);
        }

        private static void AppendRightSilhouette(
            StreamGeometryContext ctx,
            double w,
            double h,
            double baseline,
            double rightR,
            double scoop,
            double tipExtend)
        {
            // This mirrors the Left silhouette: the page is at low X near the baseline and the
            // outer edge is at x = w. The scoops sweep counterclockwise and the outer corners
            // clockwise. With baseline 0.5 and scoop 6, the upper scoop ends at (6.5, 0).
            if (tipExtend > 0)
                ctx.LineTo(new Point(baseline, -scoop), isStroked: true, isSmoothJoin: false);

            if (scoop > 0)
                ctx.ArcTo(
                    new Point(baseline + scoop, 0),
                    new Size(scoop, scoop), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Counterclockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(baseline, 0), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(w - rightR, 0), isStroked: true, isSmoothJoin: false);
            if (rightR > 0)
                ctx.ArcTo(
                    new Point(w, rightR),
                    new Size(rightR, rightR), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(w, 0), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(w, h - rightR), isStroked: true, isSmoothJoin: false);
            if (rightR > 0)
                ctx.ArcTo(
                    new Point(w - rightR, h),
                    new Size(rightR, rightR), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(w, h), isStroked: true, isSmoothJoin: false);

            ctx.LineTo(new Point(baseline + scoop, h), isStroked: true, isSmoothJoin: false);
            if (scoop > 0)
                ctx.ArcTo(
                    new Point(baseline, h + scoop),
                    new Size(scoop, scoop), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Counterclockwise,
                    isStroked: true,
                    isSmoothJoin: false);
            else
                ctx.LineTo(new Point(baseline, h), isStroked: true, isSmoothJoin: false);

            if (tipExtend > 0)
                ctx.LineTo(new Point(baseline, h + scoop + tipExtend), isStroked: true, isSmoothJoin: false);
        }

        private static void ClampRadii(double w, double h, TabStripPlacement placement, ref double outerR, ref double scoop)
        {
            // Caps both radii relative to the strip. The scoop is held to 45% of the depth, and
            // the outer corner to half the length and 45% of the depth. With depth 30 and length
            // 80, a radius of 6 stays 6 for both; with depth 10, each becomes 4.5. Left and Right
            // swap which of w and h counts as the depth.
            if (placement == TabStripPlacement.Left || placement == TabStripPlacement.Right)
            {
                scoop = Math.Max(0, Math.Min(scoop, w * 0.45));
                outerR = Math.Max(0, Math.Min(outerR, Math.Min(h * 0.5, w * 0.45)));
            }
            else
            {
                scoop = Math.Max(0, Math.Min(scoop, h * 0.45));
                outerR = Math.Max(0, Math.Min(outerR, Math.Min(w * 0.5, h * 0.45)));
            }
        }

        /// <summary>
        /// Pill / squircle track outline. <paramref name="inset"/> shrinks the
        /// path so a stroke with matching thickness sits fully inside the
        /// hosting canvas, leaving even margins on all four sides.
        /// </summary>
        private static StreamGeometry BuildPillGeometry(double w, double h, double r, double inset = 0)
        {
            // A negative inset is treated as 0, and x1 and y1 never drop below the inset. A tab
            // narrower than twice the inset therefore yields a zero-width or zero-height path
            // rather than an inverted one.
            inset = Math.Max(0, inset);
            var x0 = inset;
            var y0 = inset;
            var x1 = Math.Max(inset, w - inset);
            var y1 = Math.Max(inset, h - inset);
            var iw = x1 - x0;
            var ih = y1 - y0;
            // The radius is capped at half the shorter inner side, so the largest value gives
            // fully round ends. For example, an inner size of 79 by 23 allows at most 11.5.
            r = Math.Max(0, Math.Min(r, Math.Min(iw, ih) * 0.5));

            var g = new StreamGeometry();
            using (var ctx = g.Open())
            {
                // The path is traced clockwise from the end of the top-left corner: top edge,
                // top-right arc, right edge, bottom-right arc, bottom edge, bottom-left arc and
                // left edge, then back through the top-left arc to the start.
                ctx.BeginFigure(new Point(x0 + r, y0), isFilled: true, isClosed: true);
                ctx.LineTo(new Point(x1 - r, y0), isStroked: true, isSmoothJoin: false);
                ctx.ArcTo(
                    new Point(x1, y0 + r),
                    new Size(r, r), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true, isSmoothJoin: false);
                ctx.LineTo(new Point(x1, y1 - r), isStroked: true, isSmoothJoin: false);
                ctx.ArcTo(
                    new Point(x1 - r, y1),
                    new Size(r, r), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true, isSmoothJoin: false);
                ctx.LineTo(new Point(x0 + r, y1), isStroked: true, isSmoothJoin: false);
                ctx.ArcTo(
                    new Point(x0, y1 - r),
                    new Size(r, r), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true, isSmoothJoin: false);
                ctx.LineTo(new Point(x0, y0 + r), isStroked: true, isSmoothJoin: false);
                ctx.ArcTo(
                    new Point(x0 + r, y0),
                    new Size(r, r), 0,
                    isLargeArc: false,
                    sweepDirection: SweepDirection.Clockwise,
                    isStroked: true, isSmoothJoin: false);
            }
            g.Freeze();
            return g;
        }

        private static StreamGeometry BuildOuterRoundedGeometry(double w, double h, double r, TabStripPlacement placement)
        {
            // Rounds the two corners on the placement's outer side and keeps the two content-side
            // corners square. The radius is capped at half the length of the rounded edge and at
            // the full depth, so both corner arcs always fit.
            var g = new StreamGeometry();
            using (var ctx = g.Open())
            {
                switch (placement)
                {
                    // Bottom starts at the square top-left, runs along the top and down the right
                    // side, then rounds the bottom-right and bottom-left corners. The closing
                    // segment goes up the left edge.
                    case TabStripPlacement.Bottom:
                        r = Math.Max(0, Math.Min(r, Math.Min(w * 0.5, h)));
                        ctx.BeginFigure(new Point(0, 0), isFilled: true, isClosed: true);
                        ctx.LineTo(new Point(w, 0), isStroked: true, isSmoothJoin: false);
                        ctx.LineTo(new Point(w, h - r), isStroked: true, isSmoothJoin: false);
                        if (r > 0)
                            ctx.ArcTo(new Point(w - r, h), new Size(r, r), 0,
                                isLargeArc: false, sweepDirection: SweepDirection.Clockwise,
                                isStroked: true, isSmoothJoin: false);
                        else
                            ctx.LineTo(new Point(w, h), isStroked: true, isSmoothJoin: false);
                        ctx.LineTo(new Point(r, h), isStroked: true, isSmoothJoin: false);
                        if (r > 0)
                            ctx.ArcTo(new Point(0, h - r), new Size(r, r), 0,
                                isLargeArc: false, sweepDirection: SweepDirection.Clockwise,
                                isStroked: true, isSmoothJoin: false);
                        else
                            ctx.LineTo(new Point(0, h), isStroked: true, isSmoothJoin: false);
                        break;
                    // Left keeps the right side toward the content square. From (r, 0) the path
                    // crosses the top, goes down the right edge, comes back along the bottom and
                    // rounds the two left corners before returning to the start.
                    case TabStripPlacement.Left:
                        r = Math.Max(0, Math.Min(r, Math.Min(h * 0.5, w)));
                        ctx.BeginFigure(new Point(r, 0), isFilled: true, isClosed: true);
                        ctx.LineTo(new Point(w, 0), isStroked: true, isSmoothJoin: false);
                        ctx.LineTo(new Point(w, h), isStroked: true, isSmoothJoin: false);
                        ctx.LineTo(new Point(r, h), isStroked: true, isSmoothJoin: false);
                        if (r > 0)
                            ctx.ArcTo(new Point(0, h - r), new Size(r, r), 0,
                                isLargeArc: false, sweepDirection: SweepDirection.Clockwise,
                                isStroked: true, isSmoothJoin: false);
                        else
                            ctx.LineTo(new Point(0, h), isStroked: true, isSmoothJoin: false);
                        ctx.LineTo(new Point(0, r), isStroked: true, isSmoothJoin: false);
                        if (r > 0)
                            ctx.ArcTo(new Point(r, 0), new Size(r, r), 0,
                                isLargeArc: false, sweepDirection: SweepDirection.Clockwise,
                                isStroked: true, isSmoothJoin: false);
                        break;
                    // Right keeps the left side square and rounds the two right corners. The
                    // closing segment returns from (0, h) up to (0, 0).
                    case TabStripPlacement.Right:
                        r = Math.Max(0, Math.Min(r, Math.Min(h * 0.5, w)));
                        ctx.BeginFigure(new Point(0, 0), isFilled: true, isClosed: true);
                        ctx.LineTo(new Point(w - r, 0), isStroked: true, isSmoothJoin: false);
                        if (r > 0)
                            ctx.ArcTo(new Point(w, r), new Size(r, r), 0,
                                isLargeArc: false, sweepDirection: SweepDirection.Clockwise,
                                isStroked: true, isSmoothJoin: false);
                        else
                            ctx.LineTo(new Point(w, 0), isStroked: true, isSmoothJoin: false);
                        ctx.LineTo(new Point(w, h - r), isStroked: true, isSmoothJoin: false);
                        if (r > 0)
                            ctx.ArcTo(new Point(w - r, h), new Size(r, r), 0,
                                isLargeArc: false, sweepDirection: SweepDirection.Clockwise,
                                isStroked: true, isSmoothJoin: false);
                        else
                            ctx.LineTo(new Point(w, h), isStroked: true, isSmoothJoin: false);
                        ctx.LineTo(new Point(0, h), isStroked: true, isSmoothJoin: false);
                        break;
                    default:
                        // Top and unspecified: corners round on top, square below.
                        r = Math.Max(0, Math.Min(r, Math.Min(w * 0.5, h)));
                        ctx.BeginFigure(new Point(r, 0), isFilled: true, isClosed: true);
                        ctx.LineTo(new Point(w - r, 0), isStroked: true, isSmoothJoin: false);
                        if (r > 0)
                            ctx.ArcTo(new Point(w, r), new Size(r, r), 0,
                                isLargeArc: false, sweepDirection: SweepDirection.Clockwise,
                                isStroked: true, isSmoothJoin: false);
                        else
                            ctx.LineTo(new Point(w, 0), isStroked: true, isSmoothJoin: false);
                        ctx.LineTo(new Point(w, h), isStroked: true, isSmoothJoin: false);
                        ctx.LineTo(new Point(0, h), isStroked: true, isSmoothJoin: false);
                        ctx.LineTo(new Point(0, r), isStroked: true, isSmoothJoin: false);
                        if (r > 0)
                            ctx.ArcTo(new Point(r, 0), new Size(r, r), 0,
                                isLargeArc: false, sweepDirection: SweepDirection.Clockwise,
                                isStroked: true, isSmoothJoin: false);
                        break;
                }
            }
            g.Freeze();
            return g;
        }

        /// <summary>
        /// Tiny overlap with the attached tab's tail strip beyond the scoop
        /// boundary so a single seam is seen (no page line under the tip).
        /// </summary>
        public const double SeamOverlap = 4.0;
    }
}
