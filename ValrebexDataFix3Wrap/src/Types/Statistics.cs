/*
 * Looks up a table value by degrees of freedom, and returns the constant 1.96 once df reaches the
 * table length of 30.
 */
using System;

namespace Valrebex.DataFix3Wrap.Types
{
    internal class Statistics
    {
        // THIS CAN BE USED WHEN THE POPULATION VARIANCE IS NOT KNOWN
        private static readonly double[] T95 = { Double.PositiveInfinity, 12.70620473, 4.30265273, 3.182446305, 2.776445105, 2.570581835, 2.446911846, 2.364624251, 2.306004133, 2.262157158, 2.228138842, 2.200985159, 2.178812827, 2.160368652, 2.144786681, 2.131449536, 2.119905285, 2.109815559, 2.100922037, 2.09302405, 2.085963441, 2.079613837, 2.073873058, 2.068657599, 2.063898547, 2.059538536, 2.055529418, 2.051830493, 2.048407115, 2.045229611 };
        /// <summary>
        /// For example, df = 5 returns 2.570581835 and df = 30 returns 1.96. Index 0 gives positive
        /// infinity, and a negative df throws IndexOutOfRangeException.
        /// </summary>
        public static double GetTValue(double confidence, int df)
        {
            if (df >= T95.Length)
                return 1.96;
            else
                return T95[df];
        }
    }
}
