/*
 * Chooses fill, text and border colours for text input boxes from a ThemePalette. On dark themes
 * it swaps in fixed dim colours when the palette's input colours are too dark, blend into the
 * background, or lack contrast. Resolve settles fill and foreground first. ResolveBorder reuses
 * that fill to judge the border. Brushes and BorderBrush turn both results into palette brushes,
 * and ApplyTextBox pushes them, with the selection colours, onto a TextBox and its resources.
 */
using Fast.Wpf;

namespace Fast.Wpf;

public static class InputChrome
{
    // Standard "Dark+" dim iron like Visual Studio — never autocomplete or selection grey.
    public static readonly FastColor DarkFace = FastColor.FromRgb(45, 45, 48);
    public static readonly FastColor DarkBorder = FastColor.FromRgb(106, 106, 112);
    public static (FastColor Fill, FastColor Foreground) Resolve(ThemePalette palette)
    {
        ArgumentNullException.ThrowIfNull(palette);
        var bg = palette.GridColorOf("Background");
        var grid = palette.GridColorOf("GridBackground");
        var fill = palette.GridColorOf("InputBackground");
        // Overrides apply only to dark themes (background luminance under 0.45). The fill is
        // replaced when it is nearly black (under 0.12) or within 8 per channel of the background
        // or grid colour. Example: a background of (30,30,30) has luminance about 0.118, so an
        // input fill of (32,32,32) counts as Near and becomes DarkFace, whose luminance is about
        // 0.178.
        if (Luminance(bg) < 0.45
            && (Luminance(fill) < 0.12 || Near(fill, bg) || Near(fill, grid)))
            fill = DarkFace;
        var fg = palette.GridColorOf("InputForeground");
        // Runs after the fill is settled, so a replaced fill is also checked. A luminance gap
        // under 0.35 swaps the foreground for the fill's ContrastForeground.
        if (!HasReadableContrast(fill, fg))
            fg = fill.ContrastForeground();
        return (fill, fg);
    }

    /// <summary>Dim dark border so boxes don't read bright white outside selections.</summary>
    public static FastColor ResolveBorder(ThemePalette palette)
    {
        ArgumentNullException.ThrowIfNull(palette);
        // The border is judged against the resolved fill, not the raw palette InputBackground, so
        // both adjustments stay consistent.
        var fill = Resolve(palette).Fill;
        var bg = palette.GridColorOf("Background");
        var border = palette.GridColorOf("BorderColor");
        if (Luminance(bg) >= 0.45)
            return border;
        // On dark themes a border is rejected when dim (under 0.32), within 8 per channel of the
        // fill or background, or within 0.12 luminance of the fill. DarkBorder itself sits near
        // 0.418.
        if (Luminance(border) < 0.32 || Near(border, fill) || Near(border, bg)
            || Math.Abs(Luminance(border) - Luminance(fill)) < 0.12)
            return DarkBorder;
        return border;
    }

    public static (System.Windows.Media.SolidColorBrush Background, System.Windows.Media.SolidColorBrush Foreground) Brushes(
        ThemePalette palette)
    {
        var (fill, fg) = Resolve(palette);
        return (palette.BrushOf(fill), palette.BrushOf(fg));
    }

    public static System.Windows.Media.SolidColorBrush BorderBrush(ThemePalette palette) =>
        palette.BrushOf(ResolveBorder(palette));

    public static void ApplyTextBox(System.Windows.Controls.TextBox textBox, ThemePalette palette)
    {
        ArgumentNullException.ThrowIfNull(textBox);
        ArgumentNullException.ThrowIfNull(palette);
        var (bg, fg) = Brushes(palette);
        var border = BorderBrush(palette);
        var selection = palette.Brush("SelectionColor");
        var selectionFg = ChromeSystemColors.ContrastOf(palette, "SelectionColor");
        textBox.Background = bg;
        textBox.Foreground = fg;
        // Sets the attached TextElement foreground as well as Control.Foreground, so content
        // reading that inherited value gets the same colour.
        System.Windows.Documents.TextElement.SetForeground(textBox, fg);
        textBox.CaretBrush = fg;
        textBox.SelectionBrush = selection;
        textBox.SelectionTextBrush = selectionFg;
        textBox.BorderBrush = border;
        textBox.FontSize = palette.FontSize;
        // Popup list / combobox share Resources — tie selection to table selection.
        ChromeSystemColors.ApplyWindowChrome(textBox.Resources, bg, fg, border, selection, selectionFg);
    }

    private static bool HasReadableContrast(FastColor background, FastColor foreground) =>
        Math.Abs(Luminance(background) - Luminance(foreground)) >= 0.35;

    private static bool Near(FastColor a, FastColor b) =>
        Math.Abs(a.R - b.R) <= 8 && Math.Abs(a.G - b.G) <= 8 && Math.Abs(a.B - b.B) <= 8;

    /// <summary>
    /// Weighted RGB sum scaled to 0..1. Example: white gives (0.299+0.587+0.114)·255/255 = 1.0, and
    /// black gives 0.
    /// </summary>
    private static double Luminance(FastColor c) =>
        (0.299 * c.R + 0.587 * c.G + 0.114 * c.B) / 255.0;
}
