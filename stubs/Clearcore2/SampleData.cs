// Stand-in for the vendor SDK's sample data (Clearcore2.Data.DataAccess.SampleData): the samples of
// a batch, their info, their experiments and the chromatograms computed from the experiments' scans.
using System.Globalization;
using System.Xml.Linq;
using Sciex.Data.XYData;

namespace Clearcore2.Data.DataAccess.SampleData;

public enum SampleTypesEnum
{
    Unknown,
    ClibrationStandard,
    QualityCOntrol,
    Tune,
    Conditioning,
}

public enum ExperimentType
{
    Q1Scan,
    SIM,
    MRM,
}

/// <summary>
/// The samples of one file, in file order.
/// </summary>
public sealed class Batch
{
    private readonly WiffFile _file;

    internal Batch(WiffFile file) => _file = file;

    public Sample GetSample(int sampleIndex)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(sampleIndex);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(sampleIndex, _file.Samples.Count);
        return new Sample(_file.Samples[sampleIndex]);
    }
}

public sealed class Sample
{
    private readonly WiffSampleRecord _record;

    internal Sample(WiffSampleRecord record) => _record = record;

    public SampleInfo Details => _record.Details;

    public bool HasMassSpectrometerData => _record.Experiments.Count > 0;

    public MassSpectrometerSample MassSpectrometerSample => new(_record.Experiments);

    /// <summary>
    /// The sample's info as XML, one element a field; numbers and dates are written in the given
    /// culture.
    /// </summary>
    public string GetXmlSampleInfo(CultureInfo culture)
    {
        SampleInfo info = Details;
        return new XElement("SampleInfo",
            new XElement(nameof(info.SampleName), info.SampleName),
            new XElement(nameof(info.SampleComment), info.SampleComment),
            new XElement(nameof(info.SampleType), info.SampleType),
            new XElement(nameof(info.UserName), info.UserName),
            new XElement(nameof(info.InstrumentName), info.InstrumentName),
            new XElement(nameof(info.InstrumentSerialNumber), info.InstrumentSerialNumber ?? string.Empty),
            new XElement(nameof(info.AcquisitionMethodName), info.AcquisitionMethodName),
            new XElement(nameof(info.AcquisitionDateTime), info.AcquisitionDateTime.ToString(culture)),
            new XElement(nameof(info.DilutionFactor), info.DilutionFactor.ToString(culture)),
            new XElement(nameof(info.Vial), info.Vial),
            new XElement(nameof(info.Rack), info.Rack),
            new XElement(nameof(info.Plate), info.Plate)).ToString();
    }
}

public sealed class SampleInfo
{
    public string SampleName { get; init; } = string.Empty;
    public string SampleComment { get; init; } = string.Empty;
    public SampleTypesEnum SampleType { get; init; }
    public string UserName { get; init; } = string.Empty;
    public string InstrumentName { get; init; } = string.Empty;
    public string? InstrumentSerialNumber { get; init; }
    public string AcquisitionMethodName { get; init; } = string.Empty;
    public DateTime AcquisitionDateTime { get; init; }
    public double DilutionFactor { get; init; } = 1;
    public string Vial { get; init; } = string.Empty;
    public string Rack { get; init; } = string.Empty;
    public string Plate { get; init; } = string.Empty;
}

public sealed class MassSpectrometerSample
{
    private readonly List<WiffExperimentRecord> _experiments;

    internal MassSpectrometerSample(List<WiffExperimentRecord> experiments) => _experiments = experiments;

    public int ExperimentCount => _experiments.Count;

    public MSExperiment GetMSExperiment(int experimentIndex) => new(_experiments[experimentIndex]);

    /// <summary>
    /// Every experiment's scans summed over their mass ranges; scans of different experiments at
    /// the same time add up.
    /// </summary>
    public TotalIonChromatogram GetTotalIonChromatogram()
    {
        var summed = new SortedDictionary<double, double>();
        foreach (WiffScanRecord scan in _experiments.SelectMany(e => e.Scans))
            summed[scan.Time] = summed.GetValueOrDefault(scan.Time) + scan.Intensities.Sum();
        return new TotalIonChromatogram(summed.Keys.ToArray(), summed.Values.ToArray());
    }
}

public sealed class MSExperiment : IDisposable
{
    private WiffExperimentRecord? _record;

    internal MSExperiment(WiffExperimentRecord record)
    {
        _record = record;
        Details = new MSExperimentInfo(record);
    }

    public MSExperimentInfo Details { get; }

    public TotalIonChromatogram GetTotalIonChromatogram()
    {
        List<WiffScanRecord> scans = Scans;
        return new TotalIonChromatogram(scans.Select(s => s.Time).ToArray(), scans.Select(s => s.Intensities.Sum()).ToArray());
    }

    /// <summary>
    /// The intensities of the mass range that the settings select, one for each scan.
    /// </summary>
    public ExtractedIonChromatogram GetExtractedIonChromatogram(ExtractedIonChromatogramSettings settings)
    {
        List<WiffScanRecord> scans = Scans;
        ArgumentOutOfRangeException.ThrowIfNegative(settings.MassRangeIndex);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(settings.MassRangeIndex, Details.MassRangeInfo.Length);
        return new ExtractedIonChromatogram(scans.Select(s => s.Time).ToArray(), scans.Select(s => s.Intensities[settings.MassRangeIndex]).ToArray());
    }

    public void Dispose() => _record = null;

    private List<WiffScanRecord> Scans
    {
        get
        {
            ObjectDisposedException.ThrowIf(_record is null, this);
            return _record.Scans.OrderBy(s => s.Time).ToList();
        }
    }
}

public sealed class MSExperimentInfo
{
    public enum PolarityEnum
    {
        Positive,
        Negative,
        Switch,
    }

    internal MSExperimentInfo(WiffExperimentRecord record)
    {
        Name = record.Name;
        ExperimentType = record.ExperimentType;
        Polarity = record.Polarity;
        MassRangeInfo = record.MassRanges
            .Select(r => record.ExperimentType == ExperimentType.MRM
                ? new MRMMassRange(r.Name, r.Q1Mass, r.Q3Mass, r.ExpectedRT, r.RTWindow,
                    r.CompoundDepParameters.ToDictionary(p => p.Key, p => new Parameter(p.Value), StringComparer.OrdinalIgnoreCase))
                : new MassRange(r.Name))
            .ToArray();
    }

    public string Name { get; }
    public ExperimentType ExperimentType { get; }
    public PolarityEnum Polarity { get; }
    public MassRange[] MassRangeInfo { get; }
}

/// <summary>
/// Selects one mass range of an experiment by its position in <see cref="MSExperimentInfo.MassRangeInfo"/>.
/// </summary>
public sealed class ExtractedIonChromatogramSettings
{
    public ExtractedIonChromatogramSettings(int massRangeIndex) => MassRangeIndex = massRangeIndex;

    public int MassRangeIndex { get; }
}
