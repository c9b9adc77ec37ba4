using Valrebex.Shared.Core.Enums;

namespace Valrebex.Shared.Core.Interfaces;

/// <summary>A compound of an imported method: timing, flags, curve settings, signals and levels.</summary>
public interface ICompound
{
    string Name { get; }
    string Group { get; }
    double Time { get; }
    double? BeginOffset { get; }
    double? EndOffset { get; }
    bool IsIstd { get; }
    bool IsTimeReference { get; }
    bool QuantitateByHeight { get; }
    bool IsQualifierToleranceRelative { get; }
    ICompound? Istd { get; set; }
    CurveWeight CurveWeight { get; }
    CurveOrigin CurveOrigin { get; }
    CurveFit CurveFit { get; }
    double? ConcentrationLowerLimit { get; }
    double? ConcentrationLowLimit { get; }
    double? ConcentrationHighLimit { get; }
    double? IstdConcentration { get; }
    string QntKey { get; }
    List<ISignal> Signals { get; }
    List<ILevel> Levels { get; }
}

/// <summary>A compound that carries further quantitation slices of itself.</summary>
public interface ICompoundWithAdditionalQuants : ICompound
{
    IReadOnlyList<ICompound> AdditionalQuantSlices { get; }
}

/// <summary>One transition or ion of a compound.</summary>
public interface ISignal
{
    string Name { get; }
    double Mass1 { get; }
    double Mass2 { get; }
    double Percent { get; }
    double Tolerance { get; }
    double? CollisionEnergy { get; }
    double? FragmentorVoltage { get; }
    IonPolarity? IonPolarity { get; }
    ChromatogramAcquisitionMode AcquisitionMode { get; }
    bool IsQuant { get; }
    bool IsQualifierBase { get; }
}

/// <summary>A calibration level and its concentration.</summary>
public interface ILevel
{
    string Name { get; }
    double Concentration { get; }
}
