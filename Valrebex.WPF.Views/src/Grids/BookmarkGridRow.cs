using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Grids
{
    /// <summary>Read-only `IResultGridRecord` wrapper around a `SampleCompoundBookmark`.</summary>
    internal sealed class BookmarkGridRow : IResultGridRecord
    {
        public SampleCompoundBookmark Source { get; }

        /// <summary>Compound resolved for the bookmark; null when it could not be resolved.</summary>
        public Compound? Resolved { get; }

        /// <summary>Source bookmark's layout preset, extension-trimmed for the grid Layout column.</summary>
        public string LayoutPresetFileName
            => string.IsNullOrWhiteSpace(Source.LayoutPresetFileName) ? string.Empty : Path.GetFileNameWithoutExtension(Source.LayoutPresetFileName);

        public BookmarkGridRow(SampleCompoundBookmark source, Compound? resolved)
        {
            Source = source;
            Resolved = resolved;
        }

        /// <summary>
        /// Null when the bookmark's compound was not resolved or has no selected candidate or
        /// result.
        /// </summary>
        public Result? TryGetResult()
            => Resolved?.SelectedCandidate?.SelectedResult;

        public Compound? TryGetCompound()
            => Resolved;
    }
}
