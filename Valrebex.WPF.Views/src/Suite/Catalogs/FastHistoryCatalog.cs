/*
 * Builds the read-only column list for a grid whose rows are HistoryGridRow objects. Each column
 * pairs a key, header, width and a getter that casts the row object and reads one value. Compound
 * and result columns go through TryGetCompound and TryGetResult with null-conditional access, so a
 * row without a compound or result gives a null cell value instead of throwing.
 */
using System.Collections.Generic;
using Valrebex.GridViewModels.Metadata;
using Valrebex.WPF.Views.Grids;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for the History run-history grid.</summary>
internal static class FastHistoryCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // The marker glyph appears only when IsCurrent is true. The Path column falls back to the
        // position's SampleRelativeFilePath when the compound, its sample or the sample's path is
        // null.
        return new List<FastColumnDefinition>
        {
            Col(nameof(HistoryGridRow.IsCurrent), "C", 28, r => ((HistoryGridRow)r).IsCurrent ? "▶" : ""),
            Col(nameof(HistoryGridRow.LayoutPresetFileName), "Layout", 110, r => ((HistoryGridRow)r).LayoutPresetFileName),
            Col("AnalyteName", "Analyte", 140, r => ((HistoryGridRow)r).TryGetCompound()?.Analyte?.Name),
            Col("AnalyteType", "Type", 80, r => ((HistoryGridRow)r).TryGetCompound()?.Analyte?.AnalyteType),
            Col("SampleComment", "Comment", 120, r => ((HistoryGridRow)r).TryGetCompound()?.Sample?.Comment),
            Col("AnalyteComment", "A cmt", 120, r => ((HistoryGridRow)r).TryGetCompound()?.Analyte?.Comment),
            Col("SampleName", "Sample", 140, r => ((HistoryGridRow)r).TryGetCompound()?.Sample?.Name),
            Col("SampleType", "S type", 90, r => ((HistoryGridRow)r).TryGetCompound()?.Sample?.SampleType),
            Col("RelativePath", "Path", 180, r => ((HistoryGridRow)r).TryGetCompound()?.Sample?.RelativeFilePath ?? ((HistoryGridRow)r).Position.SampleRelativeFilePath),
            Col("Concentration", "Conc", 90, r => ((HistoryGridRow)r).TryGetResult()?.Concentration),
            Col("Accuracy", "Acc", 80, r => ((HistoryGridRow)r).TryGetResult()?.Accuracy),
        };
    }

    /// <summary>
    /// Every column shares the "HistoryGridRow" key prefix and is essential and read-only. Title
    /// comes from GridMetadata.TitleFor(header), while Header keeps the short text. Getters use a
    /// direct cast, so a row of another type throws InvalidCastException.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object> getter)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey("HistoryGridRow", property),
            Title = GridMetadata.TitleFor(header),
            Header = header,
            Width = width,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = true,
        };
    }
}
