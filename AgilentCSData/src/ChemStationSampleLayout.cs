/*
 * Works out which MS files a ChemStation sample folder holds and which acquisition mode they
 * represent, then orders modes to try when reading. Detect caches one layout per normalized folder
 * path, case-insensitively, until ClearCache is called. DetectCore counts a file as present only
 * if it opens and has at least one spectrum. When only data.ms is readable, the mode comes from
 * PrePostIni and then from the first spectrum's record type, and a SIM verdict stores data.ms as
 * SimFilePath.
 */
using System.Collections.Concurrent;
using Agilent.MassSpectrometry.MSDChem;
using Valrebex.Shared.Core.Enums;

namespace AgilentCSData;

/// <summary>
/// Describes which MS files exist under a ChemStation sample folder.
/// Scan data normally lives in <c>data.ms</c>; SIM data in <c>dataSim.ms</c>.
/// </summary>
public sealed class ChemStationSampleLayout
{
    /// <summary>
    /// Layouts stay cached after files on disk change, until ClearCache is called.
    /// </summary>
    private static readonly ConcurrentDictionary<string, ChemStationSampleLayout> Cache =
        new(StringComparer.OrdinalIgnoreCase);

    public const string DataMsFileName = "data.ms";
    public const string DataSimMsFileName = "dataSim.ms";

    public ChemStationSampleLayout(
        string dataFilePath,
        string? scanFilePath,
        string? simFilePath,
        ChemStationAcquisitionMode mode)
    {
        DataFilePath = dataFilePath;
        ScanFilePath = scanFilePath;
        SimFilePath = simFilePath;
        Mode = mode;
    }

    public string DataFilePath { get; }

    /// <summary>Path to the scan MS file, or null when there is none.</summary>
    public string? ScanFilePath { get; }

    /// <summary>Path to the SIM MS file, or null when there is none.</summary>
    public string? SimFilePath { get; }

    public ChemStationAcquisitionMode Mode { get; }

    public bool HasScan => !string.IsNullOrEmpty(ScanFilePath);

    public bool HasSim => !string.IsNullOrEmpty(SimFilePath);

    /// <summary>Clear cached layouts (not folder structure on disk).</summary>
    public static void ClearCache()
    {
        Cache.Clear();
    }

    public static ChemStationSampleLayout Detect(string dataFilePath)
    {
        if (string.IsNullOrWhiteSpace(dataFilePath))
        {
            // A blank path gets a fresh Unknown layout with no files and is not cached; null
            // becomes an empty string.
            return new ChemStationSampleLayout(dataFilePath ?? string.Empty, null, null, ChemStationAcquisitionMode.Unknown);
        }

        // Trailing separators are trimmed before taking the full path, so a folder written with
        // and without a final slash shares one cache entry.
        string key = Path.GetFullPath(dataFilePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        return Cache.GetOrAdd(key, DetectCore);
    }

    /// <summary>
    /// Scan resolves only to ScanFilePath. Sim falls back to ScanFilePath only when the layout's
    /// Mode is Sim. Any other request prefers the SIM file, then the scan file.
    /// </summary>
    public string? ResolveMsFile(ChemStationAcquisitionMode requested)
    {
        return requested switch
        {
            ChemStationAcquisitionMode.Scan => ScanFilePath,
            ChemStationAcquisitionMode.Sim => SimFilePath ?? (Mode == ChemStationAcquisitionMode.Sim ? ScanFilePath : null),
            _ => SimFilePath ?? ScanFilePath
        };
    }

    /// <summary>
    /// The primary mode comes from preferredMode; otherwise ScanAndSim maps to Sim, Unknown maps to
    /// Scan, and anything else uses Mode. For a ScanAndSim layout with Scan preferred, this yields
    /// Scan then Sim. Modes with no resolvable file are omitted, and the list is rebuilt lazily on
    /// each enumeration.
    /// </summary>
    public IEnumerable<ChemStationAcquisitionMode> BuildModeTryOrder(
        ChromatogramAcquisitionMode preferredMode)
    {
        var primary = preferredMode switch
        {
            ChromatogramAcquisitionMode.Scan => ChemStationAcquisitionMode.Scan,
            ChromatogramAcquisitionMode.Sim => ChemStationAcquisitionMode.Sim,
            _ => Mode == ChemStationAcquisitionMode.ScanAndSim
                ? ChemStationAcquisitionMode.Sim
                : Mode == ChemStationAcquisitionMode.Unknown
                    ? ChemStationAcquisitionMode.Scan
                    : Mode
        };

        if (ResolveMsFile(primary) is not null)
        {
            yield return primary;
        }

        // Alternatives are tried SIM first, then scan, skipping the primary so no mode appears
        // twice.
        foreach (ChemStationAcquisitionMode alt in new[]
                 {
                     ChemStationAcquisitionMode.Sim,
                     ChemStationAcquisitionMode.Scan
                 })
        {
            if (alt == primary || ResolveMsFile(alt) is null)
            {
                continue;
            }

            yield return alt;
        }
    }

    private static ChemStationSampleLayout DetectCore(string dataFilePath)
    {
        string? scanPath = FindValidMsFile(dataFilePath, DataMsFileName);
        string? simPath = FindValidMsFile(dataFilePath, DataSimMsFileName);

        if (scanPath is not null && simPath is not null)
        {
            return new ChemStationSampleLayout(
                dataFilePath,
                scanPath,
                simPath,
                ChemStationAcquisitionMode.ScanAndSim);
        }

        if (simPath is not null)
        {
            return new ChemStationSampleLayout(dataFilePath, null, simPath, ChemStationAcquisitionMode.Sim);
        }

        if (scanPath is null)
        {
            return new ChemStationSampleLayout(dataFilePath, null, null, ChemStationAcquisitionMode.Unknown);
        }

        // Only readable file is data.ms — do not assume scan.
        ChemStationAcquisitionMode fromIni = PrePostIni.TryLoad(dataFilePath)
            ?.DetectModeWhenOnlyDataMsExists()
            ?? ChemStationAcquisitionMode.Unknown;

        // data.ms is stored as the SIM file, so ResolveMsFile(Sim) finds it and a Scan request
        // resolves to null.
        if (fromIni == ChemStationAcquisitionMode.Sim)
        {
            return new ChemStationSampleLayout(dataFilePath, null, scanPath, ChemStationAcquisitionMode.Sim);
        }

        if (fromIni == ChemStationAcquisitionMode.Scan)
        {
            return new ChemStationSampleLayout(dataFilePath, scanPath, null, ChemStationAcquisitionMode.Scan);
        }

        // Only consulted when the ini file gives no answer or cannot be loaded.
        ChemStationAcquisitionMode fromSpectrum = TryDetectFromFirstSpectrum(scanPath);
        if (fromSpectrum == ChemStationAcquisitionMode.Sim)
        {
            return new ChemStationSampleLayout(dataFilePath, null, scanPath, ChemStationAcquisitionMode.Sim);
        }

        // Even when the mode is Unknown, data.ms stays as ScanFilePath, so HasScan is true.
        return new ChemStationSampleLayout(
            dataFilePath,
            scanPath,
            null,
            fromSpectrum == ChemStationAcquisitionMode.Scan
                ? ChemStationAcquisitionMode.Scan
                : ChemStationAcquisitionMode.Unknown);
    }

    /// <summary>
    /// Only the record type of the first spectrum is checked, and any exception yields Unknown.
    /// </summary>
    private static ChemStationAcquisitionMode TryDetectFromFirstSpectrum(string msFilePath)
    {
        try
        {
            var file = new MSDChemDataMSFile();
            if (!file.OpenRead(msFilePath) || file.NumberOfSpectra < 1)
            {
                file.Close();
                return ChemStationAcquisitionMode.Unknown;
            }

            SpectralRecordType type = file.GetSpectrumDataTypeByIndex1Based(1);
            file.Close();

            return type switch
            {
                SpectralRecordType.SimCentroid
                    or SpectralRecordType.SimProfile
                    or SpectralRecordType.Sim => ChemStationAcquisitionMode.Sim,
                SpectralRecordType.ScanCentroid
                    or SpectralRecordType.ScanProfile
                    or SpectralRecordType.ScanProfileAlt
                    or SpectralRecordType.ScanCentroidAlt => ChemStationAcquisitionMode.Scan,
                _ => ChemStationAcquisitionMode.Unknown
            };
        }
        catch
        {
            return ChemStationAcquisitionMode.Unknown;
        }
    }

    /// <summary>
    /// Valid means the file exists, opens, and reports at least one spectrum; exceptions count as
    /// invalid.
    /// </summary>
    public static bool IsValidMsFile(string msFilePath)
    {
        if (string.IsNullOrWhiteSpace(msFilePath) || !File.Exists(msFilePath))
        {
            return false;
        }

        try
        {
            return ProbeReadableMsFile(msFilePath);
        }
        catch
        {
            return false;
        }
    }

    private static bool ProbeReadableMsFile(string msFilePath)
    {
        var file = new MSDChemDataMSFile();
        try
        {
            return file.OpenRead(msFilePath) && file.NumberOfSpectra >= 1;
        }
        finally
        {
            // Runs whether OpenRead succeeded, failed or threw.
            file.Close();
        }
    }

    private static string? FindValidMsFile(string dataFilePath, string fileName)
    {
        string candidate = Path.Combine(dataFilePath, fileName);
        if (!IsValidMsFile(candidate))
        {
            return null;
        }

        return candidate;
    }

}
