/*
 * Caches frozen WPF brushes, pens and typefaces built from a theme provider's named colors, and
 * reads layout metrics from a layout provider. Color lookups try the assigned theme first, then a
 * shared default theme provider. Replacing either provider clears the brush and pen caches, so
 * later lookups rebuild from the new provider. Typefaces do not depend on either provider and stay
 * cached. The two selection brushes are translucent variants of one theme color.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Fast.Wpf
{
    /// <summary>
    /// Brushes/pens/typefaces cached from the assigned Theme + Layout providers.
    /// </summary>
    public sealed class ThemePalette
    {
        /// <summary>
        /// Static and shared by every palette; it is consulted only when the assigned theme lacks a
        /// key.
        /// </summary>
        private static readonly DefaultThemeProvider Fallback = new();

        private IThemeProvider _theme = new DefaultThemeProvider();
        private ILayoutProvider _layout = new DefaultLayoutProvider();

        private readonly Dictionary<string, SolidColorBrush> _brushes = new();
        private readonly Dictionary<(string, double), Pen> _pens = new();
        /// <summary>
        /// Keyed by the color value itself, so each distinct derived color, such as a selection
        /// tint, gets exactly one brush.
        /// </summary>
        private readonly Dictionary<FastColor, SolidColorBrush> _colorBrushes = new();
        /// <summary>
        /// Not cleared by Invalidate, because typefaces use neither the theme nor the layout.
        /// </summary>
        private readonly Dictionary<(string, bool, bool), Typeface> _typefaces = new();

        /// <summary>
        /// Assigning clears the cached brushes and pens.
        /// </summary>
        public IThemeProvider Theme
        {
            get => _theme;
            set { _theme = value; Invalidate(); }
        }

        public ILayoutProvider Layout
        {
            get => _layout;
            set { _layout = value; Invalidate(); }
        }

        public void Invalidate()
        {
            _brushes.Clear();
            _pens.Clear();
            _colorBrushes.Clear();
        }

        /// <summary>
        /// The assigned theme wins. Otherwise the fallback's output is returned whether or not the
        /// fallback found the key.
        /// </summary>
        public FastColor GridColorOf(string key)
        {
            if (_theme.TryGetColor(key, out var c)) return c;
            Fallback.TryGetColor(key, out c);
            return c;
        }

        public Color ColorOf(string key) => ToColor(GridColorOf(key));

        public static Color ToColor(FastColor c)
            => Color.FromArgb(c.A, c.R, c.G, c.B);

        public SolidColorBrush Brush(string key)
        {
            if (!_brushes.TryGetValue(key, out var brush))
            {
                brush = new SolidColorBrush(ColorOf(key));
                // Freezing makes the brush immutable, so one cached instance can be shared by
                // every caller and across threads.
                brush.Freeze();
                _brushes[key] = brush;
            }

            return brush;
        }

        public SolidColorBrush BrushOf(FastColor color)
        {
            if (!_colorBrushes.TryGetValue(color, out var brush))
            {
                brush = new SolidColorBrush(ToColor(color));
                brush.Freeze();
                _colorBrushes[color] = brush;
            }

            return brush;
        }

        public Pen Pen(string key, double thickness = 1.0)
        {
            // Thickness is part of the key, so the same color key at 1.0 and at 2.0 gives two
            // pens; both reuse the one cached brush for that key.
            if (!_pens.TryGetValue((key, thickness), out var pen))
            {
                pen = new Pen(Brush(key), thickness);
                pen.Freeze();
                _pens[(key, thickness)] = pen;
            }

            return pen;
        }

        /// <summary>Stronger reference cell.</summary>
        public SolidColorBrush SelectionAnchorBrush
        {
            get
            {
                var c = GridColorOf("SelectionColor");
                // Alpha 75 of 255 is about 29% opacity. The range brush uses 45, about 18%, on a
                // lightened color, so the anchor cell reads stronger.
                c = c with { A = 75 };
                return BrushOf(c);
            }
        }

        public SolidColorBrush SelectionRangeBrush
        {
            get
            {
                var c = GridColorOf("SelectionColor").Lighten(0.55);
                c = c with { A = 45 };
                return BrushOf(c);
            }
        }

        public Typeface GetTypeface(string? family, bool bold, bool italic)
        {
            // A null family becomes "Segoe UI", so null and "Segoe UI" share one cache entry. Note
            // that bold maps to SemiBold.
            var key = (family ?? "Segoe UI", bold, italic);
            if (!_typefaces.TryGetValue(key, out var typeface))
            {
                typeface = new Typeface(
                    new FontFamily(key.Item1),
                    italic ? FontStyles.Italic : FontStyles.Normal,
                    bold ? FontWeights.SemiBold : FontWeights.Normal,
                    FontStretches.Normal);
                _typefaces[key] = typeface;
            }

            return typeface;
        }

        /// <summary>
        /// Metrics are not cached and are read from the provider on every access, so a new Layout
        /// takes effect at once; the second argument is the default handed to GetDouble.
        /// </summary>
        public double DefaultColumnWidth => _layout.GetDouble("DefaultColumnWidth", 100);

        public double DefaultRowHeight => _layout.GetDouble("DefaultRowHeight", 24);

        public double HeaderRowHeight => _layout.GetDouble("HeaderRowHeight", 26);

        public double RowHeaderWidth => _layout.GetDouble("RowHeaderWidth", 48);

        public double CellPaddingX => _layout.GetDouble("CellPaddingX", 5);

        public double CellPaddingY => _layout.GetDouble("CellPaddingY", 2);

        public double FontSize => _layout.GetDouble("FontSize", 13);

        public double HeaderFontSize => _layout.GetDouble("HeaderFontSize", 13);

        public double MinRowHeight => _layout.GetDouble("MinRowHeight", 18);
    }
}
