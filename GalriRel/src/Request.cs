/*
 * Defines the request and result shapes that chromatogram and spectrum lookups pass around. The
 * central piece is Window, an inclusive numeric range used for retention time, m/z, collision
 * energy and fragmentor voltage, which matches everything when unset. The remaining classes carry
 * selectors and scheduled MRM/SIM entries as plain fields.
 */
using System;

namespace GalriRel;

// A retention-time or m/z selector: center - left .. center + right. An unset selector
// (HasValue false) matches everything.
public struct Window
{
    public double Center, Left, Right;
    /// <summary>
    /// Start and End are set only by Around; assigning Center, Left or Right directly leaves them
    /// stale, and Hit reads only Start and End.
    /// </summary>
    public double Start, End; // retention minutes or mz (whichever the selector names)
    public bool HasValue;

    /// <summary>
    /// HasValue is false here, so Hit returns true for every value.
    /// </summary>
    public static Window Empty => default;

    /// <summary>
    /// Negative deltas are made positive so they still widen the range: Around(5, -0.5, 1) gives
    /// Start 4.5 and End 6.
    /// </summary>
    public static Window Around(double center, double left, double right)
    {
        left = Math.Abs(left);
        right = Math.Abs(right);
        return new Window { Center = center, Left = left, Right = right, Start = center - left, End = center + right, HasValue = true };
    }

    /// <summary>
    /// Swapped bounds come out ordered: FromMinMax(4, 2) gives center 3 and deltas -1 and 1, which
    /// Around makes 1 and 1, so Start is 2 and End is 4.
    /// </summary>
    public static Window FromMinMax(double start, double end)
    {
        double c = (start + end) * .5;
        return Around(c, c - start, end - c);
    }

    /// <summary>
    /// Both ends are inclusive.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.AggressiveInlining)]
    public bool Hit(double v) => !HasValue || (v >= Start && v <= End);
}

public sealed class SpectrumRequest
{
    /// <summary>
    /// Tree tests scan types as a bit mask with &amp;, so one value can select several types.
    /// </summary>
    public int ScanType = 7951;
    /// <summary>
    /// Tree's arm matching treats polarity 3 or 2 as any polarity.
    /// </summary>
    public int Polarity = 3;
    public Window Time; // retention-time window, minutes
    public bool Average;
    public bool PreferCentroid = true;
}

// A chromatogram trace together with the selectors that produced it.
public sealed class ChromSeries
{
    public int ScanType, Polarity;
    public double PrecursorMz, ProductMz;
    public double CollisionEnergy, FragmentorVoltage;
    public double[] X;
    public float[] Y;
}

// A scheduled MRM transition.
public sealed class MrmIon
{
    public double PrecursorMz, ProductMz;
    public int Polarity;

    public MrmIon() { }
    public MrmIon(double precursorMz, double productMz, int polarity)
    { PrecursorMz = precursorMz; ProductMz = productMz; Polarity = polarity; }
}

// One scheduled MRM entry.
public sealed class MrmScan
{
    public string CompoundName, CompoundGroup;
    public double PrecursorMz, ProductMz;
    public double ScheduledRt, LeftRtDelta, RightRtDelta; // minutes
    public double CollisionEnergy, FragmentorVoltage;
    public bool IsIstd, IsPrimary, IsEnabled;
    public int Polarity;

    public MrmScan() { }

    public MrmScan(string compoundName, string compoundGroup, double precursorMz, double productMz,
        double scheduledRt, double leftRtDelta, double rightRtDelta, bool isIstd, bool isPrimary,
        bool isEnabled, double collisionEnergy, double fragmentorVoltage, int polarity)
    {
        CompoundName = compoundName; CompoundGroup = compoundGroup; PrecursorMz = precursorMz;
        ProductMz = productMz; ScheduledRt = scheduledRt; LeftRtDelta = leftRtDelta;
        RightRtDelta = rightRtDelta; IsIstd = isIstd; IsPrimary = isPrimary; IsEnabled = isEnabled;
        CollisionEnergy = collisionEnergy; FragmentorVoltage = fragmentorVoltage; Polarity = polarity;
    }
}

// One scheduled selected-ion mass.
public sealed class SimScan
{
    public string CompoundName, CompoundGroup;
    public double Mz, FragmentorVoltage;
    public bool IsIstd;
    public int Polarity;

    public SimScan() { }

    public SimScan(string compoundName, string compoundGroup, double mz, bool isIstd,
        double fragmentorVoltage, int polarity)
    {
        CompoundName = compoundName; CompoundGroup = compoundGroup; Mz = mz; IsIstd = isIstd;
        FragmentorVoltage = fragmentorVoltage; Polarity = polarity;
    }
}

public static class ChromKind
{
    // Chromatogram kinds.
    public const int Tic = 5, Eic = 7, Mrm = 10, AllIons = Tic;
}
