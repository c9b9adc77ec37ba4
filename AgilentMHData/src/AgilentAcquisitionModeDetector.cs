/*
 * Classifies a MassHunter .d folder as MRM, SIM, full scan or unknown, and remembers one answer
 * per full path for the life of the process. GetMode normalizes the path and passes it through a
 * concurrent cache to DetectMode. DetectMode tries the indexed scan-type flags, then the
 * acquisition-method segment counts, then the device list, and stops at the first conclusive
 * result. Each probe swallows its own exceptions and returns null, so a broken or partial folder
 * falls through to the next probe instead of failing the caller.
 */
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GalriRel;
using Valrebex.Shared.Core.Exceptions;

namespace AgilentMHData;

/// <summary>
/// Determines whether an Agilent .d contains SIM, SRM or full-scan data.
/// <para/>
/// Detection order:
/// 1. IndexedData scan types
/// 2. Acquisition method MRM/SIM segment counts
/// 3. Devices.xml model heuristics (QQQ -> MRM, single quadrupole -> Scan)
/// 4. Fallback -> Unknown.
/// </summary>
public static class AgilentAcquisitionModeDetector
{
    private const int SimScanType = 2;
    private const int MrmScanType = 256;
    /// <summary>
    /// Bits 1, 4 and 8 combined (value 13); any one of them set counts as full-scan data.
    /// </summary>
    private const int FullScanTypes = 1 | 4 | 8;

    /// <summary>
    /// Keys compare case-insensitively, and entries stay until ClearCache, so a folder whose
    /// contents change after the first query keeps its old mode. GetOrAdd may run DetectMode more
    /// than once under a race, but only one result is stored.
    /// </summary>
    private static readonly ConcurrentDictionary<string, AgilentAcquisitionMode> Cache = new(StringComparer.OrdinalIgnoreCase);

    public static AgilentAcquisitionMode GetMode(string dataFilePath)
    {
        // Blank input returns Unknown without touching the cache.
        if (string.IsNullOrWhiteSpace(dataFilePath))
            return AgilentAcquisitionMode.Unknown;

        // Trailing separators are trimmed so "C:\run.d\" and "C:\run.d" share one cache entry;
        // relative paths resolve against the current directory.
        var fullPath = Path.GetFullPath(dataFilePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
        return Cache.GetOrAdd(fullPath, DetectMode);
    }

    /// <summary>
    /// The next GetMode for any path runs detection again.
    /// </summary>
    public static void ClearCache() => Cache.Clear();

    private static AgilentAcquisitionMode DetectMode(string dataFilePath)
    {
        var fromIndexedScanInfo = TryDetectFromIndexedScanInfo(dataFilePath);
        if (fromIndexedScanInfo is AgilentAcquisitionMode.Mrm or AgilentAcquisitionMode.Sim or AgilentAcquisitionMode.Scan)
            return fromIndexedScanInfo.Value;

        var fromAcquisitionMethod = TryDetectFromAcquisitionMethod(dataFilePath);
        if (fromAcquisitionMethod is AgilentAcquisitionMode.Mrm or AgilentAcquisitionMode.Sim or AgilentAcquisitionMode.Scan)
            return fromAcquisitionMethod.Value;

        var fromDevicesXml = TryDetectFromDevicesXml(dataFilePath);
        // The device probe reports single-quadrupole instruments as Sim, and this method turns
        // that into Scan; only Mrm passes through unchanged.
        if (fromDevicesXml == AgilentAcquisitionMode.Mrm)
            return AgilentAcquisitionMode.Mrm;

        if (fromDevicesXml == AgilentAcquisitionMode.Sim)
            return AgilentAcquisitionMode.Scan;

        // Reached when every probe returned null, or the device list matched no rule.
        return AgilentAcquisitionMode.Unknown;
    }

    private static AgilentAcquisitionMode? TryDetectFromDevicesXml(string dataFilePath)
    {
        var deviceFileName = Path.Combine(dataFilePath, "AcqData", "Devices.xml");
        if (!File.Exists(deviceFileName))
            return null;

        // Missing elements read as empty strings, and any load or parse failure falls through to
        // null.
        try
        {
            var document = XDocument.Load(deviceFileName);
            // The first device matching either rule decides. The single-quadrupole rule is tested
            // first for each device, so a name that matches both rules gives Sim.
            foreach (var device in document.Descendants("Device"))
            {
                var name = (device.Element("Name")?.Value ?? string.Empty).Trim();
                var modelNumber = (device.Element("ModelNumber")?.Value ?? string.Empty).Trim();

                if (name.Contains("SingleQuadrupole", StringComparison.OrdinalIgnoreCase) ||
                    name.Equals("MSD", StringComparison.OrdinalIgnoreCase) ||
                    modelNumber.StartsWith("597", StringComparison.OrdinalIgnoreCase))
                {
                    return AgilentAcquisitionMode.Sim;
                }

                if (name.Contains("Triple", StringComparison.OrdinalIgnoreCase) ||
                    name.Contains("QQQ", StringComparison.OrdinalIgnoreCase) ||
                    modelNumber.StartsWith("647", StringComparison.OrdinalIgnoreCase) ||
                    modelNumber.StartsWith("649", StringComparison.OrdinalIgnoreCase) ||
                    modelNumber.StartsWith("7000", StringComparison.OrdinalIgnoreCase) ||
                    modelNumber.StartsWith("7010", StringComparison.OrdinalIgnoreCase))
                {
                    return AgilentAcquisitionMode.Mrm;
                }
            }
        }
        catch
        {
        }

        return null;
    }

    private static AgilentAcquisitionMode? TryDetectFromIndexedScanInfo(string dataFilePath)
    {
        try
        {
            // The scan-type flags are read only when indexed data exists and the scan bin passes
            // validation; otherwise the next probe runs.
            if (!IndexedDataConverter.HasIndexedDataForSample(dataFilePath))
                return null;

            if (IndexedDataConverter.TryGetMsScanBinValidationError(dataFilePath) is not null)
                return null;

            var scanTypes = AgilentIndexedDataCache.GetIndexedDataAccess(dataFilePath).ScanTypes;
            // Example: scanTypes 258 (256|2) sets both hasMrm and hasSim, so the first two checks
            // fail and the check for MRM alone returns Mrm. Mixed MRM+SIM therefore resolves to
            // Mrm, and SIM outranks full scan (scanTypes 3 gives Sim).
            var hasMrm = (scanTypes & MrmScanType) != 0;
            var hasSim = (scanTypes & SimScanType) != 0;
            var hasFull = (scanTypes & FullScanTypes) != 0;

            if (hasMrm && !hasSim)
                return AgilentAcquisitionMode.Mrm;

            if (hasSim && !hasMrm)
                return AgilentAcquisitionMode.Sim;

            if (hasMrm)
                return AgilentAcquisitionMode.Mrm;

            if (hasSim)
                return AgilentAcquisitionMode.Sim;

            // Full scan wins only when neither the MRM nor the SIM bit is set; no recognised bit
            // gives null.
            if (hasFull)
                return AgilentAcquisitionMode.Scan;
        }
        catch
        {
        }

        return null;
    }

    private static AgilentAcquisitionMode? TryDetectFromAcquisitionMethod(string dataFilePath)
    {
        try
        {
            // This probe needs the same valid, indexed sample as the first probe, plus a loadable
            // acquisition method.
            if (!AgilentMrmReader.IsMassHunterDataFile(dataFilePath))
                return null;

            if (IndexedDataConverter.TryGetMsScanBinValidationError(dataFilePath) is not null)
                return null;

            if (!IndexedDataConverter.HasIndexedDataForSample(dataFilePath))
                return null;

            var method = AcqMethod.TryLoad(dataFilePath);
            if (method is null)
                return null;

            // A method with both segment kinds gives Mrm. With zero of each it returns null, so
            // this probe never reports Scan.
            var mrmCount = method.Mrm.Length;
            var simCount = method.Sim.Length;

            if (mrmCount > 0 && simCount == 0)
                return AgilentAcquisitionMode.Mrm;

            if (simCount > 0 && mrmCount == 0)
                return AgilentAcquisitionMode.Sim;

            if (mrmCount > 0)
                return AgilentAcquisitionMode.Mrm;

            if (simCount > 0)
                return AgilentAcquisitionMode.Sim;
        }
        catch
        {
        }

        return null;
    }
}
