/*
 * Builds ten read-only columns over BatchFile rows. Each column reads one property of a
 * BatchFileView wrapped around the row. LastSaved is the only column given a format string.
 */
using System.Collections.Generic;
using Valrebex.Core.Models;
using Valrebex.GridViewModels.Metadata;
using Valrebex.GridViewModels.Views;

namespace Valrebex.WPF.Views.Suite.Catalogs;

internal static class FastBatchFileCatalog
{
    public static System.Collections.Generic.List<FastColumnDefinition> Create()
    {
        return
        [
            Col("Name", "Batch", 120, r => View(r).Name),
            Col("DataFolderName", "Data folder", 120, r => View(r).DataFolderName),
            Col("LastSaved", "Saved", 132, r => View(r).LastSaved, "DateTime"),
            Col("LastUser", "User", 90, r => View(r).LastUser),
            Col("Method", "Method", 120, r => View(r).Method),
            Col("SampleCount", "Samples", 72, r => View(r).SampleCount),
            Col("Comment", "Comment", 160, r => View(r).Comment),
            Col("ProductVersion", "Version", 80, r => View(r).ProductVersion),
            Col("BatchAreaSum", "Area sum", 88, r => View(r).BatchAreaSum),
            Col("FileSizeMb", "MB", 72, r => View(r).FileSizeMb),
        ];
    }

    /// <summary>
    /// A new view is created and bound on every getter call, so each cell read wraps the row
    /// afresh. No view is kept between cells or rows.
    /// </summary>
    private static BatchFileView View(object row)
    {
        var view = new BatchFileView();
        // The cast means a row that is not a BatchFile throws here.
        view.SetItem((BatchFile)row);
        return view;
    }

    /// <summary>
    /// format defaults to null, so FormatString stays null for every column except LastSaved.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object> getter, string? format = null)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(nameof(BatchFile), property),
            Title = GridMetadata.TitleFor(header),
            Header = header,
            Width = width,
            FormatString = format,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = true,
        };
    }
}
