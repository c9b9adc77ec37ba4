using System.Text.Json.Serialization;

namespace Valrebex.Core.Models.Method;

/// <summary>Calibration type of a response point.</summary>
public enum CalibrationType
{
    /// <summary>A calibration standard.</summary>
    Std = 0
}

/// <summary>
/// The response of a quant in one calibration sample, at the nominal concentration of the sample's
/// dose: a point of the calibration curve.
/// </summary>
public sealed class Response : Item
{
    [JsonConstructor]
    private Response()
    {
    }

    public Response(ItemList<Response> list) : base(list)
    {
    }

    public Quant? Quant { get; set; }

    public Run.Sample? Sample { get; set; }

    public string RelativeFilePath { get; set; } = string.Empty;

    public DateTime AcqDateTime { get; set; }

    public string InstrumentName { get; set; } = string.Empty;

    public Dose? Dose { get; set; }

    /// <summary>The dose name the sample carries.</summary>
    public string SampleDoseName { get; set; } = string.Empty;

    /// <summary>The dose label of grids: the sample's dose name if set, otherwise the dose's name.</summary>
    public string DisplayDoseName => !string.IsNullOrWhiteSpace(SampleDoseName) ? SampleDoseName : Dose?.Name ?? string.Empty;

    /// <summary>Nominal concentration of the dose.</summary>
    public double Concentration { get; set; } = double.NaN;

    public double Dilution { get; set; } = 1;

    /// <summary>Raw response: the peak area, or height when the analyte quantitates by height.</summary>
    public double ResponseValue { get; set; } = double.NaN;

    /// <summary>The internal standard's response in the same sample.</summary>
    public Response? IstdResponse { get; set; }

    /// <summary>When false the point is left out of the curve.</summary>
    public bool Use { get; set; } = true;

    public CalibrationType CalibrationType { get; set; } = CalibrationType.Std;

    /// <summary>Concentration read back from the fitted curve.</summary>
    public double BackCalculatedConcentration { get; set; } = double.NaN;

    /// <summary>(back-calculated − nominal) / nominal, percent.</summary>
    public double RelativeResidual { get; set; } = double.NaN;

    /// <summary>A point can be fitted: a finite, non-negative response and concentration.</summary>
    public bool IsValidForCurve() =>
        !IsDeleted && double.IsFinite(ResponseValue) && ResponseValue >= 0 && double.IsFinite(Concentration) && Concentration >= 0;
}

/// <summary>A point of a calibration curve: its response, the replacement that stands in for it, and whether it is used.</summary>
public sealed class BracketPoint
{
    public BracketPoint(Response sourceResponse, bool use)
    {
        SourceResponse = sourceResponse;
        Use = use;
    }

    public Response SourceResponse { get; }

    /// <summary>
    /// The response the curve fits for this point: the source when it is used and valid, a
    /// response of the same dose borrowed from an adjacent bracket, or null.
    /// </summary>
    public Response? EffectiveResponse { get; set; }

    public bool Use { get; set; }

    public string DoseName => SourceResponse.DisplayDoseName;
}
