using System.Collections.Generic;
using System.Linq;

using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Interfaces;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Resolves selected <see cref="Analyte"/>s for batch commands, using the results/analyte grid within the active dock.
/// </summary>
internal static class ActiveDockAnalyteSelection
{
  /// <summary>True when the active ribbon dock is the key review grid.</summary>
  public static bool IsKeyReviewActive(object activeDockContent)
    => activeDockContent is KeyReviewGridView;

  /// <summary>
  /// Selection within the active dock grid when it supports analyte selection.
  /// </summary>
  public static HashSet<Analyte> GetSelectedAnalytes(object activeDockContent)
    => activeDockContent switch
    {
      ResultsGridView results => results.GetSelectedAnalytes(),
      AnalyteGridView analytes => analytes.GetSelectedAnalytes(),
      KeyReviewGridView keyReview => keyReview.GetSelectedAnalytes(),
      _ => new HashSet<Analyte>()
    };

  /// <summary>
  /// Samples for batch mutations: key review row selection when applicable, otherwise results-grid selection.
  /// </summary>
  public static HashSet<Sample> ResolveSamples(object activeDockContent)
  {
    // The key review grid's row selection wins only when non-empty; otherwise the coordinator's
    // sample selection is used.
    if (activeDockContent is KeyReviewGridView keyReview)
    {
      var keyReviewSamples = keyReview.GetSelectedSamples();
      if (keyReviewSamples.Count > 0)
        return keyReviewSamples;
    }

    return BatchSampleSelection.ResolveFromCoordinator(true);
  }

  /// <summary>
  /// Selected QntKeys of the key review grid, or null when it is not active or nothing is selected.
  /// </summary>
  public static HashSet<string> ResolveQntKeys(object activeDockContent)
  {
    // Null, not an empty set, signals "no restriction by QntKey" to callers.
    if (activeDockContent is not KeyReviewGridView keyReview)
      return null;

    var qntKeys = keyReview.GetSelectedQntKeys();
    return qntKeys.Count > 0 ? qntKeys : null;
  }

  /// <summary>
  /// All non-deleted method analytes.
  /// </summary>
  public static HashSet<Analyte> GetAllMethodAnalytes()
  {
    if (ApplicationContext.Batch is null)
      return new HashSet<Analyte>();

    var method = BatchMethod.GetMethod(ApplicationContext.Batch);
    // Null method or no batch gives an empty set, never null.
    return method?.AnalyteList.Where(a => !a.IsDeleted).ToHashSet() ?? new HashSet<Analyte>();
  }
}
