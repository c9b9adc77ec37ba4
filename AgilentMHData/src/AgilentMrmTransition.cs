/*
 * Holds one transition as an immutable record with precursor and product m/z, expected retention
 * time, and side deltas.
 */
namespace AgilentMHData;

/// <summary>
/// Being a positional record, instances compare by value, so transitions with identical fields are
/// equal.
/// </summary>
public sealed record AgilentMrmTransition(
    string Name,
    string CompoundName,
    double PrecursorMz,
    double ProductMz,
    double ExpectedRt,
    double LeftRtDelta,
    double RightRtDelta,
    string Group,
    bool IsIstd,
    bool IsPrimary,
    double? CollisionEnergy,
    double? FragmentorVoltage,
    int IonPolarity);
