using Valrebex.Shared.Core.Enums;

namespace SciexWiff;

/// <summary>
/// A single SCIEX MRM transition: precursor (Q1) and fragment (Q3) masses with their retention-time window.
/// </summary>
public sealed record SciexMrmTransition(
    string Name,
    double Q1Mass,
    double Q3Mass,
    double ExpectedRt,
    double RtWindow,
    string? ExperimentName,
    double? CollisionEnergy,
    IonPolarity? IonPolarity);
