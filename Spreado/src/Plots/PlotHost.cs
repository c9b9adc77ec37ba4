/*
 * Turns a visualization call's parameters into either a lazily rendered on-screen plot or PNG
 * bytes. Parameters are read into a PlotCall, whose kind is given or else inferred from the
 * parameter count. Sample and compound names are resolved through SelectionContext, falling back
 * to the trimmed raw text, and the options for the plot's kind are read from
 * VSampleWorkbookSettings. TryRenderPlotPng sends the request through TryBuildChart to one of four
 * builders; each looks up batch data and returns null when nothing is found, and ChartPngExport
 * encodes the result. The lazy control holds a render callback that re-reads the options for its
 * kind on every render, so settings changes show without rebuilding the control.
 */
using System;
using System.Collections.Generic;
using Fast.Chart;
using Fast.Chart.Charts;
using GrapeCity.CalcEngine;
using Valrebex.Core.Models.Run;
using Spreado.Data;
using Spreado.Design;
using Spreado.Functions.Abstractions;
using Spreado.Functions.Visual;

namespace Spreado.Plots
{
    /// <summary>
    /// Built-in Spreado visualization plots. On the UI thread each plot resolves to a
    /// <see cref="LazyPlotControl"/>. PNG export builds charts via <see cref="TryBuildChart"/>.
    /// </summary>
    internal static class PlotHost
    {
        /// <summary>
        /// Returns a placeholder border when no batch is loaded; otherwise returns a
        /// LazyPlotControl that calls back for PNG bytes at whatever width and height it asks for.
        /// </summary>
        internal static System.Windows.UIElement CreateLazyPlot(PlotKind kind, VisualizationData data)
        {
            // The kind is passed in here, so the parameter-count inference in ReadPlotCall is
            // bypassed.
            PlotCall call = ReadPlotCall(data, kind);
            // These options seed the render callback below; later renders re-read only the slot
            // for this kind and keep the rest as captured here.
            PlotOptionSet liveOptions = ReadLiveOptions(call.Kind);
            if (BatchAccess.CurrentBatch is null)
            {
                return EmptyPlot("No batch loaded");
            }

            // SelectionContext resolution takes precedence, and the trimmed literal is used when
            // it returns null; SamplePath is never null because ReadPlotCall substitutes an empty
            // string.
            string sample = SelectionContext.ResolveSamplePath(call.SamplePath) ?? call.SamplePath.Trim();
            string compound = SelectionContext.ResolveCompoundName(call.CompoundName) ?? call.CompoundName.Trim();
            // The label prefers the compound, then the sample, then "Not found"; for example, an
            // empty compound and sample "A.d" give "A.d".
            string label = string.IsNullOrWhiteSpace(compound)
                ? string.IsNullOrWhiteSpace(sample) ? "Not found" : sample
                : compound;

            // Both closures capture the sample and compound resolved above, so later renders and
            // revision checks reuse these names rather than resolving them again.
            return new LazyPlotControl(
                PlotCache.Generation,
                call.Kind,
                sample,
                compound,
                call.Overlay,
                liveOptions.HideAxis(call.Kind),
                (width, height) =>
                {
                    // Only this kind's workbook settings are re-read on each render, so edits to
                    // them show up on the next render.
                    PlotOptionSet opts = RefreshLiveOptions(call.Kind, liveOptions);
                    return TryRenderPlotPng(
                        call.Kind,
                        sample,
                        compound,
                        call.Overlay,
                        opts.HideAxis(call.Kind),
                        width,
                        height,
                        opts.Sample,
                        opts.Compound,
                        opts.Calibration,
                        opts.Qualifier,
                        call.UseOriginalIntegration);
                },
                () => PlotRevision.GetForKind(call.Kind, sample, compound, call.Overlay),
                data,
                label);
        }

        /// <summary>
        /// Builds the chart at width by height, passes scale only to the encoder, and returns
        /// whatever Encode produces, including when TryBuildChart returns null.
        /// </summary>
        internal static byte[]? TryRenderPlotPng(
            PlotKind kind,
            string samplePath,
            string compoundName,
            int overlay,
            bool hideAxis,
            int width,
            int height,
            VSamplePlotOptions sampleOptions,
            VCompoundPlotOptions? compoundOptions = null,
            VCalibrationPlotOptions? calibrationOptions = null,
            VQualifierPlotOptions? qualifierOptions = null,
            bool useOriginalIntegration = false,
            float scale = 1.0f)
        {
            return ChartPngExport.Encode(
                TryBuildChart(
                    kind,
                    samplePath,
                    compoundName,
                    overlay,
                    hideAxis,
                    width,
                    height,
                    sampleOptions,
                    compoundOptions,
                    calibrationOptions,
                    qualifierOptions,
                    useOriginalIntegration),
                width,
                height,
                scale);
        }

        /// <summary>
        /// Renders a visualization to PNG using the current plot options.
        /// </summary>
        internal static byte[]? TryRenderVisualizationPng(VisualizationData data, int width, int height, float scale = 1.0f)
        {
            // A null data argument yields null rather than reaching ReadPlotCall, which reads
            // data.Parameters.
            if (data is null)
            {
                return null;
            }

            // No kind is given here, so it is inferred from the parameter count, unlike
            // CreateLazyPlot.
            PlotCall call = ReadPlotCall(data);
            PlotOptionSet opts = ReadLiveOptions(call.Kind);
            // Names are resolved on every call here, because nothing is cached between calls on
            // this path.
            return TryRenderPlotPng(
                call.Kind,
                SelectionContext.ResolveSamplePath(call.SamplePath) ?? call.SamplePath.Trim(),
                SelectionContext.ResolveCompoundName(call.CompoundName) ?? call.CompoundName.Trim(),
                call.Overlay,
                opts.HideAxis(call.Kind),
                width,
                height,
                opts.Sample,
                opts.Compound,
                opts.Calibration,
                opts.Qualifier,
                call.UseOriginalIntegration,
                scale);
        }

        /// <summary>
        /// Expected layout: index 2 is the sample path, index 3 is the compound name when there are
        /// more than 3 parameters, and index 4 is a bool for Compound or an int for Qualifier. For
        /// example, a Compound call with 5 parameters and true at index 4 gives useOriginalInt true
        /// and overlay 1; a Qualifier call with 4 parameters gives overlay 0.
        /// </summary>
        private static PlotCall ReadPlotCall(VisualizationData data, PlotKind? kind = null)
        {
            int parameterCount = data.Parameters.Count;
            PlotKind resolvedKind = kind ?? InferPlotKind(parameterCount);
            string samplePath = data.GetString(2) ?? string.Empty;
            string compoundName = parameterCount > 3 ? data.GetString(3) ?? string.Empty : string.Empty;
            bool useOriginalInt = resolvedKind == PlotKind.Compound
                && parameterCount > 4
                && data.GetBool(4);
            int overlay = resolvedKind == PlotKind.Qualifier
                ? parameterCount > 4 ? data.GetInt(4) : 0
                : useOriginalInt ? 1 : 0;
            return new PlotCall(resolvedKind, samplePath, compoundName, overlay, useOriginalInt);
        }

        /// <summary>
        /// Only the slot matching the kind is loaded from workbook settings. The Sample slot is
        /// non-nullable, so other kinds get a fresh default there, while the other unmatched slots
        /// stay null.
        /// </summary>
        private static PlotOptionSet ReadLiveOptions(PlotKind kind)
        {
            VSamplePlotOptions sampleOpts = kind == PlotKind.Sample
                ? VSampleWorkbookSettings.GetCurrent()
                : VSamplePlotOptions.CreateDefault();
            VCompoundPlotOptions? compoundOpts = kind == PlotKind.Compound
                ? VSampleWorkbookSettings.GetCompoundCurrent()
                : null;
            VCalibrationPlotOptions? calibrationOpts = kind == PlotKind.Calibration
                ? VSampleWorkbookSettings.GetCalibrationCurrent()
                : null;
            VQualifierPlotOptions? qualifierOpts = kind == PlotKind.Qualifier
                ? VSampleWorkbookSettings.GetQualifierCurrent()
                : null;
            return new PlotOptionSet(sampleOpts, compoundOpts, calibrationOpts, qualifierOpts);
        }

        /// <summary>
        /// Same per-kind selection as ReadLiveOptions, but unmatched slots keep the captured values
        /// instead of being reset.
        /// </summary>
        private static PlotOptionSet RefreshLiveOptions(PlotKind kind, PlotOptionSet captured)
        {
            VSamplePlotOptions sampleOpts = kind == PlotKind.Sample
                ? VSampleWorkbookSettings.GetCurrent()
                : captured.Sample;
            VCompoundPlotOptions? compoundOpts = kind == PlotKind.Compound
                ? VSampleWorkbookSettings.GetCompoundCurrent()
                : captured.Compound;
            VCalibrationPlotOptions? calibrationOpts = kind == PlotKind.Calibration
                ? VSampleWorkbookSettings.GetCalibrationCurrent()
                : captured.Calibration;
            VQualifierPlotOptions? qualifierOpts = kind == PlotKind.Qualifier
                ? VSampleWorkbookSettings.GetQualifierCurrent()
                : captured.Qualifier;
            return new PlotOptionSet(sampleOpts, compoundOpts, calibrationOpts, qualifierOpts);
        }

        /// <summary>
        /// For example, 0 to 3 parameters give Sample, 4 gives Calibration, 5 gives Compound, and 6
        /// or more give Qualifier.
        /// </summary>
        private static PlotKind InferPlotKind(int parameterCount) => parameterCount switch
        {
            <= 3 => PlotKind.Sample,
            4 => PlotKind.Calibration,
            5 => PlotKind.Compound,
            _ => PlotKind.Qualifier
        };

        private static ChartControl? TryBuildChart(
            PlotKind kind,
            string samplePath,
            string compoundName,
            int overlay,
            bool hideAxis,
            int width,
            int height,
            VSamplePlotOptions sampleOptions,
            VCompoundPlotOptions? compoundOptions = null,
            VCalibrationPlotOptions? calibrationOptions = null,
            VQualifierPlotOptions? qualifierOptions = null,
            bool useOriginalIntegration = false)
        {
            // Missing compound, qualifier or calibration options fall back to CreateDefault, while
            // sample options are always supplied; an unrecognized kind builds nothing.
            return kind switch
            {
                PlotKind.Sample => TryBuildSampleChart(samplePath, sampleOptions, width, height),
                PlotKind.Compound => TryBuildCompoundChart(samplePath, compoundName, useOriginalIntegration,
                    compoundOptions ?? VCompoundPlotOptions.CreateDefault(), width, height),
                PlotKind.Qualifier => TryBuildQualifierChart(samplePath, compoundName, overlay,
                    qualifierOptions ?? VQualifierPlotOptions.CreateDefault(), width, height),
                PlotKind.Calibration => TryBuildCalibrationChart(samplePath, compoundName,
                    calibrationOptions ?? VCalibrationPlotOptions.CreateDefault(), width, height),
                _ => null
            };
        }

        private static ChartControl? TryBuildSampleChart(string samplePath, VSamplePlotOptions options, int renderWidth, int renderHeight)
        {
            Sample? sample = BatchAccess.FindSample(samplePath);
            if (sample is null)
            {
                return null;
            }

            // Normalize is called on the passed options object itself, just before it is used to
            // build.
            options.Normalize();
            return SampleTicChartBuilder.TryBuild(sample, options, renderWidth, renderHeight);
        }

        private static ChartControl? TryBuildQualifierChart(
            string samplePath,
            string compoundName,
            int overlay,
            VQualifierPlotOptions options,
            int renderWidth,
            int renderHeight)
        {
            Compound? compound = BatchAccess.FindCompound(samplePath, compoundName);
            if (compound is null)
            {
                return null;
            }

            // Normalize runs before ToCompoundStyleOptions converts these options below.
            options.Normalize();

            AnalyteChromatogramChart chart = new()
            {
                AllowManualIntegration = false,
                ShowLegend = false
            };

            Signal? analyte;
            IReadOnlyList<PeakIntegration> peaks;
            // Overlay 0 shows the result chromatogram with its own peaks, and overlay 1 shows the
            // same signal with every qualifier's peaks. Any other value selects a single qualifier
            // signal by index.
            switch (overlay)
            {
                case 0:
                    analyte = PlotData.FindResultChromatogramSignal(compound);
                    peaks = PlotData.BuildPeaks(analyte, useOriginalIntegration: false, seriesIndex: 0,
                        highlightSelected: true, correlatePrimaryOverlayWithQuantSignal: null);
                    break;
                case 1:
                    analyte = PlotData.FindResultChromatogramSignal(compound);
                    peaks = PlotData.BuildAllQualifierPeaks(compound);
                    break;
                default:
                    // The sign is ignored and the index is zero-based; for example, both 3 and -3
                    // select qualifier index 2.
                    int qualifierIndex = overlay > 0 ? overlay - 1 : Math.Abs(overlay) - 1;
                    analyte = PlotData.FindQualifierSignal(compound, qualifierIndex);
                    Signal? resultAnalyte = PlotData.FindResultChromatogramSignal(compound);
                    // The qualifier's peaks are built with the result chromatogram signal passed
                    // for correlation, which the overlay 0 case leaves null.
                    peaks = PlotData.BuildPeaks(analyte, useOriginalIntegration: false, seriesIndex: 0,
                        highlightSelected: true, correlatePrimaryOverlayWithQuantSignal: resultAnalyte);
                    break;
            }

            // Qualifier options are converted to compound style options, so the same chromatogram
            // configuration serves both plot kinds.
            PlotData.ConfigureChromatogram(chart, analyte, peaks, options.ToCompoundStyleOptions(), compound);

            // The chart is wrapped at the render size first and then prepared for export with that
            // same size.
            ChartControl control = ChartPngExport.Wrap(chart, renderWidth, renderHeight);
            CompoundPlotRenderer.PrepareChartForPngExport(control, renderWidth, renderHeight);
            return control;
        }

        private static ChartControl? TryBuildCompoundChart(
            string samplePath,
            string compoundName,
            bool useOriginalIntegration,
            VCompoundPlotOptions options,
            int renderWidth,
            int renderHeight)
        {
            Compound? compound = BatchAccess.FindCompound(samplePath, compoundName);
            if (compound is null)
            {
                return null;
            }

            options.Normalize();

            AnalyteChromatogramChart chart = new()
            {
                AllowManualIntegration = false,
                ShowLegend = false
            };

            Signal? analyte = PlotData.FindResultChromatogramSignal(compound);
            IReadOnlyList<PeakIntegration> peaks = PlotData.BuildPeaks(analyte, useOriginalIntegration,
                seriesIndex: 0, highlightSelected: true, correlatePrimaryOverlayWithQuantSignal: null);

            PlotData.ConfigureChromatogram(chart, analyte, peaks, options, compound);

            // The original-integration overlays are added only after the chromatogram has been
            // configured with peaks from the original integration.
            if (useOriginalIntegration)
            {
                CompoundPlotRenderer.ApplyOriginalIntegrationOverlays(chart, compound);
            }

            ChartControl control = ChartPngExport.Wrap(chart, renderWidth, renderHeight);
            CompoundPlotRenderer.PrepareChartForPngExport(control, renderWidth, renderHeight);
            return control;
        }

        private static ChartControl? TryBuildCalibrationChart(
            string samplePath,
            string compoundName,
            VCalibrationPlotOptions options,
            int renderWidth,
            int renderHeight)
        {
            Compound? compound = BatchAccess.FindCompound(samplePath, compoundName);
            if (compound is null)
            {
                return null;
            }

            options.Normalize();

            CalibrationCurveChart chart = new()
            {
                ShowLegend = false
            };

            PlotData.ConfigureCalibration(chart, compound, options);
            // A calibration with no points yields null, so no chart is built and there are no PNG
            // bytes to encode.
            if (chart.Points.Count == 0)
            {
                return null;
            }

            ChartControl control = ChartPngExport.Wrap(chart, renderWidth, renderHeight);
            CalibrationPlotRenderer.PrepareChartForPngExport(control, renderWidth, renderHeight);
            return control;
        }

        /// <summary>
        /// A non-interactive white bordered box with wrapped grey text, shown in place of a plot.
        /// </summary>
        private static System.Windows.Controls.Border EmptyPlot(string message) => new()
        {
            Background = System.Windows.Media.Brushes.White,
            BorderBrush = System.Windows.Media.Brushes.LightGray,
            BorderThickness = new System.Windows.Thickness(1),
            Child = new System.Windows.Controls.TextBlock
            {
                Text = message,
                Margin = new System.Windows.Thickness(6),
                Foreground = System.Windows.Media.Brushes.DimGray,
                TextWrapping = System.Windows.TextWrapping.Wrap,
                VerticalAlignment = System.Windows.VerticalAlignment.Top,
                IsHitTestVisible = false
            }
        };

        /// <summary>
        /// Holds the parsed call; Overlay is the qualifier selector for Qualifier plots and 1 or 0
        /// for other kinds, following UseOriginalIntegration.
        /// </summary>
        private readonly record struct PlotCall(
            PlotKind Kind,
            string SamplePath,
            string CompoundName,
            int Overlay,
            bool UseOriginalIntegration);

        private readonly record struct PlotOptionSet(
            VSamplePlotOptions Sample,
            VCompoundPlotOptions? Compound,
            VCalibrationPlotOptions? Calibration,
            VQualifierPlotOptions? Qualifier)
        {
            /// <summary>
            /// The Sample slot is never null, but the other slots may be, and a null slot reads as
            /// not hiding the axis.
            /// </summary>
            internal bool HideAxis(PlotKind kind) => kind switch
            {
                PlotKind.Sample => Sample.HideAxis,
                PlotKind.Compound => Compound?.HideAxis ?? false,
                PlotKind.Calibration => Calibration?.HideAxis ?? false,
                PlotKind.Qualifier => Qualifier?.HideAxis ?? false,
                _ => false
            };
        }
    }
}
