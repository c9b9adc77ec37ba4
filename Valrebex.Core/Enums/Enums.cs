namespace Valrebex.Core.Enums;

/// <summary>
/// Role of an analyte in quantitation. Several names stand for one role, as the program calls
/// them: Target (also Analyte, Compound), InternalStandard (also Istd, ISTD, Standard, Available),
/// Surrogate (also Surrogat).
/// </summary>
public enum AnalyteType
{
    Target = 0,
    Analyte = Target,
    Compound = Target,
    InternalStandard = 1,
    Istd = InternalStandard,
    ISTD = InternalStandard,
    Standard = InternalStandard,
    Available = InternalStandard,
    Surrogate = 2,
    Surrogat = Surrogate,
    CI = 3
}

/// <summary>
/// What a sample is analysed as. Calibration is also Cal and Standard; QualityControl is also Qc,
/// QC and Quality; Sample (also Unknown) is a sample to quantitate.
/// </summary>
public enum SampleType
{
    Sample = 0,
    Unknown = Sample,
    Blank = 1,
    Calibration = 2,
    Cal = Calibration,
    Standard = Calibration,
    QualityControl = 3,
    Qc = QualityControl,
    QC = QualityControl,
    Quality = QualityControl
}

/// <summary>Detector mode of a channel: Primary is an MS/MS transition (precursor to product).</summary>
public enum ChannelDetector
{
    None = 0,
    Primary = 1,
    SIM = 2,
    SCAN = 3
}

/// <summary>
/// Calibration curve model of a quant. Point is a one-point curve through the origin; the others
/// are the fits of the curve-fitting library.
/// </summary>
public enum CurveFit
{
    Linear = 0,
    Quadratic = 1,
    Point = 2,
    AverageOfResponseFactors = 3,
    Power = 4,
    FirstOrderLog = 5,
    SecondOrderLog = 6
}

/// <summary>Weighting of calibration points.</summary>
public enum CurveWeight
{
    Equal = 0,
    OneOverX = 1,
    OneOverXSquared = 2,
    OneOverY = 3,
    OneOverYSquared = 4,
    Log = 5,
    OneOverSDSquared = 6
}

/// <summary>How a curve treats the origin: Zero forces the curve through it, Include adds it as a point.</summary>
public enum CurveOrigin
{
    Ignore = 0,
    Zero = 1,
    Include = 2
}

/// <summary>How calibration standards are applied: one initial curve, or a curve per bracket of standards.</summary>
public enum CalibrationMode
{
    Initial = 0,
    Bracketing = 1
}

/// <summary>The sample column that a sample-extraction rule fills.</summary>
public enum SampleExtractionTarget
{
    SampleType = 0,
    AcqKey = 1,
    Dose = 2
}

/// <summary>The sample field that a sample-extraction rule reads.</summary>
public enum SampleExtractionSource
{
    SampleName = 0,
    FileName = 1,
    RelativePath = 2,
    Comment = 3,
    SampleType = 4,
    DoseName = 5,
    AcqMethod = 6,
    Information = 7,
    AcqKey = 8
}

/// <summary>Where a value stands against its limits.</summary>
public enum ReviewFlag
{
    None = 0,
    Ok = 1,
    Below = 2,
    PreLow = 3,
    PreHigh = 4,
    Above = 5
}
