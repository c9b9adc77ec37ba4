/*
 * Copies acquisition metadata from one sample inside a WIFF file onto a SampleFile. The data path
 * is split into a file path and a sample index by WiffSamplePath.TryParse, and a path that does
 * not parse leaves the SampleFile untouched. Most fields are copied directly from the sample
 * details. The sample type is mapped to the Valrebex enum, and the position is built from the
 * vial, rack and plate. The vendor XML sample info is attached last, and any failure while
 * producing it is swallowed.
 */
using System.Globalization;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Types;
using Clearcore2.Data.DataAccess.SampleData;

namespace SciexWiff;

public static class SampleInfoImporter
{
    public static void ImportFromWiffSample(string dataFilePath, SampleFile sampleFile)
    {
        if (!WiffSamplePath.TryParse(dataFilePath, out string filePath, out int sampleIndex))
            return;

        Sample sample = SciexWiffReader.GetSample(filePath, sampleIndex);
        SampleInfo info = sample.Details;

        sampleFile.SampleName = info.SampleName;
        sampleFile.Comment = info.SampleComment;
        sampleFile.OperatorName = info.UserName;
        sampleFile.InstrumentName = info.InstrumentName;
        sampleFile.InstrumentSerialNumber = info.InstrumentSerialNumber ?? string.Empty;
        sampleFile.AcqMethod = info.AcquisitionMethodName;
        sampleFile.SampleType = MapSampleType(info.SampleType).ToString();
        sampleFile.AcqDateTime = info.AcquisitionDateTime;
        // A zero or negative vendor dilution factor keeps whatever dilution the SampleFile already
        // held.
        sampleFile.Dilution = info.DilutionFactor > 0 ? info.DilutionFactor : sampleFile.Dilution;
        sampleFile.SamplePosition = FormatSamplePosition(info);
        try
        {
            sampleFile.SampleInfo = sample.GetXmlSampleInfo(CultureInfo.InvariantCulture);
        }
        catch
        {
            // Keep metadata import resilient when vendor XML export is unavailable.
        }
    }

    private static string FormatSamplePosition(SampleInfo info)
    {
        if (!string.IsNullOrWhiteSpace(info.Vial))
            return info.Vial;
        if (!string.IsNullOrWhiteSpace(info.Rack) || !string.IsNullOrWhiteSpace(info.Plate))
            return (info.Rack + "/" + info.Plate).Trim('/');
        return string.Empty;
    }

    private static SampleType MapSampleType(SampleTypesEnum sampleType) =>
        sampleType switch
        {
            SampleTypesEnum.ClibrationStandard => SampleType.StandardUnknown,
            SampleTypesEnum.QualityCOntrol or SampleTypesEnum.Tune or SampleTypesEnum.Conditioning => SampleType.StandardKnown,
            _ => SampleType.Unknown,
        };
}
