using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Run;
using Valrebex.Services.Interfaces;
using Valrebex.Shared.Core.Interfaces;

namespace Valrebex.Services;

/// <summary>
/// Runs the processing steps over samples: extract each compound's signals from the data files,
/// integrate them, identify the compounds, calibrate and quantitate, and pick the sample-key
/// results. A sample that fails keeps its error and the others go on.
/// </summary>
public sealed class BatchProcessingService(ServiceProvider services)
{
    public void ProcessBatch(IEnumerable<Sample> samples, BatchProcessingSteps steps)
    {
        List<Sample> list = samples.Where(s => !s.IsDeleted).ToList();
        using IDisposable _ = Logging.Performance($"Process {list.Count} samples ({steps})", nameof(ProcessBatch), forceLog: true);
        if (steps.HasFlag(BatchProcessingSteps.GetSignals))
            foreach (IGrouping<string, Sample> files in list.GroupBy(s => s.DataProvider))
                if (services.DataProviderRegistry.Get(files.Key) is IDataFilePrefetch prefetch)
                    prefetch.Prefetch(files.Select(s => s.GetFilePath(s.Data?.Batch?.BatchInfo.DataPath)).ToList());
        foreach (Sample sample in list)
        {
            try
            {
                if (steps.HasFlag(BatchProcessingSteps.GetSignals) && !services.LoadSampleDataService.LoadSignals(sample))
                    continue;
                if (steps.HasFlag(BatchProcessingSteps.Integrate))
                    foreach (Signal signal in sample.CompoundList.Where(c => !c.IsDeleted).SelectMany(c => c.SignalList).Where(s => !s.IsDeleted))
                        services.IntegrateService.IntegrateSignal(signal);
                if (steps.HasFlag(BatchProcessingSteps.Identify))
                    services.IntegrateService.IdentifySample(sample);
            }
            catch (Exception ex)
            {
                sample.Error = ex.Message;
                Logging.Exception(ex, $"Sample {sample.RelativeFilePath} could not be processed");
            }
        }

        List<Sample> all = list.Count == 0 ? list : (list[0].Data?.GetList<Sample>().Where(s => !s.IsDeleted).ToList() ?? list);
        if (steps.HasFlag(BatchProcessingSteps.Calibrate))
            services.CalculationService.Calibrate(all);
        if (steps.HasFlag(BatchProcessingSteps.Quantitate))
            services.CalculationService.Quantitate(all);
        if (steps.HasFlag(BatchProcessingSteps.SelectSampleKeys))
            services.SmpKeySelectionService.RecomputeAuto(all);
        if (list.Count > 0)
            list[0].Data?.SetDataChanged(this);
    }
}

/// <summary>
/// Hands batch runs to the program's runner (the main window's progress run) when one is set;
/// callers run the steps themselves when it takes none.
/// </summary>
public static class BatchAnalysisCoordinator
{
    /// <summary>Runs a pipeline with a status text; returns whether it took the run.</summary>
    public static Func<string, BatchProcessingPipeline, bool>? Runner { get; set; }

    public static bool TryRequest(string statusText, BatchProcessingPipeline pipeline) =>
        Runner?.Invoke(statusText, pipeline) ?? false;
}
