/*
 * Converts a spreadsheet color to a WPF color by resolving it to ARGB through the owning
 * workbook's color manager.
 */
using System.ComponentModel;
using GrapeCity.Wpf.SpreadSheet.Core;
using GrapeCity.Spreadsheet;
using GrapeCity.Wpf.SpreadSheet.Converter;

namespace GrapeCity.Wpf.SpreadSheet
{
    [EditorBrowsable(EditorBrowsableState.Never)]
    internal class ColorConverter : ConverterBase<System.Windows.Media.Color, GrapeCity.Spreadsheet.Color>
    {
        private BelnoRex owner;
        internal ColorConverter(BelnoRex belnoRex)
        {
            owner = belnoRex;
        }

        public override System.Windows.Media.Color ConvertCore(ref Color colorGC)
        {
            // The resolved ARGB value is written back into the caller's color through ref before
            // its channels are copied.
            colorGC = owner.WorkbookInternal.WorkbookSet.ColorManager.ToArgbColor(owner.WorkbookInternal, colorGC);
            return System.Windows.Media.Color.FromArgb(colorGC.A, colorGC.R, colorGC.G, colorGC.B);
        }
    }
}
