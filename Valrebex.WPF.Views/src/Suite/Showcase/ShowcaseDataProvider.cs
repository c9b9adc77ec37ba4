/*
 * Turns the current batch into a matrix of chart cells for the showcase views. Build picks one of
 * two layouts: sample signals laid out samples by analytes, or calibration curves laid out
 * brackets by analytes. Both return the shared Empty dataset when either axis has nothing. Each
 * cell wraps the result shown for its compound in an AnalyteChromCell or a CalibrationCurveCell,
 * and holds a null value when no result is found, so consumers must skip null cell values. Headers
 * and titles join the label fields the options switch on and drop blank ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Showcase
{
    /// <summary>One showcase cell: the chart cell value (chromatogram or calibration curve) and its title.</summary>
    public sealed class ShowcaseDatasetItem
    {
        /// <summary>An <see cref="AnalyteChromCell"/>, a <see cref="CalibrationCurveCell"/>, or null when there is no result.</summary>
        public object? CellValue { get; init; }

        /// <summary>
        /// Set only when labels go in titles; the same text is given to the chart cell's
        /// ShowcaseTitle.
        /// </summary>
        public string? Title { get; init; }
    }

    /// <summary>A matrix of showcase cells, indexed [row key, column key].</summary>
    public sealed class ShowcaseDataset
    {
        /// <summary>
        /// A single shared instance whose zero-length keys make IsEmpty true.
        /// </summary>
        public static ShowcaseDataset Empty { get; } = new();

        public IReadOnlyList<string> RowKeys { get; init; } = [];

        public IReadOnlyList<string> ColumnKeys { get; init; } = [];

        public string RowAxisTitle { get; init; } = string.Empty;

        public string ColumnAxisTitle { get; init; } = string.Empty;

        /// <summary>
        /// Both builders size it [RowKeys.Count, ColumnKeys.Count], so loops bounded by the key
        /// counts stay in range.
        /// </summary>
        public ShowcaseDatasetItem[,] Cells { get; init; } = new ShowcaseDatasetItem[0, 0];

        /// <summary>
        /// True when either axis has no keys, in which case Cells holds no entries to read.
        /// </summary>
        public bool IsEmpty => RowKeys.Count == 0 || ColumnKeys.Count == 0;
    }

    /// <summary>
    /// Builds the showcase from the batch: signals are samples × analytes (the result each
    /// compound displays), calibration curves are brackets × analytes (a result of a sample of the
    /// bracket). Labels are composed from the fields the options switch on.
    /// </summary>
    public sealed class ShowcaseDataProvider : IShowcaseDataProvider
    {
        public ShowcaseDataset Build(ShowcaseOptions options)
            => options.IsCalibration ? BuildCalibration(options) : BuildSignals(options);

        private static ShowcaseDataset BuildSignals(ShowcaseOptions options)
        {
            // The analyte list is resolved from these samples; each entry carries a Key used to
            // find the compound by name and the Analyte used for labels.
            IReadOnlyList<Sample> samples = ShowcaseQuery.ResolveSamples(options.Sample);
            var analytes = ShowcaseQuery.ResolveAnalytes(samples, options.Analyte);
            // An empty axis gives the shared empty dataset rather than a zero-sized matrix.
            if (samples.Count == 0 || analytes.Count == 0)
                return ShowcaseDataset.Empty;

            // Every position is filled, including those with no result, so the matrix holds no
            // null items, only items with a null CellValue.
            var cells = new ShowcaseDatasetItem[samples.Count, analytes.Count];
            for (int r = 0; r < samples.Count; r++)
            {
                for (int c = 0; c < analytes.Count; c++)
                {
                    Compound? compound = FindCompound(samples[r], analytes[c].Key);
                    // A missing compound, or a compound with no displayed result, leaves CellValue
                    // null, but the title is still built.
                    Result? result = compound is null ? null : ResultGridRecordCompounds.TryGetResult(compound);
                    // The analyte part of the title takes its sample key from this row's sample.
                    // For example, with WrapRows off it reads sample fields · analyte fields on
                    // one line.
                    string title = CellTitle(options, samples[r], analytes[c].Analyte);
                    cells[r, c] = new ShowcaseDatasetItem
                    {
                        CellValue = result is null ? null : new AnalyteChromCell(result) { ShowcaseTitle = options.LabelsInTitle ? title : null },
                        Title = options.LabelsInTitle ? title : null,
                    };
                }
            }

            // Headers fall back to 1-based positions when labels are off or blank, so three
            // samples with LabelsInHeaders false give rows 1, 2, 3. Column labels pass no sample,
            // so an analyte's sample key never appears in a column header.
            return new ShowcaseDataset
            {
                RowKeys = samples.Select((s, i) => Header(options, SampleLabel(options, s), i)).ToList(),
                ColumnKeys = analytes.Select((a, i) => Header(options, AnalyteLabel(options, a.Analyte, null), i)).ToList(),
                RowAxisTitle = "Sample",
                ColumnAxisTitle = "Analyte",
                Cells = cells,
            };
        }

        private static ShowcaseDataset BuildCalibration(ShowcaseOptions options)
        {
            // Calibration searches the samples used for analyte discovery, not the sample
            // selection; options.Sample is not read here.
            IReadOnlyList<Sample> samples = ShowcaseQuery.ResolveAnalyteDiscoverySamples();
            var analytes = ShowcaseQuery.ResolveAnalytes(samples, options.Analyte);
            // The bracket range is the largest bracket count among the analytes' primary quants.
            // Analytes without one count as 0, and an empty analyte list also gives 0 through
            // DefaultIfEmpty, because Max would throw on an empty sequence.
            int bracketCount = analytes
                .Select(a => SiblingQuantResolver.ResolvePrimaryQuant(a.Analyte)?.CalBrackets.Count ?? 0)
                .DefaultIfEmpty(0)
                .Max();
            // Bracket indices are 0-based here and shown 1-based in keys and titles.
            IReadOnlyList<int> brackets = ShowcaseQuery.ResolveBracketIndices(options.Bracket, bracketCount);
            if (brackets.Count == 0 || analytes.Count == 0)
                return ShowcaseDataset.Empty;

            var cells = new ShowcaseDatasetItem[brackets.Count, analytes.Count];
            for (int r = 0; r < brackets.Count; r++)
            {
                for (int c = 0; c < analytes.Count; c++)
                {
                    // Each cell is searched on its own, so analytes in one bracket row may come
                    // from different samples.
                    Result? result = FindBracketResult(samples, analytes[c].Key, brackets[r]);
                    // The title names the sample the result came from. With no result, the sample
                    // part is dropped, leaving, for example, Bracket 2 · analyte fields.
                    string title = CellTitle(options, result?.Compound?.Sample, analytes[c].Analyte, $"Bracket {brackets[r] + 1}");
                    cells[r, c] = new ShowcaseDatasetItem
                    {
                        CellValue = result is null ? null : new CalibrationCurveCell(result) { ShowcaseTitle = options.LabelsInTitle ? title : null },
                        Title = options.LabelsInTitle ? title : null,
                    };
                }
            }

            // Row keys always name the bracket, whatever LabelsInHeaders says: bracket index 0
            // becomes Bracket 1.
            return new ShowcaseDataset
            {
                RowKeys = brackets.Select(b => $"Bracket {b + 1}").ToList(),
                ColumnKeys = analytes.Select((a, i) => Header(options, AnalyteLabel(options, a.Analyte, null), i)).ToList(),
                RowAxisTitle = "Bracket",
                ColumnAxisTitle = "Analyte",
                Cells = cells,
            };
        }

        /// <summary>The displayed result of the analyte in the first sample the bracket quantitates.</summary>
        private static Result? FindBracketResult(IReadOnlyList<Sample> samples, string analyteName, int bracketIndex)
        {
            // Samples are scanned in list order, and the first one that yields a result wins.
            foreach (Sample sample in samples)
            {
                Compound? compound = FindCompound(sample, analyteName);
                Quant? quant = compound is null ? null : ShowcaseQuery.ResolveBracketedQuant(compound);
                // A sample counts only if its compound's bracketed quant has a bracket with this
                // index and that bracket lists the sample's own relative path; otherwise the next
                // sample is tried.
                if (quant?.CalBrackets.FirstOrDefault(b => b.Index == bracketIndex) is not { } bracket
                    || !bracket.SampleRelativePaths.Contains(sample.RelativeFilePath))
                    continue;
                // compound is non-null here, because a null compound gives a null quant and the
                // check above continues. A bracket sample without a displayed result also moves
                // the search on.
                if (ResultGridRecordCompounds.TryGetResult(compound!) is { } result)
                    return result;
            }
            // No sample in the bracket gave a result for this analyte.
            return null;
        }

        /// <summary>
        /// Matches the analyte name ignoring case, skips deleted compounds and takes the first
        /// match.
        /// </summary>
        private static Compound? FindCompound(Sample sample, string analyteName)
            => sample.CompoundList.FirstOrDefault(c => !c.IsDeleted
                && string.Equals(c.Analyte?.Name, analyteName, StringComparison.OrdinalIgnoreCase));

        /// <summary>The label when headers carry labels, else the 1-based position.</summary>
        private static string Header(ShowcaseOptions options, string label, int index)
            => options.LabelsInHeaders && !string.IsNullOrWhiteSpace(label) ? label : (index + 1).ToString();

        /// <summary>
        /// Prefix, sample label and analyte label are joined in that order, with blank parts
        /// dropped.
        /// </summary>
        private static string CellTitle(ShowcaseOptions options, Sample? sample, Analyte analyte, string? prefix = null)
            => Join(options, new[] { prefix, sample is null ? null : SampleLabel(options, sample), AnalyteLabel(options, analyte, sample) });

        /// <summary>
        /// Each field is included only when its option is on; the file part keeps just the file
        /// name of the relative path.
        /// </summary>
        private static string SampleLabel(ShowcaseOptions options, Sample sample)
            => Join(options, new[]
            {
                options.SampleFile ? Path.GetFileName(sample.RelativeFilePath) : null,
                options.SampleName ? sample.Name : null,
                options.SampleType ? sample.SampleType : null,
                options.SampleSmpKey ? sample.EffectiveSmpKey : null,
                options.SampleAcqKey ? sample.AcqKey : null,
            });

        /// <summary>The analyte's fields; its sample key is that of the cell's sample.</summary>
        private static string AnalyteLabel(ShowcaseOptions options, Analyte analyte, Sample? sample)
            => Join(options, new[]
            {
                options.AnalyteName ? analyte.Name : null,
                options.AnalyteSumGroup ? analyte.SumGroup : null,
                options.AnalyteSmpKey ? sample?.EffectiveSmpKey : null,
                options.AnalyteAcqKey ? analyte.AcqKey : null,
                options.AnalyteCode ? analyte.AnalyteName?.Code : null,
            });

        /// <summary>Wrapped rows put each part on its own line.</summary>
        private static string Join(ShowcaseOptions options, IEnumerable<string?> parts)
            => string.Join(options.WrapRows ? "\n" : " · ", parts.Where(p => !string.IsNullOrWhiteSpace(p)));
    }
}
