using Valrebex.Core.BatchOperations;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Check states of one navigator group filter: type categories (emphasised entries) and named
/// groups, with an "Unassigned" entry for items in no group. An item passes when its type is
/// checked and one of its groups (or Unassigned) is checked; nothing checked in a dimension passes
/// every item in that dimension.
/// </summary>
internal sealed class GroupFilterState
{
	public const string UnassignedName = "Unassigned";

	private readonly HashSet<string> _checked = new(StringComparer.OrdinalIgnoreCase);
	private IReadOnlyList<GroupFilterListItem> _known = Array.Empty<GroupFilterListItem>();

	public event EventHandler? FilterChanged;

	public IReadOnlyList<GroupFilterListItem> KnownItems => _known;

	public bool IsChecked(string name) => !string.IsNullOrWhiteSpace(name) && _checked.Contains(name.Trim());

	/// <summary>Takes a new universe; entries without a stored state start checked.</summary>
	public void Reload(IReadOnlyList<GroupFilterListItem> items, IReadOnlyDictionary<string, bool> stored)
	{
		_known = items;
		var next = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		foreach (GroupFilterListItem item in items)
			if (!stored.TryGetValue(item.Name, out bool isChecked) || isChecked)
				next.Add(item.Name);
		Apply(next);
	}

	public bool SetChecked(string name, bool isChecked)
	{
		if (string.IsNullOrWhiteSpace(name))
			return false;
		var next = new HashSet<string>(_checked, StringComparer.OrdinalIgnoreCase);
		if (isChecked) next.Add(name.Trim()); else next.Remove(name.Trim());
		return Apply(next);
	}

	public bool SetAllChecked(bool isChecked)
		=> Apply(isChecked ? new HashSet<string>(_known.Select(i => i.Name), StringComparer.OrdinalIgnoreCase) : []);

	/// <summary>Checks only this entry among those of its kind (types or groups); the other kind keeps its states.</summary>
	public bool SetExclusive(string name)
	{
		if (string.IsNullOrWhiteSpace(name))
			return false;
		bool isType = _known.Any(i => i.IsTypeCategory && string.Equals(i.Name, name.Trim(), StringComparison.OrdinalIgnoreCase));
		var next = new HashSet<string>(_checked.Where(n => IsType(n) != isType), StringComparer.OrdinalIgnoreCase) { name.Trim() };
		return Apply(next);
	}

	public bool Passes(string? typeName, IReadOnlyCollection<string> groups)
	{
		bool typePasses = !_known.Any(i => i.IsTypeCategory && _checked.Contains(i.Name))
			|| (typeName is not null && _checked.Contains(typeName));
		bool groupPasses = !_known.Any(i => !i.IsTypeCategory && _checked.Contains(i.Name))
			|| (groups.Count == 0 ? _checked.Contains(UnassignedName) : groups.Any(_checked.Contains));
		return typePasses && groupPasses;
	}

	/// <summary>The states of every known entry, for saving.</summary>
	public Dictionary<string, bool> CaptureStates()
		=> _known.ToDictionary(i => i.Name, i => _checked.Contains(i.Name), StringComparer.OrdinalIgnoreCase);

	/// <summary>Type entries first, then named groups by name, then Unassigned when some item has no group.</summary>
	public static List<GroupFilterListItem> BuildItems(IEnumerable<string> typeNames, IEnumerable<string> groupNames, bool anyUnassigned)
	{
		var items = typeNames.Distinct(StringComparer.OrdinalIgnoreCase)
			.Select(t => new GroupFilterListItem(t, isChecked: true, isTypeCategory: true))
			.ToList();
		items.AddRange(groupNames.Where(g => !string.IsNullOrWhiteSpace(g)).Select(g => g.Trim())
			.Distinct(StringComparer.OrdinalIgnoreCase).OrderBy(g => g, StringComparer.OrdinalIgnoreCase)
			.Select(g => new GroupFilterListItem(g, isChecked: true)));
		if (anyUnassigned)
			items.Add(new GroupFilterListItem(UnassignedName, isChecked: true));
		return items;
	}

	private bool IsType(string name)
		=> _known.Any(i => i.IsTypeCategory && string.Equals(i.Name, name, StringComparison.OrdinalIgnoreCase));

	private bool Apply(HashSet<string> next)
	{
		if (_checked.SetEquals(next))
			return false;
		_checked.Clear();
		_checked.UnionWith(next);
		FilterChanged?.Invoke(null, EventArgs.Empty);
		return true;
	}
}

/// <summary>
/// Navigator filter of the compounds by analyte type and analyte group, shared by every view;
/// the states are kept per method.
/// </summary>
internal static class CompoundGroupFilterCoordinator
{
	private static readonly GroupFilterState State = new();
	private static string? _methodKey;

	public static event EventHandler? FilterChanged
	{
		add => State.FilterChanged += value;
		remove => State.FilterChanged -= value;
	}

	public static IReadOnlyList<GroupFilterListItem> KnownGroupItems => State.KnownItems;

	public static void EnsureInitialized() => ReloadFromMethod();

	public static bool IsChecked(string name) => State.IsChecked(name);

	/// <summary>Collects the analyte types and groups of the open batch and restores the method's saved states.</summary>
	public static void ReloadFromMethod()
	{
		var batch = ApplicationContext.Batch;
		var method = batch is null ? null : BatchMethod.GetMethod(batch);
		var analytes = batch?.Analytes.Where(a => !a.IsDeleted).ToList() ?? [];
		var items = GroupFilterState.BuildItems(
			analytes.Where(a => a.AnalyteType is not null).Select(a => a.AnalyteType!.Value.ToString()),
			(method?.AnalyteGroupList.Where(g => !g.IsDeleted).Select(g => g.Name) ?? [])
				.Concat(analytes.SelectMany(AnalyteGroupInclude.GroupsOf)),
			analytes.Any(a => AnalyteGroupInclude.GroupsOf(a).Count == 0));
		_methodKey = method?.PathAndName?.Trim() is { Length: > 0 } key ? key : batch?.BatchInfo?.FilePath;
		State.Reload(items, CompoundGroupFilterStore.LoadCheckedStates(_methodKey ?? string.Empty));
	}

	public static void SetChecked(string name, bool isChecked)
	{
		if (State.SetChecked(name, isChecked)) Persist();
	}

	public static void SetAllChecked(bool isChecked)
	{
		if (State.SetAllChecked(isChecked)) Persist();
	}

	public static void SetExclusive(string name)
	{
		if (State.SetExclusive(name)) Persist();
	}

	public static bool PassesFilter(Compound compound)
		=> compound?.Analyte is not { } analyte
			|| State.Passes(analyte.AnalyteType?.ToString(), AnalyteGroupInclude.GroupsOf(analyte));

	private static void Persist() => CompoundGroupFilterStore.SaveCheckedStates(_methodKey ?? string.Empty, State.CaptureStates());
}

/// <summary>Navigator filter of the samples by sample type and sample group, shared by every view.</summary>
internal static class SampleGroupFilterCoordinator
{
	private static readonly GroupFilterState State = new();

	public static event EventHandler? FilterChanged
	{
		add => State.FilterChanged += value;
		remove => State.FilterChanged -= value;
	}

	public static IReadOnlyList<GroupFilterListItem> KnownGroupItems => State.KnownItems;

	public static void EnsureInitialized() => ReloadFromBatch();

	public static bool IsChecked(string name) => State.IsChecked(name);

	/// <summary>Collects the sample types and groups of the open batch; states of entries seen before are kept.</summary>
	public static void ReloadFromBatch()
	{
		var batch = ApplicationContext.Batch;
		var method = batch is null ? null : BatchMethod.GetMethod(batch);
		var samples = batch?.Samples.Where(s => !s.IsDeleted).ToList() ?? [];
		var items = GroupFilterState.BuildItems(
			samples.Select(s => s.GetSampleAnalysisCategory().ToString()),
			(method?.SampleGroupList.Where(g => !g.IsDeleted).Select(g => g.Name) ?? [])
				.Concat(samples.SelectMany(GroupsOf)),
			samples.Any(s => GroupsOf(s).Count == 0));
		State.Reload(items, State.CaptureStates());
	}

	public static void SetChecked(string name, bool isChecked) => State.SetChecked(name, isChecked);

	public static void SetAllChecked(bool isChecked) => State.SetAllChecked(isChecked);

	public static void SetExclusive(string name) => State.SetExclusive(name);

	public static bool PassesFilter(Sample sample)
		=> sample is null || State.Passes(sample.GetSampleAnalysisCategory().ToString(), GroupsOf(sample));

	/// <summary>The sample's groups: its Groups text split at commas and semicolons.</summary>
	private static IReadOnlyList<string> GroupsOf(Sample sample)
		=> (sample.Groups ?? string.Empty).Split([',', ';'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
			.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
}
