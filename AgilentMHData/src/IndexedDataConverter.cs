using GalriRel;

namespace AgilentMHData;

/// <summary>
/// Checks a MassHunter sample for the files that its readers rely on: the acquired scan file
/// AcqData/MSScan.bin and the indexed data that <see cref="SampleIndex"/> opens.
/// </summary>
public static class IndexedDataConverter
{
    /// <summary>True when the sample's index file exists and is not empty.</summary>
    public static bool HasIndexedDataForSample(string dataFilePath) =>
        !string.IsNullOrWhiteSpace(dataFilePath) && SampleIndex.Exists(dataFilePath);

    /// <summary>
    /// Null when MSScan.bin is absent or plausible; otherwise why it cannot be used, such as a file
    /// cut short below <see cref="AgilentMassHunterDataProvider.MsScanBinMinimumSizeBytes"/> bytes.
    /// </summary>
    public static string? TryGetMsScanBinValidationError(string dataFilePath)
    {
        var msScanBin = new FileInfo(Path.Combine(dataFilePath,
            AgilentMassHunterDataProvider.AcqDataFolder, AgilentMassHunterDataProvider.MsScanBinFileName));
        if (!msScanBin.Exists || msScanBin.Length >= AgilentMassHunterDataProvider.MsScanBinMinimumSizeBytes)
            return null;
        return $"{AgilentMassHunterDataProvider.MsScanBinFileName} holds {msScanBin.Length} bytes, " +
               $"fewer than {AgilentMassHunterDataProvider.MsScanBinMinimumSizeBytes}";
    }

    /// <summary>Throws <see cref="InvalidDataException"/> when MSScan.bin cannot be used.</summary>
    public static void EnsureMsScanBinValid(string dataFilePath)
    {
        string? error = TryGetMsScanBinValidationError(dataFilePath);
        if (error is not null)
            throw new InvalidDataException(error + ": " + dataFilePath);
    }
}
