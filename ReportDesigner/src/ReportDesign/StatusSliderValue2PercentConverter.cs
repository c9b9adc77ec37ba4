/*
 * Maps a double input to a scale factor in three bands: below 120 it rises linearly from 0.5
 * (input 0 gives 0.5, input 60 gives 0.75); from 120 to 140 inclusive it stays at exactly 1; above
 * 140 each unit adds 0.025 (input 160 gives 1.5).
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ReportDesign
{
    class StatusSliderValue2PercentConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The unboxing cast requires a boxed double; any other value type or null throws here.
            double sliderValue = (double)value;
            if(sliderValue < 120)
            {
                return (sliderValue / 12 * 5 + 50) / 100;
            }

            if(!(sliderValue > 140))
            {
                return 1d;
            }

            return ((sliderValue - 140) * 2.5 + 100) / 100;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Conversion is one-way, so any binding using this converter must not write back.
            throw new NotSupportedException();
        }
    }
}
