/*
 * Turns a bound value into a display element: a string is treated as a URI and loaded into a new
 * Image, an ImageSource is wrapped in a new Image, and anything else is passed through unchanged.
 * Both wrapped cases stretch the picture to fill its slot, and conversion runs in one direction
 * only.
 */
using System;
using System.Globalization;
using System.Net.Cache;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GrapeCity.Wpf.SpreadSheet.Controls
{
    class ObjectToImageConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is string)
            {
                Image imageControl = new Image();
                imageControl.Stretch = Stretch.Fill;
                // The no-cache policy makes each conversion fetch the image again instead of
                // reusing a cached copy.
                imageControl.Source = new BitmapImage(new Uri(value as string, UriKind.RelativeOrAbsolute), new RequestCachePolicy(RequestCacheLevel.NoCacheNoStore));
                return imageControl;
            }
            if(value is ImageSource)
            {
                Image imageControl = new Image();
                imageControl.Stretch = Stretch.Fill;
                imageControl.Source = (ImageSource)value;
                return imageControl;
            }


            return value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
