/*
 * Adds coloured review badges to Fast chromatogram and calibration-curve charts from the values
 * held on a Result. BindChrom and BindCurve decide which checks run. When the options hold
 * indicator segments, the enabled ones run in their Order, keyed by string. Otherwise the
 * ShowIndicator* booleans select checks in a fixed order. Each TryAdd helper reads one value and
 * silently does nothing when it is missing or not finite; otherwise it appends a label, tone and
 * tooltip through AddIndicator. Every path ends by setting ShowIndicators from the chart's
 * indicator count, which includes badges added before the call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fast.Chart;
using Fast.Chart.Charts;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>
    /// Draws interpretation badges on Fast charts using the same semantics as the
    /// grid-record quality indicators (ΔRT, %dev, acc, ISTD response, Q ions,
    /// manual integration, R², residual, extra quant signals, …).
    /// </summary>
    internal static class FastChartQualityIndicators
    {
        /// <summary>
        /// Entry point for chromatogram charts: a qualifierSlot marks a qualifier-ion chart, while
        /// no slot means the analyte quant chart, and that choice changes both the segment kind and
        /// how ion-ratio and co-elution badges are produced.
        /// </summary>
        public static void BindChrom(ChartBase chart, Result? result, FastFieldChartOptions opts,
            int? qualifierSlot = null, Result? displayResult = null)
        {
            // displayResult, when given, supplies every badge value in place of result.
            Result? metric = displayResult ?? result;
            if (metric == null)
            {
                // With nothing to read, no badge is added, but visibility is still refreshed so
                // indicators already on the chart stay shown.
                chart.ShowIndicators = chart.Indicators.Count > 0;
                return;
            }

            // The segment path below is taken whenever IndicatorSegments is non-empty after
            // EnsureIndicatorSegments runs for this kind; otherwise the boolean flags decide.
            var kind = qualifierSlot.HasValue ? FastChartFieldKind.QualifierQn : FastChartFieldKind.AnalyteT;
            opts.EnsureIndicatorSegments(kind);

            if (opts.IndicatorSegments.Count > 0)
            {
                // Negative Order values sort as int.MaxValue and so run last; OrderBy is stable,
                // so orders 2, -1, 0 give 0, 2, -1 and equal orders keep list order.
                foreach (var seg in opts.IndicatorSegments
                             .Where(s => s.Enabled)
                             .OrderBy(s => s.Order < 0 ? int.MaxValue : s.Order))
                {
                    // Keys are matched exactly and case-sensitively; an unknown key adds nothing,
                    // and a key listed twice adds its badge twice.
                    switch (seg.Key)
                    {
                        case "DeltaRt":
                            TryAddDeltaRt(chart, metric);
                            break;
                        case "Concentration":
                            TryAddConcentration(chart, metric);
                            break;
                        case "RelativeDeviation":
                            TryAddRelativeDeviation(chart, metric);
                            break;
                        case "Accuracy":
                            TryAddAccuracy(chart, metric);
                            break;
                        case "IstdResponse":
                            TryAddIstdResponseDev(chart, metric);
                            break;
                        case "ManualIntegration":
                            TryAddManualIntegration(chart, metric);
                            break;
                        case "QualifierStatus":
                            TryAddQualifierStatus(chart, metric);
                            break;
                        case "IonRatio":
                            // On a qualifier chart only that slot's ion-ratio deviation is shown;
                            // on the analyte chart the qualifier with the largest absolute
                            // deviation is shown instead.
                            if (qualifierSlot is { } slotIon)
                            {
                                TryAddQualifierSlot(chart, metric, slotIon, true, false);
                            }
                            else
                            {
                                TryAddWorstIonRatio(chart, metric);
                            }
                            break;
                        case "Coelution":
                            // Co-elution has no analyte-level form, so without a slot this segment
                            // adds nothing.
                            if (qualifierSlot is { } slotCo)
                            {
                                TryAddQualifierSlot(chart, metric, slotCo, false, true);
                            }
                            break;
                        case "CarryOver":
                            TryAddCarryOver(chart, metric);
                            break;
                        case "UnexpectedQuantY":
                            TryAddUnexpectedQuantY(chart, metric);
                            break;
                    }
                }

                // CarryOver and UnexpectedQuantY also fall back to their boolean flags here, but
                // only when no segment carries their key.
                FinishChromIndicators(chart, metric, opts);
                return;
            }

            // AnyChromEnabled counts the CarryOver and UnexpectedQuantY flags too, so reaching
            // this branch means FinishChromIndicators only refreshes visibility.
            if (!AnyChromEnabled(opts, qualifierSlot.HasValue))
            {
                FinishChromIndicators(chart, metric, opts);
                return;
            }

            if (opts.ShowIndicatorDeltaRt)
            {
                TryAddDeltaRt(chart, metric);
            }
            if (opts.ShowIndicatorConcentration)
            {
                TryAddConcentration(chart, metric);
            }
            if (opts.ShowIndicatorRelativeDeviation)
            {
                TryAddRelativeDeviation(chart, metric);
            }
            if (opts.ShowIndicatorAccuracy)
            {
                TryAddAccuracy(chart, metric);
            }
            if (opts.ShowIndicatorIstdResponse)
            {
                TryAddIstdResponseDev(chart, metric);
            }
            if (opts.ShowIndicatorManualIntegration)
            {
                TryAddManualIntegration(chart, metric);
            }
            if (opts.ShowIndicatorQualifierStatus)
            {
                TryAddQualifierStatus(chart, metric);
            }

            // One call covers both qualifier badges for the slot, each gated by its own flag.
            if (qualifierSlot is { } slot)
            {
                if (opts.ShowQualifierFailedPercent || opts.ShowCoelutionFailedPercent)
                {
                    TryAddQualifierSlot(chart, metric, slot, opts.ShowQualifierFailedPercent,
                        opts.ShowCoelutionFailedPercent);
                }
            }
            else if (opts.ShowQualifierFailedPercent)
            {
                TryAddWorstIonRatio(chart, metric);
            }

            FinishChromIndicators(chart, metric, opts);
        }

        /// <summary>
        /// Shared tail of every BindChrom path that has a result; it must run last, because it sets
        /// ShowIndicators from the final count.
        /// </summary>
        private static void FinishChromIndicators(ChartBase chart, Result metric, FastFieldChartOptions opts)
        {
            // A segment with this key suppresses the flag even when that segment is disabled,
            // since HasIndicatorKey ignores Enabled; in the legacy path the list is empty, so the
            // flag alone decides.
            if (!HasIndicatorKey(opts, "UnexpectedQuantY") && opts.ShowIndicatorUnexpectedQuantY)
            {
                TryAddUnexpectedQuantY(chart, metric);
            }

            if (!HasIndicatorKey(opts, "CarryOver") && opts.ShowIndicatorCarryOver)
            {
                TryAddCarryOver(chart, metric);
            }

            chart.ShowIndicators = chart.Indicators.Count > 0;
        }

        /// <summary>
        /// Ordinal comparison over all segments, enabled or not.
        /// </summary>
        private static bool HasIndicatorKey(FastFieldChartOptions opts, string key) =>
            opts.IndicatorSegments.Exists(s =>
                string.Equals(s.Key, key, StringComparison.Ordinal));

        /// <summary>
        /// Adds a badge only when the flag is Above; every other flag value, including unset, adds
        /// nothing.
        /// </summary>
        private static void TryAddUnexpectedQuantY(ChartBase chart, Result result)
        {
            if (result.UnexpectedQuantYFlag != ReviewFlag.Above)
            {
                return;
            }

            var y = result.UnexpectedQuantY;
            var t = result.UnexpectedQuantYTime;
            // G4 keeps four significant digits, so 1234.567 becomes "1235" and 12345.6 becomes
            // "1.235E+04"; a null or non-finite value prints as "?".
            var yTxt = y is { } yv && double.IsFinite(yv)
                ? yv.ToString("G4", System.Globalization.CultureInfo.InvariantCulture)
                : "?";
            var tTxt = t is { } tv && double.IsFinite(tv)
                ? tv.ToString("G4", System.Globalization.CultureInfo.InvariantCulture)
                : "?";

            chart.AddIndicator($"Extra Y {yTxt}", IndicatorTone.PositiveError,
                $"Quant signal Y {yTxt} at RT {tTxt} is outside the accepted peak and higher than the method Quant limit");
        }

        /// <summary>
        /// Reports carry-over only when CarryOverFlag is Above; the badge text is fixed, and the
        /// previous response appears only in the tooltip.
        /// </summary>
        private static void TryAddCarryOver(ChartBase chart, Result result)
        {
            if (result.CarryOverFlag != ReviewFlag.Above)
            {
                return;
            }

            var prev = result.PreviousResponse;
            var prevTxt = prev is { } pv && double.IsFinite(pv)
                ? pv.ToString("G4", System.Globalization.CultureInfo.InvariantCulture)
                : "?";

            chart.AddIndicator("COFactor", IndicatorTone.PositiveError,
                $"Previous-sample response {prevTxt} is above analyte COFactor × this response");
        }

        /// <summary>
        /// Entry point for calibration-curve charts; it follows the same segment-or-flags scheme as
        /// BindChrom, adding curve-fit badges from the sample's calibration bracket.
        /// </summary>
        public static void BindCurve(CalibrationCurveChart chart, Result? result, FastFieldChartOptions opts)
        {
            if (result == null)
            {
                chart.ShowIndicators = chart.Indicators.Count > 0;
                return;
            }

            opts.EnsureIndicatorSegments(FastChartFieldKind.Calibration);

            if (opts.IndicatorSegments.Count > 0)
            {
                // The bracket is looked up once per call from the sample's relative file path; if
                // it is null, R² and residual badges add nothing.
                var bracket = result.Quant?.FindBracket(result.Compound?.Sample?.RelativeFilePath);
                foreach (var seg in opts.IndicatorSegments
                             .Where(s => s.Enabled)
                             .OrderBy(s => s.Order < 0 ? int.MaxValue : s.Order))
                {
                    switch (seg.Key)
                    {
                        case "R2":
                            TryAddR2(chart, bracket);
                            break;
                        case "MaxResidual":
                            TryAddMaxResidual(chart, bracket);
                            break;
                        case "Concentration":
                            TryAddConcentration(chart, result);
                            break;
                        case "RelativeDeviation":
                            TryAddRelativeDeviation(chart, result);
                            break;
                        case "Accuracy":
                            TryAddAccuracy(chart, result);
                            break;
                        case "IstdResponse":
                            TryAddIstdResponseDev(chart, result);
                            break;
                    }
                }

                chart.ShowIndicators = chart.Indicators.Count > 0;
                return;
            }

            // No curve flag set: visibility is refreshed and nothing else is added.
            if (!AnyCurveEnabled(opts))
            {
                chart.ShowIndicators = chart.Indicators.Count > 0;
                return;
            }

            var bracketCurve = result.Quant?.FindBracket(result.Compound?.Sample?.RelativeFilePath);

            if (opts.ShowIndicatorR2)
            {
                TryAddR2(chart, bracketCurve);
            }
            if (opts.ShowIndicatorMaxResidual)
            {
                TryAddMaxResidual(chart, bracketCurve);
            }
            if (opts.ShowIndicatorConcentration)
            {
                TryAddConcentration(chart, result);
            }
            if (opts.ShowIndicatorRelativeDeviation)
            {
                TryAddRelativeDeviation(chart, result);
            }
            if (opts.ShowIndicatorAccuracy)
            {
                TryAddAccuracy(chart, result);
            }
            if (opts.ShowIndicatorIstdResponse)
            {
                TryAddIstdResponseDev(chart, result);
            }

            chart.ShowIndicators = chart.Indicators.Count > 0;
        }

        /// <summary>
        /// Co-elution counts only for qualifier charts, matching BindChrom, which ignores that flag
        /// when there is no slot.
        /// </summary>
        private static bool AnyChromEnabled(FastFieldChartOptions o, bool isQn) =>
            o.ShowIndicatorDeltaRt
            || o.ShowIndicatorConcentration
            || o.ShowIndicatorIstdResponse
            || o.ShowIndicatorRelativeDeviation
            || o.ShowIndicatorAccuracy
            || o.ShowIndicatorManualIntegration
            || o.ShowIndicatorQualifierStatus
            || o.ShowQualifierFailedPercent
            || (isQn && o.ShowCoelutionFailedPercent)
            || o.ShowIndicatorCarryOver
            || o.ShowIndicatorUnexpectedQuantY;

        private static bool AnyCurveEnabled(FastFieldChartOptions o) =>
            o.ShowIndicatorR2
            || o.ShowIndicatorMaxResidual
            || o.ShowIndicatorConcentration
            || o.ShowIndicatorRelativeDeviation
            || o.ShowIndicatorAccuracy
            || o.ShowIndicatorIstdResponse;

        /// <summary>
        /// Shows the candidate peak's retention-time shift, with a tolerance of half the analyte's
        /// TimeWindow.
        /// </summary>
        private static void TryAddDeltaRt(ChartBase chart, Result result)
        {
            var dt = result.Candidate?.DeltaTime;
            if (dt is not { } v || !double.IsFinite(v))
            {
                return;
            }

            var rtWindow = result.Compound?.Analyte?.TimeWindow ?? 0d;
            // A missing or non-positive window yields NaN, which makes every shift count as in the
            // window.
            var maxOk = rtWindow > 0 ? rtWindow / 2.0 : double.NaN;
            // For example, TimeWindow 0.4 gives maxOk 0.2; a shift of 0.25 is outside and
            // positive, so the badge is PositiveError with the "late" tooltip, while -0.15 stays
            // WithinLimits.
            var inWindow = !double.IsFinite(maxOk) || Math.Abs(v) <= maxOk;
            var tone = inWindow
                ? IndicatorTone.WithinLimits
                : (v < 0 ? IndicatorTone.NegativeError : IndicatorTone.PositiveError);
            var label = $"dRT {FormatRt(v)}";

            chart.AddIndicator(label, tone,
                inWindow
                    ? "Delta RT within recognition window"
                    : (v < 0 ? "Delta RT early (before expected)" : "Delta RT late (after expected)"));
        }

        /// <summary>
        /// The method's above-curve limit is checked before the review flag and replaces it.
        /// </summary>
        private static void TryAddConcentration(ChartBase chart, Result result)
        {
            var flag = result.ConcentrationFlag;
            var quant = result.Quant;
            var conc = result.Concentration;

            // Equality counts: a concentration of 50 against a limit of 50 shows "Above curve".
            if (quant?.ConcentrationAboveCurve is { } above
                && double.IsFinite(conc) && double.IsFinite(above) && conc >= above)
            {
                chart.AddIndicator("Above curve", IndicatorTone.PositiveError,
                    "Concentration ≥ method above-curve limit");
                return;
            }

            // Flag values not listed fall to a neutral "Conc" badge rather than being skipped.
            var (label, tone, tooltip) = flag switch
            {
                ReviewFlag.Below => ("Below", IndicatorTone.NegativeError, "Concentration below lower limit"),
                ReviewFlag.PreLow => ("Low lim", IndicatorTone.NegativeError, "Concentration at/near lower limit"),
                ReviewFlag.Ok => ("In range", IndicatorTone.WithinLimits, "Concentration within limits"),
                ReviewFlag.PreHigh => ("High lim", IndicatorTone.PositiveError, "Concentration at/near high limit"),
                ReviewFlag.Above => ("Above", IndicatorTone.PositiveError,
                    "Concentration above high limit, above the highest curve response, or above curve YMax"),
                _ => ("Conc", IndicatorTone.WithinLimits, "Concentration flag")
            };

            chart.AddIndicator(label, tone, tooltip);
        }

        private static void TryAddRelativeDeviation(ChartBase chart, Result result)
        {
            if (result.RelativeDeviation is not { } v || !double.IsFinite(v))
            {
                return;
            }

            // ToneSigned is called without a tolerance, so any non-zero deviation is coloured by
            // its sign and only exactly zero is WithinLimits.
            chart.AddIndicator($"%Dev {FormatPct(v)}", ToneSigned(v), "Relative deviation from dose / expected");
        }

        private static void TryAddAccuracy(ChartBase chart, Result result)
        {
            if (result.Accuracy is not { } v || !double.IsFinite(v))
            {
                return;
            }

            // Accuracy is centred on 100 before toning, so 85 gives -15, which is within the ±20
            // band, while 125 gives +25 and is PositiveError.
            var signed = v - 100.0;
            chart.AddIndicator($"Acc {FormatPct(v)}", ToneSigned(signed, okAbs: 20.0),
                "Accuracy % (100 = exact recovery)");
        }

        private static void TryAddIstdResponseDev(ChartBase chart, Result result)
        {
            // Null when no reference mean or response can be formed; see
            // ComputeIstdResponseDeviationPercent.
            var iDevPct = ComputeIstdResponseDeviationPercent(result);
            if (iDevPct is not { } v || !double.IsFinite(v))
            {
                return;
            }

            // A tolerance of ±30 % counts as within limits, so -25 is WithinLimits and -35 is
            // NegativeError.
            chart.AddIndicator($"IS {FormatPct(v)}%", ToneSigned(v, okAbs: 30.0),
                "ISTD response deviation from mean of enabled cal standards (%)");
        }

        private static void TryAddManualIntegration(ChartBase chart, Result result)
        {
            var candidate = result.Candidate;
            var signal = result.Signal;
            // The peak is looked up on the candidate by the result's signal, and needs both to be
            // present.
            var peak = candidate != null && signal != null ? candidate[signal] : null;
            if (peak?.IsManualIntegrated != true)
            {
                return;
            }

            chart.AddIndicator("Man-int", IndicatorTone.PositiveError,
                "Selected peak uses manual integration");
        }

        private static void TryAddQualifierStatus(ChartBase chart, Result result)
        {
            var passed = result.PassedQualified;
            var failed = result.FailedQualified;
            // Results with no qualifier outcomes get no badge; any failure turns the badge to
            // PositiveError.
            if (passed == 0 && failed == 0)
            {
                return;
            }

            var tone = failed > 0 ? IndicatorTone.PositiveError : IndicatorTone.WithinLimits;
            chart.AddIndicator($"Q {passed}/{passed + failed}", tone,
                failed > 0
                    ? $"{failed} qualifier(s) failed, {passed} passed"
                    : $"All {passed} qualifier(s) passed");
        }

        /// <summary>
        /// showRatio and showCoe select which of the slot's two badges are added; both may be
        /// added, ion ratio first.
        /// </summary>
        private static void TryAddQualifierSlot(ChartBase chart, Result result, int slot,
            bool showRatio, bool showCoe)
        {
            var qualified = Valrebex.WPF.Views.Utilities.ResultGridRecordCompounds.QualifiedAt(result, slot);
            // No qualifier at this slot means no badge.
            if (qualified == null)
            {
                return;
            }

            if (showRatio && qualified.PercentDeviation is { } pdev)
            {
                // The review flag decides the tone; the deviation's sign is used only when the
                // flag maps to none of the listed cases.
                chart.AddIndicator($"Q {FormatPct(pdev)}%", ToneFor(qualified.ReviewPercent, pdev),
                    "Ion-ratio deviation %");
            }

            if (showCoe && qualified.CoelutionScore is { } score)
            {
                chart.AddIndicator($"Coe {FormatScore(score)}", ToneFor(qualified.ReviewCoelution),
                    "Co-elution score (0–100)");
            }
        }

        /// <summary>
        /// Picks the qualifier with the largest absolute ion-ratio deviation, skipping deleted
        /// entries and missing or non-finite values.
        /// </summary>
        private static void TryAddWorstIonRatio(ChartBase chart, Result result)
        {
            Qualified? worst = null;
            // Starting at -1 lets a qualifier with zero deviation still be chosen; on ties the
            // first one found is kept.
            var worstAbs = -1.0;
            foreach (var q in result.QualifiedList)
            {
                if (q.IsDeleted || q.PercentDeviation is not { } dev || !double.IsFinite(dev))
                {
                    continue;
                }

                var abs = Math.Abs(dev);
                if (abs > worstAbs)
                {
                    worstAbs = abs;
                    worst = q;
                }
            }

            if (worst?.PercentDeviation is not { } wv)
            {
                return;
            }

            chart.AddIndicator($"Q {FormatPct(wv)}%", ToneFor(worst.ReviewPercent, wv),
                "Worst qualifier ion-ratio deviation %");
        }

        private static void TryAddR2(CalibrationCurveChart chart, Valrebex.Core.DataTypes.CalBracket? bracket)
        {
            if (bracket?.CurveR2 is not { } r2 || !double.IsFinite(r2))
            {
                return;
            }

            // For example, 0.995 is WithinLimits, 0.97 is NegativeError, and 0.9 is PositiveError.
            var tone = r2 >= 0.99
                ? IndicatorTone.WithinLimits
                : r2 >= 0.95
                    ? IndicatorTone.NegativeError
                    : IndicatorTone.PositiveError;
            chart.AddIndicator($"R² {r2.ToString(Valrebex.Core.Configuration.AppSettings.Formats.CurveR2, CultureInfo.InvariantCulture)}",
                tone, "Calibration curve coefficient of determination");
        }

        private static void TryAddMaxResidual(CalibrationCurveChart chart,
            Valrebex.Core.DataTypes.CalBracket? bracket)
        {
            if (bracket?.MaxRelativeResidual is not { } maxRes || !double.IsFinite(maxRes))
            {
                return;
            }

            // The dose text is appended in parentheses only when it is present.
            var detail = string.IsNullOrWhiteSpace(bracket.MaxRelativeResidualDose)
                ? ""
                : $" ({bracket.MaxRelativeResidualDose})";
            // F1 prints 12.34 as "12.3"; a band of ±15 is within limits, so -18 is NegativeError.
            chart.AddIndicator($"Res {maxRes.ToString("F1", CultureInfo.InvariantCulture)}%{detail}",
                ToneSigned(maxRes, okAbs: 15.0),
                "Max relative residual on calibration bracket");
        }

        /// <summary>
        /// Maps a review flag to a tone; for other flag values the signed error decides, and a null
        /// or zero error gives WithinLimits.
        /// </summary>
        private static IndicatorTone ToneFor(ReviewFlag flag, double? signedError = null) =>
            flag switch
            {
                ReviewFlag.Ok => IndicatorTone.WithinLimits,
                ReviewFlag.Below or ReviewFlag.PreLow => IndicatorTone.NegativeError,
                ReviewFlag.PreHigh or ReviewFlag.Above => IndicatorTone.PositiveError,
                _ => signedError is < 0 ? IndicatorTone.NegativeError
                    : signedError is > 0 ? IndicatorTone.PositiveError
                    : IndicatorTone.WithinLimits
            };

        /// <summary>
        /// With okAbs 0 there is no tolerance band and only the sign matters; a NaN fails every
        /// comparison and ends as WithinLimits.
        /// </summary>
        private static IndicatorTone ToneSigned(double value, double okAbs = 0) =>
            okAbs > 0 && Math.Abs(value) <= okAbs ? IndicatorTone.WithinLimits
            : value < 0 ? IndicatorTone.NegativeError
            : value > 0 ? IndicatorTone.PositiveError
            : IndicatorTone.WithinLimits;

        /// <summary>
        /// Number formats come from application settings with invariant culture, so the decimal
        /// separator is always a point.
        /// </summary>
        private static string FormatRt(double v) =>
            v.ToString(Valrebex.Core.Configuration.AppSettings.Formats.RetentionTime, CultureInfo.InvariantCulture);

        private static string FormatPct(double v) =>
            v.ToString(Valrebex.Core.Configuration.AppSettings.Formats.RelativeDeviation, CultureInfo.InvariantCulture);

        private static string FormatScore(double v) =>
            v.ToString(Valrebex.Core.Configuration.AppSettings.Formats.QualifierCoelutionScore, CultureInfo.InvariantCulture);

        /// <summary>
        /// Returns the percent deviation of an ISTD response from the mean of the enabled standard
        /// responses in the calibration. An internal-standard result uses its own response, while
        /// any other result uses its paired ISTD's response. For example, a response of 80 against
        /// standards 100, 110 and 90 gives (80 - 100) / 100 × 100 = -20.
        /// </summary>
        internal static double? ComputeIstdResponseDeviationPercent(Result result)
        {
            var analyte = result.Compound?.Analyte;
            var quant = result.Quant;
            var relativeFilePath = result.Compound?.Sample?.RelativeFilePath;
            var isIstd = analyte?.AnalyteType == AnalyteType.InternalStandard;

            double responseValue;
            if (isIstd)
            {
                responseValue = result.Response;
                if (!double.IsFinite(responseValue))
                {
                    return null;
                }
            }
            else
            {
                var pairedIstd = result.IstdResult;
                if (pairedIstd == null)
                {
                    return null;
                }

                responseValue = pairedIstd.Response;
                if (!double.IsFinite(responseValue))
                {
                    return null;
                }
            }

            // Reference responses come from the sample's calibration bracket when it has points,
            // and otherwise from the quant's whole response list.
            var passingValues = new List<double>();
            var bracket = quant?.FindBracket(relativeFilePath);
            var bracketPoints = bracket?.BracketPoints;
            if (bracketPoints != null && bracketPoints.Count > 0)
            {
                foreach (var point in bracketPoints)
                {
                    if (!point.Use)
                    {
                        continue;
                    }

                    // Only standards with an effective response are used; other calibration types
                    // are ignored.
                    if (point.EffectiveResponse is not { } response ||
                        response.CalibrationType != CalibrationType.Std)
                    {
                        continue;
                    }

                    // Entries from the same file as this sample are skipped (case-insensitive), so
                    // its own response does not enter the mean it is compared against.
                    if (!string.IsNullOrWhiteSpace(relativeFilePath) &&
                        string.Equals(response.RelativeFilePath, relativeFilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    if (isIstd)
                    {
                        // For an ISTD, only responses that belong to the same quant are averaged;
                        // for other analytes, the standards' paired ISTD responses are averaged.
                        if (response.Quant == quant && double.IsFinite(response.ResponseValue))
                        {
                            passingValues.Add(response.ResponseValue);
                        }
                    }
                    else if (response.IstdResponse is { } istdResponse &&
                             double.IsFinite(istdResponse.ResponseValue))
                    {
                        passingValues.Add(istdResponse.ResponseValue);
                    }
                }
            }
            else if (quant != null)
            {
                // The fallback applies the same filters and also drops deleted responses.
                foreach (var response in quant.ResponseList)
                {
                    if (response.IsDeleted || !response.Use ||
                        response.CalibrationType != CalibrationType.Std)
                    {
                        continue;
                    }

                    if (!string.IsNullOrWhiteSpace(relativeFilePath) &&
                        string.Equals(response.RelativeFilePath, relativeFilePath, StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    if (isIstd)
                    {
                        if (response.Quant == quant && double.IsFinite(response.ResponseValue))
                        {
                            passingValues.Add(response.ResponseValue);
                        }
                    }
                    else if (response.IstdResponse is { } istdResponse &&
                             double.IsFinite(istdResponse.ResponseValue))
                    {
                        passingValues.Add(istdResponse.ResponseValue);
                    }
                }
            }

            if (passingValues.Count == 0)
            {
                return null;
            }

            var mean = passingValues.Average();
            // A zero mean would divide by zero, so it yields null instead of an infinite
            // percentage.
            if (!double.IsFinite(mean) || mean == 0)
            {
                return null;
            }

            return (responseValue - mean) / mean * 100.0;
        }
    }
}
