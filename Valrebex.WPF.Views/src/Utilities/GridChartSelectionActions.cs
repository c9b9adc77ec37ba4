using Fast.Grid;
using Valrebex.WPF.Views.Suite;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;
using Valrebex.Services;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// Toolbar actions on the results of a grid's selected rows. Each returns true when it changed
/// something; the batch is then recalculated for the touched compounds and its data-changed
/// notification is raised with this type as sender.
/// </summary>
internal static class GridChartSelectionActions
{
	/// <summary>Sets the responses to zero: the selected peak of each compound is rejected, so no peak is reported.</summary>
	public static bool Zero(GridControl grid) => ForEachResult(grid, (services, result) =>
	{
		if (result.Candidate is not { IsRejected: false } candidate)
			return false;
		services.PeakSelectionService.Reject(candidate);
		return true;
	});

	/// <summary>Removes the manual integrations of each result's signal and identifies its peaks again.</summary>
	public static bool RestoreSignals(GridControl grid) => ForEachResult(grid, (services, result) =>
	{
		if (result.Signal is not { } signal)
			return false;
		services.IntegrateService.RevertSignal(signal, true);
		return true;
	});

	/// <summary>Pins each row's result as its candidate's selected result.</summary>
	public static bool PinResults(GridControl grid) => ForEachResult(grid, (services, result) =>
	{
		if (ReferenceEquals(result.Candidate?.ManualSelectedResult, result))
			return false;
		services.ResultSelectionService.Pin(result);
		return true;
	});

	/// <summary>Clears the result pins, so the automatic result selection applies again.</summary>
	public static bool ClearResultPins(GridControl grid) => ForEachResult(grid, (services, result) =>
	{
		if (!ReferenceEquals(result.Candidate?.ManualSelectedResult, result))
			return false;
		services.ResultSelectionService.ClearPin(result);
		return true;
	});

	/// <summary>Marks the rows' analytes (compounds) approved.</summary>
	public static bool ApproveCompounds(GridControl grid) => ForEachResult(grid, (_, result) =>
	{
		if (result.Compound is not { Approved: false } compound)
			return false;
		compound.Approved = true;
		return true;
	});

	private static bool ForEachResult(GridControl grid, Func<ServiceProvider, Result, bool> action)
	{
		if (ServiceProvider.TryCurrent is not { } services || ApplicationContext.Batch is not { } batch)
			return false;

		var changed = new HashSet<Compound>();
		var seen = new HashSet<Result>();
		foreach (int modelRow in FastGridRowMap.EnumerateSelectedModelRows(grid))
		{
			if (ResultGridRecordCompounds.TryGetResult(grid.Model.GetRowItem(modelRow)) is not { IsDeleted: false } result
				|| !seen.Add(result) || !action(services, result))
				continue;
			if (result.Compound is { } compound)
				changed.Add(compound);
		}

		if (changed.Count == 0)
			return false;
		foreach (Compound compound in changed)
			services.CalculationService.CalibrateAndQuantitate(compound, false);
		batch.Data.SetDataChanged(typeof(GridChartSelectionActions));
		return true;
	}
}
