/*
 * Decides whether the main report should refresh. Plot-only notifications never refresh it, and
 * view-refresh notifications refresh it only when the selected sample path, compound name or
 * SmpKey has changed.
 */
using Valrebex.Core.Events;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Pure decisions for main report refresh.
/// Plot-data notifications never trigger a refresh.
/// </summary>
internal static class ReportRefreshPolicy
{
	/// <summary>
	/// A plain bool sender counts as a plot-only change, the same as a PlotDataChangeNotification.
	/// </summary>
	public static bool IsPlotOnlyDataChange(object? sender)
		=> sender is bool || sender is PlotDataChangeNotification;

	public static bool ShouldRefreshForSelection(
		string? currentSamplePath,
		string? currentCompoundName,
		string? currentSmpKey,
		string? previousSamplePath,
		string? previousCompoundName,
		string? previousSmpKey)
	{
		// The comparison is ordinal, so a change of case counts as a change. Two nulls are equal,
		// but null against an empty string counts as a change.
		return !string.Equals(previousSamplePath, currentSamplePath, StringComparison.Ordinal)
			|| !string.Equals(previousCompoundName, currentCompoundName, StringComparison.Ordinal)
			|| !string.Equals(previousSmpKey, currentSmpKey, StringComparison.Ordinal);
	}

	public static bool ShouldRefreshForDataChanged(
		object? sender,
		string? currentSamplePath,
		string? currentCompoundName,
		string? currentSmpKey,
		string? previousSamplePath,
		string? previousCompoundName,
		string? previousSmpKey)
	{
		if (IsPlotOnlyDataChange(sender))
		{
			return false;
		}

		// A sender for which ViewRefreshNotification.IsSender is false always refreshes, and a
		// view-refresh sender refreshes only when the selection differs.
		return !ViewRefreshNotification.IsSender(sender)
			|| ShouldRefreshForSelection(
				currentSamplePath,
				currentCompoundName,
				currentSmpKey,
				previousSamplePath,
				previousCompoundName,
				previousSmpKey);
	}
}
