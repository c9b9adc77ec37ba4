/*
 * Value converters and a template lookup used by the status bar. The slider converter maps a
 * slider value to a zoom percent, the bold converter maps a flag to a font weight, and
 * DataTemplateHelper loads templates by key from the assembly's Generic.xaml and keeps them in a
 * static cache.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GrapeCity.Spreadsheet;
using System.Resources;

namespace GrapeCity.Wpf.SpreadSheet
{
    internal class StatusSliderValue2PercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var percent = (double)value;
            // Linear below 100 and steeper above: 0 gives 10, 100 gives 100 on both branches, and
            // 200 gives (6 - 2) * 100 = 400. Only NaN reaches the final branch, which returns 100.
            if (percent <= 100)
            {
                return (percent * 0.009 + 0.1) * 100;
            }
            else if (percent > 100)
            {
                return (percent * 3.0 / 100 - 2) * 100;
            }
            else
            {
                return 100;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class BooleanToFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var isBold = (bool)value;
            if (isBold)
                return FontWeights.Bold;
            else
                return FontWeights.Normal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    internal class DataTemplateHelper
    {
        /// <summary>
        /// Shared by all callers; it holds whatever the dictionary returned for each key looked up
        /// so far.
        /// </summary>
        private static System.Collections.Hashtable cached = new System.Collections.Hashtable();
        internal static System.Windows.DataTemplate GetDataTemplate(string key)
        {
            if (cached.ContainsKey(key))
            {
                return cached[key] as System.Windows.DataTemplate;
            }

            // Generic.xaml is loaded again for each key that is not yet cached; later lookups of
            // the same key skip the load.
            Uri uri = new Uri("/GrapeCity.Wpf.SpreadSheet;component/Themes/Generic.xaml", UriKind.Relative);
            var dict = (ResourceDictionary)Application.LoadComponent(uri);
            cached.Add(key, dict[key]);
            return dict[key] as System.Windows.DataTemplate;
        }
    }
}
