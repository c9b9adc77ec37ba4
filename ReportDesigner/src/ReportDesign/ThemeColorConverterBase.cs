/*
 * Base class that puts a theme's colors into a fixed order so that derived converters can address
 * them by array index.
 */
using System.Windows;
using System.Windows.Media;

namespace ReportDesign
{
    internal abstract class ThemeColorConverterBase
    {
        /// <summary>
        /// Indices 0–9 are the same in both forms: two background/text pairs, then Accent1–Accent6.
        /// When integrated is true, Hyperlink and FollowedHyperlink are added at indices 10 and 11,
        /// giving 12 entries instead of 10, so any index above 9 is valid only in the integrated
        /// form.
        /// </summary>
        protected Color[] GetThemeColorsArray(ThemeColor themeColor, bool integrated)
        {
            return integrated
                ? new Color[]{themeColor.BackgroundColor1, themeColor.TextColor1, themeColor.BackgroundColor2,
                              themeColor.TextColor2, themeColor.Accent1, themeColor.Accent2, themeColor.Accent3,
                              themeColor.Accent4, themeColor.Accent5, themeColor.Accent6, themeColor.Hyperlink,
                              themeColor.FollowedHyperlink}
                : new Color[]{themeColor.BackgroundColor1, themeColor.TextColor1, themeColor.BackgroundColor2,
                              themeColor.TextColor2, themeColor.Accent1, themeColor.Accent2, themeColor.Accent3,
                              themeColor.Accent4, themeColor.Accent5, themeColor.Accent6};
        }
    }
}
