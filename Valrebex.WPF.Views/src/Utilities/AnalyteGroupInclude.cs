using System;
using System.Collections.Generic;
using System.Linq;

using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Group-consistency expansion for analyte acquisition-key include filters.
/// </summary>
internal static class AnalyteGroupInclude
{
  /// <summary>
  /// Trimmed, non-empty, duplicate-free group names of an analyte (empty when unset).
  /// </summary>
  public static IReadOnlyList<string> GroupsOf(Analyte analyte)
  {
    // Null analyte and null group list both yield an empty result.
    var source = analyte?.GroupNames;
    if (source is null || source.Count == 0)
      return Array.Empty<string>();

    List<string> result = null;
    foreach (var raw in source)
    {
      if (string.IsNullOrWhiteSpace(raw))
        continue;
      // The list is created only on the first usable name; all-blank input ends as an empty list.
      result ??= new List<string>();
      var trimmed = raw.Trim();
      // Duplicates are detected case-insensitively; the first spelling seen is kept.
      if (!result.Exists(g => string.Equals(g, trimmed, StringComparison.OrdinalIgnoreCase)))
        result.Add(trimmed);
    }
    return result ?? new List<string>();
  }

  /// <summary>
  /// Whether <paramref name="analyte"/> shares at least one group with <paramref name="groups"/>.
  /// </summary>
  public static bool SharesAnyGroup(Analyte analyte, IReadOnlyList<string> groups)
  {
    // An empty group list never matches, so analytes without groups are never pulled in.
    if (analyte is null || groups.Count == 0)
      return false;
    foreach (var name in analyte.GroupNames ?? new List<string>())
    {
      if (string.IsNullOrWhiteSpace(name))
        continue;
      var normalized = name.Trim();
      foreach (var group in groups)
        if (string.Equals(normalized, group, StringComparison.OrdinalIgnoreCase))
          return true;
    }
    return false;
  }

  /// <summary>
  /// Expands an explicitly included compound set with every non-deleted compound sharing at
  /// least one group with a group of the set (one pass; newly added compounds do not widen
  /// the group set further). Analytes without groups remain exactly as included.
  /// </summary>
  public static HashSet<Compound> Expand(IEnumerable<Compound> included, IEnumerable<Compound> universe)
  {
    var result = new HashSet<Compound>();
    // Collected only from included compounds, so the expansion runs one level deep.
    List<string> groups = null;

    foreach (var compound in included)
    {
      // Deleted compounds are dropped even when explicitly included.
      if (compound.IsDeleted)
        continue;
      result.Add(compound);
      foreach (var group in GroupsOf(compound.Analyte))
      {
        groups ??= new List<string>();
        if (!groups.Exists(g => string.Equals(g, group, StringComparison.OrdinalIgnoreCase)))
          groups.Add(group);
      }
    }

    // No groups among the included compounds leaves the set exactly as included.
    if (groups is null || groups.Count == 0)
      return result;

    foreach (var compound in universe)
    {
      // Already-included compounds are skipped, and added ones do not add their own groups.
      if (compound.IsDeleted || result.Contains(compound))
        continue;
      if (SharesAnyGroup(compound.Analyte, groups))
        result.Add(compound);
    }

    return result;
  }

  /// <summary>
  /// Expands an included analyte-name set with every analyte sharing at least one group with a
  /// named analyte (one pass; case-insensitive name membership).
  /// </summary>
  public static HashSet<string> ExpandNames(IEnumerable<string> includedNames, IEnumerable<Compound> universe)
  {
    // Names are matched case-insensitively, so "ABC" and "abc" count as one analyte.
    var result = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
    foreach (var name in includedNames)
    {
      if (!string.IsNullOrWhiteSpace(name))
        result.Add(name);
    }

    // An empty or all-blank include list stays empty rather than expanding.
    if (result.Count == 0)
      return result;

    List<string> groups = null;
    // Groups come from every non-deleted compound whose analyte name is included, so duplicate
    // names contribute all their groups.
    foreach (var compound in universe)
    {
      if (compound.IsDeleted)
        continue;
      var name = compound.Analyte?.Name;
      if (string.IsNullOrWhiteSpace(name) || !result.Contains(name))
        continue;
      foreach (var group in GroupsOf(compound.Analyte))
      {
        groups ??= new List<string>();
        if (!groups.Exists(g => string.Equals(g, group, StringComparison.OrdinalIgnoreCase)))
          groups.Add(group);
      }
    }

    if (groups is null || groups.Count == 0)
      return result;

    // A second pass over the universe; names added here do not widen the group set.
    foreach (var compound in universe)
    {
      if (compound.IsDeleted)
        continue;
      var name = compound.Analyte?.Name;
      if (string.IsNullOrWhiteSpace(name) || result.Contains(name))
        continue;
      if (SharesAnyGroup(compound.Analyte, groups))
        result.Add(name);
    }

    return result;
  }
}
