namespace Fast;

/// <summary>Suggested keys for a host-provided chart palette: series colors use
/// <see cref="SeriesColorPrefix"/> + an index, followed by the marker and annotation keys.</summary>
public static class ChartThemeKeys {
/// <summary>
/// A series key is the prefix with the index appended, for example "ChartColor3"; unlike the other
/// keys it has no "Chart." dot.
/// </summary>
public const string SeriesColorPrefix = "ChartColor";
public const string ManualIntegration = "Chart.ManualIntegration";
public const string AutoIntegration = "Chart.AutoIntegration";
public const string QuantTrace = "Chart.QuantTrace";
public const string SelectedPeakFill = "Chart.SelectedPeakFill";
public const string TooltipBackground = "Chart.TooltipBackground";
public const string TooltipForeground = "Chart.TooltipForeground";
public const string AcceptedPeak = "Chart.AcceptedPeak";
public const string AlternatePeak = "Chart.AlternatePeak";
public const string PositiveIndicator = "Chart.Positive";
public const string NegativeIndicator = "Chart.Negative";
public const string LowIndicator = "Chart.Low";
public const string ExpectedRt = "Chart.ExpectedRt";
public const string RtRecognitionWindow = "Chart.RtRecognitionWindow";
}
