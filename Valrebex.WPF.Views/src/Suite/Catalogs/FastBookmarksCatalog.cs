/*
 * Builds ten read-only columns over BookmarkGridRow rows. Most read through the compound from
 * TryGetCompound, and the concentration and accuracy columns read through TryGetResult. The
 * null-conditional chains leave a cell empty whenever the compound, its sample or analyte, or the
 * result is null.
 */
using System.Collections.Generic;
using Valrebex.GridViewModels.Metadata;
using Valrebex.WPF.Views.Grids;

namespace Valrebex.WPF.Views.Suite.Catalogs;

internal static class FastBookmarksCatalog
{
    public static System.Collections.Generic.List<FastColumnDefinition> Create()
    {
        // Path falls back to the row source's SampleRelativeFilePath when the compound or its
        // sample path is null. It can therefore show a value while the other compound columns are
        // blank.
        return
        [
            Col("LayoutPresetFileName", "Layout", 110, r => ((BookmarkGridRow)r).LayoutPresetFileName),
            Col("AnalyteName", "Analyte", 140, r => ((BookmarkGridRow)r).TryGetCompound()?.Analyte?.Name),
            Col("AnalyteType", "Type", 80, r => ((BookmarkGridRow)r).TryGetCompound()?.Analyte?.AnalyteType),
            Col("SampleComment", "Comment", 120, r => ((BookmarkGridRow)r).TryGetCompound()?.Sample?.Comment),
            Col("AnalyteComment", "A cmt", 120, r => ((BookmarkGridRow)r).TryGetCompound()?.Analyte?.Comment),
            Col("SampleName", "Sample", 140, r => ((BookmarkGridRow)r).TryGetCompound()?.Sample?.Name),
            Col("SampleType", "S type", 90, r => ((BookmarkGridRow)r).TryGetCompound()?.Sample?.SampleType),
            Col("RelativePath", "Path", 180, r => ((BookmarkGridRow)r).TryGetCompound()?.Sample?.RelativeFilePath ?? ((BookmarkGridRow)r).Source.SampleRelativeFilePath),
            Col("Concentration", "Conc", 90, r => ((BookmarkGridRow)r).TryGetResult()?.Concentration),
            Col("Accuracy", "Acc", 80, r => ((BookmarkGridRow)r).TryGetResult()?.Accuracy),
        ];
    }

    /// <summary>
    /// The getter may return null, which matches the null-conditional chains in the column getters.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object?> getter)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(nameof(BookmarkGridRow), property),
            Title = GridMetadata.TitleFor(header),
            Header = header,
            Width = width,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = true,
        };
    }
}
