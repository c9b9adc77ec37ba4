/*
 * Maps spreadsheet colors to WPF solid brushes. Each color is resolved to ARGB through the
 * workbook's color manager, and brushes are reused from a 32-entry LRU cache that ClearCache
 * empties.
 */
using System.Windows.Media;
using System.Windows;
using GrapeCity.Windows.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Core.Event;
using GrapeCity.Wpf.SpreadSheet.Core;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Converter;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class ColorToBrushConverter : ConverterBase<Brush, GrapeCity.Spreadsheet.Color>
    {
        const int CACHED_SIZE = 32;
        private BelnoRex owner;
        private LruCache<GrapeCity.Spreadsheet.Color, Brush> _recentUsedBrushes;

        internal ColorToBrushConverter(BelnoRex belnoRex)
        {
            owner = belnoRex;
            _recentUsedBrushes = new LruCache<GrapeCity.Spreadsheet.Color, Brush>(CACHED_SIZE);
        }

        internal void ClearCache()
        {
            this._recentUsedBrushes.Clear();
        }

        public override Brush ConvertCore(ref GrapeCity.Spreadsheet.Color colorGC)
        {
            // An undefined color returns the system window-text brush and skips both resolution
            // and the cache.
            if (colorGC.IsNoDefinedColor())
                return SystemColors.WindowTextBrush;

            colorGC = this.owner.WorkbookInternal.WorkbookSet.ColorManager.ToArgbColor(this.owner.WorkbookInternal, colorGC);
            Brush brush;
            // The cache key is the resolved ARGB value, which is also written back through ref, so
            // different colors that resolve to the same value share one brush.
            if (_recentUsedBrushes.TryGetValue(colorGC, out brush))
            {
                return brush;
            }
            brush = new SolidColorBrush(System.Windows.Media.Color.FromArgb(colorGC.A, colorGC.R, colorGC.G, colorGC.B));
            _recentUsedBrushes.Add(colorGC, brush);
            return brush;
        }
    }
}
