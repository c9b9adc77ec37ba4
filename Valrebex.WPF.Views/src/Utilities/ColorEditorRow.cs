namespace Valrebex.WPF.Views.Utilities;

using System.Windows.Media;

/// <summary>
/// One editable color in the color-editing dialog.
/// </summary>
internal sealed class ColorEditorRow
{
    public string Category { get; init; } = string.Empty;

    public string Name { get; init; } = string.Empty;

    public string Description { get; init; } = string.Empty;

    /// <summary>
    /// Where the color comes from.
    /// </summary>
    public string Source { get; init; } = string.Empty;

    /// <summary>
    /// Edited value; OriginalValue keeps the value before editing.
    /// </summary>
    public Color Value { get; set; }

    public Color OriginalValue { get; set; }

    /// <summary>
    /// Pushes a colour into its setting; ApplyAndRefresh expects these to run before the save.
    /// </summary>
    public Action<Color> Apply { get; init; }
}
