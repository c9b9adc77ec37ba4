/*
 * Copies chart cells selected in a results grid to the clipboard as indented JSON.
 * EnumerateSelectedChartCells walks the grid selection, maps view rows to model rows and keeps
 * only chart cell types. TryCopyFromGrid passes a single cell to TryCopyFromCellValue and wraps
 * several cells in a batch object. TryBuildDtoFromCellValue picks a builder by cell type: BuildDto
 * or BuildCalibrationDto, which flatten sample, analyte, quant, qualifier, signal, peak and result
 * data into the private DTO classes below. Calibration cells also get their fitted curve sampled
 * at 201 points. Serialization and clipboard errors are caught and reported as false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using Fast.Chart;
using Fast.Chart.Charts;
using Fast.Grid;
using Valrebex.Core.Calibration;
using Valrebex.Core.Enums;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Types;
using Valrebex.WPF.Views.Utilities;
using Spreado.Plots;

namespace Valrebex.WPF.Views.Suite
{
    internal static class FastChromChartDataExport
    {
        /// <summary>
        /// Shared by both copy paths. Null properties are left out of the output, so empty parts of
        /// a chart vanish from the JSON. Named floating-point literals let NaN or infinite values
        /// be written as strings instead of making serialization throw.
        /// </summary>
        private static readonly JsonSerializerOptions JsonOptions = new()
        {
            WriteIndented = true,
            DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
            NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals
        };

        /// <summary>
        /// The selection iterator is lazy, so Any stops at the first chart cell found and never
        /// reads the rest of the selection.
        /// </summary>
        public static bool SelectionHasChartCell(GridControl grid)
        {
            return EnumerateSelectedChartCells(grid).Any();
        }

        /// <summary>
        /// Returns true only when JSON was built and placed on the clipboard. The selection is
        /// materialized first because the count decides between the single-chart and batch formats.
        /// </summary>
        public static bool TryCopyFromGrid(GridControl grid)
        {
            var cells = EnumerateSelectedChartCells(grid).ToList();
            if (cells.Count == 0)
                return false;
            // One cell gives a bare chart object rather than a batch with one entry, so the shape
            // of the clipboard JSON depends on how many chart cells were selected.
            if (cells.Count == 1)
                return TryCopyFromCellValue(cells[0]);

            try
            {
                var charts = new List<ChromChartExportDto>(cells.Count);
                foreach (var cell in cells)
                {
                    // Cells whose builder returns null are skipped, so ChartCount can be lower
                    // than the number of selected cells.
                    var dto = TryBuildDtoFromCellValue(cell);
                    if (dto != null)
                        charts.Add(dto);
                }

                // If every cell was skipped, nothing is written and the clipboard keeps its old
                // content.
                if (charts.Count == 0)
                    return false;

                // Schema and timestamp are set only on the batch. Each inner chart keeps them
                // null, and the null-ignoring options leave them out of each entry.
                var batch = new ChromChartBatchExportDto
                {
                    Schema = "Valrebex.ChromChartData/v1",
                    ExportedUtc = DateTime.UtcNow.ToString("o"),
                    ChartCount = charts.Count,
                    Charts = charts
                };
                var json = JsonSerializer.Serialize(batch, JsonOptions);
                return SetClipboardText(json);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Accepts any object. A value that is not a chart cell gives a null DTO and false without
        /// touching the clipboard. The DTO is built before the try block, so an exception thrown
        /// while building it is not caught here.
        /// </summary>
        public static bool TryCopyFromCellValue(object cellValue)
        {
            var dto = TryBuildDtoFromCellValue(cellValue);
            if (dto == null)
                return false;

            try
            {
                dto.Schema = "Valrebex.ChromChartData/v1";
                // The "o" format gives a round-trip ISO 8601 timestamp in UTC.
                dto.ExportedUtc = DateTime.UtcNow.ToString("o");
                var json = JsonSerializer.Serialize(dto, JsonOptions);
                return SetClipboardText(json);
            }
            catch
            {
                return false;
            }
        }

        private static bool SetClipboardText(string text)
        {
            try
            {
                // copy: true asks the clipboard to keep the text after the application exits.
                // Clipboard access can throw when the clipboard is in use, which the catch turns
                // into false.
                Clipboard.SetDataObject(text, copy: true);
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Wrapper written when more than one chart cell is copied. ChartCount is set to
        /// Charts.Count by the caller.
        /// </summary>
        private sealed class ChromChartBatchExportDto
        {
            public string Schema { get; set; } = "";
            public string ExportedUtc { get; set; } = "";
            public int ChartCount { get; set; }
            public List<ChromChartExportDto> Charts { get; set; } = new();
        }

        /// <summary>Selected chart cells in row-major order (multi-ctrl selection or single anchor).</summary>
        private static IEnumerable<object> EnumerateSelectedChartCells(GridControl grid)
        {
            // Selection ranges are in view coordinates, while cell values are read from the model.
            var model = grid.Model;
            // Overlapping selection ranges can cover the same cell twice. Keying by model row and
            // column makes each cell yield at most once.
            var seen = new HashSet<(int Row, int Col)>();

            foreach (var range in grid.Selection.Ranges)
            {
                for (int viewRow = range.Top; viewRow <= range.Bottom; viewRow++)
                {
                    // View rows differ from model rows when the grid is sorted or filtered. A
                    // negative result means the view row has no model row, and that row is
                    // skipped.
                    var modelRow = model.ViewToModelRow(viewRow);
                    if (modelRow < 0)
                        continue;
                    for (int col = range.Left; col <= range.Right; col++)
                    {
                        // Ranges can reach past the model's columns, for example a whole-row
                        // selection. Those columns are skipped before any value is read.
                        if (col < 0 || col >= model.ColumnCount)
                            continue;
                        if (!seen.Add((modelRow, col)))
                            continue;

                        var value = model.GetCellValue(modelRow, col);
                        // Only these five cell types have a builder in TryBuildDtoFromCellValue.
                        // Other cell values are still recorded in seen but are not yielded.
                        if (value is AnalyteChromCell or IstdChromCell or QualifierChromCell or SampleTicCell or CalibrationCurveCell)
                            yield return value;
                    }
                }
            }

            // seen counts every in-range cell visited, not only chart cells. A selection of plain
            // cells therefore yields nothing and does not fall back to the current cell. The
            // fallback runs only when no range touched a valid cell.
            if (seen.Count > 0)
                yield break;

            // Fallback for a grid that reports a current cell but no selection ranges. Negative
            // row or column means there is no current cell.
            var current = grid.Selection.Current;
            if (current.Row < 0 || current.Column < 0)
                yield break;
            var modelRowFallback = model.ViewToModelRow(current.Row);
            if (modelRowFallback < 0)
                yield break;
            var fallback = model.GetCellValue(modelRowFallback, current.Column);
            if (fallback is AnalyteChromCell or IstdChromCell or QualifierChromCell or SampleTicCell or CalibrationCurveCell)
                yield return fallback;
        }

        /// <summary>
        /// Written to the JSON as its name through ToString, so renaming a member changes the
        /// exported ChartKind text.
        /// </summary>
        internal enum ChartKind
        {
            Quant,
            Istd,
            Qualifier,
            SampleTic,
            Calibration,
        }

        private static ChromChartExportDto? TryBuildDtoFromCellValue(object? cellValue)
        {
            // Each cell type pairs a result with the signal for that chart. An Istd cell exports
            // the internal-standard result when one is found and otherwise the cell's own result.
            // A SampleTic cell has no result or signal and supplies the sample and its first
            // available trace as overrides. Any other value, including null, gives null.
            return cellValue switch
            {
                AnalyteChromCell analyte =>
                    BuildDto(analyte.Result,
                        ResultGridRecordCompounds.TryGetQuantChromatogramSignal(analyte.Result),
                        ChartKind.Quant),
                IstdChromCell istd =>
                    BuildDto(
                        ResultGridRecordCompounds.TryGetIstdResult(istd.Result) ?? istd.Result,
                        ResultGridRecordCompounds.TryGetIstdChromatogramSignal(istd.Result),
                        ChartKind.Istd),
                QualifierChromCell qualifier =>
                    BuildDto(
                        qualifier.Result,
                        ResultGridRecordCompounds.TryGetQualifierChromatogramSignal(qualifier.Result, qualifier.QualifierSlot),
                        ChartKind.Qualifier,
                        qualifier.QualifierSlot),
                SampleTicCell tic =>
                    BuildDto(null, null, ChartKind.SampleTic,
                        sampleOverride: tic.Sample,
                        pointsOverride: SampleTicTraces.FirstAvailable(tic.Sample)),
                CalibrationCurveCell cal =>
                    BuildCalibrationDto(cal.Result),
                _ => null,
            };
        }

        /// <summary>
        /// Both result and signal may be null. Each section of the DTO is filled only from what is
        /// present, and missing sections stay null so the JSON leaves them out.
        /// </summary>
        private static ChromChartExportDto BuildDto(
            Result? result,
            Signal? signal,
            ChartKind kind,
            int? qualifierSlot = null,
            Sample? sampleOverride = null,
            SignalPoints? pointsOverride = null)
        {
            // Compound comes from the result first, then the signal. Sample, analyte and quant are
            // all derived from it or from the result's quant.
            var compound = result?.Compound ?? signal?.Compound;
            // The override lets a TIC chart name its sample even though it has no compound.
            var sample = sampleOverride ?? compound?.Sample;
            var analyte = compound?.Analyte ?? result?.Quant?.Analyte;
            var quant = result?.Quant;

            Valrebex.Core.Models.Method.Qualifier? qualifier = null;
            // A qualifier is looked up only for qualifier charts with a non-negative slot. A slot
            // beyond the quant's qualifier list leaves Qualifier null, while QualifierSlot is
            // still exported.
            if (kind == ChartKind.Qualifier && qualifierSlot is >= 0)
            {
                var q = quant?.QualifierList;
                if (q != null && q.Count > 0 && qualifierSlot.Value < q.Count)
                    qualifier = q[qualifierSlot.Value];
            }

            // A default AcqDateTime counts as unset and is exported as null rather than as the
            // minimum date.
            var dto = new ChromChartExportDto
            {
                ChartKind = kind.ToString(),
                QualifierSlot = kind == ChartKind.Qualifier ? qualifierSlot : null,
                Sample = sample == null
                    ? null
                    : new SampleDto
                    {
                        Name = sample.Name,
                        SmpKey = sample.EffectiveSmpKey,
                        RelativeFilePath = sample.RelativeFilePath,
                        SampleType = sample.SampleType,
                        AcqDateTime = sample.AcqDateTime == default ? null : sample.AcqDateTime.ToString("o"),
                    },
                Analyte = analyte == null ? null : new NamedDto { Name = analyte.Name },
                Quant = quant == null
                    ? null
                    : new QuantDto
                    {
                        Name = quant.QntKey,
                        Channel = quant.Channel?.Name,
                    },
                Qualifier = qualifier == null
                    ? null
                    : new QualifierDto
                    {
                        Slot = qualifierSlot,
                        Channel = qualifier.Channel?.Name,
                    },
                Signal = BuildSignalDto(signal, pointsOverride),
                Peaks = BuildPeaks(signal),
                SelectedPeakIndex = FindSelectedPeakIndex(signal),
                Result = result == null
                    ? null
                    : new ResultDto
                    {
                        Response = result.Response,
                        Concentration = result.Concentration,
                        FinalConcentration = result.FinalConcentration,
                        IsSelected = result.IsSelected,
                        IsManualSelected = result.IsManualSelected,
                        IsQualified = result.IsQualified,
                    },
            };
            return dto;
        }

        /// <summary>
        /// Starts from the plain DTO with no signal, so Signal is null and Peaks is empty, then
        /// adds a Calibration section built from the same calibration chart model used for display.
        /// </summary>
        private static ChromChartExportDto BuildCalibrationDto(Result result)
        {
            var dto = BuildDto(result, null, ChartKind.Calibration);

            // The display quant is preferred so the exported fit settings match what is shown. The
            // result's own quant is the fallback.
            var quant = ResultGridRecordCompounds.ResolveDisplayQuant(result) ?? result.Quant;
            var dots = ResultCalibrationRows.BuildPlotPoints(result);
            var analyteType = result.Compound?.Analyte?.AnalyteType;
            // Internal standards are fitted through the origin.
            bool forceOrigin = analyteType == Valrebex.Core.Enums.AnalyteType.Istd;

            var chart = new CalibrationCurveChart
            {
                Fit = CalibrationChartFit.MapFit(forceOrigin, quant?.CurveFit),
                ForceThroughOrigin = CalibrationChartFit.MapForceOrigin(forceOrigin, quant),
                UseIstdRatio = false,
            };
            // Points that are not enabled are marked excluded on the chart, so they are left out
            // of any fit the chart recomputes.
            foreach (var p in dots)
            {
                chart.Points.Add(new CalibrationPoint
                {
                    Concentration = p.X,
                    Response = p.Y,
                    Excluded = !p.Enabled,
                    AllowToggle = p.AllowToggle,
                    Label = p.DefaultLabel ?? "",
                });
            }

            // The bracket is looked up by the sample's file path. The official fit from that
            // bracket is applied when possible, and only otherwise does the chart fit its own
            // points.
            var bracket = quant?.FindBracket(result.Compound?.Sample?.RelativeFilePath);
            var plotFit = OfficialCalibrationCurve.ResolvePlotFit(forceOrigin, quant?.CurveFit);
            if (!CalibrationChartFit.TryApplyOfficial(chart, bracket, plotFit))
                chart.RecomputeFit();

            var points = new List<CalibrationPointDto>(dots.Count);
            foreach (var p in dots)
            {
                // IncludedInFit needs both Enabled and AllowToggle, so points that cannot be
                // toggled are never counted as fit points even when enabled.
                points.Add(new CalibrationPointDto
                {
                    Kind = p.Kind.ToString(),
                    X = p.X,
                    Y = p.Y,
                    IncludedInFit = p.Enabled && p.AllowToggle,
                    Excluded = !p.Enabled,
                    AllowToggle = p.AllowToggle,
                    Label = p.DefaultLabel,
                });
            }

            // The curve stays empty when there is no fit or there are no points, giving
            // CurveSampleCount 0.
            var curveX = Array.Empty<double>();
            var curveY = Array.Empty<double>();
            var coef = chart.Coefficients;
            if (chart.HasFit && points.Count > 0)
            {
                var xs = points.Select(p => p.X).ToList();
                double xLo = xs.Min();
                double xHi = xs.Max();
                // Also catches NaN bounds. When all X values are equal, for example all 5, the
                // range becomes xLo = 0 and xHi = 1 so the sampling span is not zero.
                if (!(xHi > xLo))
                {
                    xLo = Math.Min(0, xLo);
                    xHi = xLo + 1;
                }

                // Padding is 6% of the span with a tiny floor. For X from 0 to 100: step = 6, lo =
                // 0 − 1.2 = −1.2 and hi = 106. The lower end always reaches 0 or below, so the
                // intercept region is drawn.
                var step = Math.Max((xHi - xLo) * 0.06, 1e-9);
                double lo = Math.Min(0, xLo) - step * 0.2;
                double hi = xHi + step;
                // 201 evenly spaced samples with both ends included: t runs from 0 to 1 in steps
                // of 1/200, and each y comes from the chart's own curve function.
                const int n = 201;
                curveX = new double[n];
                curveY = new double[n];
                for (int i = 0; i < n; i++)
                {
                    double t = i / (double)(n - 1);
                    var x = lo + t * (hi - lo);
                    curveX[i] = x;
                    curveY[i] = chart.CurveY(x);
                }
            }

            // Reported as through-origin if the fit ended through origin, if it was forced, or if
            // the fit type is AverageResponseFactors.
            bool throughOrigin = chart.LastFitThroughOrigin || chart.ForceThroughOrigin || chart.Fit == Fast.Chart.Charts.CalibrationFit.AverageResponseFactors;

            // Coefficients are copied into a new array. FitPointCount counts only points flagged
            // IncludedInFit.
            dto.Calibration = new CalibrationExportDto
            {
                CurveFit = chart.Fit.ToString(),
                QuantCurveFit = quant?.CurveFit.ToString(),
                QuantCurveOrigin = quant?.CurveOrigin.ToString(),
                ForceThroughOrigin = throughOrigin,
                Coefficients = coef == null ? Array.Empty<double>() : coef.ToArray(),
                FitPointCount = points.Count(p => p.IncludedInFit),
                Points = points,
                CurveSampleCount = curveX.Length,
                CurveX = curveX,
                CurveY = curveY,
                Note = chart.CurveEvaluator != null
                    ? "CurveY is the official quantitation function (same as concentration); not an unweighted re-fit."
                    : throughOrigin
                        ? "Through origin: y = c1*x (+ c2*x^2); single distinct dose → average RF; Fit uses only IncludedInFit cal standards."
                        : "CurveY = c0 + c1*x + c2*x^2 + …; Fit uses only IncludedInFit cal standards (not QC/current).",
            };

            return dto;
        }

        /// <summary>
        /// A TIC override replaces the signal's own points. A missing or empty point set gives
        /// null, so the Signal section is left out.
        /// </summary>
        private static SignalDto? BuildSignalDto(Signal? signal, SignalPoints? pointsOverride = null)
        {
            var points = pointsOverride ?? signal?.SignalPoints;
            if (points == null || points.PointCount <= 0)
                return null;

            // With no signal, the channel is labelled "TIC" only when override points were
            // supplied. X and Y are copied into new arrays.
            return new SignalDto
            {
                Channel = signal?.Channel?.Name ?? (pointsOverride != null ? "TIC" : null),
                PointCount = points.PointCount,
                X = points.Xs.ToArray(),
                Y = points.Ys.ToArray(),
            };
        }

        /// <summary>
        /// Always returns a list, never null, so Peaks is written as an empty array when there are
        /// no peaks.
        /// </summary>
        private static List<PeakDto> BuildPeaks(Signal? signal)
        {
            if (signal?.PeakList == null || signal.PeakList.Count == 0)
                return new List<PeakDto>();

            var list = new List<PeakDto>();
            foreach (var peak in signal.PeakList)
            {
                // Deleted peaks are left out. FindSelectedPeakIndex filters the same way, so its
                // index lines up with this list.
                if (peak.IsDeleted)
                    continue;

                var cur = peak.CurrentIntegration;
                var auto = peak.AutoIntegration;
                var manual = peak.ManualIntegration;

                // The top-level values come from the current integration when present, and from
                // the peak's own values otherwise. Current, Auto and Manual give each integration
                // separately.
                list.Add(new PeakDto
                {
                    IsSelected = peak.IsSelected,
                    IsManualIntegrated = peak.IsManualIntegrated,
                    CandidateTime = peak.Candidate?.Time,
                    BegX = cur?.BegX ?? peak.BegX,
                    EndX = cur?.EndX ?? peak.EndX,
                    BegB = cur?.BegB ?? peak.BegB,
                    EndB = cur?.EndB ?? peak.EndB,
                    Area = cur?.Area ?? peak.Area,
                    Height = cur?.Height ?? peak.Height,
                    Time = cur?.Time ?? peak.Time,
                    FwAt50 = cur?.FwAt50 ?? peak.FwAt50,
                    FwAt5 = cur?.FwAt5 ?? peak.FwAt5,
                    Symmetry = cur?.Symmetry ?? peak.Symmetry,
                    Current = ToIntegrationDto(cur),
                    Auto = ToIntegrationDto(auto),
                    Manual = ToIntegrationDto(manual),
                });
            }

            return list;
        }

        /// <summary>
        /// Returns the position of the first selected peak among non-deleted peaks, which matches
        /// its index in the exported Peaks list, or null when none is selected.
        /// </summary>
        private static int? FindSelectedPeakIndex(Signal? signal)
        {
            if (signal?.PeakList == null)
                return null;

            var notDeleted = signal.PeakList.Where(p => !p.IsDeleted).ToList();
            for (int i = 0; i < notDeleted.Count; i++)
            {
                if (notDeleted[i].IsSelected)
                    return i;
            }
            return null;
        }

        /// <summary>
        /// A deleted integration is exported as null, the same as a missing one.
        /// </summary>
        private static IntegrationDto? ToIntegrationDto(Integration? integ)
        {
            if (integ == null || integ.IsDeleted)
                return null;

            return new IntegrationDto
            {
                IsAuto = integ.IsAutoIntegration,
                IsManual = integ.IsManualIntegration,
                BegX = integ.BegX,
                EndX = integ.EndX,
                BegB = integ.BegB,
                EndB = integ.EndB,
                Area = integ.Area,
                Height = integ.Height,
                Time = integ.Time,
                MaxSignal = integ.MaxSignal,
                FwAt50 = integ.FwAt50,
                FwAt5 = integ.FwAt5,
                Symmetry = integ.Symmetry,
            };
        }

        /// <summary>
        /// One chart entry. Schema and ExportedUtc are set only when the entry is copied on its
        /// own.
        /// </summary>
        private sealed class ChromChartExportDto
        {
            public string? Schema { get; set; }
            public string? ExportedUtc { get; set; }
            public string ChartKind { get; set; } = "";
            public int? QualifierSlot { get; set; }
            public SampleDto? Sample { get; set; }
            public NamedDto? Analyte { get; set; }
            public QuantDto? Quant { get; set; }
            public QualifierDto? Qualifier { get; set; }
            public SignalDto? Signal { get; set; }
            public List<PeakDto> Peaks { get; set; } = new();
            public int? SelectedPeakIndex { get; set; }
            public ResultDto? Result { get; set; }
            public CalibrationExportDto? Calibration { get; set; }
        }

        /// <summary>
        /// CurveX and CurveY hold the same number of values, either 0 or 201, and CurveSampleCount
        /// repeats that length.
        /// </summary>
        private sealed class CalibrationExportDto
        {
            public string? CurveFit { get; set; }
            public string? QuantCurveFit { get; set; }
            public string? QuantCurveOrigin { get; set; }
            public bool ForceThroughOrigin { get; set; }
            public double[] Coefficients { get; set; } = Array.Empty<double>();
            public int FitPointCount { get; set; }
            public List<CalibrationPointDto> Points { get; set; } = new();
            public double[] CurveX { get; set; } = Array.Empty<double>();
            public double[] CurveY { get; set; } = Array.Empty<double>();
            public int CurveSampleCount { get; set; }
            public string? Note { get; set; }
        }

        /// <summary>
        /// X is concentration and Y is response, taken from the plot points.
        /// </summary>
        private sealed class CalibrationPointDto
        {
            public string Kind { get; set; } = "";
            public double X { get; set; }
            public double Y { get; set; }
            public bool IncludedInFit { get; set; }
            public bool Excluded { get; set; }
            public bool AllowToggle { get; set; }
            public string? Label { get; set; }
        }

        private sealed class SampleDto
        {
            public string? Name { get; set; }
            public string? SmpKey { get; set; }
            public string? RelativeFilePath { get; set; }
            public string? SampleType { get; set; }
            public string? AcqDateTime { get; set; }
        }

        private sealed class NamedDto
        {
            public string? Name { get; set; }
        }

        private sealed class QuantDto
        {
            public string? Name { get; set; }
            public string? Channel { get; set; }
        }

        private sealed class QualifierDto
        {
            public int? Slot { get; set; }
            public string? Channel { get; set; }
        }

        private sealed class SignalDto
        {
            public string? Channel { get; set; }
            public int PointCount { get; set; }
            public double[] X { get; set; } = Array.Empty<double>();
            public double[] Y { get; set; } = Array.Empty<double>();
        }

        private sealed class PeakDto
        {
            public bool IsSelected { get; set; }
            public bool IsManualIntegrated { get; set; }
            public double? CandidateTime { get; set; }
            public double BegX { get; set; }
            public double EndX { get; set; }
            public double BegB { get; set; }
            public double EndB { get; set; }
            public double Area { get; set; }
            public double Height { get; set; }
            public double Time { get; set; }
            public double FwAt50 { get; set; }
            public double FwAt5 { get; set; }
            public double Symmetry { get; set; }
            /// <summary>
            /// Overrides the options' null-skipping so every peak always carries the Current, Auto
            /// and Manual keys, written as null when the integration is missing or deleted.
            /// </summary>
            [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
            public IntegrationDto? Current { get; set; }
            [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
            public IntegrationDto? Auto { get; set; }
            [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
            public IntegrationDto? Manual { get; set; }
        }

        private sealed class IntegrationDto
        {
            public bool IsAuto { get; set; }
            public bool IsManual { get; set; }
            public double BegX { get; set; }
            public double EndX { get; set; }
            public double BegB { get; set; }
            public double EndB { get; set; }
            public double Area { get; set; }
            public double Height { get; set; }
            public double Time { get; set; }
            public double MaxSignal { get; set; }
            public double FwAt50 { get; set; }
            public double FwAt5 { get; set; }
            public double Symmetry { get; set; }
        }

        private sealed class ResultDto
        {
            public double Response { get; set; }
            public double Concentration { get; set; }
            public double FinalConcentration { get; set; }
            public bool IsSelected { get; set; }
            public bool IsManualSelected { get; set; }
            public bool IsQualified { get; set; }
        }
    }
}
