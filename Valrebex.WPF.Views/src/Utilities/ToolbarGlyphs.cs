/*
 * Glyph text for the toolbar's list-navigation and dose buttons.
 */
namespace Valrebex.WPF.Views.Utilities
{
    internal static class ToolbarGlyphs
    {
        public const string PreviousInListHtml = "△";
        public const string NextInListHtml = "▽";
        /// <summary>
        /// The dose glyphs are HTML character references, not literal characters.
        /// </summary>
        public const string LowDoseHtml = "&#xE100;";
        public const string HighDoseHtml = "&#xE101;";
    }
}
