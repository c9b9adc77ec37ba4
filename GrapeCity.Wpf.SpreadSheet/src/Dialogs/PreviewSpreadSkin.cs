/*
 * Small helpers for dialog previews: a spreadsheet skin that draws its area border with a
 * transparent zero-width pen, a one-way converter that strips line breaks from strings, and a data
 * holder for chart series options.
 */
#pragma warning disable CS1591
#pragma warning disable CS1709
#pragma warning disable CS1572
#pragma warning disable CS1573

using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using GrapeCity.Spreadsheet;
using static GrapeCity.Spreadsheet.Charts.ChartCommand;

namespace GrapeCity.Wpf.SpreadSheet.Dialogs
{
    internal sealed class PreviewSpreadSkin : SpreadSkin
    {
        public PreviewSpreadSkin() : base()
        {
            AreaBorderStroke = new Pen(Brushes.Transparent, 0);
        }
    }

    internal class SingleLineConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var str = value as string;
            if (str != null && !string.IsNullOrEmpty(str))
            {
                // CRLF pairs are removed first, then lone breaks, so "a\r\nb" becomes "ab". Null,
                // empty and non-string values are returned unchanged.
                return str.Replace("\r\n", string.Empty).Replace("\r", string.Empty).Replace("\n", string.Empty);
            }

            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The converter works one way only; converting back throws.
            throw new NotSupportedException();
        }
    }

    internal class SeriesOptions : SeriesChartTypeData
    {
        public string SeriesName { get; set; }

        public Brush SeriesFillColor { get; set; }
        public Pen SeriesLine { get; set; }

        public Controls.ComboChartInsertGallery ComboChartGallery { get; set; }
    }
}
