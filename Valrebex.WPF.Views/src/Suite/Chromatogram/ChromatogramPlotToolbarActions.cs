/*
 * Works out which peak, signal, result or compound a chromatogram toolbar action should act on,
 * from pairs of grid cell value and row record. TryResolvePeak and TryResolveSignal send chart
 * cells to the TryGetSelectedChart methods, reject TIC and calibration cells, and otherwise try
 * the row's result before the row's compound. The Collect methods run one resolver over many
 * (cell, row) pairs and drop repeats while keeping first-seen order. Peak lookups first ask the
 * candidate for its peak on a signal, then fall back to the best integrated peak in that signal's
 * peak list.
 */
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Utilities;
using Valrebex.WPF.Views.Suite;

namespace Valrebex.WPF.Views.Suite.Chromatogram;


internal static class ChromatogramPlotToolbarActions
{
    /// <summary>
    /// Follows compound to selected candidate to selected result, then takes the candidate's peak
    /// for the result's signal. Unlike TryGetPeakOnResultSignal, it has no tallest-peak fallback,
    /// so an unpicked signal gives false.
    /// </summary>
    public static bool TryGetResultPeak(Compound? compound, out Peak? peak)
    {
        peak = null;
        Result? result = compound?.SelectedCandidate?.SelectedResult;
        if (result?.Signal is null)
        {
            return false;
        }

        peak = result.Candidate[result.Signal];
        return peak is not null;
    }

    public static bool TryGetResultSignal(Compound? compound, out Signal? signal)
    {
        // A null compound gives false without calling the quant-signal lookup.
        signal = compound is null
            ? null
            : ResultGridRecordCompounds.TryGetQuantChromatogramSignal(compound);
        return signal is not null;
    }

    /// <summary>
    /// Resolves the peak for an explicitly selected chart cell (Analyte, IStd, or Qualifier).
    /// For other cells it falls back to the peak of <paramref name="fallbackCompound"/>.
    /// </summary>
    public static bool TryGetSelectedChartPeak(
        object? cellValue,
        Compound? fallbackCompound,
        out Peak? peak)
    {
        peak = null;

        switch (cellValue)
        {
            case AnalyteChromCell analyteCell:
                return TryGetPeakOnResultSignal(analyteCell.Result, out peak);

            case IstdChromCell istdCell:
                // The IStd signal is fetched up front because it is still needed when there is no
                // IStd result, or when that result has no peak.
                Result? istdResult = ResultGridRecordCompounds.TryGetIstdResult(istdCell.Result);
                Signal? istdSignal = ResultGridRecordCompounds.TryGetIstdChromatogramSignal(istdCell.Result);
                if (istdResult is not null && TryGetPeakOnResultSignal(istdResult, out peak))
                {
                    return true;
                }

                // Reached when the IStd result is missing or the candidate holds no peak on its
                // signal, so the best peak on the IStd trace is used instead.
                return TryGetSelectedOrTallestPeak(istdSignal, out peak);

            case QualifierChromCell qualifierCell:
                // The qualifier trace for the cell's slot is used instead of result.Signal, so the
                // lookup targets the qualifier chromatogram and not the quant one.
                Signal? qualifierSignal = ResultGridRecordCompounds.TryGetQualifierChromatogramSignal(
                    qualifierCell.Result,
                    qualifierCell.QualifierSlot);
                if (TryGetPeakOnResultSignal(qualifierCell.Result, qualifierSignal, out peak))
                {
                    return true;
                }

                return TryGetSelectedOrTallestPeak(qualifierSignal, out peak);
        }

        // Any other value, including null, SampleTic and calibration cells, falls back to the
        // compound's selected result.
        return TryGetResultPeak(fallbackCompound, out peak);
    }

    /// <summary>
    /// Resolves the signal for an explicitly selected chart cell (Analyte, IStd, or Qualifier).
    /// For other cells it falls back to the signal of <paramref name="fallbackCompound"/>.
    /// </summary>
    public static bool TryGetSelectedChartSignal(
        object? cellValue,
        Compound? fallbackCompound,
        out Signal? signal)
    {
        signal = null;

        switch (cellValue)
        {
            case AnalyteChromCell analyteCell:
                signal = ResultGridRecordCompounds.TryGetQuantChromatogramSignal(analyteCell.Result);
                return signal is not null;

            case IstdChromCell istdCell:
                signal = ResultGridRecordCompounds.TryGetIstdChromatogramSignal(istdCell.Result);
                return signal is not null;

            case QualifierChromCell qualifierCell:
                signal = ResultGridRecordCompounds.TryGetQualifierChromatogramSignal(
                    qualifierCell.Result,
                    qualifierCell.QualifierSlot);
                return signal is not null;
        }

        return TryGetResultSignal(fallbackCompound, out signal);
    }

    /// <summary>
    /// Resolves the peak for the data at hand: actual chart cell wins, then result, then compound.
    /// </summary>
    public static bool TryResolvePeak(
        object? cellValue,
        object? rowRecord,
        out Peak? peak)
    {
        peak = null;

        // These cells show no single peak, so they resolve to nothing instead of falling back to
        // the row's compound.
        if (cellValue is SampleTicCell or CalibrationCurveCell)
        {
            return false;
        }

        if (cellValue is AnalyteChromCell or IstdChromCell or QualifierChromCell)
        {
            // The switch handles all three chart types, so the null fallback compound is never
            // reached from here.
            return TryGetSelectedChartPeak(cellValue, null, out peak);
        }

        // For a plain row cell, the row's own result wins over the compound's selected result,
        // because a row can show a result that is not the selected one.
        Result? rowResult = ResultGridRecordCompounds.TryGetResult(rowRecord);
        if (rowResult is not null && TryGetPeakOnResultSignal(rowResult, out peak))
        {
            return true;
        }

        // Reached when the row has no result or its result gives no peak.
        return TryGetResultPeak(
            ResultGridRecordCompounds.TryGetCompound(rowRecord),
            out peak);
    }

    /// <summary>
    /// Resolves the signal for the data at hand: actual chart cell wins, then result, then compound.
    /// </summary>
    public static bool TryResolveSignal(
        object? cellValue,
        object? rowRecord,
        out Signal? signal)
    {
        signal = null;

        if (cellValue is SampleTicCell or CalibrationCurveCell)
        {
            return false;
        }

        if (cellValue is AnalyteChromCell or IstdChromCell or QualifierChromCell)
        {
            return TryGetSelectedChartSignal(cellValue, null, out signal);
        }

        Result? rowResult = ResultGridRecordCompounds.TryGetResult(rowRecord);
        if (rowResult is not null)
        {
            // Only the quant chromatogram is tried for a row result, so qualifier and IStd traces
            // are reached only through chart cells.
            signal = ResultGridRecordCompounds.TryGetQuantChromatogramSignal(rowResult);
            if (signal is not null)
            {
                return true;
            }
        }

        return TryGetResultSignal(
            ResultGridRecordCompounds.TryGetCompound(rowRecord),
            out signal);
    }

    /// <summary>
    /// Resolves the Result associated with a cell for Pin in the results grid.
    /// Returns the cell's result when the cell targets a chart or calibration curve,
    /// otherwise falls back to the row's result.
    /// SampleTic cells never resolve to a Result.
    /// </summary>
    public static bool TryResolveResultForPin(
        object? cellValue,
        object? rowRecord,
        out Result? result)
    {
        result = null;

        // Unlike peak and signal resolution, a CalibrationCurveCell here resolves to its own
        // result, so only TIC cells are refused.
        if (cellValue is SampleTicCell)
        {
            return false;
        }

        if (cellValue is AnalyteChromCell or IstdChromCell or QualifierChromCell or CalibrationCurveCell)
        {
            result = ResultGridRecordCompounds.TryGetResult(cellValue);
            return result is not null;
        }

        result = ResultGridRecordCompounds.TryGetResult(rowRecord);
        return result is not null;
    }

    /// <summary>
    /// For example, an analyte cell and a plain cell in the same row that both resolve to one peak
    /// give a single entry.
    /// </summary>
    public static List<Peak> CollectPeaks(IEnumerable<(object? Cell, object? Row)> cells)
    {
        return CollectDistinct<Peak>(cells, TryResolvePeak);
    }

    public static List<Signal> CollectSignals(IEnumerable<(object? Cell, object? Row)> cells)
    {
        return CollectDistinct<Signal>(cells, TryResolveSignal);
    }

    public static List<Result> CollectResultsForPin(IEnumerable<(object? Cell, object? Row)> cells)
    {
        return CollectDistinct<Result>(cells, TryResolveResultForPin);
    }

    /// <summary>
    /// One entry per distinct compound, taken from the cell or else the row.
    /// </summary>
    public static List<Compound> CollectCompounds(IEnumerable<(object? Cell, object? Row)> cells)
    {
        // The list keeps first-seen order and the set drops repeats, so each compound appears once
        // in the order it was met.
        List<Compound> compounds = new();
        HashSet<Compound> seen = new();
        foreach ((object? cell, object? row) in cells)
        {
            // The cell's compound wins, and the row is asked only when the cell has none.
            Compound? compound =
                ResultGridRecordCompounds.TryGetCompound(cell)
                ?? ResultGridRecordCompounds.TryGetCompound(row);
            if (compound is not null && seen.Add(compound))
            {
                compounds.Add(compound);
            }
        }

        return compounds;
    }

    /// <summary>
    /// A custom delegate is needed because Func cannot express the out parameter of the TryResolve
    /// methods passed to CollectDistinct.
    /// </summary>
    private delegate bool TryResolve<T>(
        object? cellValue,
        object? rowRecord,
        out T? item) where T : class;

    private static List<T> CollectDistinct<T>(
        IEnumerable<(object? Cell, object? Row)> cells,
        TryResolve<T> tryResolve) where T : class
    {
        List<T> items = new();
        HashSet<T> seen = new();
        foreach ((object? cell, object? row) in cells)
        {
            // seen.Add returns false for an item already collected, under T's default equality, so
            // a repeat is skipped without touching the list.
            if (tryResolve(cell, row, out T? item) &&
                item is not null &&
                seen.Add(item))
            {
                items.Add(item);
            }
        }

        return items;
    }

    private static bool TryGetPeakOnResultSignal(Result result, out Peak? peak)
    {
        peak = null;
        // Both links are needed to index the candidate. A missing candidate fails here, whereas
        // the overload below still scans the signal.
        if (result.Signal is null || result.Candidate is null)
        {
            return false;
        }

        peak = result.Candidate[result.Signal];
        if (peak is not null)
        {
            return true;
        }

        // When the candidate holds no peak for its own signal, the signal's best peak stands in.
        return TryGetSelectedOrTallestPeak(result.Signal, out peak);
    }

    /// <summary>
    /// Same as the overload above, but for a caller-supplied signal such as a qualifier trace. A
    /// null candidate goes straight to the signal scan instead of failing.
    /// </summary>
    private static bool TryGetPeakOnResultSignal(Result result, Signal? signal, out Peak? peak)
    {
        peak = null;
        if (signal is null)
        {
            return false;
        }

        if (result.Candidate is not null)
        {
            peak = result.Candidate[signal];
            if (peak is not null)
            {
                return true;
            }
        }

        return TryGetSelectedOrTallestPeak(signal, out peak);
    }

    /// <summary>
    /// Picks among peaks that are not deleted and have an integration. Selected peaks come first
    /// because true sorts above false when descending, then greater height, then greater area. For
    /// example, selected A with height 10 beats unselected B with height 50. An empty filtered list
    /// gives null and false.
    /// </summary>
    private static bool TryGetSelectedOrTallestPeak(Signal? signal, out Peak? peak)
    {
        peak = null;
        if (signal is null)
        {
            return false;
        }

        peak = signal.PeakList
            .Where(p => !p.IsDeleted && p.CurrentIntegration is not null)
            .OrderByDescending(p => p.IsSelected)
            .ThenByDescending(p => p.Height)
            .ThenByDescending(p => p.Area)
            .FirstOrDefault();
        return peak is not null;
    }
}
