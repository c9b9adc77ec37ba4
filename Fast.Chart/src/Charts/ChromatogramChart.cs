/*
 * Draws a chromatogram and lets the user edit its peak integrations with the mouse.
 * ComputeFullRange fits the axes to the traces and to the baselines and apexes in Peaks, and can
 * zoom in on one accepted peak. DrawContent paints peak fills, then traces in layers, then
 * baselines, RT guides, collision-avoiding peak labels and a hover highlight; DrawEditOverlay
 * paints the edit feedback on top. Pointer handlers drive a small state machine (_edit, _editPeak,
 * _ctrlSplitPreviewX): drawing a new baseline, dragging an endpoint, ctrl-click splitting and
 * double-click reset, raising events as each edit commits. Before the first edit, the Peaks list
 * is copied into _autoSnapshot so that it can be restored; label rectangles are cached in
 * _peakLabelHits for hit testing.
 */
using Fast.Chart.Core;
using SkiaSharp;

namespace Fast.Chart.Charts
{
    public abstract class ChromatogramChart : ChartBase
    {
        /// <summary>
        /// Multiplier used by TryAcceptedPeakYRange: the zoomed top is lowest + 2 × (apex −
        /// lowest). For example, a lowest Y of 100 and an apex of 600 give a Y window of 100..1100.
        /// </summary>
        public const double AcceptedPeakYMultiple = 2.0;

        /// <summary>
        /// Shared by range computation, drawing, hit testing and editing. Entries flagged
        /// IsOriginalAutoOverlay are drawn only as dashed reference baselines, and are skipped by
        /// editing, labeling, tooltips and the Y range.
        /// </summary>
        public List<PeakIntegration> Peaks { get; } = [];
        public bool ShowIntegration { get; set; } = true;
        public bool ShowIntegrationEndpointMarkers { get; set; } = true;

        public bool ShowOriginalAutoOverlay { get; set; } = true;
        public bool ShowPeakFills { get; set; } = true;

        public bool AvoidPeakLabelOverlap { get; set; } = true;

        public PeakLabelContent PeakLabelFields { get; set; } = PeakLabelContent.Area | PeakLabelContent.Rt;

        /// <summary>
        /// One fixed colour for both the guide lines and the axis arrows drawn at
        /// SelectedAnalyteMarkerRts.
        /// </summary>
        private static readonly SKColor SelectedAnalyteMarkerBlue = new(0x1E, 0x90, 0xFF);

        /// <summary>
        /// Retention times in X data units. Non-finite entries are skipped when the guides and
        /// arrows are drawn.
        /// </summary>
        public List<double> SelectedAnalyteMarkerRts { get; } = [];

        public bool AllowManualIntegration { get; set; } = true;

        /// <summary>
        /// Backing field for HighlightedTag. ResolveHoverHighlightPeak matches it against
        /// PeakIntegration.Tag with the object == operator, which is reference equality.
        /// </summary>
        object _highlightedTag;

        protected ChromatogramChart() => YAxis.LabelStyle = AxisLabelStyle.ScientificMantissa;

        protected override bool AnchorZoomYAtViewMin => true;

        public bool ZoomAcceptedPeak { get; set; }

        public bool ShowPeakLabels { get; set; }

        public bool LabelSelectedPeakOnly { get; set; }

        public int PeakLabelRotation { get; set; }

        public bool ShowExpectedRtLine { get; set; }

        public bool ShowRtRecognitionWindow { get; set; }

        public double? CorrectedExpectedRt { get; set; }

        public double? RtRecognitionWindow { get; set; }

        public bool ShowSelectedAnalyteArrow { get; set; }

        public bool ShowSelectedAnalyteRtLine { get; set; }

        public bool HighlightPeakOnHover { get; set; }

        public object HighlightedTag
        {
            get => _highlightedTag;
            set
            {
                // Both operands are typed object, so this is a reference comparison. An equal but
                // distinct tag instance still counts as a change and triggers a repaint.
                if (_highlightedTag == value)
                {
                    return;
                }

                _highlightedTag = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Raised on mouse-up. After a new baseline it carries the instance just added to Peaks;
        /// after an endpoint drag it carries a ClonePeak copy, so the listener does not hold the
        /// live entry.
        /// </summary>
        public event Action<PeakIntegration> ManualIntegrationCommitted;
        /// <summary>
        /// Carries the X data value at which SplitPeakAt divided a peak. It is raised only when a
        /// containing peak was found.
        /// </summary>
        public event Action<double> PeakSplitCommitted;
        /// <summary>
        /// Raised on every plot double-click, even when no snapshot existed and Peaks were left
        /// untouched.
        /// </summary>
        public event Action IntegrationResetCommitted;
        /// <summary>
        /// Carries the X data value of a click inside the top selection band over a selectable
        /// peak. The chart itself does not change any peak's fill in response.
        /// </summary>
        public event Action<double> PeakSelectCommitted;

        /// <summary>
        /// When set, RefreshPeakLabel overwrites PeakIntegration.Label on every endpoint drag step,
        /// on each new manual baseline and at commit. Any label set by other means is replaced.
        /// </summary>
        public Func<PeakIntegration, string> PeakLabelResolver { get; set; }

        /// <summary>
        /// Phases of a left-button gesture: OnPlotLeftDown sets the phase, OnPlotLeftMove updates
        /// it and OnPlotLeftUp always returns it to None.
        /// </summary>
        enum EditMode { None, NewBaseline, MoveBegin, MoveEnd }
        EditMode _edit = EditMode.None;
        /// <summary>
        /// Rubber-band baseline endpoints in data units. They are meaningful only while _edit is
        /// NewBaseline, and the end may lie left of the begin until OnPlotLeftUp orders them.
        /// </summary>
        double _newBegX, _newBegY, _newEndX, _newEndY;
        /// <summary>
        /// Index into Peaks of the peak whose endpoint is being dragged, or -1. Every use goes
        /// through ValidPeak, because Peaks is public and can change during a drag.
        /// </summary>
        int _editPeak = -1;
        /// <summary>
        /// X of the dashed split preview while ctrl is held. While non-null it also suppresses the
        /// peak-select hover line and the down-arrow hover.
        /// </summary>
        double? _ctrlSplitPreviewX;
        /// <summary>
        /// Deep copy of Peaks taken lazily by EnsureSnapshot before the first edit, and restored by
        /// a double-click. Null means no edit has happened since the last
        /// ResetIntegrationEditSession.
        /// </summary>
        PeakIntegration[] _autoSnapshot;
        /// <summary>
        /// Label rectangles from the most recent layout, with the last placed label at the end.
        /// DrawContent rebuilds the cache each frame, and EnsurePeakLabelHits fills it lazily when
        /// it is empty.
        /// </summary>
        readonly List<(PeakIntegration Peak, SKRect Rect)> _peakLabelHits = [];
        /// <summary>
        /// Pixel radius around a baseline endpoint within which a press grabs that endpoint for
        /// dragging.
        /// </summary>
        const float MarkerHitTolerancePx = 6f;
        /// <summary>
        /// Only presses within the top 10 % of the plot height select a peak; presses lower down
        /// start a new baseline instead.
        /// </summary>
        const float PeakSelectTopFraction = 0.10f;

        /// <summary>
        /// Call this after replacing Peaks from outside. It drops the snapshot, so a later
        /// double-click cannot restore stale peaks, and it drops any edit index that could now
        /// point at the wrong entry.
        /// </summary>
        public void ResetIntegrationEditSession()
        {
            _autoSnapshot = null;
            _edit = EditMode.None;
            _editPeak = -1;
            _ctrlSplitPreviewX = null;
        }

        public void RefreshPeakLabel(PeakIntegration peak)
        {
            if (PeakLabelResolver is null)
            {
                return;
            }

            peak.Label = PeakLabelResolver(peak);
        }

        /// <summary>
        /// X comes from the first and last sample of each series, unless FixedXRange replaces it. Y
        /// comes from the samples inside that X range plus the baselines and apexes of visible
        /// peaks. That extent is then replaced by FixedYRange, by the accepted-peak zoom, or is
        /// padded, with extra headroom for labels.
        /// </summary>
        protected override (double xMin, double xMax, double yMin, double yMax) ComputeFullRange()
        {
            double minX = double.MaxValue, maxX = double.MinValue;
            foreach (var s in Series)
            {
                int n = s.Count;
                if (n == 0)
                {
                    continue;
                }

                // Uses only the first and last samples, so X is taken to be ascending in each
                // series, which the binary-search helpers used elsewhere also rely on.
                minX = Math.Min(minX, s.X[0]);
                maxX = Math.Max(maxX, s.X[n - 1]);
            }

            // No series had any samples, so the X range falls back to 0..1.
            if (minX > maxX)
            {
                maxX = 1; minX = 0;
            }

            double xMin = minX, xMax = maxX;
            if (FixedXRange is (double fxMin, double fxMax))
            {
                xMin = fxMin;
                xMax = fxMax;
            }

            // Y is scanned only over samples inside the final X range, so a fixed X range also
            // narrows the vertical fit to what is visible.
            double yMin = double.MaxValue, yMax = double.MinValue;
            foreach (var s in Series)
            {
                for (int i = 0, n = s.Count; i < n; i++)
                {
                    double x = s.X[i];
                    if (x < xMin || x > xMax)
                    {
                        continue;
                    }

                    if (s.Y[i] < yMin)
                    {
                        yMin = s.Y[i];
                    }

                    if (s.Y[i] > yMax)
                    {
                        yMax = s.Y[i];
                    }
                }
            }

            // Peaks overlapping the X range extend Y downward to their baselines, which can sit
            // below the trace, and upward to their apexes.
            foreach (var pk in Peaks)
            {
                if (pk.IsOriginalAutoOverlay || pk.EndX < xMin || pk.BegX > xMax)
                {
                    continue;
                }

                yMin = Math.Min(yMin, Math.Min(pk.BegBaseline, pk.EndBaseline));
                var ps = PeakSeries(pk);
                if (ps is null)
                {
                    continue;
                }

                double top = FindApex(ps, pk).Apex;
                yMax = Math.Max(yMax, top);
            }

            // No samples fell inside the X range and no peaks applied, so Y falls back to 0..1.
            if (yMin > yMax)
            {
                yMax = 1;
                yMin = 0;
            }

            if (FixedYRange is (double fyMin, double fyMax))
            {
                yMin = fyMin;
                yMax = fyMax;
            }
            else
            {
                // The zoom applies only when all four checks pass. The last one requires some
                // other visible signal to rise above the zoomed top; otherwise the ordinary padded
                // range already shows everything, and it is used instead.
                if (ZoomAcceptedPeak
                    && TryGetAcceptedPeakYWindow(xMin, xMax, out var acceptedPeak, out double acceptedLowestY, out double acceptedTopY)
                    && TryAcceptedPeakYRange(acceptedLowestY, acceptedTopY, out double acceptedYMin, out double acceptedYMax)
                    && HasOtherSignalYAbove(acceptedPeak, xMin, xMax, acceptedYMax))
                {
                    // The accepted-peak window takes 95 % of the view, with 5 % padding below;
                    // other traces may exceed this range.
                    double acceptedHeight = (acceptedYMax - acceptedYMin) / 0.95;
                    // Worked example: lowest Y 0 and apex 1000 give an accepted window of 0..2000.
                    // The height is 2000 / 0.95 ≈ 2105.3, so yMin ≈ −105.3 and yMax = 2000.
                    yMin = acceptedYMin - 0.05 * acceptedHeight;
                    yMax = acceptedYMax;
                }
                else
                {
                    double baseMin = yMin;
                    double baseMax = yMax;
                    // Compact cells get 8 % headroom above the data instead of 5 %.
                    double frac = IsCompactCell ? 0.08 : 0.05;
                    double padY = (baseMax - baseMin) * frac;
                    // A flat signal gives zero span. The fallback pad is 5 % of |max| but at least
                    // 0.5; for example, all Y = 3 gives a pad of max(0.15, 0.5) = 0.5.
                    if (padY <= 0)
                    {
                        padY = Math.Max(Math.Abs(baseMax) * 0.05, 0.5);
                    }

                    yMax = baseMax + padY;
                    // With labels on, the top is raised so that each visible peak's apex plus a
                    // label allowance fits. Peaks that are off-view, overlay references or lacking
                    // a valid series do not count.
                    if (ShowPeakLabels)
                    {
                        double plotH = EstimatePlotHeight();
                        float labelFontSize = ResolvePeakLabelFontSize();
                        double yRange = yMax - baseMin;
                        // PeakMetrics.LabelMarginY turns a label-size allowance into Y data units
                        // from the current range, the estimated plot height and the font size.
                        // That is why it needs the padded range computed just above.
                        double hugBaseline = PeakMetrics.LabelMarginY(yRange, plotH, labelFontSize, 2, 1.15, 6d);
                        // In compact cells a second, smaller margin is added and the total is
                        // scaled by 1.15.
                        if (IsCompactCell)
                        {
                            hugBaseline += PeakMetrics.LabelMarginY(yRange, plotH, labelFontSize, 1, 1.15, 2d);
                            hugBaseline *= 1.15;
                        }

                        foreach (var pk in Peaks)
                        {
                            if (pk.IsOriginalAutoOverlay || pk.EndX < xMin || pk.BegX > xMax)
                            {
                                continue;
                            }

                            var ps = PeakSeries(pk);
                            if (ps is null)
                            {
                                continue;
                            }

                            double apex = FindApex(ps, pk).Apex;
                            yMax = Math.Max(yMax, apex + hugBaseline);
                        }
                    }

                    // Final padding: the span is divided by 0.95 and 5 % of the result goes below
                    // the data. For example, data 0..95 gives marginY 100, yMin −5 and yMax 95;
                    // the label headroom already covers the top.
                    baseMin = yMin;
                    baseMax = yMax;
                    double marginY = (baseMax - baseMin) / 0.95;
                    double padBelow = 0.05 * marginY;
                    yMin = baseMin - padBelow;
                    yMax = yMin + marginY;
                }
            }

            // Guards against a zero-width X range, such as one fixed range with equal ends or a
            // single sample, by widening it ±0.5 around the value.
            if (xMax - xMin < 1e-12)
            {
                xMin -= 0.5; xMax += 0.5;
            }

            return (xMin, xMax, yMin, yMax);
        }

        /// <summary>
        /// The first Quant or Total series is where new manual baselines go. Without one, series 0
        /// is used, and -1 is returned when there are no series at all.
        /// </summary>
        int TargetSeriesIndex()
        {
            for (int i = 0; i < Series.Count; i++)
            {
                var r = Series[i].Role;
                if (r is SignalRole.Quant or SignalRole.Total)
                {
                    return i;
                }
            }

            return Series.Count > 0 ? 0 : -1;
        }

        ChartSeries TargetSeries()
        {
            int i = TargetSeriesIndex();
            return i < 0 ? null : Series[i];
        }

        /// <summary>
        /// Keeps a dragged baseline point at or below the trace at that X. For example, a pointer
        /// at Y 500 over a trace at 300 yields 300, while a pointer at 200 stays at 200.
        /// </summary>
        double ClampBaselineY(ChartSeries s, double x, double pointerY) =>
            Math.Min(pointerY, InterpolateY(s, x));

        bool ValidPeak(int i) => i >= 0 && i < Peaks.Count;

        /// <summary>
        /// The ??= takes the copy only once per session, so after several edits the snapshot still
        /// holds the state from before the first edit.
        /// </summary>
        void EnsureSnapshot() => _autoSnapshot ??= [.. Peaks.Select(ClonePeak)];

        /// <summary>
        /// A field-by-field copy into a new instance, so the snapshot, restored peaks and committed
        /// results never alias the live entries in Peaks.
        /// </summary>
        static PeakIntegration ClonePeak(PeakIntegration s) => new()
        {
            BegX = s.BegX,
            EndX = s.EndX,
            BegBaseline = s.BegBaseline,
            EndBaseline = s.EndBaseline,
            Kind = s.Kind,
            Fill = s.Fill,
            FillColor = s.FillColor,
            IsOriginalAutoOverlay = s.IsOriginalAutoOverlay,
            SeriesIndex = s.SeriesIndex,
            Label = s.Label,
            Tag = s.Tag
        };

        /// <summary>
        /// An endpoint drag can carry the begin past the end. Swapping the baselines together with
        /// the X values keeps each baseline attached to its own X.
        /// </summary>
        static void NormalizePeak(PeakIntegration pk)
        {
            if (pk.BegX > pk.EndX)
            {
                (pk.BegX, pk.EndX) = (pk.EndX, pk.BegX);
                (pk.BegBaseline, pk.EndBaseline) = (pk.EndBaseline, pk.BegBaseline);
            }
        }

        (int peak, bool isBegin)? FindMarker(SKPoint p)
        {
            static float Dist(SKPoint q, float x, float y)
            {
                float dx = q.X - x, dy = q.Y - y;
                return MathF.Sqrt(dx * dx + dy * dy);
            }

            // Every endpoint of an editable, non-reference peak within the tolerance is
            // considered. A candidate more than 0.75 px closer wins outright, while distances
            // within 0.75 px count as a tie and are resolved by MarkerOwnershipRank, then by
            // distance. Where adjacent peaks share a boundary, this hands the press to the peak
            // the cursor is inside.
            float tol = MarkerHitTolerancePx;
            double cursorX = PxToX(p.X);
            int best = -1;
            bool isBegin = false;
            // Starting just beyond the tolerance has no effect on the choice, because the best < 0
            // test accepts the first candidate anyway.
            float bestDist = tol + 1f;
            int bestRank = int.MinValue;

            void Consider(int peakIndex, bool isBeginCandidate, float dist, double begX, double endX)
            {
                if (dist > tol)
                {
                    return;
                }

                int rank = MarkerOwnershipRank(cursorX, begX, endX, isBeginCandidate);

                void Take()
                {
                    best = peakIndex;
                    isBegin = isBeginCandidate;
                    bestDist = dist;
                    bestRank = rank;
                }

                // The first candidate, or one clearly closer by more than 0.75 px, replaces the
                // current best without comparing ranks.
                if (best < 0 || dist < bestDist - 0.75f)
                {
                    Take();
                    return;
                }

                if (dist > bestDist + 0.75f)
                {
                    return;
                }

                // Within the 0.75 px tie band, the higher ownership rank wins, and equal ranks
                // fall back to the smaller distance.
                if (rank > bestRank || (rank == bestRank && dist < bestDist))
                {
                    Take();
                }
            }

            for (int i = 0; i < Peaks.Count; i++)
            {
                var pk = Peaks[i];
                if (pk.IsOriginalAutoOverlay || !IsEditablePeak(pk))
                {
                    continue;
                }

                Consider(i, true, Dist(p, XToPx(pk.BegX), YToPx(pk.BegBaseline)), pk.BegX, pk.EndX);
                Consider(i, false, Dist(p, XToPx(pk.EndX), YToPx(pk.EndBaseline)), pk.BegX, pk.EndX);
            }

            if (best < 0)
            {
                return null;
            }

            return (best, isBegin);
        }

        /// <summary>
        /// Scores how strongly an endpoint belongs under the cursor. Worked example with peak A at
        /// 1..2 and peak B at 2..3: at x = 1.99, A's end ranks 3 (interior) and B's begin ranks 0,
        /// so A's end wins. At x = 2.0, A's end ranks 1 (cursor exactly at endX) and B's begin
        /// ranks 3, so B's begin wins.
        /// </summary>
        static int MarkerOwnershipRank(double cursorX, double begX, double endX, bool isBegin)
        {
            bool interior = cursorX >= begX && cursorX < endX;
            if (isBegin)
            {
                if (interior)
                {
                    return 3;
                }

                if (cursorX == begX && cursorX <= endX)
                {
                    return 2;
                }

                return cursorX >= begX && cursorX <= endX ? 1 : 0;
            }

            if (interior)
            {
                return 3;
            }

            if (cursorX == endX && cursorX >= begX)
            {
                return 1;
            }

            return cursorX >= begX && cursorX <= endX ? 1 : 0;
        }

        /// <summary>
        /// True only for points between the plot top and 10 % of its height below it; a plot with
        /// no height never matches.
        /// </summary>
        bool IsInPeakSelectBand(SKPoint p)
        {
            if (PlotRect.Height <= 0 || p.Y < PlotRect.Top)
            {
                return false;
            }

            float band = PlotRect.Top + (PlotRect.Height * PeakSelectTopFraction);
            return p.Y <= band;
        }

        /// <summary>
        /// Returns -1 outside the top band or when an endpoint marker is under the pointer, so a
        /// drag takes precedence over selection. Among peaks spanning the cursor X that are not
        /// already SelectedRt, it picks the one whose apex stands highest above its own baseline at
        /// that X.
        /// </summary>
        int FindSelectablePeakIndex(SKPoint p)
        {
            if (!IsInPeakSelectBand(p) || FindMarker(p).HasValue)
            {
                return -1;
            }

            double cursorX = PxToX(p.X);
            int best = -1;
            double bestApexH = -1;
            for (int i = 0; i < Peaks.Count; i++)
            {
                var candidate = Peaks[i];
                if (candidate.IsOriginalAutoOverlay || !IsEditablePeak(candidate)
                    || cursorX < candidate.BegX || cursorX > candidate.EndX
                    || candidate.Fill == PeakFillKind.SelectedRt)
                {
                    continue;
                }

                // When the peak's series index is invalid, the apex is searched on the target
                // series instead, so such a peak can still be chosen.
                var cs = PeakSeries(candidate) ?? TargetSeries();
                if (cs is null)
                {
                    continue;
                }

                double baseY = candidate.BaselineAt(cursorX);
                double apexH = FindApex(cs, candidate).Apex - baseY;
                if (apexH > bestApexH)
                {
                    bestApexH = apexH;
                    best = i;
                }
            }

            return best;
        }

        /// <summary>
        /// Hover feedback for peak selection exists only when editing is enabled, no gesture is in
        /// progress and no split preview is showing, which matches the conditions under which a
        /// click would select.
        /// </summary>
        bool TryGetPeakSelectHover(out PeakIntegration peak, out SKPoint hover)
        {
            peak = null;
            hover = default;
            if (!AllowManualIntegration || _edit != EditMode.None || _ctrlSplitPreviewX is not null)
            {
                return false;
            }

            if (HoverPoint is not SKPoint p)
            {
                return false;
            }

            int idx = FindSelectablePeakIndex(p);
            if (idx < 0 || !ValidPeak(idx))
            {
                return false;
            }

            peak = Peaks[idx];
            hover = p;
            return true;
        }

        /// <summary>
        /// Returns the first editable peak in list order whose inclusive span holds x. On a shared
        /// boundary the earlier list entry is split.
        /// </summary>
        int FindPeakContaining(double x)
        {
            for (int i = 0; i < Peaks.Count; i++)
            {
                var pk = Peaks[i];
                if (!pk.IsOriginalAutoOverlay && IsEditablePeak(pk) && x >= pk.BegX && x <= pk.EndX)
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// A peak with a valid series is editable unless that series has the Overlay role. With an
        /// invalid index, it is editable only when the index equals TargetSeriesIndex(), which is
        /// -1 when there are no series.
        /// </summary>
        bool IsEditablePeak(PeakIntegration pk)
        {
            var s = PeakSeries(pk);
            return s is null ? pk.SeriesIndex == TargetSeriesIndex() : s.Role != SignalRole.Overlay;
        }

        /// <summary>
        /// Fails, with both outputs zeroed, when the result is non-finite or peakTopY ≤ lowestY,
        /// since then yMax ≤ yMin.
        /// </summary>
        public static bool TryAcceptedPeakYRange(double lowestY, double peakTopY, out double yMin, out double yMax)
        {
            yMin = lowestY;
            yMax = lowestY + (AcceptedPeakYMultiple * (peakTopY - lowestY));
            if (double.IsFinite(yMin) && double.IsFinite(yMax) && yMax > yMin)
            {
                return true;
            }

            yMin = yMax = 0;
            return false;
        }

        /// <summary>
        /// Picks the peak to zoom on: a SelectedRt peak if any (the last one in list order wins),
        /// otherwise the Accepted peak with the highest apex. Both must overlap the X range on a
        /// valid non-overlay series. The window's floor is the lowest non-overlay sample in range,
        /// or that peak's lower baseline if that is lower still.
        /// </summary>
        bool TryGetAcceptedPeakYWindow(double xMin, double xMax, out PeakIntegration peak, out double lowestY, out double peakTop)
        {
            peak = null;
            lowestY = double.NaN;
            peakTop = double.NaN;

            PeakIntegration selectedPeak = null, fallbackPeak = null;
            double fallbackApex = double.NegativeInfinity;

            foreach (var candidate in Peaks)
            {
                if (candidate.IsOriginalAutoOverlay
                    || candidate.Fill is not (PeakFillKind.SelectedRt or PeakFillKind.Accepted)
                    || candidate.EndX < xMin || candidate.BegX > xMax)
                {
                    continue;
                }

                var candidateSeries = PeakSeries(candidate);
                if (candidateSeries is null || candidateSeries.Role == SignalRole.Overlay)
                {
                    continue;
                }

                if (candidate.Fill == PeakFillKind.SelectedRt)
                {
                    // A later SelectedRt peak overwrites an earlier one, and SelectedRt peaks
                    // never enter the apex comparison.
                    selectedPeak = candidate;
                    continue;
                }

                double candidateApex = FindApex(candidateSeries, candidate).Apex;
                if (candidateApex > fallbackApex)
                {
                    fallbackApex = candidateApex;
                    fallbackPeak = candidate;
                }
            }

            var searchPeak = selectedPeak ?? fallbackPeak;
            if (searchPeak is null || PeakSeries(searchPeak) is not { } searchSeries)
            {
                return false;
            }

            peakTop = FindApex(searchSeries, searchPeak).Apex;
            if (!double.IsFinite(peakTop))
            {
                return false;
            }

            lowestY = double.PositiveInfinity;
            foreach (var s in Series)
            {
                if (s.Role == SignalRole.Overlay)
                {
                    continue;
                }

                for (int i = 0, n = s.Count; i < n; i++)
                {
                    double x = s.X[i];
                    if (x >= xMin && x <= xMax && s.Y[i] < lowestY)
                    {
                        lowestY = s.Y[i];
                    }
                }
            }

            // A baseline can be drawn below the trace, so it may lower the floor beneath every
            // sample.
            lowestY = Math.Min(lowestY, Math.Min(searchPeak.BegBaseline, searchPeak.EndBaseline));
            if (!double.IsFinite(lowestY) || peakTop <= lowestY)
            {
                return false;
            }

            peak = searchPeak;
            return true;
        }

        /// <summary>
        /// Skips the accepted peak's own series inside its span, so the peak itself never triggers
        /// the zoom; only other traces, or the same trace outside the peak, can.
        /// </summary>
        bool HasOtherSignalYAbove(PeakIntegration accepted, double xMin, double xMax, double threshold)
        {
            var acceptedSeries = PeakSeries(accepted);
            foreach (var s in Series)
            {
                if (s.Role == SignalRole.Overlay)
                {
                    continue;
                }

                bool isAcceptedSeries = ReferenceEquals(s, acceptedSeries);
                for (int i = 0, n = s.Count; i < n; i++)
                {
                    double x = s.X[i];
                    if (x < xMin || x > xMax)
                    {
                        continue;
                    }

                    if (isAcceptedSeries && x >= accepted.BegX && x <= accepted.EndX)
                    {
                        continue;
                    }

                    if (s.Y[i] > threshold)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Painted after the content as a foreground layer, in this order: the active peak's
        /// baseline, the rubber-band baseline, the ctrl split preview, then the peak-select hover
        /// line. Nothing is drawn when manual integration is disabled.
        /// </summary>
        void DrawEditOverlay(SKCanvas canvas)
        {
            if (!AllowManualIntegration)
            {
                return;
            }

            // The peak being dragged, or whose marker is hovered, is redrawn here in the
            // negative-indicator colour; DrawContent skips its normal lines so the two do not
            // overlap.
            int activePeak = ActiveIntegrationPeakIndex();
            if (ValidPeak(activePeak))
            {
                var pk = Peaks[activePeak];
                var z = Theme.NegativeIndicator;
                float bx = XToPx(pk.BegX), ex = XToPx(pk.EndX);
                float by = YToPx(pk.BegBaseline), ey = YToPx(pk.EndBaseline);
                using var sk = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeWidth = 2, Color = z };
                canvas.DrawLine(bx, by, ex, ey, sk);
                var ps = PeakSeries(pk);
                if (ps is not null)
                {
                    canvas.DrawLine(bx, YToPx(InterpolateY(ps, pk.BegX)), bx, by, sk);
                    canvas.DrawLine(ex, YToPx(InterpolateY(ps, pk.EndX)), ex, ey, sk);
                }
            }

            // The rubber band is drawn from the press point to the pointer, with vertical drop
            // lines to the target trace and ringed circular handles at both ends.
            if (_edit == EditMode.NewBaseline)
            {
                float bx = XToPx(_newBegX);
                float by = YToPx(_newBegY);
                float ex = XToPx(_newEndX);
                float ey = YToPx(_newEndY);
                using (var sk = new SKPaint
                       {
                           IsAntialias = true,
                           Style = SKPaintStyle.Stroke,
                           StrokeWidth = 1.8f,
                           Color = Theme.ManualIntegration
                       })
                {
                    canvas.DrawLine(bx, by, ex, ey, sk);
                    var ts = TargetSeries();
                    if (ts is not null)
                    {
                        using var tk = new SKPaint
                        {
                            IsAntialias = true,
                            Style = SKPaintStyle.Stroke,
                            StrokeWidth = 1.0f,
                            Color = Theme.ManualIntegration
                        };
                        canvas.DrawLine(bx, YToPx(InterpolateY(ts, _newBegX)), bx, by, tk);
                        canvas.DrawLine(ex, YToPx(InterpolateY(ts, _newEndX)), ex, ey, tk);
                    }

                    using var fill = new SKPaint
                    {
                        IsAntialias = true,
                        Style = SKPaintStyle.Fill,
                        Color = Theme.ManualIntegration
                    };
                    using var ring = new SKPaint
                    {
                        IsAntialias = true,
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 1.5f,
                        Color = Theme.Background
                    };
                    DrawHandle(canvas, fill, ring, bx, by);
                    DrawHandle(canvas, fill, ring, ex, ey);
                }
            }

            // The dashed preview spans the full plot height and is skipped when the split X lies
            // outside the plot horizontally.
            if (_ctrlSplitPreviewX is double splitX)
            {
                float px = XToPx(splitX);
                if (px >= PlotRect.Left && px <= PlotRect.Right)
                {
                    using var dash = new SKPaint
                    {
                        IsAntialias = true,
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 1.0f,
                        Color = Theme.ManualIntegration,
                        PathEffect = SKPathEffect.CreateDash([4, 2], 0)
                    };
                    canvas.DrawLine(px, PlotRect.Top, px, PlotRect.Bottom, dash);
                }
            }

            // A faint vertical line through the pointer shows that a click here would select the
            // peak beneath. It is more opaque on dark plots.
            if (TryGetPeakSelectHover(out var hoverPeak, out var hoverPoint))
            {
                float bx = hoverPoint.X;
                if (bx >= PlotRect.Left && bx <= PlotRect.Right)
                {
                    byte alpha = Theme.IsDarkPlot ? (byte)110 : (byte)80;
                    using var line = new SKPaint
                    {
                        IsAntialias = true,
                        Style = SKPaintStyle.Stroke,
                        StrokeWidth = 1.5f,
                        Color = Theme.Foreground.WithAlpha(alpha)
                    };
                    canvas.DrawLine(bx, PlotRect.Top, bx, PlotRect.Bottom, line);
                }
            }
        }

        /// <summary>
        /// The fill is drawn first and the background-coloured ring on top, so the handle stays
        /// visible over both traces and baselines.
        /// </summary>
        static void DrawHandle(SKCanvas c, SKPaint fill, SKPaint ring, float x, float y)
        {
            c.DrawCircle(x, y, 4.5f, fill);
            c.DrawCircle(x, y, 4.5f, ring);
        }

        /// <summary>
        /// The paint order sets what lies on top. Fills go first so the traces cover them, then
        /// series in three passes, then baselines, label layout, RT guides and selected-analyte
        /// markers (which need the label rectangles to break their lines), the labels themselves,
        /// and finally the hover highlight.
        /// </summary>
        protected override void DrawContent(SKCanvas canvas)
        {
            if (ShowPeakFills)
            {
                foreach (var p in Peaks)
                {
                    if (!p.IsOriginalAutoOverlay && p.Fill != PeakFillKind.None)
                    {
                        DrawPeakFill(canvas, p);
                    }
                }
            }

            for (int pass = 0; pass < 3; pass++)
            {
                foreach (var s in Series)
                {
                    // Overlay series are drawn in pass 0, other series in pass 1 and Quant or
                    // Total series in pass 2, so the quantitation trace ends up above all others.
                    int p = s.Role switch
                    {
                        SignalRole.Overlay => 0,
                        SignalRole.Quant or SignalRole.Total => 2,
                        _ => 1
                    };

                    if (p != pass)
                    {
                        continue;
                    }

                    var col = ResolveSeriesColor(s);
                    // Marker-only series skip the line and line-only series skip the markers; a
                    // stroke width of 0 hides the series entirely.
                    if (s.Kind != SeriesKind.Markers && s.StrokeWidth > 0)
                    {
                        DrawSeriesLine(canvas, s, col, s.StrokeWidth, s.Dashed);
                    }

                    if (s.Kind != SeriesKind.Line && s.StrokeWidth > 0)
                    {
                        DrawMarkers(canvas, s, col, 3.5f);
                    }
                }
            }

            if (ShowIntegration)
            {
                // The active peak's lines are drawn by DrawEditOverlay instead, so its index is
                // passed on to suppress the normal drawing.
                int activePeak = AllowManualIntegration ? ActiveIntegrationPeakIndex() : -1;
                for (int i = 0; i < Peaks.Count; i++)
                {
                    var pk = Peaks[i];
                    if (pk.IsOriginalAutoOverlay && !ShowOriginalAutoOverlay)
                    {
                        continue;
                    }

                    // Peaks on Overlay-role series get no baseline lines here, except original
                    // auto overlays, which show the dashed reference.
                    if (IsEditablePeak(pk) || pk.IsOriginalAutoOverlay)
                    {
                        DrawIntegrationLines(canvas, pk, hideEndpointMarkers: i == activePeak);
                    }
                }
            }

            var labels = ShowPeakLabels ? LayoutPeakLabels() : [];
            // The hit cache is rebuilt every frame, so label hit testing and obstacle collection
            // always match what was just drawn.
            _peakLabelHits.Clear();
            foreach (var lab in labels)
            {
                _peakLabelHits.Add((lab.Peak, lab.Rect));
            }

            DrawRtGuides(canvas, labels);
            DrawSelectedAnalyteMarkers(canvas, labels);

            if (ShowPeakLabels)
            {
                DrawPeakLabels(canvas, labels);
            }

            // No highlight is drawn while the pointer is dragging, so it cannot obscure the edit
            // feedback.
            if (!IsPointerDragging && ResolveHoverHighlightPeak() is { } hoverPeak)
            {
                DrawPeakHoverHighlight(canvas, hoverPeak, labels);
            }
        }

        /// <summary>
        /// Priority: the peak or label under the pointer (when HighlightPeakOnHover is on), then
        /// the peak whose Tag is the HighlightedTag, then the peak that the top selection band
        /// would select.
        /// </summary>
        PeakIntegration ResolveHoverHighlightPeak()
        {
            if (HighlightPeakOnHover && HoverPoint is { } p
                && HitPeakOrLabel(p) is { } toolpitPeak)
            {
                return toolpitPeak;
            }

            if (_highlightedTag is not null)
            {
                foreach (var pk in Peaks)
                {
                    // Reference comparison on object, so only the same tag instance matches, and
                    // the first matching peak in list order is used.
                    if (pk.Tag == _highlightedTag)
                    {
                        return pk;
                    }
                }
            }

            return TryGetPeakSelectHover(out var selectable, out _) ? selectable : null;
        }

        /// <summary>
        /// The highlight is a stronger fill, the peak's series redrawn thicker (the whole trace,
        /// not only the peak span), and an emphasised copy of its label when one was laid out.
        /// </summary>
        void DrawPeakHoverHighlight(SKCanvas canvas, PeakIntegration peak, List<PlacedPeakLabel> labels)
        {
            DrawPeakFill(canvas, peak, highlight: true);

            var series = PeakSeries(peak);
            if (series is not null && series.Count > 1 && series.StrokeWidth > 0)
            {
                var color = ResolveSeriesColor(series);
                // For example, a stroke of 1 gives max(2.2, 2.4) = 2.4 px and a stroke of 2 gives
                // 4.4 px.
                float width = Math.Max(series.StrokeWidth * 2.2f, 2.4f);
                DrawSeriesLine(canvas, series, color, width, series.Dashed);
            }

            foreach (var lab in labels)
            {
                if (!ReferenceEquals(lab.Peak, peak))
                {
                    continue;
                }

                DrawPeakLabelHighlight(canvas, lab, PeakSeries(peak));
                break;
            }
        }

        /// <summary>
        /// Labels are tested first, from last placed to first. Otherwise, among peaks spanning the
        /// pointer X, the pointer must lie between the trace and the baseline with 4 px slack, and
        /// the peak with the tallest apex above its baseline at that X wins.
        /// </summary>
        protected PeakIntegration HitPeakOrLabel(SKPoint p)
        {
            EnsurePeakLabelHits();
            for (int i = _peakLabelHits.Count - 1; i >= 0; i--)
            {
                if (_peakLabelHits[i].Rect.Contains(p.X, p.Y))
                {
                    return _peakLabelHits[i].Peak;
                }
            }

            double x = PxToX(p.X);
            PeakIntegration best = null;
            double bestApexH = -1;
            foreach (var pk in Peaks)
            {
                if (pk.IsOriginalAutoOverlay || x < pk.BegX || x > pk.EndX)
                {
                    continue;
                }

                var s = PeakSeries(pk);
                if (s is null)
                {
                    continue;
                }

                float yTrace = YToPx(InterpolateY(s, x));
                float yBase = YToPx(pk.BaselineAt(x));
                float yMin = Math.Min(yTrace, yBase), yMax = Math.Max(yTrace, yBase);
                if (p.Y < yMin - 4 || p.Y > yMax + 4)
                {
                    continue;
                }

                double apexH = FindApex(s, pk).Apex - pk.BaselineAt(x);
                if (apexH > bestApexH)
                {
                    bestApexH = apexH;
                    best = pk;
                }
            }

            return best;
        }

        /// <summary>
        /// Lays labels out on demand when the cache is empty, for calls that come before a draw.
        /// When the layout itself yields no labels, it is rerun on every call.
        /// </summary>
        void EnsurePeakLabelHits()
        {
            if (_peakLabelHits.Count > 0 || !ShowPeakLabels)
            {
                return;
            }

            foreach (var lab in LayoutPeakLabels())
            {
                _peakLabelHits.Add((lab.Peak, lab.Rect));
            }
        }

        /// <summary>
        /// Reports rectangles that other indicators must avoid: every placed label, a 6 px strip
        /// around the expected-RT line, and 4 px strips at both recognition-window edges. The RT
        /// strips are added only for a finite expected RT.
        /// </summary>
        protected override void CollectContentIndicatorObstacles(List<SKRect> obstacles)
        {
            EnsurePeakLabelHits();
            foreach (var (_, rect) in _peakLabelHits)
            {
                obstacles.Add(rect);
            }

            if (CorrectedExpectedRt is not double expectedRt || !double.IsFinite(expectedRt))
            {
                return;
            }

            if (ShowExpectedRtLine && expectedRt >= ViewXMin && expectedRt <= ViewXMax)
            {
                float x = XToPx(expectedRt);
                obstacles.Add(new SKRect(x - 3, PlotRect.Top, x + 3, PlotRect.Bottom));
            }

            if (ShowRtRecognitionWindow && RtRecognitionWindow is double window && window > 0)
            {
                double half = window * 0.5;
                float x0 = XToPx(expectedRt - half);
                float x1 = XToPx(expectedRt + half);
                obstacles.Add(new SKRect(Math.Min(x0, x1) - 2, PlotRect.Top, Math.Min(x0, x1) + 2, PlotRect.Bottom));
                obstacles.Add(new SKRect(Math.Max(x0, x1) - 2, PlotRect.Top, Math.Max(x0, x1) + 2, PlotRect.Bottom));
            }
        }

        protected override void DrawForegroundOverlay(SKCanvas canvas) => DrawEditOverlay(canvas);

        /// <summary>
        /// Returns null for an out-of-range SeriesIndex, including negative values; callers treat
        /// null as a peak with no trace.
        /// </summary>
        ChartSeries PeakSeries(PeakIntegration p) =>
            p.SeriesIndex < 0 || p.SeriesIndex >= Series.Count ? null : Series[p.SeriesIndex];

        SKColor IntegrationColor(PeakIntegration p) =>
            p.Kind == IntegrationKind.Manual ? Theme.ManualIntegration : Theme.AutoIntegration;

        /// <summary>
        /// Builds a closed polygon: up from the begin baseline to the trace, along every sample
        /// inside the span, down to the end baseline, then back along the baseline. The
        /// interpolated trace values at BegX and EndX make the edges exact even between samples.
        /// Peaks with an empty or reversed span draw nothing.
        /// </summary>
        void DrawPeakFill(SKCanvas canvas, PeakIntegration peak, bool highlight = false)
        {
            var s = PeakSeries(peak);
            if (s is null || s.Count == 0 || peak.EndX <= peak.BegX)
            {
                return;
            }

            int n = s.Count;
            int first = LowerBound(s.X, n, peak.BegX), last = UpperBound(s.X, n, peak.EndX) - 1;
            var path = new SKPathBuilder();
            path.MoveTo(XToPx(peak.BegX), YToPx(peak.BegBaseline));
            path.LineTo(XToPx(peak.BegX), YToPx(InterpolateY(s, peak.BegX)));
            for (int i = first; i <= last; i++)
            {
                path.LineTo(XToPx(s.X[i]), YToPx(s.Y[i]));
            }

            path.LineTo(XToPx(peak.EndX), YToPx(InterpolateY(s, peak.EndX)));
            path.LineTo(XToPx(peak.EndX), YToPx(peak.EndBaseline));
            path.Close();
            using var pth = path.Detach();
            // An explicit FillColor takes priority; otherwise the fill kind picks the theme
            // colour, with Alternate and any other kind sharing one colour.
            SKColor col = peak.FillColor ?? peak.Fill switch
            {
                PeakFillKind.SelectedRt => Theme.SelectedPeakFill,
                PeakFillKind.Accepted => Theme.AcceptedPeakFill,
                _ => Theme.AlternatePeakFill
            };

            bool overlay = s.Role == SignalRole.Overlay;
            col = peak.FillColor is { } baseCol ? Theme.AdaptPeakFill(baseCol.WithAlpha(0), overlay) : Theme.AdaptPeakFill(col, overlay);

            // The highlight raises the fill opacity and strokes the same polygon with the peak's
            // colour, or the series colour when there is none.
            if (highlight)
            {
                byte hAlpha = Theme.IsDarkPlot ? (byte)210 : (byte)170;
                col = col.WithAlpha(hAlpha);
                using var fill = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill, Color = col, BlendMode = Theme.PeakFillBlendMode };
                canvas.DrawPath(pth, fill);
                var outline = peak.FillColor ?? ResolveSeriesColor(s);
                using var edge = new SKPaint
                {
                    IsAntialias = true,
                    Style = SKPaintStyle.Stroke,
                    StrokeWidth = 1.8f,
                    Color = outline.WithAlpha(230)
                };
                canvas.DrawPath(pth, edge);
                return;
            }

            using var pnt = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill, Color = col, BlendMode = Theme.PeakFillBlendMode };
            canvas.DrawPath(pth, pnt);
        }

        /// <summary>
        /// Redraws a placed label emphasised: a tinted rounded box with a coloured edge, text half
        /// a point larger and a thicker coloured leader when the label has one. It follows the same
        /// rotated and unrotated geometry as DrawPeakLabels.
        /// </summary>
        void DrawPeakLabelHighlight(SKCanvas canvas, in PlacedPeakLabel lab, ChartSeries series)
        {
            float labelFontSize = ResolvePeakLabelFontSize() + 0.5f;
            using var font = new SKFont(SKTypeface.Default, labelFontSize, 1f, 0f);
            var outline = series is not null ? ResolveSeriesColor(series) : Theme.Foreground;
            float rot = PeakLabelRotation;
            bool rotated = Math.Abs(rot % 360f) > 0.01f;
            using var fill = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = Theme.IsDarkPlot ? outline.WithAlpha(70) : outline.WithAlpha(45)
            };
            using var edge = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1.2f,
                Color = outline.WithAlpha(200)
            };
            using var text = new SKPaint { IsAntialias = true, Color = Theme.Foreground };
            using var leader = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1.4f,
                Color = outline.WithAlpha(180)
            };
            if (lab.NeedsLeader)
            {
                float ax = lab.AttachPx, ay = lab.AttachPy;
                var ld = new SKPathBuilder();
                ld.MoveTo(lab.ApexPx, lab.ApexPy);
                // The quadratic control point sits 6 px to the side of the chord's midpoint, so
                // the leader bows instead of running straight; the side depends on whether the
                // attach point is below or above the apex.
                float cx = (lab.ApexPx + ax) / 2 + (ay > lab.ApexPy ? 6f : -6f);
                float cy = (lab.ApexPy + ay) / 2;
                ld.QuadTo(cx, cy, ax, ay);
                using var path = ld.Detach();
                canvas.DrawPath(path, leader);
            }

            if (rotated)
            {
                canvas.Save();
                canvas.Translate(lab.Rect.MidX, lab.Rect.MidY);
                canvas.RotateDegrees(rot);
                // The box is built in rotated local space, centred on the label rectangle, with 3
                // px padding left and right and 2 px top and bottom around the unrotated content.
                var local = SKRect.Create(-lab.ContentW / 2 - 3, -lab.ContentH / 2 - 2, lab.ContentW + 6, lab.ContentH + 4);
                float y = -lab.ContentH / 2 + font.Spacing - font.Metrics.Descent;
                canvas.DrawRoundRect(local, 3, 3, fill);
                canvas.DrawRoundRect(local, 3, 3, edge);
                foreach (var line in lab.Lines)
                {
                    canvas.DrawText(line, 0, y, SKTextAlign.Center, font, text);
                    y += font.Spacing;
                }

                canvas.Restore();
                return;
            }

            var bg = lab.Rect;
            bg.Inflate(2, 1);

            canvas.DrawRoundRect(bg, 3, 3, fill);
            canvas.DrawRoundRect(bg, 3, 3, edge);
            float tx = lab.Rect.Left + 2;
            float baseline = lab.Rect.Top + 2 + font.Spacing - font.Metrics.Descent;
            foreach (var line in lab.Lines)
            {
                canvas.DrawText(line, tx, baseline, SKTextAlign.Left, font, text);
                baseline += font.Spacing;
            }
        }

        /// <summary>
        /// Draws the baseline and the vertical drops from the trace to each end. Original auto
        /// overlays use a thinner dashed pen with no ticks; other peaks get small triangular
        /// endpoint ticks when enabled.
        /// </summary>
        void DrawIntegrationLines(SKCanvas canvas, PeakIntegration peak, bool hideEndpointMarkers = false)
        {
            var s = PeakSeries(peak);
            float bx = XToPx(peak.BegX), ex = XToPx(peak.EndX);
            float by = YToPx(peak.BegBaseline), ey = YToPx(peak.EndBaseline);
            // Skips peaks lying entirely left or right of the plot.
            if (ex < PlotRect.Left || bx > PlotRect.Right)
            {
                return;
            }

            // The active peak is drawn by DrawEditOverlay, so nothing at all is drawn for it here.
            if (hideEndpointMarkers)
            {
                return;
            }

            using var pen = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = peak.IsOriginalAutoOverlay ? 1.1f : 1.5f,
                Color = IntegrationColor(peak)
            };
            using var originalOverlayPattern = SKPathEffect.CreateDash([4, 3], 0);
            if (peak.IsOriginalAutoOverlay)
            {
                pen.PathEffect = originalOverlayPattern;
            }

            canvas.DrawLine(bx, by, ex, ey, pen);
            if (s is not null)
            {
                float s1 = YToPx(InterpolateY(s, peak.BegX));
                float e1 = YToPx(InterpolateY(s, peak.EndX));
                canvas.DrawLine(bx, s1, bx, by, pen);
                canvas.DrawLine(ex, e1, ex, ey, pen);
                if (!peak.IsOriginalAutoOverlay && ShowIntegrationEndpointMarkers)
                {
                    using var marker = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill, Color = pen.Color };
                    DrawTick(canvas, marker, bx, by);
                    DrawTick(canvas, marker, ex, ey);
                }
            }

            // The tick is a filled triangle with its tip 3.5 px above the endpoint and its 6 px
            // wide base 3 px below.
            static void DrawTick(SKCanvas c, SKPaint fill, float x, float y)
            {
                var path = new SKPathBuilder();
                path.MoveTo(x, y - 3.5f);
                path.LineTo(x - 3, y + 3);
                path.LineTo(x + 3, y + 3);
                path.Close();
                using var pth = path.Detach();
                c.DrawPath(pth, fill);
            }
        }

        /// <summary>
        /// The expected-RT line spans the full plot height and breaks around labels. The
        /// recognition-window edges run only through the lower half of the plot and do not break.
        /// Drawing is clipped to the plot, with Restore in finally so the clip never leaks.
        /// </summary>
        void DrawRtGuides(SKCanvas canvas, List<PlacedPeakLabel> labels)
        {
            // && binds tighter than ||, so this returns when both guides are off, or when the
            // expected RT is missing or non-finite.
            if (!ShowExpectedRtLine && !ShowRtRecognitionWindow
                || CorrectedExpectedRt is not double expectedRt
                || !double.IsFinite(expectedRt))
            {
                return;
            }

            canvas.Save();
            canvas.ClipRect(PlotRect);
            try
            {
                if (ShowExpectedRtLine)
                {
                    DrawVerticalGuide(canvas, expectedRt, PlotRect.Top, PlotRect.Bottom, Theme.ExpectedRt, labels, true);
                }

                if (ShowRtRecognitionWindow
                    && RtRecognitionWindow is double window
                    && window > 0
                    && double.IsFinite(window))
                {
                    float vTop = PlotRect.Top + (PlotRect.Height * 0.5f);
                    float vBottom = PlotRect.Bottom;
                    double half = window * 0.5;
                    DrawVerticalGuide(canvas, expectedRt - half, vTop, vBottom, Theme.RtRecognitionWindow, labels, false);
                    DrawVerticalGuide(canvas, expectedRt + half, vTop, vBottom, Theme.RtRecognitionWindow, labels, false);
                }
            }
            finally
            {
                canvas.Restore();
            }
        }

        /// <summary>
        /// The RT lines are dashed and break around labels, like the expected-RT line; the arrows
        /// sit on the X axis at each RT. The two are enabled independently.
        /// </summary>
        void DrawSelectedAnalyteMarkers(SKCanvas canvas, List<PlacedPeakLabel> labels)
        {
            bool markers = ShowSelectedAnalyteArrow || ShowSelectedAnalyteRtLine;
            if (!markers || SelectedAnalyteMarkerRts.Count == 0)
            {
                return;
            }

            if (ShowSelectedAnalyteRtLine)
            {
                canvas.Save();
                canvas.ClipRect(PlotRect);
                try
                {
                    foreach (double rt in SelectedAnalyteMarkerRts)
                    {
                        DrawVerticalGuide(canvas, rt, PlotRect.Top, PlotRect.Bottom,
                            SelectedAnalyteMarkerBlue, labels, true);
                    }
                }
                finally
                {
                    canvas.Restore();
                }
            }

            if (!ShowSelectedAnalyteArrow)
            {
                return;
            }

            using SKPaint arrow = new()
            {
                IsAntialias = true,
                Style = SKPaintStyle.Fill,
                Color = SelectedAnalyteMarkerBlue
            };

            float axisY = PlotRect.Bottom;
            foreach (double rt in SelectedAnalyteMarkerRts)
            {
                if (!double.IsFinite(rt))
                {
                    continue;
                }

                float x = XToPx(rt);
                // Allows 1 px beyond the plot edges so an arrow at the very edge of the view is
                // still drawn.
                if (x < PlotRect.Left - 1f || x > PlotRect.Right + 1f)
                {
                    continue;
                }

                DrawXAxisArrow(canvas, arrow, x, axisY);
            }
        }

        /// <summary>
        /// Draws a filled triangle 9 px wide and 7 px tall whose base lies on the axis line and
        /// whose tip points up into the plot.
        /// </summary>
        static void DrawXAxisArrow(SKCanvas canvas, SKPaint paint, float x, float axisY)
        {
            const float width = 4.5f;
            const float height = 7f;
            var builder = new SKPathBuilder();
            builder.MoveTo(x, axisY - height);
            builder.LineTo(x - width, axisY);
            builder.LineTo(x + width, axisY);
            builder.Close();
            using SKPath path = builder.Detach();

            canvas.DrawPath(path, paint);
        }

        /// <summary>
        /// Draws a dashed vertical line, skipping non-finite or off-plot X and near-zero lengths.
        /// With clipForLabels set, it leaves gaps wherever a label rectangle, widened by 2 px,
        /// covers the line's X.
        /// </summary>
        void DrawVerticalGuide(SKCanvas canvas, double x, float yTop, float yBottom, SKColor color,
            List<PlacedPeakLabel> labels, bool clipForLabels)
        {
            if (!double.IsFinite(x))
            {
                return;
            }

            float px = XToPx(x);
            if (px < PlotRect.Left - 1 || px > PlotRect.Right + 1)
            {
                return;
            }

            if (yBottom - yTop < 0.5f)
            {
                return;
            }

            using var paint = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1.15f,
                Color = color
            };
            using var dash = SKPathEffect.CreateDash([5, 4], 0);
            paint.PathEffect = dash;

            if (!clipForLabels || labels.Count == 0)
            {
                canvas.DrawLine(px, yTop, px, yBottom, paint);
                return;
            }

            var blocks = new List<(float Top, float Bottom)>();
            foreach (var lab in labels)
            {
                var r = lab.Rect;
                if (px < r.Left - 2 || px > r.Right + 2)
                {
                    continue;
                }

                blocks.Add((r.Top - 2, r.Bottom + 2));
            }

            if (blocks.Count == 0)
            {
                canvas.DrawLine(px, yTop, px, yBottom, paint);
                return;
            }

            // Overlapping or touching intervals are merged after sorting by top. For example,
            // (10,30), (25,40) and (60,70) merge to (10,40) and (60,70), and the segments drawn
            // are yTop..10, 40..60 and 70..yBottom.
            blocks.Sort((a, b) => a.Top.CompareTo(b.Top));
            var merged = new List<(float Top, float Bottom)>(blocks.Count);
            var cur = blocks[0];
            for (int i = 1; i < blocks.Count; i++)
            {
                var b = blocks[i];
                if (b.Top <= cur.Bottom + 0.5f)
                {
                    cur = (cur.Top, Math.Max(cur.Bottom, b.Bottom));
                }
                else
                {
                    merged.Add(cur);
                    cur = b;
                }
            }

            merged.Add(cur);

            // Walks down the line, drawing each gap above the next block; y tracks the lowest
            // block bottom seen, and the walk stops once it reaches the end.
            float y = yTop;
            foreach (var blk in merged)
            {
                if (blk.Top > y + 0.5f)
                {
                    canvas.DrawLine(px, y, px, Math.Min(blk.Top, yBottom), paint);
                }

                y = Math.Max(y, blk.Bottom);
                if (y >= yBottom - 0.5f)
                {
                    break;
                }
            }

            if (y < yBottom - 0.5f)
            {
                canvas.DrawLine(px, y, px, yBottom, paint);
            }
        }

        /// <summary>
        /// Filters and scores peaks into candidates, orders them by priority, then places each
        /// label greedily. Placement tries side slots (tight plots), then the spot above the apex,
        /// then fixed offsets, then forced fallbacks. Rectangles already placed block later ones,
        /// so higher-priority labels keep the best spots.
        /// </summary>
        List<PlacedPeakLabel> LayoutPeakLabels()
        {
            var results = new List<PlacedPeakLabel>();
            var placed = new List<SKRect>();

            float labelFontSize = ResolvePeakLabelFontSize();
            using var font = new SKFont(SKTypeface.Default, labelFontSize, 1f, 0f);
            float rotDeg = PeakLabelRotation;
            bool rotated = Math.Abs(rotDeg % 360f) > 0.01f;
            var metrics = font.Metrics;

            var peaks = OrderPeaksForLabeling(
                [.. Peaks.Where(p =>
                    {
                        // Reference overlays get no label; peaks on Overlay series are labelled
                        // only with an explicit label; other peaks are labelled unless only
                        // selected peaks should be.
                        if (p.IsOriginalAutoOverlay)
                        {
                            return false;
                        }

                        if (PeakSeries(p)?.Role == SignalRole.Overlay)
                        {
                            return !string.IsNullOrWhiteSpace(p.Label);
                        }

                        return !LabelSelectedPeakOnly || p.Fill == PeakFillKind.SelectedRt;
                    })
                    .Select(p =>
                    {
                        var s = PeakSeries(p);
                        if (s is null || s.Count < 2)
                        {
                            return (PeakLabelCandidate?)null;
                        }

                        var (apexX, apexY) = FindApex(s, p);
                        bool selected = p.Fill == PeakFillKind.SelectedRt;
                        // A selected peak is labelled even when its apex is outside the view: its
                        // label X is clamped to the view edge and its Y follows the trace there.
                        if (!selected && (apexX < ViewXMin || apexX > ViewXMax))
                        {
                            return (PeakLabelCandidate?)null;
                        }

                        double labelX = Math.Clamp(apexX, ViewXMin, ViewXMax);
                        float px = XToPx(labelX);
                        float py;
                        // Labels for overlay-series peaks anchor at the baseline rather than the
                        // apex.
                        if (s.Role == SignalRole.Overlay)
                        {
                            py = YToPx(p.BaselineAt(labelX));
                        }
                        else if (selected && (apexX < ViewXMin || apexX > ViewXMax))
                        {
                            py = YToPx(InterpolateY(s, labelX));
                        }
                        else
                        {
                            py = YToPx(apexY);
                        }

                        // The area is shown in generated labels and breaks apex ties when
                        // ordering.
                        double area = PeakMetrics.Area(s.X, s.Y, p.BegX, p.EndX, p.BegBaseline, p.EndBaseline);
                        return new PeakLabelCandidate(p, s, apexX, apexY, px, py, area);
                    })
                    .Where(t => t.HasValue)
                    .Select(t => t!.Value)])
                ;

            // Apex no-go zones (5 px radius squares around each peak apex)
            var apexRects = peaks.Select(p => SKRect.Create(p.Px - 5, p.Py - 5, 10, 10)).ToList();

            (float dx, float dy)[] baseOffsets =
            [
                (8, -8), (8, 12), (-8, -8), (-8, 12),
                (14, -20), (-14, -20), (14, 24), (-14, 24),
                (26, -34), (-26, -34),
                (0, -34), (0, 30)
            ];

            // Each candidate is handled in priority order. The fixed offsets in baseOffsets run
            // from near the apex outward, alternating right and left, and the apex squares keep
            // every label off other peaks' tops.
            foreach (var (peak, s, apexX, _, px, py, area) in peaks)
            {
                // An explicit label wins; otherwise the text is built from PeakLabelFields. Empty
                // text means no label.
                string text = !string.IsNullOrWhiteSpace(peak.Label)
                    ? peak.Label : PeakMetrics.BuildLabel(PeakLabelFields, s.Name, apexX, area, Localization);

                if (string.IsNullOrWhiteSpace(text))
                {
                    continue;
                }

                var lines = text.Split('\n');
                float boxW = 0, boxH;
                foreach (var ln in lines)
                {
                    boxW = Math.Max(boxW, font.MeasureText(ln));
                }

                // Height is lines × line spacing; RotatedSize then gives the bounding box of the
                // content padded by 4 px, at the given rotation.
                boxH = lines.Length * font.Spacing;
                var (rotW, rotH) = PeakMetrics.RotatedSize(boxW + 4, boxH + 4, rotDeg);

                bool isSelected = peak.Fill == PeakFillKind.SelectedRt;
                // centerFromMid is the offset from the box centre to the point that should sit at
                // the attach point. Unrotated, it is (0, rotH/2), so the box's bottom centre rests
                // on the attach point.
                var centerFromMid = rotated
                    ? PeakLabelLowestCharSideCenterLocal(boxW, boxH, font.Spacing, metrics, rotDeg)
                    : new SKPoint(0, rotH / 2);
                SKRect? placedRect = null;
                bool forced = false;
                bool overlayPeak = s.Role == SignalRole.Overlay;
                // Gap between apex and label: 35 % of the font size, but at least 4 px. For
                // example, a 12 px font gives 4.2 px.
                float minGap = Math.Max(4f, labelFontSize * 0.35f);
                float attachX = px;
                // Overlay labels attach directly at the baseline pixel; others attach minGap
                // pixels above the apex.
                float attachY = overlayPeak ? py : py - minGap;

                // Only other peaks' apex squares count, so a label may cover its own apex.
                bool ClashesApex(SKRect rect)
                {
                    for (int i = 0; i < apexRects.Count; i++)
                    {
                        if (!ReferenceEquals(peaks[i].Peak, peak) && apexRects[i].IntersectsWith(rect))
                        {
                            return true;
                        }
                    }

                    return false;
                }

                // The plot is tight when there is no room for the label plus gaps above the apex.
                // For example, 20 px of headroom with rotH 16 and minGap 4.2 needs 28.2 px, so the
                // plot is tight.
                bool tightPlot = py - PlotRect.Top < rotH + minGap + 8f;

                if (tightPlot && !overlayPeak)
                {
                    // Side slots alternate right and left at growing distances, in a row pinned
                    // near the plot top. For example, with rotW 40 the first offset is ±(8 + 14) =
                    // 22 px, then 35.2 and 52.8 px.
                    float[] sideVert = [1f, -1f, 1.6f, -1.6f, 2.4f, -2.4f];
                    foreach (float v in sideVert)
                    {
                        float sideMidX = px + (v * (8f + (rotW * 0.35f)));
                        float sideMidY = PlotRect.Top + 4f
                            + Math.Max(centerFromMid.Y + (rotH / 2), minGap);
                        var sideRect = RectFromCenter(sideMidX - centerFromMid.X,
                            sideMidY - centerFromMid.Y, rotW, rotH);
                        ClampRectToPlot(ref sideRect);
                        if (!RectFitsPlot(sideRect, rotW, rotH))
                        {
                            continue;
                        }

                        if (AvoidPeakLabelOverlap
                            && (placed.Any(r => r.IntersectsWith(sideRect)) || ClashesApex(sideRect)))
                        {
                            continue;
                        }

                        placedRect = sideRect;
                        forced = true;
                        break;
                    }
                }

                // The preferred spot sits directly above the apex. Besides overlap and apex
                // checks, it is rejected when the trace crosses it, unless the peak is selected,
                // overlay or tight. If clamping into the plot moved it more than 2 px (Manhattan
                // distance), a leader line is drawn.
                if (placedRect is null)
                {
                    var primary = RectFromCenter(attachX - centerFromMid.X,
                        attachY - centerFromMid.Y, rotW, rotH);
                    ClampRectToPlot(ref primary);
                    if (RectFitsPlot(primary, rotW, rotH))
                    {
                        if (!AvoidPeakLabelOverlap
                            || (!placed.Any(r => r.IntersectsWith(primary)) && !ClashesApex(primary)
                                && (isSelected || overlayPeak || tightPlot || !SignalCrossesRect(s, primary))))
                        {
                            placedRect = primary;
                            float visualX = primary.MidX + centerFromMid.X;
                            float visualY = primary.MidY + centerFromMid.Y;
                            if (Math.Abs(visualX - attachX) + Math.Abs(visualY - attachY) > 2f)
                            {
                                forced = true;
                            }
                        }
                    }
                }

                // With overlap avoidance off, only one spot up and to the right of the apex is
                // tried.
                if (placedRect is null && !AvoidPeakLabelOverlap)
                {
                    var right = RectFromCenter(px + 8 + (rotW / 2), py - 8, rotW, rotH);
                    ClampRectToPlot(ref right);
                    if (RectFitsPlot(right, rotW, rotH))
                    {
                        placedRect = right;
                    }
                }
                else if (placedRect is null)
                {
                    // Each offset is tried in order under the same rejection rules. These spots
                    // are never right at the apex, so every one gets a leader.
                    foreach (var (dx, dy) in baseOffsets)
                    {
                        var candidate = RectFromCenter(px + dx - centerFromMid.X,
                            py + dy - centerFromMid.Y, rotW, rotH);
                        if (!RectFitsPlot(candidate, rotW, rotH))
                        {
                            continue;
                        }

                        if (placed.Any(r => r.IntersectsWith(candidate)))
                        {
                            continue;
                        }

                        if (ClashesApex(candidate))
                        {
                            continue;
                        }

                        if (!isSelected && !overlayPeak && !tightPlot && SignalCrossesRect(s, candidate))
                        {
                            continue;
                        }

                        placedRect = candidate;
                        forced = true;
                        break;
                    }
                }

                // A selected peak always gets a rectangle, even one overlapping others, because
                // ForceSelectedPeakLabelRect never returns null for a plot at least 2 px in each
                // dimension.
                if (placedRect is null && isSelected)
                {
                    placedRect = ForceSelectedPeakLabelRect(px, py, rotW, rotH, out forced);
                }

                // In a tight plot, other peaks may also use the forced spot, but only when overlap
                // avoidance is off or the spot is free.
                if (placedRect is null && tightPlot)
                {
                    var f = ForceSelectedPeakLabelRect(px, py, rotW, rotH, out bool fallbackLeader);
                    if (f is SKRect fr && (!AvoidPeakLabelOverlap || !placed.Any(r => r.IntersectsWith(fr))))
                    {
                        placedRect = fr;
                        forced = fallbackLeader;
                    }
                }

                // The attach point for the leader is derived back from the final rectangle, so it
                // follows any clamping.
                if (placedRect is SKRect r)
                {
                    placed.Add(r);
                    float midX = r.MidX + centerFromMid.X, midY = r.MidY + centerFromMid.Y;
                    results.Add(new PlacedPeakLabel(peak, r, lines, px, py, forced, boxW, boxH, midX, midY));
                }
            }

            return results;
        }

        // Local helpers for LayoutPeakLabels
        static SKPoint PeakLabelLowestCharSideCenterLocal(float w, float h, float fontSpacing,
            SKFontMetrics metrics, float rotationDegrees)
        {
            // The local point is at the left end of the box, at the first text line's baseline
            // (half-height offset plus one spacing minus descent), raised by half a character
            // height. It is then rotated; for example, at 90° the point (x, y) becomes (−y, x).
            float localY = -h / 2 + fontSpacing - metrics.Descent;
            float localX = -w / 2;
            float charH = metrics.CapHeight > 1 ? metrics.CapHeight : Math.Max(fontSpacing * 0.7f, 1);
            float sideY = localY - charH * 0.5f;
            float rad = rotationDegrees * MathF.PI / 180f;
            float cos = MathF.Cos(rad), sin = MathF.Sin(rad);
            return new SKPoint(localX * cos - sideY * sin, localX * sin + sideY * cos);
        }

        /// <summary>
        /// Builds a rectangle of the given size centred on (midX, midY).
        /// </summary>
        static SKRect RectFromCenter(float midX, float midY, float boxW, float boxH) =>
            SKRect.Create(midX - (boxW / 2), midY - (boxH / 2), boxW, boxH);

        /// <summary>
        /// Accepts only rectangles still at full size and lying entirely inside the plot.
        /// </summary>
        bool RectFitsPlot(SKRect rect, float boxW, float boxH)
        {
            return rect.Width >= boxW - 0.5f && rect.Height >= boxH - 0.5f
                   && rect.Left >= PlotRect.Left && rect.Right <= PlotRect.Right
                   && rect.Top >= PlotRect.Top && rect.Bottom <= PlotRect.Bottom;
        }

        /// <summary>
        /// Shifts without resizing. If the rectangle is larger than the plot, the later right and
        /// bottom shifts win, so it can still stick out at the left or top and fail RectFitsPlot.
        /// </summary>
        void ClampRectToPlot(ref SKRect rect)
        {
            if (rect.Left < PlotRect.Left)
            {
                rect.Offset(PlotRect.Left - rect.Left, 0);
            }

            if (rect.Right > PlotRect.Right)
            {
                rect.Offset(PlotRect.Right - rect.Right, 0);
            }

            if (rect.Top < PlotRect.Top)
            {
                rect.Offset(0, PlotRect.Top - rect.Top);
            }

            if (rect.Bottom > PlotRect.Bottom)
            {
                rect.Offset(0, PlotRect.Bottom - rect.Bottom);
            }
        }

        /// <summary>
        /// Shrinks the box to fit within the plot less 2 px, then tries, in order: left-above the
        /// apex, right-above it, below it and the plot's top-left corner, clamping each into the
        /// plot. needsLeader is always true; the last resort sits 1 px in from the top-left corner.
        /// It returns null only for a degenerate plot.
        /// </summary>
        SKRect? ForceSelectedPeakLabelRect(float apexPx, float apexPy, float boxW, float boxH, out bool needsLeader)
        {
            needsLeader = true;
            if (PlotRect.Width < 2 || PlotRect.Height < 2)
            {
                return null;
            }

            float w = Math.Min(boxW, PlotRect.Width - 2);
            float h = Math.Min(boxH, PlotRect.Height - 2);
            if (w < 1 || h < 1)
            {
                return null;
            }

            (float cx, float cy)[] centers =
            [
                (apexPx - 8 - (w / 2), apexPy - 8),
                (apexPx + 8 + (w / 2), apexPy - 8),
                (apexPx, apexPy + 12 + (h / 2)),
                (PlotRect.Left + 4 + (w / 2), PlotRect.Top + 4 + (h / 2))
            ];
            foreach (var (cx, cy) in centers)
            {
                var r = SKRect.Create(cx - (w / 2), cy - (h / 2), w, h);
                ClampRectToPlot(ref r);
                if (r.Width >= w - 0.5f && r.Height >= h - 0.5f
                    && r.Left >= PlotRect.Left && r.Right <= PlotRect.Right
                    && r.Top >= PlotRect.Top && r.Bottom <= PlotRect.Bottom)
                {
                    return r;
                }
            }

            return SKRect.Create(PlotRect.Left + 1, PlotRect.Top + 1, w, h);
        }

        /// <summary>
        /// Priority order: selected peaks (higher apex, then larger area), then the tallest peak
        /// inside the recognition window, then the peak nearest the expected RT, then all the rest
        /// by apex and area. The seen set keeps each peak from being added twice.
        /// </summary>
        List<PeakLabelCandidate> OrderPeaksForLabeling(List<PeakLabelCandidate> peaks)
        {
            if (peaks.Count <= 1)
            {
                return peaks;
            }

            var ordered = new List<PeakLabelCandidate>(peaks.Count);
            var seen = new HashSet<PeakIntegration>();

            void Take(PeakLabelCandidate c)
            {
                if (!seen.Add(c.Peak))
                {
                    return;
                }

                ordered.Add(c);
            }

            foreach (var c in peaks.Where(c => c.Peak.Fill == PeakFillKind.SelectedRt)
                         .OrderByDescending(c => c.ApexY)
                         .ThenByDescending(c => c.Area))
            {
                Take(c);
            }

            double? correctedRt = CorrectedExpectedRt is double corrected && double.IsFinite(corrected)
                ? corrected
                : null;

            double? recognitionHalf = RtRecognitionWindow is double win && win > 0 && double.IsFinite(win)
                ? win * 0.5
                : null;

            if (correctedRt is double expectedRt && recognitionHalf is double half)
            {
                PeakLabelCandidate? affinity = null;
                foreach (var c in peaks)
                {
                    if (seen.Contains(c.Peak)
                        || c.ApexX < expectedRt - half || c.ApexX > expectedRt + half)
                    {
                        continue;
                    }

                    if (!affinity.HasValue || c.ApexY > affinity.Value.ApexY
                                           || (c.ApexY == affinity.Value.ApexY
                                               && c.Area > affinity.Value.Area))
                    {
                        affinity = c;
                    }
                }

                if (affinity is PeakLabelCandidate chosen)
                {
                    Take(chosen);
                }
            }

            if (correctedRt is double nearestExpectedRt)
            {
                PeakLabelCandidate? nearest = null;
                double nearestDistance = double.PositiveInfinity;
                foreach (var c in peaks)
                {
                    if (seen.Contains(c.Peak))
                    {
                        continue;
                    }

                    double distance = Math.Abs(c.ApexX - nearestExpectedRt);
                    if (distance > nearestDistance)
                    {
                        continue;
                    }

                    // On an exact distance tie, the higher apex wins, then the larger area;
                    // otherwise the earlier candidate stays.
                    if (distance == nearestDistance && nearest.HasValue
                        && (c.ApexY < nearest.Value.ApexY
                            || (c.ApexY == nearest.Value.ApexY && c.Area <= nearest.Value.Area)))
                    {
                        continue;
                    }

                    nearestDistance = distance;
                    nearest = c;
                }

                if (nearest is PeakLabelCandidate selected)
                {
                    Take(selected);
                }
            }

            foreach (var c in peaks.OrderByDescending(c => c.ApexY)
                         .ThenByDescending(c => c.Area))
            {
                Take(c);
            }

            return ordered;
        }

        /// <summary>
        /// Samples the trace every 3 px across the rectangle's width and reports a crossing when
        /// any interpolated trace pixel lies within the rectangle's vertical span.
        /// </summary>
        bool SignalCrossesRect(ChartSeries series, SKRect r)
        {
            if (series.Count < 2)
            {
                return false;
            }

            const float step = 3f;
            for (float tx = r.Left; tx <= r.Right; tx += step)
            {
                double x = PxToX(tx);
                float py = YToPx(InterpolateY(series, x));
                if (py >= r.Top && py <= r.Bottom)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Leaders are drawn before each label's text in a half-transparent muted colour. Rotated
        /// text is centred on the rectangle; unrotated text starts 2 px in from the rectangle's
        /// top-left.
        /// </summary>
        void DrawPeakLabels(SKCanvas canvas, List<PlacedPeakLabel> layout)
        {
            float labelFontSize = ResolvePeakLabelFontSize();
            using var font = new SKFont(SKTypeface.Default, labelFontSize, 1f, 0f);
            using var paint = new SKPaint { IsAntialias = true, Color = Theme.Foreground };
            using var leader = new SKPaint
            {
                IsAntialias = true,
                Style = SKPaintStyle.Stroke,
                StrokeWidth = 1f,
                Color = Theme.MutedForeground.WithAlpha(128)
            };

            float rotDeg = PeakLabelRotation;
            bool rotated = Math.Abs(rotDeg % 360f) > 0.01f;

            foreach (var lab in layout)
            {
                if (lab.NeedsLeader)
                {
                    float ax = lab.AttachPx, ay = lab.AttachPy;
                    var ld = new SKPathBuilder();
                    ld.MoveTo(lab.ApexPx, lab.ApexPy);
                    float cx = (lab.ApexPx + ax) / 2 + (ay > lab.ApexPy ? 6f : -6f);
                    float cy = (lab.ApexPy + ay) / 2;
                    ld.QuadTo(cx, cy, ax, ay);
                    using var path = ld.Detach();
                    canvas.DrawPath(path, leader);
                }

                if (rotated)
                {
                    canvas.Save();
                    canvas.Translate(lab.Rect.MidX, lab.Rect.MidY);
                    canvas.RotateDegrees(rotDeg);
                    // The first baseline places the block of lines vertically centred on the
                    // rotated origin.
                    float y = -lab.ContentH / 2 + font.Spacing - font.Metrics.Descent;
                    foreach (var line in lab.Lines)
                    {
                        canvas.DrawText(line, 0, y, SKTextAlign.Center, font, paint);
                        y += font.Spacing;
                    }

                    canvas.Restore();
                }
                else
                {
                    // The first baseline is the 2 px padding plus one line spacing minus the
                    // descent.
                    float baseline = lab.Rect.Top + 2 + font.Spacing - font.Metrics.Descent;
                    foreach (var line in lab.Lines)
                    {
                        canvas.DrawText(line, lab.Rect.Left + 2, baseline, SKTextAlign.Left, font, paint);
                        baseline += font.Spacing;
                    }
                }
            }
        }

        /// <summary>
        /// The Rect is the placed box in plot pixels, and ApexPx/ApexPy is the anchor pixel.
        /// NeedsLeader comes from the forced flag in layout, and AttachPx/AttachPy is where the
        /// leader ends on the label. ContentW/ContentH is the unpadded text size.
        /// </summary>
        readonly record struct PlacedPeakLabel(
            PeakIntegration Peak, SKRect Rect, string[] Lines,
            float ApexPx, float ApexPy, bool NeedsLeader,
            float ContentW, float ContentH, float AttachPx, float AttachPy);

        /// <summary>
        /// Returns the largest Y among samples inside the peak span and the X of its first
        /// occurrence. When no sample falls inside, the result is (BegX, 0).
        /// </summary>
        protected static (double ApexX, double Apex) FindApex(ChartSeries s, PeakIntegration peak)
        {
            int n = s.Count;
            int first = LowerBound(s.X, n, peak.BegX), last = UpperBound(s.X, n, peak.EndX) - 1;
            double ax = peak.BegX, max = double.MinValue;
            for (int i = Math.Max(0, first); i <= Math.Min(n - 1, last); i++)
            {
                if (s.Y[i] > max)
                {
                    max = s.Y[i];
                    ax = s.X[i];
                }
            }

            return (ax, max == double.MinValue ? 0 : max);
        }

        /// <summary>
        /// Interpolates linearly and holds the end values outside the sampled range; an empty
        /// series gives 0. For example, with X = [0, 1, 2], Y = [10, 20, 40] and LowerBound
        /// returning 2 for x = 1.5: t = 0.5, giving 20 + 20 × 0.5 = 30.
        /// </summary>
        public static double InterpolateY(ChartSeries s, double x)
        {
            int n = s.Count;
            if (n == 0)
            {
                return 0;
            }

            int i = LowerBound(s.X, n, x);
            if (i <= 0)
            {
                return s.Y[0];
            }

            if (i >= n)
            {
                return s.Y[n - 1];
            }

            double x0 = s.X[i - 1], x1 = s.X[i];
            // Duplicate or near-duplicate X values would divide by almost zero, so the later
            // sample's Y is returned instead.
            if (x1 - x0 < 1e-15)
            {
                return s.Y[i];
            }

            double t = (x - x0) / (x1 - x0);
            return s.Y[i - 1] + (s.Y[i] - s.Y[i - 1]) * t;
        }

        readonly record struct PeakLabelCandidate(
            PeakIntegration Peak, ChartSeries Series,
            double ApexX, double ApexY, float Px, float Py, double Area);

        /// <summary>
        /// The down arrow shows where a click would select a peak; elsewhere, with editing enabled,
        /// the cross shows a click would start a baseline or drag.
        /// </summary>
        protected override ChartCursor PlotCursorHint(SKPoint p)
        {
            if (!AllowManualIntegration)
            {
                return ChartCursor.Default;
            }

            return _edit == EditMode.None && FindSelectablePeakIndex(p) >= 0
                ? ChartCursor.DownArrow
                : ChartCursor.Cross;
        }

        /// <summary>
        /// Priority of a left press: ctrl splits the peak under the pointer; a press near an
        /// endpoint starts a drag; a press in the top band over a peak raises selection; anything
        /// else starts a new baseline. Snapshots are taken only for the paths that change Peaks.
        /// </summary>
        protected override void OnPlotLeftDown(SKPoint p, bool ctrl)
        {
            if (!AllowManualIntegration)
            {
                return;
            }

            if (TargetSeries() is not { } s)
            {
                return;
            }

            double x = PxToX(p.X);
            if (ctrl)
            {
                SplitPeakAt(x);
                _edit = EditMode.None;
                _ctrlSplitPreviewX = null;
                return;
            }

            if (FindMarker(p) is { } marker)
            {
                EnsureSnapshot();
                _edit = marker.isBegin ? EditMode.MoveBegin : EditMode.MoveEnd;
                _editPeak = marker.peak;
                return;
            }

            if (FindSelectablePeakIndex(p) >= 0)
            {
                PeakSelectCommitted?.Invoke(x);
                _edit = EditMode.None;
                return;
            }

            EnsureSnapshot();
            _edit = EditMode.NewBaseline;
            // Both ends start at the press point, so the rubber band begins with zero length and
            // OnPlotLeftMove stretches the end.
            double by0 = ClampBaselineY(s, x, PxToY(p.Y));
            _newBegX = _newEndX = x;
            _newBegY = _newEndY = by0;
        }

        /// <summary>
        /// Updates the rubber band or the dragged endpoint on each move. A drag clamps against the
        /// dragged peak's own series, while a new baseline uses the target series; nothing moves
        /// without a target series.
        /// </summary>
        protected override void OnPlotLeftMove(SKPoint p)
        {
            if (_edit == EditMode.None)
            {
                return;
            }

            var s = TargetSeries();
            if (s is null)
            {
                return;
            }

            double x = PxToX(p.X);
            if ((_edit is EditMode.MoveBegin or EditMode.MoveEnd) && ValidPeak(_editPeak)
                && PeakSeries(Peaks[_editPeak]) is { } ps)
            {
                s = ps;
            }

            double by = ClampBaselineY(s, x, PxToY(p.Y));
            switch (_edit)
            {
                case EditMode.NewBaseline:
                    _newEndX = x;
                    _newEndY = by;
                    break;
                case EditMode.MoveBegin:
                    if (ValidPeak(_editPeak))
                    {
                        Peaks[_editPeak].BegX = x;
                        Peaks[_editPeak].BegBaseline = by;
                        // The label is refreshed on every move, so resolver-generated text follows
                        // the drag live.
                        RefreshPeakLabel(Peaks[_editPeak]);
                    }

                    break;
                case EditMode.MoveEnd:
                    if (ValidPeak(_editPeak))
                    {
                        Peaks[_editPeak].EndX = x;
                        Peaks[_editPeak].EndBaseline = by;
                        RefreshPeakLabel(Peaks[_editPeak]);
                    }

                    break;
            }
        }

        /// <summary>
        /// Commits the gesture. A new baseline becomes a manual SelectedRt peak on the target
        /// series only if it spans more than 1 % of the visible X range; for example, a view of
        /// 0..10 needs a width above 0.1. A dragged peak is reordered, marked Manual and reported.
        /// </summary>
        protected override void OnPlotLeftUp(SKPoint p)
        {
            if (_edit == EditMode.NewBaseline)
            {
                double newBegX = _newBegX;
                double newBegY = _newBegY;
                double newEndX = _newEndX;
                double newEndY = _newEndY;
                if (newBegX > newEndX)
                {
                    (newBegX, newEndX) = (newEndX, newBegX);
                    (newBegY, newEndY) = (newEndY, newBegY);
                }

                if (newEndX - newBegX > (ViewXMax - ViewXMin) * 0.01)
                {
                    var pk = new PeakIntegration
                    {
                        BegX = newBegX,
                        EndX = newEndX,
                        BegBaseline = newBegY,
                        EndBaseline = newEndY,
                        Kind = IntegrationKind.Manual,
                        Fill = PeakFillKind.SelectedRt,
                        SeriesIndex = TargetSeriesIndex()
                    };
                    RefreshPeakLabel(pk);
                    Peaks.Add(pk);
                    ManualIntegrationCommitted?.Invoke(pk);
                }
            }
            else if (_edit is EditMode.MoveBegin or EditMode.MoveEnd)
            {
                if (ValidPeak(_editPeak))
                {
                    NormalizePeak(Peaks[_editPeak]);
                    Peaks[_editPeak].Kind = IntegrationKind.Manual;
                    RefreshPeakLabel(Peaks[_editPeak]);
                    var result = ClonePeak(Peaks[_editPeak]);
                    ManualIntegrationCommitted?.Invoke(result);
                }
            }

            // Edit state is cleared on every release, including a released ctrl-split and
            // too-short baselines.
            _edit = EditMode.None;
            _editPeak = -1;
            _ctrlSplitPreviewX = null;
        }

        /// <summary>
        /// Restores fresh copies of the snapshot but keeps the snapshot, so repeated resets keep
        /// returning to the state from before editing.
        /// </summary>
        protected override void OnPlotLeftDoubleClick(SKPoint p)
        {
            if (_autoSnapshot is not null)
            {
                Peaks.Clear();
                foreach (var pk in _autoSnapshot)
                {
                    Peaks.Add(ClonePeak(pk));
                }
            }

            _edit = EditMode.None;
            _editPeak = -1;
            _ctrlSplitPreviewX = null;
            IntegrationResetCommitted?.Invoke();
            Invalidate();
        }

        /// <summary>
        /// Holding ctrl while moving shows the split preview at the pointer X; releasing ctrl or
        /// leaving the plot clears it.
        /// </summary>
        protected override void OnPlotPointerMove(SKPoint p, bool ctrl)
        {
            if (AllowManualIntegration && ctrl)
            {
                _ctrlSplitPreviewX = PxToX(p.X);
                return;
            }

            _ctrlSplitPreviewX = null;
        }

        protected override void OnPlotPointerMoveOutside() => _ctrlSplitPreviewX = null;

        /// <summary>
        /// Replaces the containing peak with two manual peaks that meet at x on the old baseline.
        /// For example, splitting 1..3 at 2 gives a left 1..2 (SelectedRt) and a right 2..3
        /// (Alternate). Tag, Label and FillColor are not carried over. Inserting right and then
        /// left at the same index leaves left first.
        /// </summary>
        void SplitPeakAt(double x)
        {
            int i = FindPeakContaining(x);
            if (i < 0)
            {
                return;
            }

            EnsureSnapshot();
            var old = Peaks[i];
            double yb = old.BaselineAt(x);
            var left = new PeakIntegration
            {
                BegX = old.BegX,
                EndX = x,
                BegBaseline = old.BegBaseline,
                EndBaseline = yb,
                Kind = IntegrationKind.Manual,
                Fill = PeakFillKind.SelectedRt,
                SeriesIndex = old.SeriesIndex
            };
            var right = new PeakIntegration
            {
                BegX = x,
                EndX = old.EndX,
                BegBaseline = yb,
                EndBaseline = old.EndBaseline,
                Kind = IntegrationKind.Manual,
                Fill = PeakFillKind.Alternate,
                SeriesIndex = old.SeriesIndex
            };
            Peaks.RemoveAt(i);
            Peaks.Insert(i, right);
            Peaks.Insert(i, left);
            PeakSplitCommitted?.Invoke(x);
        }

        /// <summary>
        /// The dragged peak during an endpoint drag; otherwise the peak whose marker is under the
        /// hover point; otherwise -1.
        /// </summary>
        int ActiveIntegrationPeakIndex()
        {
            if (_edit is EditMode.MoveBegin or EditMode.MoveEnd)
            {
                return _editPeak;
            }

            if (HoverPoint is SKPoint p)
            {
                var hit = FindMarker(p);
                if (hit is not null)
                {
                    return hit.Value.peak;
                }
            }

            return -1;
        }

        /// <summary>
        /// Peak tooltips take priority over signal tooltips.
        /// </summary>
        protected override string HitTest(SKPoint p) =>
            TryHitPeakTooltip(p, out var t, out _, out _) ? t : TryHitSignalTooltip(p);

        protected override bool TryGetHoverTooltip(SKPoint p, out string text, out SKPoint anchor, out TooltipPlacement placement)
        {
            if (TryHitPeakTooltip(p, out text, out anchor, out placement))
            {
                return true;
            }

            text = TryHitSignalTooltip(p);
            anchor = p;
            placement = TooltipPlacement.NearPointer;
            return text is not null;
        }

        /// <summary>
        /// The first peak in list order whose trace-to-baseline band (with 4 px slack) holds the
        /// pointer wins. The RT shown is the span midpoint, not the apex; for example, a span of
        /// 2.0..2.4 shows 2.2.
        /// </summary>
        bool TryHitPeakTooltip(SKPoint p, out string text, out SKPoint anchor, out TooltipPlacement placement)
        {
            text = null;
            anchor = p;
            placement = TooltipPlacement.NearPointer;
            double x = PxToX(p.X);
            foreach (var pk in Peaks)
            {
                if (pk.IsOriginalAutoOverlay || x < pk.BegX || x > pk.EndX)
                {
                    continue;
                }

                var s = PeakSeries(pk);
                if (s is null)
                {
                    continue;
                }

                float yTrace = YToPx(InterpolateY(s, x));
                float yBase = YToPx(pk.BaselineAt(x));
                float yMin = Math.Min(yTrace, yBase), yMax = Math.Max(yTrace, yBase);
                if (p.Y < yMin - 4 || p.Y > yMax + 4)
                {
                    continue;
                }

                var loc = Localization;
                string kind = pk.Kind == IntegrationKind.Manual ? loc.Translate("Manual") : loc.Translate("Auto");
                // Overlay peaks show their series name when it has one; others show their label,
                // falling back to the series name.
                string peakName = s.Role == SignalRole.Overlay && !string.IsNullOrEmpty(s.Name) ? s.Name
                    : string.IsNullOrEmpty(pk.Label) ? s.Name : pk.Label;
                double rt = (pk.BegX + pk.EndX) * 0.5;
                text =
                    $"{peakName}\n{loc.Translate("RT")}: {loc.Number(rt, 3)}\n{loc.Translate("Integration")}: {kind}";

                // Overlay tooltips anchor below the baseline at the clamped midpoint instead of
                // following the pointer.
                if (s.Role == SignalRole.Overlay)
                {
                    double clampedRt = Math.Clamp(rt, ViewXMin, ViewXMax);
                    anchor = new SKPoint(XToPx(clampedRt), YToPx(pk.BaselineAt(clampedRt)));
                    placement = TooltipPlacement.BottomCenter;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        /// Picks the series whose interpolated trace lies vertically closest to the pointer, within
        /// 7 px, and reports X and the interpolated Y. Series with fewer than 2 samples are
        /// ignored.
        /// </summary>
        string TryHitSignalTooltip(SKPoint p)
        {
            double x = PxToX(p.X);
            ChartSeries best = null;
            float bestDist = 7f;
            foreach (var s in Series)
            {
                if (s.Count < 2)
                {
                    continue;
                }

                float d = Math.Abs(YToPx(InterpolateY(s, x)) - p.Y);
                if (d < bestDist)
                {
                    bestDist = d;
                    best = s;
                }
            }

            if (best is null)
            {
                return null;
            }

            double yv = InterpolateY(best, x);
            var loc = Localization;
            string name = string.IsNullOrEmpty(best.Name) ? loc.Translate("Signal") : best.Name;
            return $"{name}\nX: {loc.Number(x, 3)}\nY: {loc.AxisNumber(yv, 1)}";
        }
    }
}
