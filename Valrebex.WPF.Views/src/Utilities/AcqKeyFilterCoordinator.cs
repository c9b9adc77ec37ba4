using Valrebex.Core.BatchOperations;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;

using System.Collections.Generic;
using System.Linq;

namespace Valrebex.WPF.Views.Utilities
{
  /// <summary>
  /// Global acquisition-key check state shared across all filter-combo instances. <br/>
  /// The <i>known acqKey universe</i> is the union of: the method's <c>AcqKeyList</c>,
  /// every <c>Sample.AcqKey</c>, and every <c>Analyte.AcqKey</c> currently in the batch. <br/>
  /// State is keyed per method so each method keeps its own selection. A missing/unknown method
  /// key falls back to shared, non-persistent in-memory state.
  /// </summary>
  internal static class AcqKeyFilterCoordinator
  {
    internal const string DefaultId = "__default";

    private static readonly HashSet<string> _checkedKeys = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
    private static string _methodKey;
    private static IReadOnlyList<GroupFilterListItem> _knownItems = System.Array.Empty<GroupFilterListItem>();

    /// <summary>Raised after the effective global selection changes.</summary>
    public static event System.EventHandler FilterChanged;

    /// <summary>All known filter entries (the global universe), in display order.</summary>
    public static IReadOnlyList<GroupFilterListItem> KnownItems => _knownItems;

    public static bool IsChecked(string filterId)
      => !string.IsNullOrWhiteSpace(filterId) && _checkedKeys.Contains(filterId.Trim());

    /// <summary>
    /// Reloads the per-method selection from the active batch.
    /// </summary>
    public static void EnsureInitialized()
      => ReloadFromMethod();

    /// <summary>Maps an acqKey onto a filter entry identifier (null/blank → <see cref="DefaultId"/>).</summary>
    public static string ToFilterId(string acqKey)
      => string.IsNullOrWhiteSpace(acqKey) ? DefaultId : acqKey.Trim();

    /// <summary>Display label for a filter entry identifier.</summary>
    public static string FormatLabel(string filterId)
      => string.Equals(filterId, DefaultId, System.StringComparison.OrdinalIgnoreCase) ? "(default)" : filterId;

    /// <summary>
    /// Collects the known universe from the active batch and applies persisted check-states for its method.
    /// Call when the tab opens, when the batch changes, or when checked states may be stale.
    /// </summary>
    public static void ReloadFromMethod()
    {
      var methodKey = ResolveMethodKey();
      var items = CollectItems();

      // A null method key is passed as empty so the store returns an empty map, leaving every
      // known key checked by default.
      var persisted = AcqKeyFilterStore.LoadCheckedStates(methodKey ?? string.Empty);
      var newChecked = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
      // Keys missing from the persisted map start checked, so a key newly seen in the batch is
      // visible until the user unchecks it.
      foreach (var item in items)
        if (persisted.TryGetValue(item.Name, out var isChecked))
        {
          if (isChecked)
            newChecked.Add(item.Name);
        }
        else
          newChecked.Add(item.Name); // default: all checked until the user opts out.

      // A persisted state with every known key unchecked would hide everything, so it is reset to
      // all checked; an empty universe stays empty.
      if (items.Count > 0 && newChecked.Count == 0)
        foreach (var item in items)
          newChecked.Add(item.Name);

      // Method key and universe are updated before the equality check so later saves use the
      // current method even when the selection is unchanged.
      _methodKey = methodKey;
      _knownItems = items;

      // No event when the effective selection is unchanged, so reloading the same batch does not
      // refresh listeners.
      if (_checkedKeys.SetEquals(newChecked))
        return;

      _checkedKeys.Clear();
      foreach (var key in newChecked)
        _checkedKeys.Add(key);

      RaiseFilterChanged();
    }

    public static void SetChecked(string filterId, bool isChecked)
    {
      if (string.IsNullOrWhiteSpace(filterId))
        return;
      var id = filterId.Trim();
      // HashSet Add or Remove returns false when nothing changed; that skips both the save and the
      // event.
      if (!(isChecked ? _checkedKeys.Add(id) : _checkedKeys.Remove(id)))
        return;

      PersistCheckedStates();
      RaiseFilterChanged();
    }

    public static void SetAllChecked(bool isChecked)
    {
      // Unchecking all leaves an empty set, which PassesFilterKey treats as pass-all rather than
      // hide-all.
      var newChecked = isChecked
        ? new HashSet<string>(_knownItems.Select(i => i.Name), System.StringComparer.OrdinalIgnoreCase)
        : new HashSet<string>();
      if (_checkedKeys.SetEquals(newChecked))
        return;

      _checkedKeys.Clear();
      foreach (var key in newChecked)
        _checkedKeys.Add(key);

      PersistCheckedStates();
      RaiseFilterChanged();
    }

    /// <summary>Checks only the specified acqKey and unchecks every other known acqKey.</summary>
    public static void SetExclusive(string filterId)
    {
      if (string.IsNullOrWhiteSpace(filterId))
        return;

      var id = filterId.Trim();
      // The id is not checked against the known universe; an unknown id still becomes the sole
      // checked key.
      var newChecked = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase) { id };
      if (_checkedKeys.SetEquals(newChecked))
        return;

      _checkedKeys.Clear();
      _checkedKeys.Add(id);

      PersistCheckedStates();
      RaiseFilterChanged();
    }

    public static bool PassesFilter(Sample sample)
      => PassesFilterKey(AnalyteMatching.GetEffectiveAcqKey(sample));

    public static bool PassesFilter(Compound compound)
    {
      if (compound.Analyte is null)
        return true;
      return PassesFilter(compound.Analyte);
    }

    public static bool PassesFilter(Analyte analyte)
      => PassesFilterKey(AnalyteMatching.GetEffectiveAcqKey(analyte));

    /// <summary>Vacuous pass when nothing is checked (defined empty state); otherwise checked-only.</summary>
    public static bool PassesFilterKey(string acqKey)
    {
      // An empty set is the defined pass-all state, matching the result of SetAllChecked(false).
      if (_checkedKeys.Count == 0)
        return true;
      // Blank keys map to DefaultId, so items without an acqKey follow the "(default)" entry.
      return _checkedKeys.Contains(ToFilterId(acqKey));
    }

    private static void PersistCheckedStates()
    {
      // Without a method key the selection stays in memory only and is lost on the next reload.
      if (string.IsNullOrWhiteSpace(_methodKey))
        return;

      // Only known keys are written, each as true or false, so an unchecked key is stored
      // explicitly rather than omitted and defaulted back to checked on reload.
      var states = _knownItems.ToDictionary(item => item.Name, item => _checkedKeys.Contains(item.Name), System.StringComparer.OrdinalIgnoreCase);
      AcqKeyFilterStore.SaveCheckedStates(_methodKey, states);
    }

    /// <summary>
    /// Union of the method's <c>AcqKeyList</c> names (NOT the in-use resolution, so a method
    /// definition entry stays selectable/visible even before any sample or analyte uses it) plus
    /// every Sample.AcqKey plus every Analyte.AcqKey currently in the batch. Result is unique on
    /// normalized acqKey; default first, then case-insensitive ascending.
    /// </summary>
    private static IReadOnlyList<GroupFilterListItem> CollectItems()
    {
      if (ApplicationContext.Batch is null)
        return System.Array.Empty<GroupFilterListItem>();

      var method = BatchMethod.GetMethod(ApplicationContext.Batch);
      // Called before reading AcqKeyList so that list is prepared first.
      if (method is not null)
        BatchMethod.EnsureAcqKeyNameMasters(method);

      var set = new HashSet<string>(System.StringComparer.OrdinalIgnoreCase);

      if (method is not null)
        foreach (var acqKeyName in method.AcqKeyList.Where(a => !a.IsDeleted))
          set.Add(ToFilterId(acqKeyName.Name));

      foreach (var sample in ApplicationContext.Batch.Samples.Where(s => !s.IsDeleted))
        set.Add(ToFilterId(AnalyteMatching.GetEffectiveAcqKey(sample)));

      foreach (var analyte in ApplicationContext.Batch.Analytes.Where(a => !a.IsDeleted))
        set.Add(ToFilterId(AnalyteMatching.GetEffectiveAcqKey(analyte)));

      var entries = new List<GroupFilterListItem>(set.Count);
      // The default entry is pulled out so it always lists first, ahead of the sorted rest.
      if (set.Remove(DefaultId))
        entries.Add(new GroupFilterListItem(DefaultId, isChecked: true));

      entries.AddRange(
        set.OrderBy(id => id, System.StringComparer.OrdinalIgnoreCase)
           .Select(id => new GroupFilterListItem(id, isChecked: false)));
      return entries;
    }

    private static string ResolveMethodKey()
    {
      if (ApplicationContext.Batch is null)
        return null;

      var method = BatchMethod.GetMethod(ApplicationContext.Batch);
      // Method path and name take precedence; the batch file path is the fallback, and null means
      // state is not persisted.
      if (!string.IsNullOrWhiteSpace(method?.PathAndName))
        return method.PathAndName.Trim();

      return ApplicationContext.Batch.BatchInfo?.FilePath?.Trim();
    }

    private static void RaiseFilterChanged()
      => FilterChanged?.Invoke(null, System.EventArgs.Empty);
  }
}
