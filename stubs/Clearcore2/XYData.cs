// Stand-in for the vendor SDK's chromatogram data (Sciex.Data.XYData): times and intensities.
namespace Sciex.Data.XYData;

public abstract class Chromatogram
{
    private readonly double[] _xValues;
    private readonly double[] _yValues;

    private protected Chromatogram(double[] xValues, double[] yValues)
    {
        _xValues = xValues;
        _yValues = yValues;
    }

    /// <summary>Times in minutes, ascending.</summary>
    public double[] GetActualXValues() => (double[])_xValues.Clone();

    /// <summary>Intensities, one for each time.</summary>
    public double[] GetActualYValues() => (double[])_yValues.Clone();
}

/// <summary>The summed intensity of every mass range at each time.</summary>
public sealed class TotalIonChromatogram : Chromatogram
{
    internal TotalIonChromatogram(double[] xValues, double[] yValues) : base(xValues, yValues) { }
}

/// <summary>The intensity of one mass range at each time.</summary>
public sealed class ExtractedIonChromatogram : Chromatogram
{
    internal ExtractedIonChromatogram(double[] xValues, double[] yValues) : base(xValues, yValues) { }
}
