using System.Windows.Media;
using Fast.Wpf;

namespace Fast.Grid.Editors;

/// <summary>
/// Completion row for the grid cell editor; exposes <see cref="SwatchBrush"/> when the hit carries a color.
/// </summary>

internal sealed class AutoCompleteListItem : IColoredListItem
{
    public AutoCompleteListItem(object value)
    {
        Value = value;
        // Coloured values supply their own text and a swatch brush; others only get text, leaving
        // Background and SwatchBrush null.
        if (value is IColoredListItem colored)
        {
            Text = colored.DisplayText;
            Background = colored.Background;
            SwatchBrush = ColorSwatch.ToBrush(colored.Background);
            return;
        }

        Text = value?.ToString() ?? string.Empty;
    }

    public object Value { get; }
    public string Text { get; }
    public string DisplayText => Text;
    public FastColor? Background { get; }
    public System.Windows.Media.Brush? SwatchBrush { get; }

    /// <summary>
    /// Returns the display text, used wherever the item is shown as a string.
    /// </summary>
    public override string ToString() => Text;
}
