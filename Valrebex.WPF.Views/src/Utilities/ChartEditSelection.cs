namespace Valrebex.WPF.Views.Utilities;

using Fast.Grid;
using Valrebex.Core.Models.Run;

/// <summary>
/// Resolves the compound row that owns the open integration editor on a compound grid.
/// </summary>
internal static class ChartEditSelection
{
    public static Compound? TryGetEditorCompound(GridControl grid) =>
        TryGetOpenEditorResult(grid.ActiveEditor)?.Compound;

    public static Result? TryGetEditorResult(GridControl grid) =>
        TryGetOpenEditorResult(grid.ActiveEditor);

    /// <summary>
    /// Returns null when there is no editor, the editor gives no value, or its value is null.
    /// </summary>
    internal static Result? TryGetOpenEditorResult(ICellEditor? activeEditor)
    {
        if (activeEditor is null)
            return null;

        if (!activeEditor.TryGetValue(out var value) || value is null)
            return null;

        return ResultGridRecordCompounds.TryGetResult(value);
    }
}
