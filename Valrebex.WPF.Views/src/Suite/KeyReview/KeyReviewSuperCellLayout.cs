/*
 * Turns a KeyReviewSuperCell into a sequence of styled "Header: value" runs for the viewer to
 * draw. EnumerateRuns walks the enabled layout segments, gets each segment's text from
 * FormatValue, drops blank values, and tags each run as concentration, flags, or
 * qualifier-deviation pass or fail. FormatValue dispatches on the segment source. Qualified-slot
 * sources index into the non-deleted qualifieds, and super-cell sources switch on the property
 * name. Any other source yields null. Numbers go through Fmt, which applies the app-configured
 * format specifiers and returns null for missing or non-finite values.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using Fast;
using Fast.Grid;
using Valrebex.Core.Extensions;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite.KeyReview
{
    internal static class KeyReviewSuperCellLayout
    {
        /// <summary>Yields the runs for a cell: enabled segments in layout order, rendered
        /// "Header: value" with an optional break before. Empty for an empty cell.</summary>
        public static IEnumerable<Run> EnumerateRuns(KeyReviewSuperCell cell)
        {
            if (cell.IsEmpty) yield break;

            // When the cell has no layout, the defaults are used; EnsureSegments runs before
            // Segments is read.
            FastFieldSuperCellOptions layout = cell.Layout ?? FastFieldSuperCellOptions.Defaults();
            layout.EnsureSegments();
            foreach (FastPlotSegment seg in layout.Segments.Where(s => s.Enabled))
            {
                string text = FormatValue(cell, seg);
                if (string.IsNullOrWhiteSpace(text)) continue;
                string header = seg.EffectiveHeader ?? string.Empty;
                // Only a qualified slot's PercentDeviation counts as a deviation run. For it,
                // IsPass and IsFail are opposites, and for every other run both are false.
                bool deviation = FastSuperCellSegments.TryParseQualifiedSlot(seg.SourceObjectName, out _) &&
                                 string.Equals(seg.PropertyName, nameof(Qualified.PercentDeviation), StringComparison.Ordinal);
                bool flags = FastSuperCellSegments.IsSuperCellSource(seg.SourceObjectName) &&
                             string.Equals(seg.PropertyName, "Flags", StringComparison.Ordinal);
                bool concentration = FastSuperCellSegments.IsSuperCellSource(seg.SourceObjectName) &&
                                     string.Equals(seg.PropertyName, "Concentration", StringComparison.Ordinal);
                yield return new Run(header, text, seg.AddLineBreakBefore,
                    IsConcentration: concentration, IsPass: deviation && IsDeviationPass(cell.Result, seg), IsFail: deviation && !IsDeviationPass(cell.Result, seg), IsFlags: flags);
            }
        }

        public static string FormatValue(KeyReviewSuperCell cell, FastPlotSegment seg)
            => cell.Result is { IsDeleted: false } result ? FormatValue(result, cell, seg) : null;

        public static string FormatValue(Result result, KeyReviewSuperCell cell, FastPlotSegment seg)
        {
            if (FastSuperCellSegments.TryParseQualifiedSlot(seg.SourceObjectName, out int slot))
            {
                return FormatQualified(result, slot, seg.PropertyName, seg.FormatString);
            }

            if (!FastSuperCellSegments.IsSuperCellSource(seg.SourceObjectName)) return null;

            switch (seg.PropertyName)
            {
                case "Concentration": return FormatConcentration(result, seg.FormatString);
                case "Istd": return KeyReviewDatasetBuilder.FormatIstdAbbrev(result);
                case "QScore": return result.QualifierMatch.ToString(CultureInfo.CurrentCulture);
                case "Delta": return Fmt(result.Candidate?.DeltaTime, seg.FormatString ?? RetentionTimeFormat());
                case "Width": return Fmt(result.Candidate?[result.Signal]?.FwAt50, seg.FormatString ?? "F3");
                case "Mass":
                    return Fmt(result.Signal?.Mass1, seg.FormatString ?? "F1");

                case "Flags":
                    // The cell's own flag text is preferred. The fallback, used when cell is null
                    // through this overload, renders the flags as not chosen.
                    return (cell?.FormatFlags()) ?? FormatFlags(result, chosen: false);

                default: return null;
            }
        }

        /// <summary>Render the flag glyphs/letters for a result.</summary>
        public static string FormatFlags(Result result, bool chosen)
            => new KeyReviewSuperCell { Result = result, IsChosen = chosen }.FormatFlags();

        private static string FormatConcentration(Result result, string format)
        {
            // FinalConcentration is used when finite, otherwise Concentration. A non-finite value
            // may still get text from TryFormatNonFinite; if not, it gives null.
            double conc = result.FinalConcentration;
            if (!double.IsFinite(conc)) conc = result.Concentration;
            if (NumericText.TryFormatNonFinite(conc, out string nonFinite)) return nonFinite;
            if (!double.IsFinite(conc)) return null;
            return Fmt(conc, format ?? ConcentrationFormat());
        }

        private static string RetentionTimeFormat()
        {
            // If reading the setting throws, the fixed format is used instead: F3 here and G for
            // concentration.
            try { return Core.Configuration.AppSettings.Formats.RetentionTime; } catch { return "F3"; }
        }

        private static string ConcentrationFormat()
        {
            try { return Core.Configuration.AppSettings.Formats.FinalConcentration; } catch { return "G"; }
        }

        /// <summary>Formats a per-qualified property by zero-based visible slot (non-deleted qualifieds).</summary>
        private static string FormatQualified(Result result, int slot, string property, string format)
        {
            // Slots count only non-deleted qualifieds, so slot 1 is the second visible qualifier
            // even when an earlier one is deleted.
            var qs = result.QualifiedList.Where(q => !q.IsDeleted).ToList();
            if (slot < 0 || slot >= qs.Count) return null;
            Qualified q = qs[slot];
            switch (property)
            {
                case "Mass":
                    // A missing mass shows a dash instead of hiding the run.
                    return Fmt(q.Signal?.Mass1, format ?? "F0") ?? "–";
                case nameof(Qualified.PercentDeviation):
                    if (q.PercentDeviation is not { } deviation || !double.IsFinite(deviation)) return null;
                    // Positive values gain an explicit plus and negatives keep their own minus:
                    // 12.4 with F0 gives "+12%", -5 gives "-5%" and 0 gives "+0%".
                    return (deviation < 0 ? string.Empty : "+") + Fmt(deviation, format ?? "F0") + "%";
                case "ActualPercent":
                    if (q.Percent is not { } pct || !double.IsFinite(pct)) return null;
                    return Fmt(pct, format ?? "F1");
                case nameof(Qualified.CoelutionScore):
                    if (q.CoelutionScore is { } score && double.IsFinite(score)) return Fmt(score, format ?? "F2");
                    return null;
                default: return null;
            }
        }

        private static bool IsDeviationPass(Result result, FastPlotSegment seg)
        {
            if (result is null) return false;
            if (!FastSuperCellSegments.TryParseQualifiedSlot(seg.SourceObjectName, out int slot)) return false;
            var qs = result.QualifiedList.Where(q => !q.IsDeleted).ToList();
            if (slot < 0 || slot >= qs.Count) return false;
            Qualified q = qs[slot];
            if (q.PercentDeviation is not { } deviation || !double.IsFinite(deviation)) return false;
            // The tolerance defaults to 20 when there is no qualifier or the tolerance is not
            // positive (NaN included). With a tolerance of 20, a deviation of -18 passes and 25
            // fails.
            double tol = q.Qualifier?.Tolerance ?? 20.0;
            if (!(tol > 0.0)) tol = 20.0;
            return Math.Abs(deviation) <= tol;
        }

        private static string Fmt(double? value, string format)
        {
            if (value is not { } d || !double.IsFinite(d)) return null;
            try
            {
                // The configured resolver may map the specifier; if it returns null, the raw
                // format is used, and if it throws, the raw format is used directly.
                string effective = Core.Configuration.AppSettings.ResolveFormatSpecifier(format) ?? format;
                return d.ToString(effective, CultureInfo.CurrentCulture);
            }
            catch { return d.ToString(format, CultureInfo.CurrentCulture); }
        }

        /// <summary>One rendered "Header: value" run. <paramref name="LineBreakBefore"/> causes a
        /// line break before this run.</summary>
        [SuppressMessage("Performance", "CA1815", Justification = "Value equality is convenient for tests and renderer handles tiny immutable run metadata; equality work is trivial here.")]
        public readonly record struct Run(string Header, string Text, bool LineBreakBefore,
            bool IsConcentration, bool IsPass, bool IsFail, bool IsFlags);
    }
}
