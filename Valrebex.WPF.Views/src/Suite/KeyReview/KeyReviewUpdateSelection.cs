/*
 * Groups the sets of analytes, samples and key strings chosen for a key review update into one
 * value.
 */
using System.Collections.Generic;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Suite.KeyReview;

/// <summary>
/// Record equality compares the three set references, not their contents, and the sets themselves
/// stay mutable.
/// </summary>
internal readonly record struct KeyReviewUpdateSelection(HashSet<Analyte> Analytes, HashSet<Sample> Samples, HashSet<string> QntKeys) {
    public HashSet<Analyte> Analytes { get; init; } = Analytes;
    public HashSet<Sample> Samples { get; init; } = Samples;
    public HashSet<string> QntKeys { get; init; } = QntKeys;
}
