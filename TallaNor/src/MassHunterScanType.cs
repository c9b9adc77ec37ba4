/*
 * Maps a free-form scan type string to an acquisition mode. It strips every non-alphanumeric
 * character, lowercases the rest, then matches fixed keyword sets for scan, selected ion and
 * multiple reaction modes. Null, blank or unmatched input becomes Unknown.
 */
using System.Linq;
using Valrebex.Shared.Core.Enums;

namespace TallaNor;

/// <summary>
/// MassHunter TargetQualifier/TargetCompound ScanType values from the quantitation method XML.
/// </summary>
public static class MassHunterScanType
{
    public static ChromatogramAcquisitionMode ToAcquisitionMode(string? scanType)
    {
        if (string.IsNullOrWhiteSpace(scanType))
        {
            return ChromatogramAcquisitionMode.Unknown;
        }

        // Example: "MS1 Scan", "ms1-scan" and "MS1Scan" all normalize to "ms1scan" and map to
        // Scan.
        var normalized = Normalize(scanType);
        if (normalized is "ms1scan" or "scan" or "highresolutionscan" or "totalion")
        {
            return ChromatogramAcquisitionMode.Scan;
        }

        if (normalized is "ms1sim" or "sim" or "selectedion")
        {
            return ChromatogramAcquisitionMode.SelectedIon;
        }

        if (normalized is "multiplereaction" or "mrm" or "ms2" or "msms" or "production" or "ms2product" or "precursorion"
            or "neutralloss" or "neutralgain")
        {
            return ChromatogramAcquisitionMode.MultipleReaction;
        }

        // Any other ScanType values are ignored.
        return ChromatogramAcquisitionMode.Unknown;
    }

    private static string Normalize(string value)
    {
        // ToLowerInvariant keeps matching the same under any current culture.
        return new string(value.Where(char.IsLetterOrDigit).ToArray()).ToLowerInvariant();
    }
}
