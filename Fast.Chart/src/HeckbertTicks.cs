/*
 * Computes evenly spaced tick values for an axis range. The span is widened to a 1/2/5/10 multiple
 * of a power of ten, a rounded step is derived from it, and only step multiples inside [min, max]
 * are kept. It also returns how many decimals the step needs. Example: 0..9.3 with 6 ticks gives
 * step 2 and ticks 0, 2, 4, 6, 8 with 0 decimals.
 */
using System;
using System.Collections.Generic;

namespace Fast.Chart;

public static class HeckbertTicks
{

    /// <summary>
    /// With round set, cut points pick the nearest of 1/2/5/10 (2.9 → 2). Otherwise it takes the
    /// next one up (2.1 → 5). Non-positive or non-finite input gives 1.
    /// </summary>
    public static double NiceNum(double x, bool round)
    {
        if (x <= 0 || double.IsNaN(x) || double.IsInfinity(x)) return 1;
        int exp = (int)Math.Floor(Math.Log10(x));
        double f = x / Math.Pow(10, exp);
        double nf = round
            ? (f < 1.5 ? 1 : f < 3 ? 2 : f < 7 ? 5 : 10)
            : (f <= 1.0 ? 1 : f <= 2.0 ? 2 : f <= 5.0 ? 5 : 10);
        return nf * Math.Pow(10, exp);
    }

    public static (double[] Ticks, int Decimals, double Step) Loose(double min, double max, int maxTicks = 6)
    {
        if (min > max) (min, max) = (max, min);
        if (max - min < 1e-300)
        {
            double d = Math.Max(Math.Abs(min) * 0.05, 0.5);
            min -= d; max += d;
        }

        double range = NiceNum(max - min, false);
        double step = NiceNum(range / Math.Max(1, maxTicks - 1), true);
        double lo = Math.Floor(min / step) * step;
        double hi = Math.Ceiling(max / step) * step;

        int decimals = Math.Max(0, -(int)Math.Floor(Math.Log10(step)));
        var list = new List<double>();
        for (double t = lo; t <= hi + 0.5 * step; t += step)
        {
            // Each tick is snapped back onto a step multiple so that repeated additions do not
            // build up floating-point drift.
            double v = Math.Round(t / step) * step;
            if (v >= min - 1e-9 * step && v <= max + 1e-9 * step) list.Add(v);
        }
        return (list.ToArray(), decimals, step);
    }
}
