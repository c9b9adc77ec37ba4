/*
 * Colours editor popups from the document theme palette. Cell-facing parts use the cell's own
 * background when the context has one, with a computed contrasting foreground. Popup frames,
 * toolbars and buttons use fixed palette entries, and the toolbar takes HeaderBackground so it
 * stands apart from the frame. List boxes and combo drop-downs also get item styles whose selected
 * items use SelectionColor with a matching contrast colour.
 */
using System.Windows.Controls;
using System.Windows.Media;

using Fast.Wpf;

namespace Fast.Grid.Editors
{
    /// <summary>Applies the document theme palette to editor popups and their parts.</summary>
    internal static class PopupThemeStyling
    {
        /// <summary>
        /// Falls back to the palette's Background when the context carries no cell background.
        /// </summary>
        public static Brush CellBackground(CellEditContext ctx) => ctx.Background ?? ctx.Palette.Brush("Background");

        /// <summary>
        /// The foreground is always computed to contrast with the chosen background; ctx.Foreground
        /// is not used here.
        /// </summary>
        public static Brush CellForeground(CellEditContext ctx) => ChromeSystemColors.ContrastOf(CellBackground(ctx));

        public static void ApplyChrome(Border border, ThemePalette palette)
        {
            border.Background = palette.Brush("Background");
            border.BorderBrush = palette.Brush("BorderColor");
        }

        public static void ApplyToolbar(Border border, ThemePalette palette)
        {
            border.Background = palette.Brush("HeaderBackground");
            border.BorderBrush = palette.Brush("BorderColor");
        }

        public static void ApplyListBox(ListBox list, CellEditContext ctx)
        {
            Brush background = CellBackground(ctx);
            Brush foreground = CellForeground(ctx);
            list.Background = background;
            list.Foreground = foreground;
            list.BorderBrush = ctx.Palette.Brush("BorderColor");
            // Item styles take the list's own colours for normal items and SelectionColor with its
            // contrast colour for selected ones.
            list.ItemContainerStyle = ChromeSystemColors.CreateListBoxItemStyle(background, foreground, ctx.Palette.Brush("SelectionColor"), ChromeSystemColors.ContrastOf(ctx.Palette, "SelectionColor"));
        }

        public static void ApplyComboDropdown(System.Windows.Controls.ComboBox combo, CellEditContext ctx)
        {
            // The drop-down uses the palette background, not the cell background, unlike
            // ApplyListBox.
            SolidColorBrush background = ctx.Palette.Brush("Background");
            Brush foreground = ChromeSystemColors.ContrastOf(ctx.Palette, "Background");
            SolidColorBrush selection = ctx.Palette.Brush("SelectionColor");
            Brush selectionForeground = ChromeSystemColors.ContrastOf(ctx.Palette, "SelectionColor");
            ChromeSystemColors.ApplyWindowChrome(combo.Resources, background, foreground, ctx.Palette.Brush("BorderColor"), selection, selectionForeground);
            combo.ItemContainerStyle = ChromeSystemColors.CreateComboBoxItemStyle(background, foreground, selection, selectionForeground);
            ComboDropDownSizer.ApplyDropDownSurface(combo, background, foreground);
        }

        public static void ApplyButton(System.Windows.Controls.Button button, ThemePalette palette)
        {
            button.Background = palette.Brush("Background");
            // Buttons take the palette Foreground entry directly instead of a computed contrast.
            button.Foreground = palette.Brush("Foreground");
            button.BorderBrush = palette.Brush("BorderColor");
        }
    }
}
