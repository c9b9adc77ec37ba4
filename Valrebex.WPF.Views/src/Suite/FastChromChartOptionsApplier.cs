using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Chart.Core;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>
    /// Applies a <see cref="FastFieldChartOptions"/> snapshot onto a
    /// <see cref="AnalyteChromatogramChart"/>. The helper carries no
    /// UI-layer state; every input is a parameter.
    /// </summary>
    internal static class FastChromChartOptionsApplier
    {
        /// <summary>
        /// Apply <paramref name="opts"/> onto <paramref name="chart"/>: title
        /// composition, display flags (fills/integration/labels/RT lines),
        /// axes, and font. The title is composed for the active
        /// <paramref name="chartSignal"/> / <paramref name="qualifierSlot"/>
        /// slot.
        /// </summary>
        public static void Apply(
            AnalyteChromatogramChart chart,
            FastFieldChartOptions opts,
            Result result,
            bool hasExpectedRt,
            bool hasRtWindow,
            Signal chartSignal = null,
            int? qualifierSlot = null)
        {
            string title = FastPlotSegmentComposer.ComposeTitle(
                opts.TitleSegments,
                result,
                chartSignal,
                qualifierSlot);
            chart.ShowTitle = !string.IsNullOrWhiteSpace(title);
            // A null title becomes empty so the chart never holds null; ShowTitle is false for
            // whitespace-only titles too.
            chart.Title = title ?? "";
            chart.ShowPeakFills = opts.ShowPeakFills;
            chart.ShowIntegration = opts.ShowIntegration;
            chart.ZoomAcceptedPeak = opts.ZoomAcceptedPeak;
            // Labels show only if at least one marker segment is enabled.
            chart.ShowPeakLabels = opts.MarkerLabelSegments.Exists(s => s.Enabled);
            chart.LabelSelectedPeakOnly = opts.LabelSelectedPeakOnly;
            chart.ShowExpectedRtLine = opts.ShowExpectedRt && hasExpectedRt;
            // The window line needs an expected RT as well, since the window is drawn around that
            // retention time.
            chart.ShowRtRecognitionWindow = opts.ShowRtWindow && hasExpectedRt && hasRtWindow;
            // Indicators show only when the chart already holds some.
            chart.ShowIndicators = chart.Indicators.Count > 0;
            // Chart context menu "Font Size..." overrides both title and
            // tick/axis label sizes together when set.
            var ctxFont = FastChartFont.ResolveOptional();
            // With no override set, the chart keeps whatever font sizes it already had; nothing is
            // reset here.
            if (ctxFont.HasValue)
            {
                float s = ctxFont.Value;
                chart.FontSize = s;
                chart.TitleFontSize = s;
                // Also drive the compact-surface font so the compact
                // axis strips match the options Font Size.
                chart.Compact.FontSize = s;
            }
            // Axes are applied after the font override, so compact strips are measured with the
            // current compact font size.
            ApplyAxes(chart, opts);
        }

        /// <summary>
        /// Hide / freeze axis labels — for Compact charts the layout strips
        /// themselves are toggled via the compact-settings flags
        /// (<c>ShowAxes</c> drives whether the bars exist,
        /// <c>ShowAxisTitles</c> drives whether the label strings paint
        /// inside them).
        /// </summary>
        public static void ApplyAxes(Fast.Chart.ChartBase chart, FastFieldChartOptions opts)
        {
            bool showLabels = opts.ShowAxisTitles;
            if (chart.Surface == ChartSurfaceMode.CompactCell)
            {
                if (!opts.ShowAxes)
                {
                    chart.Compact.ShowAxes = false;
                    chart.Compact.ShowAxisTitles = false;
                    // Zero-size strips leave no reserved space, so the plot can use the full
                    // surface when axes are hidden.
                    chart.Compact.XAxisHeight = 0f;
                    chart.Compact.YAxisWidth = 0f;
                }
                else
                {
                    chart.Compact.ShowAxes = true;
                    chart.Compact.ShowAxisTitles = showLabels;
                    // Size the axis strips to the measured label extents.
                    using var nameFont = new SkiaSharp.SKFont(
                        SkiaSharp.SKTypeface.Default,
                        chart.Compact.FontSize is float f && f > 0f ? f : 10f,
                        1f, 0f);
                    chart.Compact.XAxisHeight = chart.Compact.MeasureXAxisHeight(nameFont, chart.XAxis);
                    // The 0 to 100 range is passed as fixed bounds for measuring tick labels, not
                    // the data range.
                    chart.Compact.YAxisWidth = chart.Compact.MeasureYAxisWidth(nameFont, chart.YAxis, 0, 100, chart.Localization);
                }
            }
            else
            {
                chart.XAxis.Visible = opts.ShowAxes;
                chart.YAxis.Visible = opts.ShowAxes;
                if (!showLabels)
                {
                    // Clearing the title removes it from the axis; turning labels back on later
                    // does not restore it here.
                    chart.XAxis.Title = null;
                    chart.YAxis.Title = null;
                }
            }
        }
    }
}
