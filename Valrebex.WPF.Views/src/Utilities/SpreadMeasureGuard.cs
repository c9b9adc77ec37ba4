/*
 * Measures and arranges its child only when both available dimensions are real extents of at least
 * 64. Otherwise it reports a zero size and arranges the child into an empty rect, so the hosted
 * Spread never lays out in a tiny or undefined area.
 */
using System.Windows;
using System.Windows.Controls;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Prevents early Spread measurement during plot bind/layout race windows.
/// </summary>
public sealed class SpreadMeasureGuard : Decorator
{
    public const double MinMeasureExtent = 64d;

    protected override Size MeasureOverride(Size constraint)
    {
        if (Child is null)
        {
            return new Size(0d, 0d);
        }

        if (!CanMeasureHostedSpread(constraint))
        {
            return new Size(0d, 0d);
        }

        Child.Measure(constraint);
        return Child.DesiredSize;
    }

    protected override Size ArrangeOverride(Size arrangeSize)
    {
        if (Child is null)
        {
            return arrangeSize;
        }

        if (!CanMeasureHostedSpread(arrangeSize))
        {
            // The child still gets an arrange pass, into an empty rect, so its layout is not left
            // pending.
            Child.Arrange(new Rect(0d, 0d, 0d, 0d));
            return arrangeSize;
        }

        Child.Arrange(new Rect(arrangeSize));
        return arrangeSize;
    }

    /// <summary>
    /// For example, 40 by 300 fails for being too small, NaN fails as invalid, and positive
    /// infinity passes, so an unconstrained measure is allowed.
    /// </summary>
    internal static bool CanMeasureHostedSpread(Size constraint)
    {
        if (IsInvalid(constraint.Width) || IsInvalid(constraint.Height))
        {
            return false;
        }

        if (IsTooSmall(constraint.Width) || IsTooSmall(constraint.Height))
        {
            return false;
        }

        return true;
    }

    private static bool IsInvalid(double value)
    {
        return double.IsNaN(value) || double.IsNegativeInfinity(value);
    }

    private static bool IsTooSmall(double value)
    {
        return !double.IsPositiveInfinity(value) && value >= 0d && value < MinMeasureExtent;
    }
}
