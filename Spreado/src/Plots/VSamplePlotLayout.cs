namespace Spreado.Plots;

/// <summary>
/// Axis, title, label and font layout shared by the sample, compound, calibration and qualifier
/// plots. Font sizes of 0 leave the chart's own size in place.
/// </summary>
public sealed class VSamplePlotLayout
{
    private const double MinFontSize = 6;
    private const double MaxAxisFontSize = 96;
    private const double MaxTitleFontSize = 120;

    public bool ShowTitle { get; set; } = true;

    public bool ShowXAxis { get; set; } = true;

    public bool ShowYAxis { get; set; } = true;

    public bool ShowXAxisTitle { get; set; } = true;

    public bool ShowYAxisTitle { get; set; } = true;

    /// <summary>
    /// A blank title shows the plot's default axis title.
    /// </summary>
    public string XAxisTitle { get; set; } = string.Empty;

    public string YAxisTitle { get; set; } = string.Empty;

    /// <summary>
    /// Corner label drawn on the plot; blank for none.
    /// </summary>
    public string Label { get; set; } = string.Empty;

    public double AxisFontSize { get; set; }

    public double TitleFontSize { get; set; }

    public double PeakLabelFontSize { get; set; }

    public bool ChromatogramShowPeaks { get; set; } = true;

    public bool ShowCalibrationPointLabels { get; set; } = true;

    /// <summary>
    /// An explicit peak label size wins; otherwise the label is one point smaller than the axis
    /// font, and 0 (the chart's own size) when neither is set. For example, (0, 12) gives 11.
    /// </summary>
    public static double ResolvePeakLabelFontSize(double peakLabelFontSize, double axisFontSize)
    {
        if (peakLabelFontSize > 0)
            return Math.Clamp(peakLabelFontSize, MinFontSize, MaxAxisFontSize);

        return axisFontSize > 0
            ? Math.Max(8, Math.Clamp(axisFontSize, 8, MaxAxisFontSize) - 1)
            : 0;
    }

    /// <summary>
    /// Null texts become empty and are trimmed; a font size that is not a positive finite number
    /// becomes 0, and any other is kept within its range.
    /// </summary>
    public void Normalize()
    {
        XAxisTitle = XAxisTitle?.Trim() ?? string.Empty;
        YAxisTitle = YAxisTitle?.Trim() ?? string.Empty;
        Label = Label?.Trim() ?? string.Empty;
        AxisFontSize = NormalizeFontSize(AxisFontSize, MaxAxisFontSize);
        TitleFontSize = NormalizeFontSize(TitleFontSize, MaxTitleFontSize);
        PeakLabelFontSize = NormalizeFontSize(PeakLabelFontSize, MaxAxisFontSize);
    }

    /// <summary>
    /// An independent copy: every member is a value or an immutable string.
    /// </summary>
    internal VSamplePlotLayout Clone() => (VSamplePlotLayout)MemberwiseClone();

    private static double NormalizeFontSize(double size, double max) =>
        double.IsFinite(size) && size > 0 ? Math.Clamp(size, MinFontSize, max) : 0;
}
