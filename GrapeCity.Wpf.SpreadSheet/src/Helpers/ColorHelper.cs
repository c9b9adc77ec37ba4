/*
 * Converts WPF colors to hue, saturation and lightness figures, turns bitmaps into grayscale or
 * black-and-white versions, reads the device resolution of a visual, and compares colors with two
 * fixed sentinel values. Each color method scales the 8-bit channels to the 0–1 range and works
 * from the largest and smallest channel, and none of them reads alpha. All members are static and
 * share no mutable state, so they can be called in any order.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;

namespace GrapeCity.Wpf.SpreadSheet.Helpers 
{
    internal static class ColorHelper
    {
        /// <summary>
        /// All four ARGB channels are zero, and IsEmpty matches only this exact value, so opaque
        /// black (255,0,0,0) is not empty.
        /// </summary>
        public static readonly Color EmptyColor = Color.FromArgb(0, 0, 0, 0);
        /// <summary>
        /// Zero alpha with white channels. IsTransparent compares all four channels, so a
        /// zero-alpha black does not match.
        /// </summary>
        public static readonly Color TransparentColor = Color.FromArgb(0, 255, 255, 255);

        public static float GetHue(Color color)
        {
            float h;
            // Grays, where all channels are equal, return hue 0 early, which also keeps delta from
            // being zero in the divisions below.
            if ((color.R == color.G) && (color.G == color.B))
                return 0;
            float r = color.R / 255.0f;
            float g = color.G / 255.0f;
            float b = color.B / 255.0f;

            h = 0;

            float max = r;
            float min = r;

            if (g > max)
                max = g;
            if (b > max)
                max = b;
            if (g < min)
                min = g;
            if (b < min)
                min = b;

            float delta = max - min;

            // The sector is chosen by the largest channel, checked in r, g, b order, so a tie goes
            // to the earlier channel. Example: R=255, G=0, B=128 gives r as max and
            // h=(0-0.502)/1=-0.502; times 60 that is about -30.1, and adding 360 gives about
            // 329.9.
            if (r == max)
                h = (g - b) / delta;
            else if (g == max)
                h = 2 + (b - r) / delta;
            else if (b == max)
                h = 4 + (r - g) / delta;
            h *= 60;

            if (h < 0)
            {
                h += 360;
            }
            return h;
        }

        public static float GetBrightness(Color color)
        {

            float var_R = (color.R / 255f); //RGB values = From 0 to 255
            float var_G = (color.G / 255f);
            float var_B = (color.B / 255f);
            float max = var_R; // Max. value of RGB
            float min = var_R; // Min. value of RGB

            if (var_G > max)
                max = var_G;
            if (var_B > max)
                max = var_B;

            if (var_G < min)
                min = var_G;
            if (var_B < min)
                min = var_B;
            // Lightness is the midpoint of the largest and smallest channel, so (255,0,0) gives
            // (1+0)/2=0.5.
            return (max + min) / 2;
        }

        public static float GetSaturation(Color color)
        {
            float var_R = (color.R / 255f); //RGB values = From 0 to 255
            float var_G = (color.G / 255f);
            float var_B = (color.B / 255f);
            float var_Min; //Min. value of RGB
            float var_Max; //Max. value of RGB
            float del_Max; //Delta RGB value
            var_Min = var_R;
            if (var_G < var_Min)
                var_Min = var_G;

            if (var_B < var_Min)
                var_Min = var_B;

            var_Max = var_R;
            if (var_G > var_Max)
                var_Max = var_G;
            if (var_B > var_Max)
                var_Max = var_B;

            del_Max = var_Max - var_Min;

            float L = (var_Max + var_Min) / 2;

            float S = 0;
            if (del_Max == 0)//This is a gray, no chroma...
            {
                return S;
            }
            // Up to lightness 0.5 the chroma is divided by max+min, and above it by 2-max-min,
            // which keeps S within 0..1. Example: (255,128,128) has max 1, min about 0.502 and L
            // about 0.751, so S = 0.498/0.498 = 1.
            if (L <= 0.5)
            {
                S = del_Max / (var_Max + var_Min);
            }
            else
            {
                S = del_Max / (2 - var_Max - var_Min);
            }
            return S;
        }

        /// <summary>
        /// Get resolution of 'ppi'.
        /// </summary>
        public static Point GetResolution(Visual visual)
        {
            // The 120 by 120 fallback is returned when the visual has no presentation source.
            var result = new Point(120, 120);
            var source = PresentationSource.FromVisual(visual);
            if (source == null)
                return result;
            var ct = source.CompositionTarget;
            // TransformToDevice maps device-independent units (1/96 inch) to device pixels.
            // Transforming the origin and the point (96,96) and subtracting gives the device
            // pixels per inch on each axis, so a 1.5 scale yields 144 by 144.
            Matrix m = ct.TransformToDevice;

            var t = new MatrixTransform(m);
            var v = new Point(0, 0);
            v = t.Transform(v);

            var v2 = new Point(96, 96);
            v2 = t.Transform(v2);
            result.X = v2.X - v.X;
            result.Y = v2.Y - v.Y;
            return result;
        }

        public static BitmapSource GetGrayscaleImage(BitmapSource bitmap, bool monochrome = false)
        {
            var image = new FormatConvertedBitmap();
            image.BeginInit();
            image.Source = bitmap;
            // BlackWhite gives one bit per pixel, while Gray32Float keeps full grayscale
            // precision.
            image.DestinationFormat = monochrome ? PixelFormats.BlackWhite : PixelFormats.Gray32Float;
            image.EndInit();
            return image;
        }

        public static bool IsEmpty(Color color)
        {
            return color == EmptyColor;
        }

        public static bool IsTransparent(Color color)
        {
            return color == TransparentColor;
        }
    }
}
