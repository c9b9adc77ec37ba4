using Valrebex.Core.Calibration;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;

namespace Valrebex.GridViewModels.Grids;

/// <summary>A place where a text search found its text.</summary>
public sealed class FindTextMatchRow(string samplePath, string compoundName, string compoundType, string sampleType, string fieldName, string value)
{
    public string SamplePath { get; } = samplePath;
    public string CompoundName { get; } = compoundName;
    public string CompoundType { get; } = compoundType;
    public string SampleType { get; } = sampleType;
    public string FieldName { get; } = fieldName;
    public string Value { get; } = value;
}

/// <summary>Rows of the result's calibration grid. Standard is also Calibration and BracketPoint; QualityControl also Overlay.</summary>
public enum ResultResponseGridRowKind
{
    Standard = 0,
    Calibration = Standard,
    BracketPoint = Standard,
    QualityControl = 1,
    Overlay = QualityControl,
    Sample = 2
}

/// <summary>
/// A row of the result's calibration grid: a standard (its bracket point), a quality control or
/// the current sample (its overlay result or its curve response).
/// </summary>
public sealed class ResultBracketGridRow
{
    public ResultResponseGridRowKind Kind { get; set; }

    public BracketPoint? BracketPoint { get; set; }

    public CalBracket? CalBracket { get; set; }

    public Quant? Quant { get; set; }

    public Result? OverlayResult { get; set; }

    public Response? SampleResponse { get; set; }

    public DateTime AcqDateTime =>
        (BracketPoint?.EffectiveResponse ?? BracketPoint?.SourceResponse)?.AcqDateTime
        ?? SampleResponse?.AcqDateTime
        ?? OverlayResult?.Compound?.Sample?.AcqDateTime
        ?? DateTime.MinValue;
}

/// <summary>The values the calibration grid shows for a row.</summary>
public static class ResultBracketGridRowDisplay
{
    /// <summary>The response the row stands for: the point's effective (or own) response, or the sample's.</summary>
    public static Response? DisplayResponse(ResultBracketGridRow row) =>
        row.BracketPoint is { } point ? point.EffectiveResponse ?? point.SourceResponse : row.SampleResponse;

    public static string File(ResultBracketGridRow row) =>
        Path.GetFileName((DisplayResponse(row)?.RelativeFilePath ?? row.OverlayResult?.Compound?.Sample?.RelativeFilePath ?? string.Empty).TrimEnd('\\', '/'));

    public static DateTime? Acquired(ResultBracketGridRow row) => row.AcqDateTime == DateTime.MinValue ? null : row.AcqDateTime;

    public static string DoseName(ResultBracketGridRow row) =>
        DisplayResponse(row)?.DisplayDoseName ?? row.OverlayResult?.Compound?.Sample?.DoseName ?? string.Empty;

    public static double? ResponseValue(ResultBracketGridRow row)
    {
        double value = DisplayResponse(row)?.ResponseValue ?? CalibrationIstdNormalization.RawResponse(row.OverlayResult);
        return double.IsFinite(value) ? value : null;
    }

    /// <summary>Back-calculated (or calculated) concentration in percent of the nominal one.</summary>
    public static double? AccuracyPercent(ResultBracketGridRow row)
    {
        double value = DisplayResponse(row) is { } response
            ? response.BackCalculatedConcentration / response.Concentration * 100
            : row.OverlayResult?.Accuracy ?? double.NaN;
        return double.IsFinite(value) ? value : null;
    }

    public static double? ResidualPercent(ResultBracketGridRow row)
    {
        double value = DisplayResponse(row)?.RelativeResidual ?? row.OverlayResult?.RelativeDeviation ?? double.NaN;
        return double.IsFinite(value) ? value : null;
    }
}
