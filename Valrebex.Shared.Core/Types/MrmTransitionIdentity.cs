using Valrebex.Shared.Core.Enums;

namespace Valrebex.Shared.Core.Types;

/// <summary>
/// A transition or ion that a data file holds: precursor (0 for single-mass ions) and product mass,
/// expected retention time, and the settings it was acquired with where known.
/// </summary>
public sealed record MrmTransitionIdentity(
    double Mass1,
    double Mass2,
    double ExpectedRt,
    double? CollisionEnergy = null,
    double? FragmentorVoltage = null,
    IonPolarity? IonPolarity = null);
