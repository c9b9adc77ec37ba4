/*
 * Gives inline editors the look of the cell they cover. MakeBorderless removes the border, margin
 * and focus rectangle, pads only left and right, and copies the cell's background, contrasting
 * foreground, font and size from the edit context. It then applies the cell's horizontal alignment
 * through ApplyHorizontalAlignment, which maps HAlign onto both the TextBox text alignment and the
 * control's content alignment.
 */
using System.Windows.Controls;

namespace Fast.Grid.Editors
{
    /// <summary>Shared styling so inline/popup editors look like the cell (no border).</summary>
    internal static class EditorStyling
    {
        /// <summary>
        /// Horizontal padding, in device-independent units, put on each side of the editor's
        /// content.
        /// </summary>
        public const double CellInset = 2.0;

        public static void MakeBorderless(Control control, CellEditContext ctx)
        {
            control.BorderThickness = new System.Windows.Thickness(0);
            control.Padding = new System.Windows.Thickness(CellInset, 0, CellInset, 0);
            control.Margin = new System.Windows.Thickness(0);
            control.Background = PopupThemeStyling.CellBackground(ctx);
            control.Foreground = PopupThemeStyling.CellForeground(ctx);
            control.FontFamily = ctx.Typeface.FontFamily;
            control.FontSize = ctx.FontSize;
            control.FontWeight = ctx.Typeface.Weight;
            control.FontStyle = ctx.Typeface.Style;
            control.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
            // A null focus visual style removes the dashed focus rectangle WPF draws around
            // keyboard-focused controls.
            control.FocusVisualStyle = null;
            ApplyHorizontalAlignment(control, ctx.HAlign);
        }

        /// <summary>First-class HAlign for text editors (TextBox has no
        /// ContentControl.HorizontalContentAlignment, so it rides both the TextAlignment
        /// and the content-host alignment).</summary>
        public static void ApplyHorizontalAlignment(Control control, HAlign hAlign)
        {
            // Text boxes get both settings and return early; any other control gets only the
            // content alignment.
            if (control is System.Windows.Controls.TextBox tb)
            {
                tb.TextAlignment = ToTextAlignment(hAlign);
                tb.HorizontalContentAlignment = ToHorizontalAlignment(hAlign);
                return;
            }
            control.HorizontalContentAlignment = ToHorizontalAlignment(hAlign);
        }

        /// <summary>
        /// Center and Right map directly; every other HAlign value, including Left, falls to Left.
        /// </summary>
        private static System.Windows.TextAlignment ToTextAlignment(HAlign hAlign) => hAlign switch
        {
            HAlign.Center => System.Windows.TextAlignment.Center,
            HAlign.Right => System.Windows.TextAlignment.Right,
            _ => System.Windows.TextAlignment.Left,
        };

        private static System.Windows.HorizontalAlignment ToHorizontalAlignment(HAlign hAlign) => hAlign switch
        {
            HAlign.Center => System.Windows.HorizontalAlignment.Center,
            HAlign.Right => System.Windows.HorizontalAlignment.Right,
            _ => System.Windows.HorizontalAlignment.Left,
        };
    }
}
