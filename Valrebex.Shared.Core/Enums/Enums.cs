namespace Valrebex.Shared.Core.Enums;

/// <summary>
/// The acquisition kind a chromatogram is read from. Several names stand for one kind, as the
/// add-ins and the program call them: Normal and Scan, Sim/SIM/SelectedIon, Mrm/MSMS/MultipleReaction.
/// Auto (also Default) leaves the choice to the data provider.
/// </summary>
public enum ChromatogramAcquisitionMode
{
    Auto = 0,
    Default = Auto,
    Unknown = 1,
    None = Unknown,
    Scan = 2,
    Normal = Scan,
    Sim = 3,
    SIM = Sim,
    SelectedIon = Sim,
    Mrm = 4,
    MSMS = Mrm,
    MultipleReaction = Mrm
}

/// <summary>
/// Ion polarity. The integer values are the instrument codes that data readers cast to this type.
/// Unassigned (also Undefined, Unknown) has no polarity of its own; Mixed (also Switching, Any)
/// holds both.
/// </summary>
public enum IonPolarity
{
    Positive = 0,
    Negative = 1,
    Unassigned = 2,
    Mixed = 3,
    Undefined = Unassigned,
    Unknown = Unassigned,
    Switching = Mixed,
    Any = Mixed
}

/// <summary>Calibration curve model of an imported compound; Linear is the default.</summary>
public enum CurveFit
{
    Linear,
    Quadratic,
    AverageOfResponseFactors,
    Power,
    FirstOrderLog,
    SecondOrderLog
}

/// <summary>Weighting of calibration points; Equal is the default.</summary>
public enum CurveWeight
{
    Equal,
    OneOverX,
    OneOverXSquared,
    OneOverY,
    OneOverYSquared,
    Log,
    OneOverSDSquared
}

/// <summary>How a calibration curve treats the origin; Ignore is the default.</summary>
public enum CurveOrigin
{
    Ignore,
    Force,
    Include
}

/// <summary>Kind of an acquired sample, as a data provider reports it.</summary>
public enum SampleType
{
    Unknown,
    StandardKnown,
    StandardUnknown
}
