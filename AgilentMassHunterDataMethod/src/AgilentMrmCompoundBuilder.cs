/*
 * Converts a flat list of Agilent MRM transitions into compounds, one per compound key, with one
 * signal per transition. Transitions are grouped by name after a trailing numeric suffix is
 * removed, and groups keep the order of their first transition. Within a group, the first sorted
 * transition becomes the quantifier and the rest become qualifiers. Retention window offsets and
 * the ISTD flag come from that first transition.
 */
using AgilentMHData;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using System.Text.RegularExpressions;

namespace AgilentMassHunterDataMethod;

internal static class AgilentMrmCompoundBuilder
{
  private static readonly Regex TransitionSuffix = new(@"\.(\d+)$", RegexOptions.Compiled);

  public static ICompound[] BuildCompounds(IReadOnlyList<AgilentMrmTransition> transitions)
  {
    if (transitions.Count == 0)
    {
      return Array.Empty<ICompound>();
    }

    // Pairing each transition with its input index lets groups be ordered by first appearance; for
    // example, keys B, A, B give compounds B then A.
    var groups = transitions
      .Select((transition, index) => (transition, index))
      .GroupBy(x => GetCompoundKey(x.transition))
      .OrderBy(g => g.Min(x => x.index))
      .ToList();

    var compounds = new List<Compound>();

    foreach (var group in groups)
    {
      // After this sort, any primary transition sits at index 0. So primaryIndex is always 0, and
      // the first sorted transition is the quantifier even when none is marked primary.
      var compoundTransitions = group
        .Select(x => x.transition)
        .OrderByDescending(t => t.IsPrimary)
        .ThenBy(t => t.ProductMz)
        .ThenBy(t => t.Name, StringComparer.OrdinalIgnoreCase)
        .ToList();

      var primary = compoundTransitions[0];
      var primaryIndex = compoundTransitions.FindIndex(t => t.IsPrimary);
      if (primaryIndex < 0)
      {
        primaryIndex = 0;
      }

      var compound = new Compound
      {
        Name = group.Key,
        Group = primary.Group,
        Time = primary.ExpectedRt,
        BeginOffset = GetBeginOffset(primary),
        EndOffset = GetEndOffset(primary),
        IsIstd = primary.IsIstd || IsInternalStandard(group.Key, primary.Name),
        IsTimeReference = false,
        QuantitateByHeight = false,
        IsQualifierToleranceRelative = true
      };

      for (int i = 0; i < compoundTransitions.Count; i++)
      {
        var transition = compoundTransitions[i];
        var isQuant = i == primaryIndex;

        // Only the quantifier gets Percent 100 and IsQualifierBase; qualifiers get 0. Every signal
        // shares a tolerance of 20, which is relative because the compound sets
        // IsQualifierToleranceRelative.
        compound.Signals.Add(new Signal
        {
          Name = transition.Name,
          Mass1 = transition.PrecursorMz,
          Mass2 = transition.ProductMz,
          CollisionEnergy = transition.CollisionEnergy,
          FragmentorVoltage = transition.FragmentorVoltage,
          IonPolarity = AgilentMassHunterDataProvider.FromAgilentIonPolarityFilter(transition.IonPolarity),
          Percent = isQuant ? 100 : 0,
          Tolerance = 20.0,
          IsQuant = isQuant,
          IsQualifierBase = isQuant
        });
      }

      compounds.Add(compound);
    }

    return compounds.ToArray();
  }

  private static string GetCompoundKey(AgilentMrmTransition transition)
  {
    var name = transition.CompoundName.Trim();
    if (string.IsNullOrEmpty(name))
    {
      // Nameless transitions are keyed by their masses with two decimals in the current culture;
      // for example, 195.0877 and 138.0662 give Q1=195.09/Q3=138.07.
      return $"Q1={transition.PrecursorMz:F2}/Q3={transition.ProductMz:F2}";
    }

    // Strip a trailing numeric transition suffix so transition-suffixed names
    // collapse into one Valrebex compound with multiple signals.
    return TransitionSuffix.Replace(name, string.Empty).Trim();
  }

  private static bool IsInternalStandard(string compoundName, string transitionName)
  {
    if (compoundName.Contains("(iSTD)", StringComparison.OrdinalIgnoreCase) ||
        compoundName.Contains("(istd)", StringComparison.OrdinalIgnoreCase))
    {
      return true;
    }

    if (transitionName.Contains("(iSTD)", StringComparison.OrdinalIgnoreCase) ||
        transitionName.Contains("(istd)", StringComparison.OrdinalIgnoreCase))
    {
      return true;
    }

    // Matches any compound name containing 13C, for example Caffeine-13C3.
    return compoundName.Contains("-13C", StringComparison.OrdinalIgnoreCase) ||
           compoundName.Contains("13C", StringComparison.OrdinalIgnoreCase);
  }

  private static double? GetBeginOffset(AgilentMrmTransition transition)
  {
    // Non-positive deltas fall back to a half-unit window: LeftRtDelta 0.3 gives -0.3, but 0 gives
    // -0.5. GetEndOffset mirrors this with positive values.
    if (transition.LeftRtDelta > 0)
    {
      return -transition.LeftRtDelta;
    }

    return -0.5;
  }

  private static double? GetEndOffset(AgilentMrmTransition transition)
  {
    if (transition.RightRtDelta > 0)
    {
      return transition.RightRtDelta;
    }

    return 0.5;
  }
}
