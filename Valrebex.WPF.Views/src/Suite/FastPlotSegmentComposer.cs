/*
 * Builds display strings (chart titles, peak labels and calibration-point labels) from an ordered
 * list of plot segments, where each segment names a source object and a property. Each Compose
 * method walks the enabled segments and resolves each one to a string. It drops blank parts and
 * joins the rest with a space or a newline, putting the segment's header in front of each part.
 * The peak and calibration resolvers handle their point-specific properties first, then fall back
 * to ResolveResultValue. That method tries, in order, the signal name, chart-scoped reads, curve
 * values, the shared catalog and a small fixed switch over Result fields. A segment's own
 * FormatString always takes precedence over catalog or settings formats.
 */
using Fast.Model;
using Valrebex.Core.Configuration;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels;
using Valrebex.GridViewModels.Views.Run;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Valrebex.WPF.Views.Suite.Catalogs;
using Valrebex.WPF.Views.Utilities;
using Channel = Valrebex.Core.Models.Method.Channel;


namespace Valrebex.WPF.Views.Suite
{
    /// <summary>
    /// Composes titles or label strings from <see cref="FastPlotSegment"/> entries using a <see cref="Result"/> and optional <see cref="Signal"/> / peak context.
    /// </summary>
    internal static class FastPlotSegmentComposer
    {
        /// <summary>
        /// Built on the first lookup and then shared by all calls; LookupCatalogFormat and
        /// TryResolveCatalogValue scan it linearly for a matching FastFieldKey.
        /// </summary>
        private static readonly Lazy<List<FastColumnDefinition>> ResultPropertyCatalog =
            new Lazy<List<FastColumnDefinition>>(() => FastResultCatalogShared.CreatePropertyGroups());

        /// <summary>
        /// Compose the chart title from segments and the active result.
        /// </summary>
        public static string ComposeTitle(
            IReadOnlyList<FastPlotSegment> segments,
            Result result,
            Signal chartSignal = null,
            int? qualifierSlot = null)
        {
            // Every title part comes from ResolveResultValue, which yields null without a result,
            // so a missing result ends the title here.
            if (segments == null || segments.Count == 0 || result == null)
                return null;

            var sb = new StringBuilder();
            bool first = true;
            // Disabled segments contribute neither a value nor a header nor a separator.
            foreach (var seg in segments.Where(s => s.Enabled))
            {
                string part = ResolveResultValue(seg, result, chartSignal, qualifierSlot);
                // A blank value drops the whole segment, header included, so no stray header or
                // separator is left behind.
                if (string.IsNullOrWhiteSpace(part))
                    continue;

                // A separator is written only after some part was already appended, so the first
                // visible part never starts with a line break even if its flag is set; e.g. parts
                // "1" (no break), "2" (break) and "3" (no break) join as "1\n2 3".
                if (!first && seg.AddLineBreakBefore)
                    sb.Append('\n');
                else if (!first)
                    sb.Append(' ');

                AppendSegmentHeader(sb, seg);
                sb.Append(part);
                first = false;
            }

            // If nothing was appended, the result is null rather than an empty string, which
            // callers can treat as "no title".
            return first ? null : sb.ToString();
        }

        /// <summary>
        /// Compose a label for a peak-derived point.
        /// </summary>
        public static string ComposePeakLabel(
            IReadOnlyList<FastPlotSegment> segments,
            Result result,
            double rt,
            double area,
            double? height = null,
            Signal chartSignal = null,
            int? qualifierSlot = null)
        {
            // A null result is allowed here because rt, area and height can still produce text;
            // result-level segments then resolve to null and are skipped.
            if (segments == null || segments.Count == 0)
                return null;

            var sb = new StringBuilder();
            bool first = true;
            foreach (var seg in segments.Where(s => s.Enabled))
            {
                string part = ResolvePeakValue(seg, result, rt, area, height, chartSignal, qualifierSlot);
                if (string.IsNullOrWhiteSpace(part))
                    continue;

                if (!first && seg.AddLineBreakBefore)
                    sb.Append('\n');
                else if (!first)
                    sb.Append(' ');

                AppendSegmentHeader(sb, seg);
                sb.Append(part);
                first = false;
            }

            return first ? null : sb.ToString();
        }

        /// <summary>
        /// Compose a label for a calibration curve point using shared result rows and segment multi-select settings.
        /// </summary>
        public static string ComposeCalibrationPointLabel(
            IReadOnlyList<FastPlotSegment> segments,
            Result result,
            in ResultCalibrationRows.PlotPoint point)
        {
            // As in the other Compose methods, an empty or null segment list yields null; a null
            // result is tolerated and only limits which segments can produce text.
            if (segments == null || segments.Count == 0)
                return null;

            // Prefer the effective response over the source response.
            var response = point.BracketPoint?.EffectiveResponse
                ?? point.BracketPoint?.SourceResponse
                ?? point.LabelResponse;
            // Stays null when the point carries no response; the resolvers then fall back to the
            // point's own X, Y and DefaultLabel, or yield null.
            ResponseView view = null;
            if (response != null)
            {
                // The display quant is preferred over the result's own quant, and the bracket is
                // then picked by the sample's relative file path.
                var quant = ResultGridRecordCompounds.ResolveDisplayQuant(result) ?? result?.Quant;
                var bracket = result != null
                    ? ResolveBracket(result, quant)
                    : null;
                // One view per point is shared by every segment in the loop.
                view = new ResponseView();
                view.SetItem(response, bracket);
            }

            var sb = new StringBuilder();
            bool first = true;
            foreach (var seg in segments.Where(s => s.Enabled))
            {
                string part = ResolveCalibrationPointValue(seg, result, point, view);
                if (string.IsNullOrWhiteSpace(part))
                    continue;

                if (!first && seg.AddLineBreakBefore)
                    sb.Append('\n');
                else if (!first)
                    sb.Append(' ');

                AppendSegmentHeader(sb, seg);
                sb.Append(part);
                first = false;
            }

            return first ? null : sb.ToString();
        }

        /// <summary>
        /// The header is trimmed and followed by exactly one space, so header "W" and value "0.123"
        /// read "W 0.123"; a blank header adds nothing.
        /// </summary>
        private static void AppendSegmentHeader(StringBuilder sb, FastPlotSegment seg)
        {
            string header = seg.EffectiveHeader;
            if (string.IsNullOrWhiteSpace(header))
                return;

            sb.Append(header.Trim());
            sb.Append(' ');
        }

        /// <summary>
        /// Checks the property name case-insensitively against ResponseView names and a few
        /// aliases, and the first match wins; anything unmatched falls back to result-level
        /// resolution without chart context.
        /// </summary>
        private static string ResolveCalibrationPointValue(
            FastPlotSegment seg,
            Result result,
            in ResultCalibrationRows.PlotPoint point,
            ResponseView view)
        {
            string property = seg.PropertyName;
            // These settings formats are used only when the segment has no FormatString of its
            // own.
            Valrebex.Core.Configuration.Settings.ValueFormatSettings formats = AppSettings.Settings.Formats;

            if (property.Equals(nameof(ResponseView.DoseName), StringComparison.OrdinalIgnoreCase)
                || property.Equals("Dose", StringComparison.OrdinalIgnoreCase))
            {
                // Both "DoseName" and "Dose" map here; without a view, or if the view gives null,
                // the point's DefaultLabel is shown.
                return view?.DoseName ?? point.DefaultLabel;
            }

            if (property.Equals(nameof(ResponseView.Concentration), StringComparison.OrdinalIgnoreCase))
            {
                // Falls back to the plotted X when there is no view or the view's concentration is
                // null.
                return FormatValue(view?.Concentration ?? point.X, seg.FormatString ?? formats.Concentration);
            }

            if (property.Equals(nameof(ResponseView.Resp), StringComparison.OrdinalIgnoreCase)
                || property.Equals("Response", StringComparison.OrdinalIgnoreCase)
                || property.Equals("Y", StringComparison.OrdinalIgnoreCase))
            {
                // "Resp", "Response" and "Y" are aliases; the plotted Y is the fallback.
                return FormatValue(view?.Resp ?? point.Y, seg.FormatString ?? formats.Response);
            }

            // "X" always shows the raw plotted coordinate, never the view's concentration.
            if (property.Equals("X", StringComparison.OrdinalIgnoreCase))
                return FormatValue(point.X, seg.FormatString ?? formats.Concentration);

            if (property.Equals(nameof(ResponseView.Use), StringComparison.OrdinalIgnoreCase))
            {
                // The bracket point's own Use flag wins over the view's: true shows "Use", false
                // shows "Off", and null skips the segment.
                bool? use = point.BracketPoint?.Use ?? view?.Use;
                return use == true ? "Use" : (use == false ? "Off" : null);
            }

            if (property.Equals(nameof(ResponseView.ResidualPercent), StringComparison.OrdinalIgnoreCase))
            {
                // Residual, accuracy and actual concentration have no point-level fallback, so
                // without a view these segments are skipped.
                return FormatValue(view?.ResidualPercent, seg.FormatString ?? formats.MaxRelativeResidual);
            }

            if (property.Equals(nameof(ResponseView.AccuracyPercent), StringComparison.OrdinalIgnoreCase))
            {
                return FormatValue(view?.AccuracyPercent, seg.FormatString ?? formats.Accuracy);
            }

            if (property.Equals(nameof(ResponseView.ActualConcentration), StringComparison.OrdinalIgnoreCase))
            {
                return FormatValue(view?.ActualConcentration, seg.FormatString ?? formats.Concentration);
            }

            // The calibration type uses plain ToString, not the enum display formatting that
            // FormatValue applies.
            if (property.Equals(nameof(ResponseView.CalType), StringComparison.OrdinalIgnoreCase))
                return view?.CalType?.ToString();

            if (property.Equals(nameof(ResponseView.File), StringComparison.OrdinalIgnoreCase))
                return view?.File;

            if (property.Equals(nameof(ResponseView.Acquired), StringComparison.OrdinalIgnoreCase))
            {
                // Uses the DateTime format setting unless the segment has its own format.
                return FormatValue(
                    view?.Acquired,
                    seg.FormatString ?? formats.DateTime);
            }

            if (property.Equals(nameof(ResponseView.Instrument), StringComparison.OrdinalIgnoreCase))
                return view?.Instrument;

            // SignalName not valid for calibration points; fall back to result-level fields.
            return ResolveResultValue(seg, result);
        }

        /// <summary>
        /// Peak-specific properties are matched by name with fixed fallback formats: "0.000" for
        /// retention time and "0" for area and height.
        /// </summary>
        private static string ResolvePeakValue(
            FastPlotSegment seg,
            Result result,
            double rt,
            double area,
            double? height,
            Signal chartSignal,
            int? qualifierSlot)
        {
            string property = seg.PropertyName;

            if (property.Equals("ActRt", StringComparison.OrdinalIgnoreCase)
                || property.Equals("Time", StringComparison.OrdinalIgnoreCase)
                || property.Equals("Rt", StringComparison.OrdinalIgnoreCase))
            {
                return Format(rt, seg.FormatString ?? "0.000");
            }

            if (property.Equals("Area", StringComparison.OrdinalIgnoreCase))
                return Format(area, seg.FormatString ?? "0");

            if (property.Equals("Height", StringComparison.OrdinalIgnoreCase))
            {
                // A missing height skips the segment instead of printing zero.
                return height == null ? null : Format(height.Value, seg.FormatString ?? "0");
            }

            // Any other property is resolved as a result-level field, with the chart signal and
            // qualifier slot passed through.
            return ResolveResultValue(seg, result, chartSignal, qualifierSlot);
        }

        /// <summary>
        /// Resolution order matters: signal name, then chart-scoped sources, then curve values for
        /// CalBracket/Quant, then the catalog, then the legacy switch. Moving the catalog below the
        /// switch would let the switch shadow catalog fields.
        /// </summary>
        private static string ResolveResultValue(
            FastPlotSegment seg,
            Result result,
            Signal chartSignal = null,
            int? qualifierSlot = null)
        {
            if (result == null)
                return null;

            // The signal-name segment depends only on the chart signal; without one it yields null
            // and is skipped.
            if (FastPlotSegmentFields.IsSignalName(seg))
                return FormatSignalName(chartSignal);

            // Chart-scoped sources are read only when a chart signal is present; without one they
            // continue to the catalog and the switch below.
            if (chartSignal != null
                && FastPlotSegmentFields.IsChartSignalScopedSource(seg.SourceObjectName))
            {
                // The format comes from the segment or, failing that, from the catalog entry with
                // the same key.
                var scoped = ReadChartScopedRaw(seg.SourceObjectName, seg.PropertyName, result, chartSignal);
                // Never fall through to result-level fields on unknown chart-scoped paths.
                string format = seg.FormatString
                    ?? LookupCatalogFormat(seg.SourceObjectName, seg.PropertyName);
                return FormatValue(scoped, format);
            }

            string source = seg.SourceObjectName;
            string property = seg.PropertyName;

            // Curve lookups run only for these two sources; a null result here falls through to
            // the catalog.
            if (string.Equals(source, "CalBracket", StringComparison.OrdinalIgnoreCase)
                || string.Equals(source, "Quant", StringComparison.OrdinalIgnoreCase))
            {
                string curveValue = ResolveCurveValue(seg, result);
                if (curveValue != null)
                    return curveValue;
            }

            // Any property that appears in the catalog can be read from the active result
            // (Quant.*, CalBracket.Use, Method.Channel.*, etc.). Catalog lookup goes first so
            // report-only fields are not masked by the legacy Result/Sample/Analyte switch below.
            if (TryResolveCatalogValue(seg, result, out var catalogFormatted, qualifierSlot))
                return catalogFormatted;

            // Property names match case-sensitively here. The "Name" arms match the source by
            // case-insensitive substring, while the Result arms need the source to be exactly
            // "Result".
            object raw = property switch
            {
                "Name" when source.Contains("Sample", StringComparison.OrdinalIgnoreCase) =>
                    result.Compound?.Sample?.Name ?? result.Quant?.Analyte?.Name,
                "Name" when source.Contains("Analyte", StringComparison.OrdinalIgnoreCase) =>
                    result.Compound?.Analyte?.Name ?? result.Quant?.Analyte?.Name,
                "Response" when source == nameof(Result)
                    => result.Response,
                "Concentration" when source == nameof(Result)
                    => result.Concentration,
                "FinalConcentration" when source == nameof(Result)
                    => result.FinalConcentration,
                "Accuracy" when source == nameof(Result)
                    => result.Accuracy,
                "Comment" when source == nameof(Result)
                    => result.Comment,
                _ => null,
            };

            // Any other Name request, including case variants the switch did not match, falls back
            // to the analyte name.
            if (raw == null && property.Equals("Name", StringComparison.OrdinalIgnoreCase))
            {
                raw = result.Compound?.Analyte?.Name ?? result.Quant?.Analyte?.Name;
            }

            // Raw values from the switch carry no catalog format, so only the segment's
            // FormatString applies.
            return FormatValue(raw, seg.FormatString);
        }

        /// <summary>
        /// Read calibration chart-scoped display values for a source path already used in
        /// <see cref="FastPlotSegment"/> (e.g. <c>Response.DoseName</c>). Used when re-ordering cached plot labels.
        /// </summary>
        public static bool TryGetChartScopedRaw(
            string sourceObjectName,
            string propertyName,
            Result result,
            Signal chartSignal,
            out object raw)
        {
            // Returns false only when the source is not chart-scoped; true with a null raw means
            // the path applies but has no value.
            raw = null;
            if (!FastPlotSegmentFields.IsChartSignalScopedSource(sourceObjectName))
                return false;

            raw = ReadChartScopedRaw(sourceObjectName, propertyName, result, chartSignal);
            return true;
        }

        /// <summary>
        /// Dispatches on the source kind and reads through the matching view type. It dereferences
        /// chartSignal, and for peak sources result, so both must be non-null.
        /// </summary>
        private static object ReadChartScopedRaw(
            string sourceObjectName,
            string propertyName,
            Result result,
            Signal chartSignal)
        {
            if (FastPlotSegmentFields.IsChannelSource(sourceObjectName))
            {
                return ViewFieldCatalogBuilder.ReadProperty<Valrebex.GridViewModels.Views.Method.ChannelView>(
                    chartSignal.Channel,
                    propertyName);
            }

            if (FastPlotSegmentFields.IsSignalGroupSource(sourceObjectName))
            {
                return ViewFieldCatalogBuilder.ReadProperty<Valrebex.GridViewModels.Views.Run.SignalView>(
                    chartSignal,
                    propertyName);
            }

            if (FastPlotSegmentFields.IsPeakSource(sourceObjectName))
            {
                // The peak is the result's candidate entry for this chart signal; a null Candidate
                // passes null to ReadProperty.
                return ViewFieldCatalogBuilder.ReadProperty<Valrebex.GridViewModels.Views.Run.PeakView>(
                    result.Candidate?[chartSignal],
                    propertyName);
            }

            return null;
        }

        /// <summary>
        /// Returns null when the key is not in the catalog or the entry has no format.
        /// </summary>
        private static string LookupCatalogFormat(string sourceObjectName, string propertyName)
        {
            var key = new FastFieldKey(sourceObjectName, propertyName);
            return ResultPropertyCatalog.Value.FirstOrDefault(c => c.Key.Equals(key))?.FormatString;
        }

        /// <summary>
        /// Resolve a catalog field against an arbitrary result-grid record and return its
        /// formatted string, so segments that target the catalog (CalBracket, Quant, Method.*,
        /// SuperCell.*) work consistently.
        /// </summary>
        public static bool TryResolveCatalogValue(FastPlotSegment seg, object record, out string formatted, int? qualifierSlot = null)
        {
            // true means the segment was claimed (formatted may still be null, so the caller skips
            // it); false means the caller should try its remaining strategies.
            formatted = null;

            // SuperCell Qualified columns are templates (QualifiedView); bind them to the actual Q slot on the per-row super cell.
            if (RepeatingFieldExpansion.IsQualifierOrQualifiedSource(seg.SourceObjectName))
            {
                // When the record yields no Result, qualifier sources fall through to the normal
                // catalog lookup below.
                var result = ResultGridRecordCompounds.TryGetResult(record);
                if (result != null)
                {
                    // Slot priority: an explicit qualifierSlot, then the slot encoded in the field
                    // key, then slot 0.
                    int slot = qualifierSlot
                        ?? (RepeatingFieldExpansion.TryGetQualifierSlotIndex(new FastFieldKey(seg.SourceObjectName, seg.PropertyName), out int ordinal)
                            ? ordinal
                            : 0);
                    var value = ReadQnScopedRaw(seg.SourceObjectName, seg.PropertyName, result, slot);
                    // A missing qualifier value still claims the segment, so it is not retried
                    // against the catalog.
                    if (value == null)
                        return true;

                    string qualifierFormat = seg.FormatString ?? LookupQnFormat(seg.SourceObjectName, seg.PropertyName, slot);
                    formatted = FormatValue(value, qualifierFormat);
                    return true;
                }
            }

            var key = new FastFieldKey(seg.SourceObjectName, seg.PropertyName);
            var column = ResultPropertyCatalog.Value.FirstOrDefault(c => c.Key.Equals(key));
            // Fields with no catalog entry or no getter are left to the caller.
            if (column?.Getter == null)
                return false;

            object raw;
            try
            {
                // Any getter exception returns false, so ResolveResultValue continues on to its
                // legacy switch.
                raw = column.Getter(record);
            }
            catch
            {
                return false;
            }

            // Skip rich-content cells; the composer cannot stringify them meaningfully.
            if (raw == null)
                return true;
            // Rich cells are claimed but left unformatted, so they are skipped rather than shown
            // as type names.
            if (raw is Fast.Model.HtmlContent
                || raw is HtmlSummaryCell
                || raw is SampleTicCell
                || raw is AnalyteChromCell
                || raw is QualifierChromCell
                || raw is CalibrationCurveCell
                || raw is Valrebex.Core.DataTypes.RichCellContent)
            {
                return true;
            }
            // The segment format wins over the catalog column's format.
            formatted = FormatValue(raw, seg.FormatString ?? column.FormatString);
            return true;
        }

        /// <summary>
        /// Strips any Qn prefix, then compares the base source ordinally: "Qualified" reads the
        /// per-result qualified entry at the slot, "Qualifier" reads the method qualifier for that
        /// slot, and anything else gives null.
        /// </summary>
        private static object ReadQnScopedRaw(string sourceObjectName, string propertyName, Result result, int slot)
        {
            string stripped = RepeatingFieldExpansion.TryParseQnSource(sourceObjectName, out string baseSource)
                ? baseSource
                : sourceObjectName;

            if (string.Equals(stripped, "Qualified", StringComparison.Ordinal))
            {
                return ViewFieldCatalogBuilder.ReadProperty<Valrebex.GridViewModels.Views.Run.QualifiedView>(
                    ResultGridRecordCompounds.QualifiedAt(result, slot),
                    propertyName);
            }

            if (string.Equals(stripped, "Qualifier", StringComparison.Ordinal))
            {
                return ViewFieldCatalogBuilder.ReadProperty<Valrebex.GridViewModels.Views.Method.QualifierView>(
                    ResultGridRecordCompounds.ResolveMethodQualifier(result.Compound, result, slot),
                    propertyName);
            }

            return null;
        }

        private static string LookupQnFormat(string sourceObjectName, string propertyName, int slot)
        {
            string stripped = RepeatingFieldExpansion.TryParseQnSource(sourceObjectName, out string baseSource)
                ? baseSource
                : sourceObjectName;
            // Format lookup narrows from slot-specific to generic; e.g. zero-based slot 1 with
            // source "Q1.Qualified" tries "Q2.Qualified", then "Q1.Qualified", then "Qualified".
            return LookupCatalogFormat($"Q{slot + 1}.{stripped}", propertyName)
                ?? LookupCatalogFormat("Q1." + stripped, propertyName)
                ?? LookupCatalogFormat(stripped, propertyName);
        }

        /// <summary>
        /// Gets the quant the same way as ComposeCalibrationPointLabel, so curve values and point
        /// labels refer to the same bracket.
        /// </summary>
        private static string ResolveCurveValue(FastPlotSegment seg, Result result)
        {
            var quant = ResultGridRecordCompounds.ResolveDisplayQuant(result) ?? result.Quant;
            var bracket = ResolveBracket(result, quant);
            var formats = AppSettings.Settings.Formats;

            string property = seg.PropertyName;

            if (string.Equals(seg.SourceObjectName, "Quant", StringComparison.OrdinalIgnoreCase))
            {
                // Only CurveFit and CurveWeight come from the quant; other Quant properties give
                // null and go on to the catalog.
                object quantValue = property switch
                {
                    nameof(Quant.CurveFit) => quant == null ? null : quant.CurveFit,
                    nameof(Quant.CurveWeight) => quant == null ? null : quant.CurveWeight,
                    _ => null
                };
                return FormatValue(quantValue, seg.FormatString);
            }

            // Without a matching bracket, CalBracket segments go on to the catalog.
            if (bracket == null)
                return null;

            // NaN and infinite statistics become null so they are hidden. CurveYMaximum drops only
            // NaN, so an infinite maximum still shows.
            object value = property switch
            {
                "Formula" =>
                    Valrebex.GridViewModels.CurveFormulaFormatting.FormatForDisplay(bracket.CurveFormula),
                "R2" =>
                    FiniteOrNull(bracket.CurveR2),
                "R" =>
                    FiniteOrNull(bracket.CurveR),
                nameof(CalBracket.Coeff0) => FiniteOrNull(bracket.Coeff0),
                nameof(CalBracket.Coeff1) => FiniteOrNull(bracket.Coeff1),
                nameof(CalBracket.Coeff2) => FiniteOrNull(bracket.Coeff2),
                nameof(CalBracket.CurveYMaximum) => FiniteOrInf(bracket.CurveYMaximum),
                "MaxRelResidual" => FiniteOrNull(bracket.MaxRelativeResidual),
                "MaxRelResidualDose" => bracket.MaxRelativeResidualDose,
                _ => null,
            };

            // Formula and MaxRelResidualDose have no settings format and print as they are unless
            // the segment gives one.
            string format = seg.FormatString ?? property switch
            {
                "R2" => formats.CurveR2,
                "R" => formats.CurveR,
                nameof(CalBracket.Coeff0) => formats.Coeff0,
                nameof(CalBracket.Coeff1) => formats.Coeff1,
                nameof(CalBracket.Coeff2) => formats.Coeff2,
                nameof(CalBracket.CurveYMaximum) => formats.CurveYMaximum,
                "MaxRelResidual" => formats.MaxRelativeResidual,
                _ => null,
            };

            return FormatValue(value, format);
        }

        /// <summary>
        /// Picks the bracket by the sample's relative file path; a null quant gives null.
        /// </summary>
        private static CalBracket ResolveBracket(Result result, Quant quant)
        {
            string filePath = result.Compound?.Sample?.RelativeFilePath;
            return quant?.FindBracket(filePath);
        }

        private static double? FiniteOrNull(double value)
        {
            return double.IsNaN(value) || double.IsInfinity(value) ? null : value;
        }

        private static object FiniteOrInf(double value)
        {
            return double.IsNaN(value) ? null : value;
        }

        private static string FormatSignalName(Valrebex.Core.Models.Run.Signal signal)
        {
            if (signal == null)
                return null;

            // The signal's own masses are used when either is a number; only when both are NaN are
            // the channel's masses used.
            if (!double.IsNaN(signal.Mass1) || !double.IsNaN(signal.Mass2))
                return FormatMasses(signal.Mass1, signal.Mass2);

            return FormatChannelName(signal.Channel);
        }

        private static string FormatChannelName(Channel channel)
        {
            return channel == null ? null : FormatMasses(channel.Mass1, channel.Mass2);
        }

        /// <summary>
        /// Both masses use the Mass1 format setting; SigNameLabels decides how the pair is
        /// combined.
        /// </summary>
        private static string FormatMasses(double mass1, double mass2)
        {
            string fmt = AppSettings.Settings.Formats.Mass1;
            return SigNameLabels.FormatMasses(mass1, mass2, m => m.ToString(fmt, CultureInfo.CurrentCulture));
        }

        /// <summary>
        /// Null gives null. Enums use display formatting and ignore the format. IFormattable values
        /// use the resolved format when it is non-blank, and everything else uses plain culture
        /// conversion. An exception while formatting also falls back to plain conversion.
        /// </summary>
        private static string FormatValue(object value, string format)
        {
            if (value == null)
                return null;

            try
            {
                if (value is Enum)
                    return Valrebex.Core.Enums.EnumDisplayFormatting.FormatValue(value);

                string resolvedFormat = AppSettings.ResolveFormatSpecifier(format);
                if (value is IFormattable formattable && !string.IsNullOrWhiteSpace(resolvedFormat))
                    return formattable.ToString(resolvedFormat, CultureInfo.CurrentCulture);

                return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
            catch
            {
                return Convert.ToString(value, CultureInfo.CurrentCulture);
            }
        }

        private static string Format(double value, string format)
        {
            try
            {
                // If the specifier resolves to null, the raw format string is used; if formatting
                // throws, plain culture formatting is used.
                return value.ToString(AppSettings.ResolveFormatSpecifier(format) ?? format, CultureInfo.CurrentCulture);
            }
            catch
            {
                return value.ToString(CultureInfo.CurrentCulture);
            }
        }
    }
}
