namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// The record-include options of a grid view (which samples, compounds and calibration points its
/// rows come from), edited in the grid configuration window and saved per view.
/// </summary>
public sealed class GridToolBarOverlaySettings
{
    public bool Selection { get; set; }
    public bool AllCompounds { get; set; }
    public bool CurrentCompound { get; set; }
    public bool Istd { get; set; }
    public bool AllAssays { get; set; }
    public bool Selected { get; set; }
    public bool AllSamples { get; set; }
    public bool CurrentSample { get; set; }
    public bool PrevSample { get; set; }
    public bool NextSample { get; set; }
    public bool SampleName { get; set; }
    public bool AnalyteGroup { get; set; }
    public bool PrevBlank { get; set; }
    public bool NextBlank { get; set; }
    public bool PrevQc { get; set; }
    public bool NextQc { get; set; }

    /// <summary>Comma-separated dose names that select calibration levels.</summary>
    public string? DoseNames { get; set; } = "";

    public bool LowCal { get; set; }
    public bool HighCal { get; set; }
    public bool AllCals { get; set; }
    public bool CurvePoints { get; set; }
    public bool FilterCurrentSample { get; set; }
    public bool FilterSelection { get; set; }
    public bool FilterSameName { get; set; }
    public bool FilterQc { get; set; }
    public bool FilterPrevQc { get; set; }
    public bool FilterNextQc { get; set; }
    public bool FilterCal { get; set; }
    public bool FilterIncludedInCurve { get; set; }
    public bool TicShowSignal { get; set; } = true;
    public bool TicZoomIncludeTic { get; set; } = true;
    public bool TicZoomIncludeCompounds { get; set; } = true;
    public bool TicZoomIncludeLabels { get; set; } = true;
    public bool PendingDataAnalytes { get; set; }
}
