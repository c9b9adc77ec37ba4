using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services;

namespace Valrebex.Core.Enums;

/// <summary>The spike concentrations of internal standards and surrogates in the samples.</summary>
public static class IstdLevels
{
    public static bool IsPositive(double? value) => value is double v && double.IsFinite(v) && v > 0;

    /// <summary>Analytes spiked into every sample: internal standards and surrogates.</summary>
    public static bool IsSpikeAnalyte(Analyte? analyte) =>
        analyte is { IsDeleted: false, AnalyteType: AnalyteType.InternalStandard or AnalyteType.Surrogate };

    /// <summary>
    /// The spike concentration of the analyte in the sample: the sample's own value, else the
    /// analyte's dose at the sample's dose name, else its IS dose; null when none is set.
    /// </summary>
    public static double? ResolveNominal(Sample sample, Analyte analyte)
    {
        Compound? compound = sample.CompoundList.FirstOrDefault(c => !c.IsDeleted && ReferenceEquals(c.Analyte, analyte));
        if (compound is not null && IsPositive(compound.IstdConcentration))
            return compound.IstdConcentration;
        string doseName = Dose.GetEffectiveSampleDoseName(sample);
        Dose? dose = analyte.DoseList.FirstOrDefault(d => !d.IsDeleted && doseName.Length > 0 && string.Equals(d.Name, doseName, StringComparison.OrdinalIgnoreCase))
                     ?? analyte.DoseList.FirstOrDefault(d => !d.IsDeleted && DoseNames.IsIsDoseName(d.Name));
        return dose?.Concentration;
    }

    /// <summary>Sets the sample's own spike concentration of the analyte; NaN clears it.</summary>
    public static void SetCompoundOverride(Sample sample, Analyte analyte, double concentration, ModelFactory factory)
    {
        Compound compound = sample.CompoundList.FirstOrDefault(c => !c.IsDeleted && ReferenceEquals(c.Analyte, analyte))
                            ?? factory.CreateCompound(sample, analyte);
        compound.IstdConcentration = concentration;
    }
}
