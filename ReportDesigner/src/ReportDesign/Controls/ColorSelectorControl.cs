using GrapeCity.Wpf.SpreadSheet;
using GrapeCity.Wpf.SpreadSheet.Controls;
using ReportDesign.Views;

namespace ReportDesign.Controls
{
    /// <summary>
    /// The colour palette of the gridline colour button: the spread's colour palette, read as a
    /// sheet's gridline colour (an automatic flag and a palette index).
    /// </summary>
    internal class ColorSelectorControl : ComboxColorControl
    {
        /// <summary>
        /// The palette index of the automatic gridline colour.
        /// </summary>
        const int AutomaticIndex = 64;

        public void SetSelectedColor(GrapeCity.Spreadsheet.Color color)
        {
            SelectedColor = color;
        }

        public bool IsAutoColorSelected
        {
            get { return !(SelectedColor is GrapeCity.Spreadsheet.Color color) || color.IsAutoColor(); }
        }

        /// <summary>
        /// The selected colour as a sheet's gridline colour index: the indexed colour shifted by
        /// ColorHelper.EXCEL_INDEX_COLOR_TRANSLATE, as the sheet stores it.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                if (IsAutoColorSelected)
                    return AutomaticIndex;
                return ((GrapeCity.Spreadsheet.Color)SelectedColor).ToIndexedColor() + ColorHelper.EXCEL_INDEX_COLOR_TRANSLATE;
            }
        }

        public System.Windows.Media.Color GetMediaColor(BelnoRex spread)
        {
            if (IsAutoColorSelected)
                return AutomaticColor;
            return SpreadsheetHelper.ToPlatformColor((GrapeCity.Spreadsheet.Color)SelectedColor, (GrapeCity.Spreadsheet.Workbook)spread.Workbook);
        }
    }
}
