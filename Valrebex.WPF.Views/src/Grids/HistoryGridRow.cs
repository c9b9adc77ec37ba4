using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Grids
{
    /// <summary>Read-only `IResultGridRecord` wrapper around a `SampleCompoundPosition` for the History grid.</summary>
    internal sealed class HistoryGridRow : IResultGridRecord
    {
        /// <summary>1-based position within the currently loaded history.</summary>
        public int Index { get; init; }

        /// <summary>True when this row is the current position.</summary>
        public bool IsCurrent { get; init; }

        /// <summary>Compound resolved at load time; null when it could not be resolved.</summary>
        public Compound? Resolved { get; init; }

        /// <summary>The underlying history position.</summary>
        public SampleCompoundPosition Position { get; init; } = null!;

        /// <summary>The position's layout preset file name without extension, for the grid Layout column.</summary>
        public string LayoutPresetFileName
            => string.IsNullOrWhiteSpace(Position.LayoutPresetFileName) ? string.Empty : Path.GetFileNameWithoutExtension(Position.LayoutPresetFileName);

        /// <summary>
        /// Null when the compound was not resolved or has no selected candidate or result.
        /// </summary>
        public Result? TryGetResult()
            => Resolved?.SelectedCandidate?.SelectedResult;

        public Compound? TryGetCompound()
            => Resolved;
    }
}
