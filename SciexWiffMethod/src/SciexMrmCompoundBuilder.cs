/*
 * Turns a flat list of MRM transitions into compounds. Transitions whose names differ only by a
 * trailing dot-number suffix form one group, and groups keep the order in which their first member
 * appears. Each group becomes one compound whose signals are its transitions sorted by name. The
 * first sorted transition supplies the retention time, the window and the ISTD test, and becomes
 * the quantifier.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Valrebex.Shared.Core.Interfaces;
using SciexWiff;

namespace SciexWiffMethod
{
    internal static class SciexMrmCompoundBuilder
    {
        /// <summary>
        /// Matches a final dot followed by digits: "Caffeine.2" becomes "Caffeine", while
        /// "Caffeine.2a" is left unchanged because the digits must reach the end.
        /// </summary>
        private static readonly Regex TransitionSuffix = new Regex(@"\.(\d+)$", RegexOptions.Compiled);

        public static ICompound[] BuildCompounds(IReadOnlyList<SciexMrmTransition> transitions)
        {
            if (transitions.Count == 0)
            {
                return Array.Empty<ICompound>();
            }

            // The original index is kept so groups can be ordered by their earliest member. Keys
            // are compared case-sensitively, so "abc" and "ABC" become separate compounds.
            var groups = transitions
                .Select((transition, index) => (Transition: transition, Index: index))
                .GroupBy(x => GetCompoundKey(x.Transition))
                .OrderBy(g => g.Min(x => x.Index));
            var compounds = new List<ICompound>();

            foreach (var group in groups)
            {
                // Sorting is ordinal and ignores case, so "X.10" comes before "X.2". Whichever
                // transition sorts first drives the compound's settings.
                var orderedTransitions = group
                    .Select(x => x.Transition)
                    .OrderBy(t => t.Name, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                // A group always has at least one member, so index 0 exists.
                var first = orderedTransitions[0];
                var compound = new Compound
                {
                    Name = group.Key,
                    Group = "DefaultGroup",
                    Time = first.ExpectedRt,
                    BeginOffset = GetBeginOffset(first),
                    EndOffset = GetEndOffset(first),
                    IsIstd = IsInternalStandard(group.Key, first.Name),
                    IsTimeReference = false,
                    QuantitateByHeight = false,
                    IsQualifierToleranceRelative = true,
                };

                // Only index 0 is the quantifier and qualifier base, at 100 percent. Every other
                // signal gets 0 percent, and all signals get a fixed tolerance of 20.
                for (var i = 0; i < orderedTransitions.Count; i++)
                {
                    var transition = orderedTransitions[i];
                    compound.Signals.Add(new Signal
                    {
                        Name = transition.Name,
                        Mass1 = transition.Q1Mass,
                        Mass2 = transition.Q3Mass,
                        CollisionEnergy = transition.CollisionEnergy,
                        IonPolarity = transition.IonPolarity,
                        Percent = i == 0 ? 100 : 0,
                        Tolerance = 20,
                        IsQuant = i == 0,
                        IsQualifierBase = i == 0,
                    });
                }

                compounds.Add(compound);
            }

            return compounds.ToArray();
        }

        private static string GetCompoundKey(SciexMrmTransition transition)
        {
            var name = transition.Name.Trim();
            if (string.IsNullOrEmpty(name))
            {
                // Blank names are keyed by both masses to two decimals, so Q1 301.126 and Q3
                // 184.04 give "Q1=301.13/Q3=184.04", and equal mass pairs merge.
                return $"Q1={transition.Q1Mass:F2}/Q3={transition.Q3Mass:F2}";
            }

            // The name is trimmed both before and after stripping, so "A .1" yields "A".
            return TransitionSuffix.Replace(name, string.Empty).Trim();
        }

        private static bool IsInternalStandard(string compoundName, string transitionName)
        {
            // Matching ignores case, so any casing of "(istd)" in the compound name or in the
            // first transition's name counts.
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

            // Any "13C" in the compound name, as in "Caffeine-13C3", also marks an internal
            // standard.
            return compoundName.Contains("-13C", StringComparison.OrdinalIgnoreCase) ||
                compoundName.Contains("13C", StringComparison.OrdinalIgnoreCase);
        }

        private static double? GetBeginOffset(SciexMrmTransition transition)
        {
            // A positive window is split evenly around the expected time, so RtWindow 2 gives -1.
            // A zero or negative window falls back to -0.5.
            return transition.RtWindow > 0 ? -transition.RtWindow / 2.0 : -0.5;
        }

        private static double? GetEndOffset(SciexMrmTransition transition)
        {
            // Mirrors GetBeginOffset: RtWindow 2 gives +1, and otherwise the offset is +0.5, so
            // the default window spans 1.
            return transition.RtWindow > 0 ? transition.RtWindow / 2.0 : 0.5;
        }
    }
}
