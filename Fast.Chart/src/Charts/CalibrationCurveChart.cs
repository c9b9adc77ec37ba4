using Fast.Chart.Core;

namespace Fast.Chart.Charts;

/// <summary>Calibration curve: signal vs. concentration, quadratic fit.</summary>
public sealed class CalibrationCurveChart : ChartBase
{
    public CalibrationCurveChart()
    {
        XAxis.Title = "Concentration";
        XAxis.Unit  = "ng/ml";
        YAxis.Title = "Response";
        XAxis.LabelStyle = AxisLabelStyle.ScientificMantissa;
        YAxis.LabelStyle = AxisLabelStyle.ScientificMantissa;
        IndicatorEdge = IndicatorEdge.TopLeft;
    }

    public List<CalibrationPoint> Points { get; } = [];
    public CalibrationFit Fit { get; set; }
    public bool ShowPoints      { get; set; } = true;
    public bool ShowPointLabels { get; set; } = true;
    public bool ShowFitCurve    { get; set; } = true;

    /// <summary>
    /// Draws X=0 and Y=0 on the plot (silver by default).
    /// </summary>
    public bool ShowZeroLines { get; set; } = true;

    /// <summary>
    /// Color of the zero lines. Default <see cref="SkiaSharp.SKColors.Silver"/>.
    /// </summary>
    public SkiaSharp.SKColor ZeroLineColor { get; set; } = SkiaSharp.SKColors.Silver;

    /// <summary>
    /// When set, <see cref="HasSampleGuideResponse"/> is true and a dashed guide
    /// is drawn at this Y (response, or Y/IstdResponse when <see cref="UseIstdRatio"/> is true).
    /// </summary>
    public double? SampleGuideResponse { get; set; }

    /// <summary>
    /// X coordinate (concentration) for a second dashed vertical at the sample response.
    /// </summary>
    public double? SampleGuideConcentration { get; set; }

    /// <summary>
    /// Color of the sample guide strokes when set; defaults to theme <c>PositiveIndicator</c>.
    /// </summary>
    public SkiaSharp.SKColor? SampleGuideColor { get; set; }

    /// <summary>
    /// True when a finite sample guide line should be drawn (Y and/or X guide depending on mode).
    /// </summary>
    public bool HasSampleGuideResponse => SampleGuideResponse is double r && double.IsFinite(r);

    /// <summary>
    /// True when a finite, non-negative sample concentration is set alongside the sample response;
    /// it is then drawn as a second dashed X guide.
    /// </summary>
    public bool HasValidSampleGuideConcentration =>
        HasSampleGuideResponse && SampleGuideConcentration is double x && double.IsFinite(x) && x >= 0;

    /// <summary>
    /// Raised on left-button press when a calibration point (or its label) is hit.
    /// Arguments: <c>(Concentration, Response, Excluded)</c>. The host is responsible
    /// for mirroring <c>Excluded</c> to its backing store.
    /// </summary>
    public event Action<double, double, bool>? CalibrationPointToggled;

    /// <summary>
    /// Y used for fits and evaluation: <c>response</c>, or <c>response / IstdResponse</c> when <see cref="UseIstdRatio"/> is true.
    /// </summary>
    private double YOf(CalibrationPoint p) => GuideY(p.Response);

    /// <summary>
    /// The divisor is floored at 1e-12, so a zero or negative IstdResponse never divides by zero or
    /// flips the sign of the ratio.
    /// </summary>
    private double GuideY(double response) =>
        !UseIstdRatio ? response : response / Math.Max(1e-12, IstdResponse);

    /// <summary>
    /// Single switch: when true, the curve passes through (0, 0) — used for both
    /// <see cref="CalibrationFit.AverageResponseFactors"/> (mode is ignored, slope = mean Response/C)
    /// and for quadratic/linear fits (C<sub>0</sub> forced to 0 in the 2×2 solve).
    /// </summary>
    public bool ForceThroughOrigin { get; set; }

    /// <summary>
    /// When true, the Y-axis shows the ratio signal / <see cref="IstdResponse"/>.
    /// The curve and the "sample response" guide line then use that ratio on the Y-axis.
    /// Default false (the curve is in raw signal).
    /// </summary>
    public bool UseIstdRatio { get; set; }

    /// <summary>Divisor applied to responses when <see cref="UseIstdRatio"/> is true.</summary>
    public double IstdResponse { get; set; } = 1;

    /// <summary>
    /// Average response factors have no intercept by definition, so they count as through-origin
    /// even when ForceThroughOrigin is off.
    /// </summary>
    private bool ThroughOrigin => ForceThroughOrigin || Fit == CalibrationFit.AverageResponseFactors;

    /// <summary>
    /// Coefficients of the official curve (set from the regulatory pass), c0..cn.
    /// Null when no value has been injected (curve is drawn via internal fit from <see cref="Points"/>).
    /// </summary>
    public IReadOnlyList<double>? Coefficients => _coeffs;
    private double[]? _coeffs;

    /// <summary>
    /// Whether the current values come from the official (regulatory) fit.
    /// True when set via <see cref="SetOfficialCurve"/>; false when computed locally from <see cref="Points"/>.
    /// </summary>
    public bool IsOfficialCurve { get; private set; }
    public bool LastFitThroughOrigin { get; private set; }

    /// <summary>
    /// Custom curve evaluator. When non-null, <see cref="CurveY"/> delegates here.
    /// </summary>
    public Func<double, double>? CurveEvaluator { get; private set; }

    /// <summary>True when a curve evaluator or at least one coefficient is available.</summary>
    public bool HasFit => CurveEvaluator is not null || _coeffs is { Length: > 0 };

    /// <summary>
    /// Injects the official values of the regulatory pass (same data the grid uses).
    /// <c>evaluate</c>, when provided, takes priority over the polynomial. Do not call
    /// <see cref="RecomputeFit"/> afterwards.
    /// </summary>
    public void SetOfficialCurve(IReadOnlyList<double>? coefficients, Func<double, double>? evaluate, bool throughOrigin)
    {
        // Passing neither coefficients nor an evaluator clears the official curve. The next draw
        // then builds a local fit from Points.
        if ((coefficients is null || coefficients.Count == 0) && evaluate is null)
        {
            _coeffs        = null;
            CurveEvaluator = null;
            LastFitThroughOrigin = false;
            IsOfficialCurve = false;
            Invalidate();
            return;
        }
        // The list is copied, so later changes by the caller do not alter the drawn curve.
        _coeffs          = coefficients is { Count: > 0 } ? coefficients.ToArray() : null;
        CurveEvaluator   = evaluate;
        LastFitThroughOrigin = throughOrigin;
        IsOfficialCurve  = true;
        Invalidate();
    }

    /// <summary>
    /// Computes the internal preview — only used when there is no official curve
    /// (<see cref="SetOfficialCurve"/> injected). Calling it flips the chart to local-fit
    /// mode and clears <see cref="IsOfficialCurve"/>.
    /// </summary>
    public void RecomputeFit()
    {
        // Clearing the evaluator matters: CurveY prefers it, and it would otherwise hide the new
        // local coefficients.
        IsOfficialCurve = false;
        CurveEvaluator = null;

        // Points with AllowToggle false never take part in the fit, even when not excluded.
        var pts = Points.Where(p => !p.Excluded && p.AllowToggle).ToList();
        if (pts.Count == 0) { _coeffs = null; LastFitThroughOrigin = false; return; }

        // AverageResponseFactors averages Response/C directly: one point is enough, so the
        // distinct-xs check MUST run before the generic 2/3-points check — otherwise the
        // chart stays blank with only one level.
        int distinctX = CountDistinctConcentrations(pts);
        // Fewer than two distinct concentrations cannot define a slope and intercept, so any fit
        // type drops to mean response factor here.
        if (Fit == CalibrationFit.AverageResponseFactors || distinctX <= 1)
        {
            FitAverageResponseFactors(pts);
            // The curve is reported as through-origin only when a slope was actually produced.
            // When every point sits at C = 0, _coeffs stays null.
            LastFitThroughOrigin = _coeffs is not null;
            Invalidate();
            return;
        }

        bool cZero = ThroughOrigin;
        if (cZero && Fit == CalibrationFit.Quadratic && distinctX < 2)
        {
            FitLinearThroughOrigin(pts);     // quadratic impossible through origin with one xs
            LastFitThroughOrigin = _coeffs is not null;
            Invalidate();
            return;
        }

        // The number of points needed equals the number of unknown coefficients. A quadratic needs
        // 3, or 2 when c0 is forced to 0; a line needs 2, or 1 through the origin.
        int degree = Fit == CalibrationFit.Quadratic ? (cZero ? 2 : 3)
                                                     : (cZero ? 1 : 2);
        if (pts.Count < degree) { _coeffs = null; LastFitThroughOrigin = false; return; }

        if (cZero)
        {
            if (Fit == CalibrationFit.Quadratic)
            {
                FitQuadraticThroughOrigin(pts);
                // A near-singular 2×2 system, such as points that all share one concentration,
                // leaves _coeffs null. The fit then degrades to a straight line through the
                // origin.
                if (_coeffs is null) FitLinearThroughOrigin(pts);
            }
            else
            {
                FitLinearThroughOrigin(pts);
            }
            LastFitThroughOrigin = _coeffs is not null;
            Invalidate();
            return;
        }

        // A quadratic without an intercept needs three points. With fewer points the fit falls
        // back to a straight line y = c0 + c1·x, so there are never more unknowns than points.
        int deg = Fit == CalibrationFit.Quadratic && pts.Count >= 3 ? 2 : 1;
        int n2 = deg + 1;
        double[,] a = new double[n2, n2 + 1];

        foreach (var p in pts)
        {
            double x = p.Concentration, y = YOf(p);
            // Powers up to x⁴ are needed because the normal-matrix entry [i, j] sums x^(i+j). With
            // n2 = 3 the largest index is 2 + 2 = 4.
            double[] pow = [1, x, x * x, x * x * x, x * x * x * x];
            for (int i = 0; i < n2; i++)
            {
                // Builds the least-squares normal equations. The left side holds Σx^(i+j) and the
                // augmented last column holds Σx^i·y.
                for (int j = 0; j < n2; j++) a[i, j] += pow[i + j];
                a[i, n2] += pow[i] * y;
            }
        }

        // Gauss–Jordan elimination with partial pivoting. Each column is cleared in every other
        // row, not just the rows below, so the matrix ends up diagonal and no back-substitution is
        // needed.
        for (int col = 0; col < n2; col++)
        {
            int piv = col;
            for (int r = col + 1; r < n2; r++)
                if (Math.Abs(a[r, col]) > Math.Abs(a[piv, col])) piv = r;
            // A near-zero pivot means the system is singular, for example when every concentration
            // is equal. The fit then falls back to a slope through the origin rather than dividing
            // by ~0.
            if (Math.Abs(a[piv, col]) < 1e-12) { FitLinearThroughOrigin(pts); LastFitThroughOrigin = _coeffs is not null; Invalidate(); return; }
            if (piv != col)
                for (int k = 0; k <= n2; k++) (a[col, k], a[piv, k]) = (a[piv, k], a[col, k]);
            for (int r = 0; r < n2; r++)
            {
                if (r == col) continue;
                double f = a[r, col] / a[col, col];
                for (int k = 0; k <= n2; k++) a[r, k] -= f * a[col, k];
            }
        }
        _coeffs = new double[n2];
        // After elimination each row reads a[i,i]·c_i = a[i,n2]. For points (1,3), (2,5), (3,7)
        // the line fit gives c0 = 1 and c1 = 2.
        for (int i = 0; i < n2; i++) _coeffs[i] = a[i, n2] / a[i, i];
        LastFitThroughOrigin = false;
        Invalidate();
    }

    private static int CountDistinctConcentrations(List<CalibrationPoint> pts)
    {
        if (pts.Count == 0) return 0;
        var sorted = pts.Select(p => p.Concentration).OrderBy(x => x).ToList();
        int distinct = 1;
        double last = sorted[0];
        for (int i = 1; i < sorted.Count; i++)
        {
            double v = sorted[i];
            // The tolerance is relative, 1e-9 of the larger magnitude, with an absolute floor of
            // 1e-12. So 100 and 100.00000001 count as one level, while 0 and 1e-11 count as two.
            // Comparing against the last accepted value keeps a slow drift of tiny steps from
            // splitting one level.
            double tol = Math.Max(Math.Abs(last), Math.Abs(v)) * 1e-9;
            if (Math.Abs(v - last) > Math.Max(tol, 1e-12)) { distinct++; last = v; }
        }
        return distinct;
    }

    // Average of individual response factors: mean(Response / C), no intercept.
    private void FitAverageResponseFactors(List<CalibrationPoint> pts)
    {
        double sum = 0; int count = 0;
        foreach (var p in pts)
        {
            double x = p.Concentration;
            // Dividing by C = 0 is undefined, so blanks are skipped. If only blanks remain, count
            // is 0 and no curve is produced.
            if (Math.Abs(x) < 1e-18) continue;      // C = 0 has no defined response factor
            sum += YOf(p) / x;
            count++;
        }
        if (count == 0) { _coeffs = null; return; }
        // The coefficients are stored as [c0, c1] with c0 = 0, so CurveY evaluates slope·x. Points
        // (1, 2) and (2, 6) give factors 2 and 3, so the slope is 2.5.
        _coeffs = [0, sum / count];
    }

    // Least-squares slope through the origin: slope = Σ(C·Y) / Σ(C²).
    private void FitLinearThroughOrigin(List<CalibrationPoint> pts)
    {
        double sxx = 0, sxy = 0;
        foreach (var p in pts)
        {
            double x = p.Concentration, y = YOf(p);
            sxx += x * x;
            sxy += x * y;
        }
        // Σx² near zero means every concentration is ~0 and no slope can be defined.
        if (sxx < 1e-18) { _coeffs = null; return; }
        // Points (1, 2) and (2, 6) give Σxy = 14 and Σx² = 5, so the slope is 2.8. This differs
        // from the average-factor slope of 2.5 for the same data.
        _coeffs = [0, sxy / sxx];
    }

    // y = b1·x + b2·x² through the origin: 2×2 normal equations.
    //   [S₂ S₃] [b1]   [Σ x·y ]
    //   [S₃ S₄] [b2] = [Σ x²·y]
    //   Sₖ = Σ x^k.
    private void FitQuadraticThroughOrigin(List<CalibrationPoint> pts)
    {
        double s2 = 0, s3 = 0, s4 = 0, sxy = 0, sx2y = 0;
        foreach (var p in pts)
        {
            double x = p.Concentration, y = YOf(p);
            double x2 = x * x;
            s2  += x2;
            s3  += x2 * x;
            s4  += x2 * x2;
            sxy += x  * y;
            sx2y += x2 * y;
        }
        // Solved by Cramer's rule. det is zero when the x·x² columns are proportional, for example
        // when every point has the same nonzero concentration.
        double det = s2 * s4 - s3 * s3;
        if (Math.Abs(det) < 1e-18) { _coeffs = null; return; }
        double b1 = (sxy  * s4 - sx2y * s3) / det;
        double b2 = (s2   * sx2y - s3 * sxy) / det;
        // The leading 0 keeps the layout c0..c2, so CurveY treats this like any other polynomial.
        _coeffs = [0, b1, b2];
    }

    public double CurveY(double x)
    {
        // An injected evaluator always wins over coefficients, including stale local ones.
        if (CurveEvaluator is { } eval) return eval(x);
        // NaN makes the drawing loops lift the pen, so no curve is drawn.
        if (_coeffs == null) return double.NaN;
        double r = 0, p = 1;
        // Coefficients are in ascending order and p carries x^k. For [1, 2, 3] at x = 2 the result
        // is 1 + 4 + 12 = 17.
        foreach (double cl in _coeffs) { r += cl * p; p *= x; }
        return r;
    }

    // Includes points and the sample guide so the plot is always centered and never clips.
    protected override (double xMin, double xMax, double yMin, double yMax) ComputeFullRange()
    {
        bool pts = Points.Count > 0;
        bool guide = HasSampleGuideResponse;
        if (!pts && !guide) return base.ComputeFullRange();

        double x0, x1, y0, y1;
        double dataXMax = double.NegativeInfinity, dataYMax = double.NegativeInfinity;
        if (pts)
        {
            x0 = Points.Min(p => p.Concentration);
            x1 = Points.Max(p => p.Concentration);
            y0 = Points.Min(YOf);
            y1 = Points.Max(YOf);
            dataXMax = x1;
            dataYMax = y1;
        }
        else
        {
            // Only the sample guide is available: anchor the range at the origin.
            double yg = GuideY(SampleGuideResponse!.Value);
            // With no points and no valid concentration, an X span of 0..1 keeps the range
            // non-degenerate.
            double xg = HasValidSampleGuideConcentration ? SampleGuideConcentration!.Value : 1.0;
            x0 = 0;
            x1 = Math.Max(xg, 1e-9);
            y0 = yg;
            y1 = yg;
        }

        // This adds nothing when there are no points, because the branch above already seeded the
        // range from the guide.
        IncludeSampleGuideInRange(ref x0, ref x1, ref y0, ref y1);

        // Baseline pad.
        double padX = Math.Max((x1 - x0) * 0.06, 1e-9);
        double padY = Math.Max((y1 - y0) * 0.08, 1e-9);
        // Fixed ranges replace the computed ones entirely. The lower bound is otherwise pulled to
        // include 0, so the origin is always visible.
        if (FixedXRange is { } xr) { x0 = xr.xMin; x1 = xr.xMax; }
        else { x0 = Math.Min(0, x0) - padX * 0.2; x1 += padX; }
        if (FixedYRange is { } yr) { y0 = yr.yMin; y1 = yr.yMax; }
        else { y0 = Math.Min(0, y0) - padY * 0.2; y1 += padY; }

        if (ShowPointLabels)
        {
            // Extra headroom for the labels drawn around the points.
            double xSpan = Math.Max(x1 - x0, 1e-9);
            double ySpan = Math.Max(y1 - y0, 1e-9);
            double xHead = IsCompactCell ? 0.08 : 0.12;
            double yHead = IsCompactCell ? 0.10 : 0.14;
            // Extra room on the left and bottom is added only when the axis is not fixed, while
            // the right and top get room in every case.
            if (FixedXRange is null)
                x0 -= xSpan * 0.06;
            x1 += xSpan * xHead;
            if (FixedYRange is null)
                y0 -= ySpan * 0.08;
            y1 += ySpan * yHead;
        }
        // A guide beyond the largest standard gets its own extra room, so its tooltip and end are
        // not pressed against the border.
        if (HasValidSampleGuideConcentration &&
            SampleGuideConcentration!.Value > dataXMax)
        {
            double xSpan = Math.Max(x1 - x0, 1e-9);
            if (FixedXRange is null)
                x1 += xSpan * (IsCompactCell ? 0.08 : 0.12);
        }
        if (HasSampleGuideResponse && GuideY(SampleGuideResponse!.Value) > dataYMax)
        {
            double ySpan = Math.Max(y1 - y0, 1e-9);
            if (FixedYRange is null)
                y1 += ySpan * (IsCompactCell ? 0.10 : 0.14);
        }

        return (x0, x1, y0, y1);
    }

    /// <summary>Folds sample guide X/Y into the current range before overlays are drawn.</summary>
    private void IncludeSampleGuideInRange(ref double xMin, ref double xMax, ref double yMin, ref double yMax)
    {
        if (!HasSampleGuideResponse || Points.Count == 0)
            return;

        double g = GuideY(SampleGuideResponse!.Value);
        yMin = Math.Min(yMin, g);
        yMax = Math.Max(yMax, g);

        if (!HasValidSampleGuideConcentration)
            return;

        double xg = SampleGuideConcentration!.Value;
        xMin = Math.Min(xMin, xg);
        xMax = Math.Max(xMax, xg);
    }

    protected override void DrawContent(SkiaSharp.SKCanvas canvas)
    {
        // The local fit is computed lazily on the first draw. It is not recomputed on every frame
        // once coefficients exist.
        if (!IsOfficialCurve && !HasFit) RecomputeFit();
        DrawZeroLines(canvas);

        // Curve
        if (ShowFitCurve && HasFit)
        {
            var path = new SkiaSharp.SKPathBuilder();
            bool pen = false;
            bool anyDrawn = false;
            // The curve is sampled every 2 px across the plot. A non-finite value lifts the pen,
            // so gaps show as breaks rather than as spikes to infinity.
            for (float px = PlotRect.Left; px <= PlotRect.Right; px += 2)
            {
                double x = PxToX(px);
                double yc = CurveY(x);
                if (!double.IsFinite(yc)) { pen = false; continue; }

                float y = YToPx(yc);
                if (!float.IsFinite(y)) { pen = false; continue; }

                if (!pen) { path.MoveTo(px, y); pen = true; anyDrawn = true; }
                else      path.LineTo(px, y);
            }
            if (anyDrawn)
            {
                using var stroke = new SkiaSharp.SKPaint
                {
                    IsAntialias = true,
                    Style = SkiaSharp.SKPaintStyle.Stroke,
                    StrokeWidth = 2,
                    Color = Theme.MainSignal,
                };
                // Detach yields the finished path and is disposed after the draw.
                using var scoped = path.Detach();
                canvas.DrawPath(scoped, stroke);
            }
        }

        // Points
        if (ShowPoints)
        {
            using var fill = new SkiaSharp.SKPaint { IsAntialias = true, Style = SkiaSharp.SKPaintStyle.Fill     };
            using var ring = new SkiaSharp.SKPaint { IsAntialias = true, Style = SkiaSharp.SKPaintStyle.Stroke, StrokeWidth = 1.4f };

            foreach (var p in Points)
            {
                float x = XToPx(p.Concentration), y = YToPx(YOf(p));
                // An 8 px margin lets markers that are partly outside the plot still be drawn.
                // Their radius is 6 px.
                if (x < PlotRect.Left - 8 || x > PlotRect.Right + 8) continue;

                var pointColor = p.Color ?? Theme.MainSignal;
                if (p.Excluded)
                {
                    ring.Color = pointColor;
                    canvas.DrawCircle(x, y, 6, ring);
                    canvas.DrawLine(x - 4.5f, y - 4.5f, x + 4.5f, y + 4.5f, ring);
                    canvas.DrawLine(x - 4.5f, y + 4.5f, x + 4.5f, y - 4.5f, ring);
                }
                else
                {
                    fill.Color = pointColor;
                    ring.Color = Theme.Background;
                    canvas.DrawCircle(x, y, 6, fill);
                    canvas.DrawCircle(x, y, 6, ring);
                }
            }

            // Label boxes are rebuilt on every draw. Hit testing and indicator placement therefore
            // always use the labels from the last frame, and hiding the points clears them.
            _labelHits.Clear();
            if (ShowPointLabels) DrawSmartLabels(canvas);
        }
        else
        {
            _labelHits.Clear();
        }

        // Sample guide lines on top of the curve/points (it must stay readable).
        DrawSampleGuide(canvas);
    }

    protected override void CollectContentIndicatorObstacles(System.Collections.Generic.List<SkiaSharp.SKRect> obstacles)
    {
        foreach (var (_, r) in _labelHits)
            obstacles.Add(r);

        foreach (var p in Points)
        {
            float px = XToPx(p.Concentration);
            float py = YToPx(YOf(p));
            if (px < PlotRect.Left - 8 || px > PlotRect.Right + 8)
                continue;
            // This 16 px box matches the 8 px hit radius used by HitPoint.
            obstacles.Add(SkiaSharp.SKRect.Create(px - 8, py - 8, 16, 16));
        }

        if (ShowFitCurve && HasFit)
        {
            float? lastPx = null, lastPy = null;
            // A coarser 12 px step keeps the number of obstacle boxes small. Each box spans two
            // samples plus 2 px, so consecutive boxes overlap and cover the curve.
            for (float px = PlotRect.Left; px <= PlotRect.Right; px += 12)
            {
                var yc = CurveY(PxToX(px));
                if (!double.IsFinite(yc))
                {
                    lastPx = lastPy = null;
                    continue;
                }
                float py = YToPx(yc);
                if (!float.IsFinite(py))
                {
                    lastPx = lastPy = null;
                    continue;
                }
                if (lastPx is float x0 && lastPy is float y0)
                {
                    float xA = Math.Min(x0, px) - 2;
                    float xB = Math.Max(x0, px) + 2;
                    float yA = Math.Min(y0, py) - 2;
                    float yB = Math.Max(y0, py) + 2;
                    obstacles.Add(new SkiaSharp.SKRect(xA, yA, xB, yB));
                }
                lastPx = px;
                lastPy = py;
            }
        }

        AddSampleGuideObstacles(obstacles);
        AddZeroLineObstacles(obstacles);
    }

    // --- Zero lines (X=0 / Y=0) ---
    private void DrawZeroLines(SkiaSharp.SKCanvas canvas)
    {
        if (!TryGetZeroLineSegments(
                out float hx0, out float hy, out float hx1,
                out bool hasVertical, out float vx, out float vy0, out float vy1))
            return;

        using var pen = new SkiaSharp.SKPaint
        {
            IsAntialias = true,
            Style = SkiaSharp.SKPaintStyle.Stroke,
            StrokeWidth = 1.1f,
            Color = ZeroLineColor,
        };

        if (hx1 > hx0)
            canvas.DrawLine(hx0, hy, hx1, hy, pen);
        if (hasVertical && vy1 > vy0)
            canvas.DrawLine(vx, vy0, vx, vy1, pen);
    }

    private void AddZeroLineObstacles(System.Collections.Generic.List<SkiaSharp.SKRect> obstacles)
    {
        if (!TryGetZeroLineSegments(
                out float hx0, out float hy, out float hx1,
                out bool hasVertical, out float vx, out float vy0, out float vy1))
            return;

        if (hx1 > hx0)
            obstacles.Add(new SkiaSharp.SKRect(hx0, hy - 2, hx1, hy + 2));
        if (hasVertical && vy1 > vy0)
            obstacles.Add(new SkiaSharp.SKRect(vx - 2, vy0, vx + 2, vy1));
    }

    private bool TryGetZeroLineSegments(
        out float hx0, out float hy, out float hx1,
        out bool hasVertical, out float vx, out float vy0, out float vy1)
    {
        hx0 = hy = hx1 = vx = vy0 = vy1 = 0;
        hasVertical = false;
        if (!ShowZeroLines) return false;

        float zx = XToPx(0);
        float zy = YToPx(0);
        bool xOnPlot = float.IsFinite(zx) && zx >= PlotRect.Left && zx <= PlotRect.Right;
        bool yOnPlot = float.IsFinite(zy) && zy >= PlotRect.Top && zy <= PlotRect.Bottom;
        // Both zeros must be on the plot, because each segment ends at the other axis's zero.
        if (!xOnPlot || !yOnPlot) return false;

        hy  = zy;
        hx0 = PlotRect.Left;
        // The horizontal zero line runs only from the left edge to x = 0. The vertical one runs
        // only from y = 0 down to the bottom edge. Together they mark the axes in the negative
        // region that the range padding adds.
        hx1 = zx;
        vx  = zx;
        vy0 = zy;
        vy1 = PlotRect.Bottom;
        // Segments shorter than half a pixel are ignored. This happens when zero lies exactly on
        // the plot edge.
        hasVertical = vy1 > vy0 + 0.5f;
        return hx1 > hx0 + 0.5f || hasVertical;
    }

    private void DrawSampleGuide(SkiaSharp.SKCanvas canvas)
    {
        if (!TryGetSampleGuideSegments(out float hx0, out float hy, out float hx1,
                out bool hasVertical, out float vx, out float vy0, out float vy1))
            return;

        using var pathEffect = SkiaSharp.SKPathEffect.CreateDash(
            new float[] { 5f, 4f }, 0f);
        using var stroke = new SkiaSharp.SKPaint
        {
            IsAntialias = true,
            Style = SkiaSharp.SKPaintStyle.Stroke,
            StrokeWidth = 1.25f,
            Color = SampleGuideColor ?? Theme.PositiveIndicator,
            PathEffect = pathEffect,
        };

        if (hx1 > hx0)
            canvas.DrawLine(hx0, hy, hx1, hy, stroke);
        if (hasVertical && vy1 > vy0)
            canvas.DrawLine(vx, vy0, vx, vy1, stroke);
    }

    private void AddSampleGuideObstacles(System.Collections.Generic.List<SkiaSharp.SKRect> obstacles)
    {
        if (!TryGetSampleGuideSegments(out float hx0, out float hy, out float hx1,
                out bool hasVertical, out float vx, out float vy0, out float vy1))
            return;

        if (hx1 > hx0)
            obstacles.Add(new SkiaSharp.SKRect(hx0, hy - 2, hx1, hy + 2));
        if (hasVertical && vy1 > vy0)
            obstacles.Add(new SkiaSharp.SKRect(vx - 2, vy0, vx + 2, vy1));
    }

    /// <summary>
    /// Horizontal segment at sample response (raw or ISTD ratio).
    /// Vertical guide at concentration when <see cref="HasValidSampleGuideConcentration"/> is true.
    /// </summary>
    private bool TryGetSampleGuideSegments(out float hx0, out float hy, out float hx1,
        out bool hasVertical, out float vx, out float vy0, out float vy1)
    {
        hx0 = hy = hx1 = vx = vy0 = vy1 = 0;
        hasVertical = false;
        if (!HasSampleGuideResponse) return false;

        double guide = GuideY(SampleGuideResponse!.Value);
        if (!double.IsFinite(guide)) return false;

        hy = YToPx(guide);
        if (!float.IsFinite(hy)) return false;
        hasVertical = HasValidSampleGuideConcentration;
        // With a concentration set, the horizontal guide stops where it meets the vertical guide.
        // Otherwise it stops at 94% of the plot width.
        float hxEnd = hasVertical
            ? XToPx(SampleGuideConcentration!.Value)
            : PlotRect.Right - PlotRect.Width * 0.06f;
        bool yOnPlot = hy >= PlotRect.Top && hy <= PlotRect.Bottom;
        hx0 = yOnPlot ? PlotRect.Left : 0;
        // The end is clamped into the plot, so a concentration off either side never draws the
        // guide outside it.
        hx1 = yOnPlot ? Math.Min(PlotRect.Right, Math.Max(PlotRect.Left, hxEnd)) : 0;

        if (hasVertical)
        {
            vx = XToPx(SampleGuideConcentration!.Value);
            float py = YToPx(guide);
            // The vertical guide starts at the response level, clamped to the plot, and runs down
            // to the bottom edge.
            vy0 = Math.Max(PlotRect.Top, Math.Min(PlotRect.Bottom, py));
            vy1 = PlotRect.Bottom;
            hasVertical = float.IsFinite(vx) && vx >= PlotRect.Left && vx <= PlotRect.Right
                          && vy1 > vy0;
        }

        // A response outside the plot vertically hides the horizontal guide but can still leave
        // the vertical one visible.
        return (yOnPlot && hx1 > hx0) || hasVertical;
    }

    // Label boxes of the last draw, used for hit testing and indicator placement.
    private readonly List<(CalibrationPoint Point, SkiaSharp.SKRect Rect)> _labelHits = [];

    // --- Smart non-overlapping labels ---
    // Algorithm:
    //  1) For each point, generate candidate bounding boxes around it (right, left, up, down, top-right...).
    //  2) Accept the first candidate that doesn't collide with boxes already chosen, plot borders or the curve.
    //  3) If a leader line is needed from the original point to the candidate box, draw it grey.
    // Points whose labels cannot be placed are omitted.
    private void DrawSmartLabels(SkiaSharp.SKCanvas canvas)
    {
        // Responsive: smaller overlay text when cells are narrow (side-by-side comparison).
        float fs = ResolvePeakLabelFontSize();
        using var font = new SkiaSharp.SKFont(SkiaSharp.SKTypeface.Default, fs);
        using var textPaint = new SkiaSharp.SKPaint { IsAntialias = true, Color = Theme.Foreground };
        using var leaderPaint = new SkiaSharp.SKPaint
        {
            IsAntialias = true, Style = SkiaSharp.SKPaintStyle.Stroke,
            StrokeWidth = 1f, Color = Theme.MutedForeground,
        };

        var occupied = new List<SkiaSharp.SKRect>();
        var pts = Points.Where(p => !string.IsNullOrEmpty(p.Label))
                        .Select(p => (p, x: XToPx(p.Concentration), y: YToPx(YOf(p))))
                        .Where(m => m.x >= PlotRect.Left && m.x <= PlotRect.Right
                                 && m.y >= PlotRect.Top  && m.y <= PlotRect.Bottom)
                        .OrderBy(m => m.x) // draw left-to-right
                        .ToList();
        var pointRects = pts.Select(m => SkiaSharp.SKRect.Create(m.x - 5, m.y - 5, 10, 10)).ToList();

        // Relative offsets around each point (center of that point's bboxes).
        (float dx, float dy)[] offsets =
        {
            (8, -8),   // top-right
            (8, 12),   // bottom-right
            (-8, -8),  // top-left
            (-8, 12),  // bottom-left
            (14, -20), (-14, -20),
            (14, 24),  (-14, 24),
            (26, -34), (-26, -34),
            (0, -34),  (0, 30),
        };

        foreach (var (p, x, y) in pts)
        {
            // Multi-line label (e.g. "Level 1\nA-C").
            var lines = p.Label!.Split('\n');
            float width = 0;
            foreach (var ln in lines) width = Math.Max(width, font.MeasureText(ln));
            float height = lines.Length * font.Spacing;

            SkiaSharp.SKRect? chosen = null;
            bool needsLeader = false;
            foreach (var (dx, dy) in offsets)
            {
                // A negative dx puts the box to the left of the point. The box's right edge then
                // sits dx pixels from it.
                float bx  = dx >= 0 ? x + dx : x + dx - width;
                float by  = y + dy - height / 2;
                // The 2 px inflation keeps the text off neighbouring boxes and the curve.
                var rect = SkiaSharp.SKRect.Create(bx - 2, by - 2, width + 4, height + 4);

                if (rect.Left  < PlotRect.Left  || rect.Right  > PlotRect.Right)  continue;
                if (rect.Top   < PlotRect.Top   || rect.Bottom > PlotRect.Bottom) continue;
                // Points are sorted by X before placement, so earlier, leftward labels take
                // priority over later ones.
                if (occupied.Any(r => r.IntersectsWith(rect))) continue;
                if (pointRects.Any(r => r.IntersectsWith(rect))) continue;
                if (CurveCrossesRect(rect)) continue;

                chosen = rect;
                // Labels farther than 24 px from the point, measured as |dx| + |dy|, get a leader.
                // The first four offsets sum to 16 or 20 and never get one; (14, −20) sums to 34
                // and does.
                needsLeader = Math.Abs(dx) + Math.Abs(dy) > 24;
                break;
            }

            if (chosen is null) continue; // omit the label: better than overlapping

            var rr = chosen.Value;
            occupied.Add(rr);
            _labelHits.Add((p, rr));

            if (needsLeader)
            {
                // Leader from the point to the nearest point on the label's side.
                float endX = Math.Clamp(x, rr.Left, rr.Right);
                // The leader ends on the label edge facing the point. It attaches at the point's
                // own X, clamped to the box.
                float endY = y < rr.MidY ? rr.Top : rr.Bottom;
                var leaderPath = new SkiaSharp.SKPathBuilder();
                leaderPath.MoveTo(x, y);
                // The control point is offset 6 px to bend the leader slightly, so it does not run
                // along the curve or the guides.
                float cx = (x + endX) / 2 + (endY > y ? 6 : -6);
                float cy = (y + endY) / 2;
                leaderPath.QuadTo(cx, cy, endX, endY);
                using var scoped = leaderPath.Detach();
                canvas.DrawPath(scoped, leaderPaint);
            }

            // Text is drawn at its baseline. One line spacing minus the descent gives the first
            // baseline inside the 2 px padding.
            float ty = rr.Top + 2 + font.Spacing - font.Metrics.Descent;
            foreach (var ln in lines)
            {
                canvas.DrawText(ln, rr.Left + 2, ty, font: font, paint: textPaint);
                ty += font.Spacing;
            }
        }
    }

    // Does the inter-point curve pass through this box? (simple sampling).
    private bool CurveCrossesRect(SkiaSharp.SKRect r)
    {
        if (!HasFit) return false;
        for (float px = r.Left; px <= r.Right; px += 3)
        {
            var yc = CurveY(PxToX(px));
            if (!double.IsFinite(yc)) continue;
            float py = YToPx(yc);
            if (!float.IsFinite(py)) continue;
            if (py >= r.Top && py <= r.Bottom) return true;
        }
        return false;
    }

    protected override void OnPlotLeftDown(SkiaSharp.SKPoint p, bool ctrl)
    {
        var hit = HitPoint(p);
        if (hit is null) return;

        if (!hit.AllowToggle) return;

        // Points are toggled in place. The host is notified only after the refit and invalidation,
        // so handlers see the updated state.
        hit.Excluded = !hit.Excluded;

        // An official curve is never refit locally. A click only changes the marker until the host
        // injects new values.
        if (!IsOfficialCurve)
            RecomputeFit();

        Invalidate();
        CalibrationPointToggled?.Invoke(hit.Concentration, hit.Response, hit.Excluded);
    }

    protected override ChartCursor PlotCursorHint(SkiaSharp.SKPoint p)
    {
        var hit = HitPoint(p);
        return hit is { AllowToggle: true } ? ChartCursor.Hand : ChartCursor.Default;
    }

    protected override string? HitTest(SkiaSharp.SKPoint hp)
    {
        var hit = HitPoint(hp);
        if (hit is not null)
        {
            var name = string.IsNullOrEmpty(hit.Label) ? Localization.Translate("Level") : hit.Label;
            var tag  = hit.Excluded ? $"\n({Localization.Translate("Excluded")})" : string.Empty;
            return $"{name}\n{Localization.Translate("Conc")}: {Localization.Number(hit.Concentration, 4)}\n{(UseIstdRatio ? Localization.Translate("Ratio") : Localization.Translate("Response"))}: " + Localization.AxisNumber(YOf(hit), 2) + tag;
        }
        return HitSampleGuide(hp);
    }

    // Finds the calibration point under the cursor, either by its marker or by its label.
    private CalibrationPoint? HitPoint(SkiaSharp.SKPoint p)
    {
        foreach (var pt in Points)
        {
            float x = XToPx(pt.Concentration), y = YToPx(YOf(pt));
            // Markers are checked before labels, so a label that overlaps another point's marker
            // does not take the click.
            if (Math.Abs(p.X - x) <= 8 && Math.Abs(p.Y - y) <= 8) return pt;
        }
        // Click on a point's label also counts.
        foreach (var (pt, r) in _labelHits)
            if (r.Contains(p)) return pt;
        return null;
    }

    private string? HitSampleGuide(SkiaSharp.SKPoint hp)
    {
        if (!TryGetSampleGuideSegments(out float hx0, out float hy, out float hx1,
                out bool hasVertical, out float vx, out float vy0, out float vy1))
            return null;

        // Guides accept hits within 5 px, which is looser than their 1.25 px stroke.
        bool hitH = hx1 > hx0 && DistToSegment(hp, hx0, hy, hx1, hy) <= 5f;
        bool hitV = hasVertical && DistToSegment(hp, vx, vy0, vx, vy1) <= 5f;
        if (!hitH && !hitV) return null;

        string label   = UseIstdRatio ? Localization.Translate("Ratio") : Localization.Translate("Response");
        double respVal = GuideY(SampleGuideResponse!.Value);
        string y = Localization.AxisNumber(respVal, 2);
        if (!HasValidSampleGuideConcentration)
            return $"{Localization.Translate("Sample")}\n{label}: {y}";
        string xLabel = UseIstdRatio ? Localization.Translate("Ratio") : Localization.Translate("Conc");
        return $"{Localization.Translate("Sample")}\n{xLabel}: {Localization.Number(SampleGuideConcentration!.Value, 4)}\n{label}: {y}";
    }

    private static float DistToSegment(SkiaSharp.SKPoint p,
        float x0, float y0, float x1, float y1)
    {
        float dx = x1 - x0, dy = y1 - y0;
        float len2 = dx * dx + dy * dy;
        // A segment of near-zero length is treated as a point, which avoids dividing by zero.
        if (len2 < 1e-6f)
            return MathF.Sqrt((p.X - x0) * (p.X - x0) + (p.Y - y0) * (p.Y - y0));
        // t is the projection of p onto the segment. Clamping it to 0..1 measures to the nearer
        // end when p lies beyond the segment.
        float t = ((p.X - x0) * dx + (p.Y - y0) * dy) / len2;
        t = Math.Clamp(t, 0f, 1f);
        float cx = x0 + t * dx, cy = y0 + t * dy;
        float ex = p.X - cx, ey = p.Y - cy;
        return MathF.Sqrt(ex * ex + ey * ey);
    }
}
