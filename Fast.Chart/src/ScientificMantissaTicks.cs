/*
 * Builds axis ticks whose step uses the mantissas 1, 1.5, 2, 2.5, 5, 7 or 9 times a power of ten.
 * It returns that power as the exponent so each label can be shown as a short mantissa with a
 * shared ×10ⁿ marker. Example: 0..9.3 with 6 ticks gives range 10, step 2, exponent 0 and ticks 0,
 * 2, 4, 6, 8.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Fast.Chart;

public static class ScientificMantissaTicks
{
    /// <summary>
    /// The ceiling choices used by CeilMantissa; RoundMantissa uses the same values as its
    /// thresholds.
    /// </summary>
    private static readonly double[] Mantissas = new double[] { 1.0, 1.5, 2.0, 2.5, 5.0, 7.0, 9.0 };

    public static (double[] Ticks, int Exponent) Loose(double min, double max, int maxTicks = 6)
    {
        if (min > max) (min, max) = (max, min);
        if (max - min < 1e-300)
        {
            double d = Math.Max(Math.Abs(min) * 0.05, 0.5);
            min -= d; max += d;
        }

        double range = NiceNum(max - min, false);
        double step = NiceNum(range / Math.Max(1, maxTicks - 1), true);
        if (step <= 0) step = 1;

        // The exponent comes from the step, so for a step of 0.25 it is −1 and the ticks are
        // labelled 2.5, 5, 7.5 and so on.
        int exponent = (int)Math.Floor(Math.Log10(step));
        if (double.IsNaN(exponent) || double.IsInfinity(exponent)) exponent = 0;

        double lo = Math.Floor(min / step) * step;
        var list = new List<double>();
        for (double t = lo; t <= max + step * 0.5; t += step)
        {
            double v = Math.Round(t / step) * step;
            if (v >= min - Math.Abs(step) * 1e-9 && v <= max + Math.Abs(step) * 1e-9)
                list.Add(v);
        }
        // When no multiple lands inside the range, min is returned so callers always get at least
        // one tick.
        if (list.Count == 0)
            list.Add(min);

        return (list.ToArray(), exponent);
    }

    public static string MantissaLabel(double value, int exponent)
    {
        return FormatMantissa(value / Math.Pow(10, exponent));
    }

    public static string FormatMantissa(double m)
    {
        // Mantissas within 0.05 of an integer print as that integer (1.98 → "2"). Others keep at
        // most one decimal (2.5 → "2.5").
        if (Math.Abs(m - Math.Round(m)) < 0.05)
            return ((int)Math.Round(m)).ToString(CultureInfo.InvariantCulture);
        return m.ToString("0.#", CultureInfo.InvariantCulture);
    }

    private static double NiceNum(double x, bool round)
    {
        if (x <= 0 || double.IsNaN(x) || double.IsInfinity(x)) return 1;
        int exp = (int)Math.Floor(Math.Log10(x));
        double f = x / Math.Pow(10, exp);
        double nf = round ? RoundMantissa(f) : CeilMantissa(f);
        // A result of 10 is normalised to 1 in the next decade, so the returned value stays within
        // the mantissa set.
        if (nf >= 10) { nf = 1; exp += 1; }
        return nf * Math.Pow(10, exp);
    }

    private static double RoundMantissa(double f)
    {
        // Despite the name, this takes the smallest threshold at or above f, so 1.6 becomes 2.0
        // and 9.1 becomes 10.
        if (f <= 1.0) return 1.0;
        if (f <= 1.5) return 1.5;
        if (f <= 2.0) return 2.0;
        if (f <= 2.5) return 2.5;
        if (f <= 5.0) return 5.0;
        if (f <= 7.0) return 7.0;
        if (f <= 9.0) return 9.0;
        return 10.0;
    }

    private static double CeilMantissa(double f)
    {
        foreach (double m in Mantissas)
            if (f <= m + 1e-12) return m;
        return 10.0;
    }
}
