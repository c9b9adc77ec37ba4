/*
 * Static layout helpers: a near-zero test for doubles with a fixed tolerance, and a step that
 * turns infinite measure bounds into zero so later size arithmetic sees finite numbers.
 */
using System;
using System.Windows;

namespace DevComponents.WpfEditors
{
    internal class LayoutHelpers
    {
        public static bool IsZero(double value)
        {
            // With this tolerance, IsZero(1e-16) is true and IsZero(1e-10) is false; the sign is
            // ignored.
            return Math.Abs(value) < 2.220446049250313e-15;
        }

        public static void NormalizeMeasureBounds(ref Size arrangeBounds)
        {
            // Convert from infinity to zero size
            if (double.IsPositiveInfinity(arrangeBounds.Width))
                arrangeBounds.Width = 0;
            // Each dimension is checked on its own: a size of (∞, 20) becomes (0, 20). Negative
            // infinity and NaN are left unchanged.
            if (double.IsPositiveInfinity(arrangeBounds.Height))
                arrangeBounds.Height = 0;
        }
    }
}
