/*
 * Orders font families by their Source name using culture-sensitive string comparison; any
 * exception, such as from a null argument, yields -1.
 */
using System.Collections.Generic;
using System.Windows.Media;

namespace ReportDesign.Views
{
    internal class FontFamilyComparer : IComparer<FontFamily>
    {
        public int Compare(FontFamily fontFamily1, FontFamily fontFamily2)
        {
            try
            {
                return fontFamily1.Source.CompareTo(fontFamily2.Source);
            }
            catch
            {
                return -1;
            }
        }
    }
}
