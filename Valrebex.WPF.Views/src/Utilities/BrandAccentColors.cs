/*
 * Brand accent colour as RGB bytes for the normal, hover and pressed states, plus hex strings.
 */
namespace Valrebex.WPF.Views.Utilities
{
    public static class BrandAccentColors
    {
        public const byte Red = 0;
        public const byte Green = 122;
        public const byte Blue = 204;
        public const byte HoverRed = 28;
        public const byte HoverGreen = 151;
        public const byte HoverBlue = 234;
        public const byte PressedRed = 0;
        public const byte PressedGreen = 90;
        public const byte PressedBlue = 158;
        /// <summary>
        /// Hex is the normal colour in #RRGGBB form (7A and CC are 122 and 204); HexWithAlpha adds
        /// an FF prefix for full opacity.
        /// </summary>
        public const string Hex = "#007ACC";
        public const string HexWithAlpha = "#FF007ACC";
    }
}
