/*
 * Holds the per-spread helpers used when painting: color, fill, scheme-color and shape-brush
 * converters plus a unit converter sized from the display's device transform. It also caches
 * rendering resources that are costly to build. Conditional-format icons are loaded from embedded
 * .ico resources and cached by pixel size and icon name. Double-underline decorations are built
 * from the font's underline thickness and cached by that thickness. Clear and OnThemeChanged drop
 * the fill and color-brush converter caches. A black-and-white subclass suppresses fill brushes
 * and can force colors and brushes to black.
 */
using GrapeCity.Spreadsheet;
using GrapeCity.Spreadsheet.IO.OpenXml;
using GrapeCity.Wpf.SpreadSheet.Core;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.TextFormatting;

namespace GrapeCity.Wpf.SpreadSheet
{
    /// <summary>
    /// SharedObject stores brush cache and convert for workbook.
    /// You can use the <see cref="SharedObjects"/> to share colors, fills, and shapes among multiple spreads.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class SharedObjects
    {
        /// <summary>
        /// Base of the embedded resource location. Icon files are loaded from its CfIcons folder as
        /// "&lt;key&gt;.ico".
        /// </summary>
        internal const string EMBEDDED_RESOURCE_PATH = "pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Res/";
        internal const string EMBEDDER_IMAGES_RESOURCE_PATH = "pack://application:,,,/GrapeCity.Wpf.SpreadSheet;component/Images/";

        /// <summary>
        /// Keyed by underline thickness times four, so each half-pixel thickness gets its own
        /// entry.
        /// </summary>
        private LruCache<double, TextDecorationCollection> _underlineTextDecorations
            = new LruCache<double, TextDecorationCollection>(8, null);

        /// <summary>
        /// Outer key is the requested icon pixel size, inner key is the icon name from
        /// GetCfIconKey. Created on first use.
        /// </summary>
        private Dictionary<int, Dictionary<string, BitmapSource>> _cfIcons;

        internal FillToBrushConverter FillConverter;
        internal BrushToBrushConverter ShapeBrushConverter;
        internal ColorConverter ColorConverter;
        internal ColorToBrushConverter BrushConverter;
        /// <summary>
        /// Chosen once in the constructor from the colorful flag, so the scheme-color mode cannot
        /// change afterwards.
        /// </summary>
        private SchemeColorConverter SchemeColorConverter;
        internal UnitConverter UnitConverter;
        /// <summary>
        /// Null until the first Aptos lookup. The result of that lookup is then reused for every
        /// later name containing "Aptos".
        /// </summary>
        private bool? _isAptosFontExisted;
        /// <summary>
        /// Not assigned in this class, so GetMatrix returns the Matrix default value when the
        /// spread has no presentation source.
        /// </summary>
        private static Matrix matrix;

        /// <summary>
        /// All converters receive the spread. colorful selects the full scheme-color converter or
        /// the black-white one.
        /// </summary>
        internal SharedObjects(BelnoRex spread, bool colorful)
        {
            FillConverter = new FillToBrushConverter(spread);
            ColorConverter = new ColorConverter(spread);
            BrushConverter = new ColorToBrushConverter(spread);
            if (colorful)
            {
                SchemeColorConverter = new SchemeColorConverter(spread);
            }
            else
            {
                SchemeColorConverter = new BlackWhiteSchemeColorConverter(spread);
            }
            ShapeBrushConverter = new BrushToBrushConverter(spread);

            // M11 of the device transform is the horizontal scale. For example, 1.25 at 125%
            // scaling gives (int)(1.25 * 96) = 120 for the UnitConverter.
            var matrixData = GetMatrix(spread);
            UnitConverter = new UnitConverter((int)(matrixData.M11 * 96));
        }

        /// <summary>
        /// Clears the cache of shared objects.
        /// </summary>
        public void Clear()
        {
            OnThemeChanged();
        }

        /// <summary>
        /// Only the fill and color-brush converter caches are cleared; the other converters and the
        /// icon and underline caches are kept.
        /// </summary>
        internal void OnThemeChanged()
        {
            FillConverter.ClearCache();
            BrushConverter.ClearCache();
        }

        /// <summary>
        /// Only names containing "Aptos" are checked against the installed system font families,
        /// case-insensitively. Every other name, including null, is reported as existing without a
        /// lookup.
        /// </summary>
        internal bool IsFontExisted(string name)
        {
            if (name != null && name.Contains("Aptos"))
            {
                if (!_isAptosFontExisted.HasValue)
                {
                    _isAptosFontExisted = Fonts.SystemFontFamilies.Any(f => string.Equals(f.Source, name, StringComparison.InvariantCultureIgnoreCase));
                }

                return _isAptosFontExisted.Value;
            }
            return true;
        }

        /// <summary>
        /// Uses the device transform of the window hosting the spread. Before the spread is
        /// connected to one, FromVisual returns null and the static fallback is used.
        /// </summary>
        internal static Matrix GetMatrix(BelnoRex spread)
        {
            var source = PresentationSource.FromVisual(spread);
            if (source != null)
            {
                return source.CompositionTarget.TransformToDevice;
            }
            return matrix;
        }

        /// <summary>
        /// Converts points to device pixels (DpiX/96 * pt * 96/72) and snaps to a multiple of 16.
        /// At 96 DPI, 11pt gives 14.67 px, which rounds to 1 unit, so 16; 24pt gives exactly 32.
        /// The Math.Max keeps at least 16. Without rounding, the pixel size is just truncated, so
        /// 14.67 gives 14.
        /// </summary>
        internal int GetCfIconWidth(PaintingContext paintingContext, double fontSizeInPoints, bool round = true)
        {
            if (round)
                return Math.Max(1, (int)Math.Round(paintingContext.DpiX / 96 * fontSizeInPoints * 96 / 72 / 16, MidpointRounding.AwayFromZero)) * 16;
            else
                return (int)(paintingContext.DpiX / 96 * fontSizeInPoints * 96 / 72 / 16 * 16);
        }

        /// <summary>
        /// Returns null for "no icon". Otherwise it looks up the icon by size and name, and on a
        /// miss decodes it from resources, picks a frame, freezes it and caches it.
        /// </summary>
        internal BitmapSource GetCfIconImageSource(int cfIconSize, ref CfIcon cfIcon)
        {
            if (cfIcon.IsNoIcon())
            {
                return null;
            }

            var key = GetCfIconKey(ref cfIcon);

            Dictionary<string, BitmapSource> secondLevelDict;
            // On first use both dictionaries are created empty, so the lookup is skipped and the
            // icon is always loaded.
            if (_cfIcons == null)
            {
                secondLevelDict = new Dictionary<string, BitmapSource>(16);
                _cfIcons = new Dictionary<int, Dictionary<string, BitmapSource>>(4);
                _cfIcons.Add(cfIconSize, secondLevelDict);
            }
            else
            {
                if (!_cfIcons.TryGetValue(cfIconSize, out secondLevelDict))
                {
                    secondLevelDict = new Dictionary<string, BitmapSource>(16);
                    _cfIcons.Add(cfIconSize, secondLevelDict);
                }
                else if (secondLevelDict.TryGetValue(key, out var value))
                {
                    return value;
                }
            }

            // DelayCreation defers decoding of the frames until they are used.
            var decoder = BitmapDecoder.Create(new Uri(EMBEDDED_RESOURCE_PATH + "CfIcons/" + key + ".ico"), BitmapCreateOptions.DelayCreation, BitmapCacheOption.Default);
            // Takes the widest frame no wider than the requested size, else the narrowest. With
            // frames 16, 32 and 48: size 32 picks 32, size 24 picks 16, and size 8 finds none that
            // fit so falls back to 16.
            var frame = decoder.Frames.Where(f => f.Width <= cfIconSize).OrderByDescending(f => f.Width).FirstOrDefault()
                ?? decoder.Frames.OrderBy(f => f.Width).FirstOrDefault();
            // Frozen so the cached image is immutable and can be shared and used from any thread.
            frame.Freeze();
            secondLevelDict.Add(key, frame);

            return frame;
        }

        /// <summary>
        /// Gets the color of the specified color.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>The color.</returns>
        public virtual System.Windows.Media.Color GetColor(ref GrapeCity.Spreadsheet.Color color)
        {
            // Delegates to the color converter; the black-and-white subclass overrides this.
            return ColorConverter.ConvertCore(ref color);
        }

        /// <summary>
        /// Maps an icon set and IconId to a resource name. IconId 0 and any id not listed fall to
        /// the default branch. For example, ThreeArrows with id 2 gives "GreenUpArrow", and id 0
        /// gives "RedDownArrow".
        /// </summary>
        private string GetCfIconKey(ref CfIcon cfIcon)
        {
            switch (cfIcon.IconSet)
            {
                // The same name can be shared across sets (for example "GreenCircle"), so those
                // sets reuse one cached image per size.
                case IconSetType.ThreeArrows:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "YellowSideArrow";
                        case 2:
                            return "GreenUpArrow";
                        default:
                            return "RedDownArrow";
                    }
                case IconSetType.ThreeArrowsGray:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "GraySideArrow";
                        case 2:
                            return "GrayUpArrow";
                        default:
                            return "GrayDownArrow";
                    }
                case IconSetType.ThreeFlags:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "YellowFlag";
                        case 2:
                            return "GreenFlag";
                        default:
                            return "RedFlag";
                    }
                case IconSetType.ThreeTrafficLights1:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "YellowCircle";
                        case 2:
                            return "GreenCircle";
                        default:
                            return "RedCircleWithBorder";
                    }
                case IconSetType.ThreeTrafficLights2:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "YellowTrafficLight";
                        case 2:
                            return "GreenTrafficLight";
                        default:
                            return "RedTrafficLight";
                    }
                case IconSetType.ThreeShapes:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "YellowTriangle";
                        case 2:
                            return "GreenCircle";
                        default:
                            return "RedDiamond";
                    }
                case IconSetType.ThreeSymbols:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "YellowExclamationSymbol";
                        case 2:
                            return "GreenCheckSymbol";
                        default:
                            return "RedCrossSymbol";
                    }
                case IconSetType.ThreeSymbols2:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "YellowExclamation";
                        case 2:
                            return "GreenCheck";
                        default:
                            return "RedCross";
                    }
                case IconSetType.FourArrows:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "YellowDownInclineArrow";
                        case 2:
                            return "YellowUpInclineArrow";
                        case 3:
                            return "GreenUpArrow";
                        default:
                            return "RedDownArrow";
                    }
                case IconSetType.FourArrowsGray:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "GrayDownInclineArrow";
                        case 2:
                            return "GrayUpInclineArrow";
                        case 3:
                            return "GrayUpArrow";
                        default:
                            return "GrayDownArrow";
                    }
                case IconSetType.FourRedToBlack:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "GrayCircle";
                        case 2:
                            return "PinkCircle";
                        case 3:
                            return "RedCircle";
                        default:
                            return "BlackCircle";
                    }
                case IconSetType.FourRating:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "SignalMeterWithTwoFilledBars";
                        case 2:
                            return "SignalMeterWithThreeFilledBars";
                        case 3:
                            return "SignalMeterWithFourFilledBars";
                        default:
                            return "SignalMeterWithOneFilledBar";
                    }
                case IconSetType.FourTrafficLights:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "RedCircleWithBorder";
                        case 2:
                            return "YellowCircle";
                        case 3:
                            return "GreenCircle";
                        default:
                            return "BlackCircleWithBorder";
                    }
                case IconSetType.FiveArrows:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "YellowDownInclineArrow";
                        case 2:
                            return "YellowSideArrow";
                        case 3:
                            return "YellowUpInclineArrow";
                        case 4:
                            return "GreenUpArrow";
                        default:
                            return "RedDownArrow";
                    }
                case IconSetType.FiveArrowsGray:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "GrayDownInclineArrow";
                        case 2:
                            return "GraySideArrow";
                        case 3:
                            return "GrayUpInclineArrow";
                        case 4:
                            return "GrayUpArrow";
                        default:
                            return "GrayDownArrow";
                    }
                case IconSetType.FiveRating:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "SignalMeterWithOneFilledBar";
                        case 2:
                            return "SignalMeterWithTwoFilledBars";
                        case 3:
                            return "SignalMeterWithThreeFilledBars";
                        case 4:
                            return "SignalMeterWithFourFilledBars";
                        default:
                            return "SignalMeterWithNoFilledBars";
                    }
                case IconSetType.FiveQuarters:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "CircleWithThreeWhiteQuarters";
                        case 2:
                            return "CircleWithTwoWhiteQuarters";
                        case 3:
                            return "CircleWithOneWhiteQuarter";
                        case 4:
                            return "BlackCircleWithBorder";
                        default:
                            return "WhiteCircle";
                    }
                // Only ids 1 and 2 are distinct here; every other id maps to "SilverStar".
                case IconSetType.FiveRatingStars:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "HalfGoldStar";
                        case 2:
                            return "GoldStar";
                        default:
                            return "SilverStar";
                    }
                case IconSetType.FiveTriangles:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "YellowDash";
                        case 2:
                            return "GreenUpTriangle";
                        default:
                            return "RedDownTriangle";
                    }
                case IconSetType.FiveRelativeRating:
                    switch (cfIcon.IconId)
                    {
                        case 1:
                            return "OneFilledBox";
                        case 2:
                            return "TwoFilledBoxes";
                        case 3:
                            return "ThreeFilledBoxes";
                        case 4:
                            return "FourFilledBoxes";
                        default:
                            return "ZeroFilledBoxes";
                    }
            }
            // An icon set not handled above yields null.
            return null;
        }

        /// <summary>
        /// Gets the color brush of the specified color.
        /// </summary>
        /// <param name="color">The color.</param>
        /// <returns>The brush.</returns>
        public virtual Brush GetBrush(ref GrapeCity.Spreadsheet.Color color)
        {
            // Delegates to the color-to-brush converter, whose cache Clear and OnThemeChanged
            // reset.
            return BrushConverter.ConvertCore(ref color);
        }

        /// <summary>
        /// Rounds the font's underline thickness at this size to the nearest half pixel, with a
        /// minimum of 1. For example, 0.05 * 30 = 1.5 stays 1.5 and is cached under key 6, while
        /// 0.05 * 16 = 0.8 gives 1.0 and key 4.
        /// </summary>
        internal TextDecorationCollection GetUnderlineDouble(Typeface typeface, double emSize)
        {
            var underlineThickness = Math.Max(1, Math.Round(typeface.UnderlineThickness * emSize * 2, MidpointRounding.AwayFromZero) / 2);
            if (!_underlineTextDecorations.TryGetValue(underlineThickness * 4, out var textDecorations))
            {
                textDecorations = CreateUnderlineDouble(underlineThickness, -1, 1);
                _underlineTextDecorations.Add(underlineThickness * 4, textDecorations);
            }

            return textDecorations;
        }

        /// <summary>
        /// Same thickness rule as GetUnderlineDouble, but builds a new collection each call without
        /// touching the cache.
        /// </summary>
        internal static TextDecorationCollection CreateUnderlineDouble(Typeface typeface, double emSize)
        {
            var underlineThickness = Math.Max(1, Math.Round(typeface.UnderlineThickness * emSize * 2, MidpointRounding.AwayFromZero) / 2);
            return CreateUnderlineDouble(underlineThickness, -1, 1);
        }

        /// <summary>
        /// Two underlines shifted by minus and plus one thickness in pixels from the underline
        /// position, using the font's recommended pen thickness. Frozen so it can be shared from
        /// the cache.
        /// </summary>
        private static TextDecorationCollection CreateUnderlineDouble(double underlineThickness, int aboveOffset, int belowOffset)
        {
            var textDecorations = new TextDecorationCollection();
            textDecorations.Add(new TextDecoration(TextDecorationLocation.Underline, null, underlineThickness * aboveOffset, TextDecorationUnit.Pixel, TextDecorationUnit.FontRecommended));
            textDecorations.Add(new TextDecoration(TextDecorationLocation.Underline, null, underlineThickness * belowOffset, TextDecorationUnit.Pixel, TextDecorationUnit.FontRecommended));
            textDecorations.Freeze();

            return textDecorations;
        }

        /// <summary>
        /// Gets the color brush of the specified fill.
        /// </summary>
        /// <param name="fill">The fill.</param>
        /// <returns>The brush.</returns>
        public virtual Brush GetBrush(ref GrapeCity.Spreadsheet.Fill fill)
        {
            // Delegates to the fill converter; the black-and-white subclass overrides this to
            // return null.
            return FillConverter.ConvertCore(ref fill);
        }

        /// <summary>
        /// Kept separate from GetBrush so callers can still get a real fill brush when GetBrush is
        /// overridden to suppress fills.
        /// </summary>
        internal virtual Brush RequireBrush(ref GrapeCity.Spreadsheet.Fill fill)
        {
            return FillConverter.ConvertCore(ref fill);
        }

        /// <summary>
        /// Unlike GetUnderlineDouble, this floors to a half pixel. For example, 0.05 * 16 gives
        /// 1.6, floored to 1.5 half-pixel units... more exactly 3.2 half pixels floors to 3, giving
        /// 1.5 pixels; the minimum is 1.
        /// </summary>
        internal static double GetUnderlineThicknessInPixels(TextRunProperties textRunProperties)
        {
            return Math.Max(1, Math.Floor(textRunProperties.Typeface.UnderlineThickness * textRunProperties.FontRenderingEmSize * 2) / 2);
        }

        internal System.Windows.Media.Color GetColor(ref GrapeCity.Core.SchemeColor schemeColor)
        {
            return SchemeColorConverter.ConvertCore(ref schemeColor);
        }

        internal System.Windows.Media.Color GetColor(GrapeCity.Core.SchemeColor schemeColor)
        {
            // By-value overload; the copy lets a temporary be passed to the ref-based converter.
            return SchemeColorConverter.ConvertCore(ref schemeColor);
        }
    }

    /// <summary>
    /// Black-and-white variant. The base is always built with the black-white scheme converter, and
    /// fill brushes from GetBrush are suppressed.
    /// </summary>
    sealed class BlackAndWhiteSharedObjects : SharedObjects
    {
        private bool _blackAndWhite;

        internal BlackAndWhiteSharedObjects(BelnoRex spread, bool blackAndWhite)
            : base(spread, false)
        {
            // When true, color and brush lookups return black regardless of input; when false,
            // they defer to the base.
            _blackAndWhite = blackAndWhite;
        }

        /// <summary>
        /// Every fill is reported as having no brush, so fill painting through GetBrush is skipped.
        /// </summary>
        public override Brush GetBrush(ref GrapeCity.Spreadsheet.Fill fill)
        {
            return null;
        }

        internal override Brush RequireBrush(ref GrapeCity.Spreadsheet.Fill fill)
        {
            // Still converts the fill, for callers that need a brush even in this mode.
            return base.RequireBrush(ref fill);
        }

        public override Brush GetBrush(ref GrapeCity.Spreadsheet.Color color)
        {
            // Returns the shared frozen black brush instead of converting the color.
            if (_blackAndWhite)
            {
                return Brushes.Black;
            }
            return base.GetBrush(ref color);
        }

        public override System.Windows.Media.Color GetColor(ref GrapeCity.Spreadsheet.Color color)
        {
            if (_blackAndWhite)
            {
                // Returns black for every color; otherwise defers to the base converter.
                return Colors.Black;
            }
            return base.GetColor(ref color);
        }
    }
}
