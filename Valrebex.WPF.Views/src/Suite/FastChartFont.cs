/*
 * Stores the chart font size as a double in app settings and reads it back as a whole number of
 * points between Min and Max. It also maps sizes to seven named relative levels. Each settings
 * access first calls FastAppServices.Initialize. Set saves the value and then raises Changed so
 * listeners can re-read it through Get.
 */
using System;
using System.Collections.Generic;

namespace Valrebex.WPF.Views.Suite;

public static class FastChartFont
{
    public const int Default = 10;
    public const int Min     = 0;
    public const int Max     = 48;

    public readonly record struct RelativeLevel(
        int    Index,
        int    Points,
        string TextKey,
        string Fallback);

    public static IReadOnlyList<RelativeLevel> RelativeLevels { get; } =
    [
        new(0, 6,  "Dialog.FontSmallest", "Smallest"),
        new(1, 8,  "Dialog.FontSmaller",  "Smaller"),
        new(2, 9,  "Dialog.FontSmall",    "Small"),
        new(3, 10, "Dialog.FontMedium",   "Medium"),
        new(4, 12, "Dialog.FontLarge",    "Large"),
        new(5, 14, "Dialog.FontLarger",   "Larger"),
        new(6, 18, "Dialog.FontLargest",  "Largest"),
    ];

    public static event System.Action? Changed;

    public static void EnsureDefault()
    {
        FastAppServices.Initialize();
        // Any stored value, even NaN or out of range, is left alone here; Get handles those cases.
        if (FastAppServices.Settings.GetDouble("Fast.Chart.FontSize").HasValue)
            return;
        FastAppServices.Settings.SetDouble("Fast.Chart.FontSize", Default);
        FastAppServices.Settings.Save();
    }

    public static int Get()
    {
        FastAppServices.Initialize();
        var v = FastAppServices.Settings.GetDouble("Fast.Chart.FontSize");
        if (!v.HasValue || double.IsNaN(v.Value))
            return Default;
        // Rounds before clamping, so a stored 12.6 yields 13 and 60 yields 48.
        return (int)Math.Clamp(Math.Round(v.Value), Min, Max);
    }

    public static void Set(int points)
    {
        FastAppServices.Initialize();
        var clamped = Math.Clamp(points, Min, Max);
        FastAppServices.Settings.SetDouble("Fast.Chart.FontSize", clamped);
        FastAppServices.Settings.Save();
        // Fires even when the clamped value equals the stored one.
        Changed?.Invoke();
    }

    public static int RelativeIndex(int points)
    {
        int best = 0;
        int diff = int.MaxValue;
        foreach (var level in RelativeLevels)
        {
            var d = Math.Abs(level.Points - points);
            // Strict less-than keeps the first level on ties: 11 points is 1 away from both 10 and
            // 12, so it returns index 3.
            if (d < diff) { best = level.Index; diff = d; }
        }
        return best;
    }

    public static RelativeLevel LevelFromIndex(int index)
    {
        index = Math.Clamp(index, 0, RelativeLevels.Count - 1);
        return RelativeLevels[index];
    }

    public static int PointsFromRelativeIndex(int index) => LevelFromIndex(index).Points;

    public static float? ResolveOptional()
    {
        var p = Get();
        // A size of zero is allowed because Min is 0, and it becomes null here.
        return p <= 0 ? null : p;
    }
}
