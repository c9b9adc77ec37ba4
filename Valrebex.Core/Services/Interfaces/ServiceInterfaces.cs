using Valrebex.Core.Models.Run;

namespace Valrebex.Services.Interfaces;

public interface IPeakIntegrationService
{
    /// <summary>Keeps the automatic integration as the original before the boundaries are edited.</summary>
    void StoreOriginalIntegration(Peak peak);

    /// <summary>Measures the peak's current integration between its boundaries.</summary>
    void Integrate(Peak peak, bool isManual);
}

public interface IIntegrateService
{
    /// <summary>Identifies the peak's compound again around the peak; with <paramref name="calculate"/> it is also calibrated and quantitated.</summary>
    void Identify(Peak peak, bool calculate);

    /// <summary>Drops the signal's manual edits and integrates it again.</summary>
    void RevertSignal(Signal signal, bool identify);
}

public interface IPeakSelectionService
{
    /// <summary>Pins the peak's candidate as its compound's selection.</summary>
    void Pin(Peak peak, Result? contextResult);
}

public interface ICalculationService
{
    /// <summary>Quantitates the compound's sample; with <paramref name="recalibrate"/>, or for a calibration sample, the method is calibrated again first.</summary>
    void CalibrateAndQuantitate(Compound compound, bool recalibrate);
}

/// <summary>The steps of a batch run.</summary>
[Flags]
public enum BatchProcessingSteps
{
    None = 0,
    GetSignals = 1,
    Integrate = 2,
    Identify = 4,
    Calibrate = 8,
    Quantitate = 16,
    SelectSampleKeys = 32,
    SaveBatch = 64,
    Processing = GetSignals | Integrate | Identify | Calibrate | Quantitate | SelectSampleKeys
}

/// <summary>A named run of steps over the batch.</summary>
public sealed record BatchProcessingPipeline(string Name, BatchProcessingSteps Steps);

public static class BatchProcessingPipelines
{
    /// <summary>Extracts the signals from the data files, analyses the batch and saves it.</summary>
    public static BatchProcessingPipeline GetSignalsAnalysis { get; } =
        new("Get signals and analyze", BatchProcessingSteps.Processing | BatchProcessingSteps.SaveBatch);

    /// <summary>The pipeline's processing steps, without saving.</summary>
    public static BatchProcessingSteps ProcessingStepsOnly(BatchProcessingPipeline pipeline) =>
        pipeline.Steps & BatchProcessingSteps.Processing;
}
