/*
 * Defines the names and defaults for super-cell label segments: property constants tied to
 * SuperCellView and QualifiedView, helpers that build and parse "Qn.Qualified" source names, the
 * default segment list and the picker rows. The qualifier slot count comes from the parameter or
 * from RepeatingFieldExpansion, and is raised to at least 1. Source names carry 1-based slot
 * numbers, while TryParseQualifiedSlot returns the 0-based index the composer uses.
 */
using Valrebex.WPF.Views.Utilities;
using System;
using System.Collections.Generic;
using Valrebex.GridViewModels.Views.Run;

namespace Valrebex.WPF.Views.Suite
{
    /// <summary>
    /// Super-cell plot label segments: Δ, W, C, M, I, flags, and Qn.*
    /// </summary>
    internal static class FastSuperCellSegments
    {
        /// <summary>
        /// Matched ordinally and case-sensitively by IsSuperCellSource.
        /// </summary>
        public const string Source = "SuperCell";
        public const string QualifiedBase = "Qualified";

        /// <summary>
        /// nameof keeps these property names in step with the view members they are read from.
        /// </summary>
        public const string Delta = nameof(SuperCellView.Delta);
        public const string Width = nameof(SuperCellView.Width);
        public const string Concentration = nameof(SuperCellView.Concentration);
        public const string QScore = nameof(SuperCellView.QScore);
        public const string Mass = nameof(SuperCellView.Mass);
        public const string Istd = nameof(SuperCellView.Istd);
        public const string Flags = nameof(SuperCellView.Flags);

        public const string QualifiedMass = nameof(QualifiedView.Mass);
        public const string QualifiedDeviation = nameof(QualifiedView.PercentDeviation);
        public const string QualifiedActual = nameof(QualifiedView.ActualPercent);
        public const string QualifiedCoelution = nameof(QualifiedView.CoelutionScore);

        /// <summary>
        /// <paramref name="slotOneBased"/> matches <c>Q1</c>, <c>Q2</c>, … in settings and tokens.
        /// </summary>
        public static string QualifiedSource(int slotOneBased)
            => $"Q{slotOneBased}.{QualifiedBase}";

        public static bool IsSuperCellSource(string source)
            => string.Equals(source, Source, StringComparison.Ordinal);

        /// <summary>
        /// Needs a "Q", at least one digit before the dot, a base of "Qualified" and a slot of at
        /// least 1; e.g. "Q3.Qualified" gives 2, while "Q0.Qualified" and "Qualified" fail with -1.
        /// </summary>
        public static bool TryParseQualifiedSlot(string source, out int slotZeroBased)
        {
            slotZeroBased = -1;
            if (string.IsNullOrEmpty(source))
                return false;

            if (!RepeatingFieldExpansion.TryParseQnSource(source, out string baseName)
                || !string.Equals(baseName, QualifiedBase, StringComparison.Ordinal))
                return false;

            int dot = source.IndexOf('.');
            if (dot < 2 || source[0] != 'Q')
                return false;

            if (!int.TryParse(source.Substring(1, dot - 1), out int slotOneBased) || slotOneBased < 1)
                return false;

            slotZeroBased = slotOneBased - 1;
            return true;
        }

        /// <summary>Default label composition with one qualifier group per qualifier slot.</summary>
        public static List<FastPlotSegment> DefaultSegments(int? qualifierSlotCount = null)
        {
            // Counts below 1 are raised to 1, so at least one qualifier group is always produced.
            int n = qualifierSlotCount ?? RepeatingFieldExpansion.ResolveQualifierSlotCount();
            if (n < 1)
                n = 1;

            var list = new List<FastPlotSegment>
            {
                Seg(Source, Delta, "Δ", lb: false, format: null),
                Seg(Source, Width, "W", lb: false, format: "F3"),
                Seg(Source, Concentration, "C", lb: false, format: null)
            };

            // Each slot adds E (starting a new line) and Dev, and QScore follows only the first
            // slot; e.g. two slots give 3 + 3 + 2 + 3 = 11 segments.
            for (int i = 0; i < n; i++)
            {
                string qSource = QualifiedSource(i + 1);
                list.Add(Seg(qSource, QualifiedMass, "E", lb: true, format: "F0"));
                list.Add(Seg(qSource, QualifiedDeviation, "Dev", lb: false, format: "F0"));
                if (i == 0)
                    list.Add(Seg(Source, QScore, "Q", lb: false, format: ""));
            }

            list.Add(Seg(Source, Mass, "M", lb: true, format: "F1"));
            list.Add(Seg(Source, Istd, "I", lb: false, format: ""));
            list.Add(Seg(Source, Flags, "Flags", lb: false, format: ""));
            return list;
        }

        /// <summary>Picker rows (alignment of slots with settings: one per qualifier slot).</summary>
        public static IEnumerable<(FastFieldKey Key, string Label, string Caption, string FormatString)> PickerFields(
            int? qualifierSlotCount = null)
        {
            // Unlike DefaultSegments, each slot here also offers Actual % and Coelution, which are
            // available in the picker but off by default.
            yield return (new FastFieldKey(Source, Delta), "Δ", "Retention-time delta", "");
            yield return (new FastFieldKey(Source, Width), "W", "Peak width at half height", "F3");
            yield return (new FastFieldKey(Source, Concentration), "C", Concentration, "");
            yield return (new FastFieldKey(Source, QScore), "Q", "Q identity score", "");
            yield return (new FastFieldKey(Source, Mass), "M", "Target mass", "F1");
            yield return (new FastFieldKey(Source, Istd), "I", "ISTD abbreviation", "");
            yield return (new FastFieldKey(Source, Flags), "Flags", "Accept / reject / TooHigh (red up-triangle) markers", "");

            int slots = qualifierSlotCount ?? RepeatingFieldExpansion.ResolveQualifierSlotCount();
            if (slots < 1)
                slots = 1;

            for (int i = 0; i < slots; i++)
            {
                int slot = i + 1;
                string src = QualifiedSource(slot);
                yield return (new FastFieldKey(src, QualifiedMass), "E",
                    $"Q{slot} qualifier ion mass", "F0");
                yield return (new FastFieldKey(src, QualifiedDeviation), "Dev",
                    $"Q{slot} ion-ratio deviation", "F0");
                yield return (new FastFieldKey(src, QualifiedActual), "Actual %",
                    $"Q{slot} actual ion-ratio percent", "");
                yield return (new FastFieldKey(src, QualifiedCoelution), "Coelution",
                    $"Q{slot} coelution score", "");
            }
        }

        /// <summary>
        /// Every segment built here is enabled with word wrap on; a blank format is stored as null
        /// so that later format fallbacks apply.
        /// </summary>
        public static FastPlotSegment Seg(string source, string property, string header, bool lb, string format)
        {
            return new FastPlotSegment
            {
                SourceObjectName = source,
                PropertyName = property,
                Header = header,
                Enabled = true,
                AddLineBreakBefore = lb,
                WordWrap = true,
                FormatString = string.IsNullOrWhiteSpace(format) ? null : format,
            };
        }
    }

}
