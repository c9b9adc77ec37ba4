using System.Reflection;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Licensing;
using Valrebex.Shared.Core.Types;

namespace AgilentCSData;

/// <summary>
/// Data add-in for ChemStation sample folders (*.D holding data.ms and/or dataSim.ms): finds the
/// samples of a folder, reads their header details and extracts ion and total-ion chromatograms.
/// </summary>
public class ChemStationDataProvider : IDataProvider, ISignalReader, ISampleFileReader, ISampleFinder,
    IAddIn, IMrmTransitionCatalog
{
    private const string DataFileExtension = ".D";
    private static readonly SignalPoints EmptyPoints = new([], []);

    /// <summary>
    /// Scan and SIM files hold single ions, so the product mass is read, or the precursor mass
    /// when no product mass is given; polarity, fragmentor voltage and collision energy do not
    /// apply. The time window is used only when a retention time is set. The preferred mode's
    /// file is read first, then the others, and the first non-empty trace wins.
    /// </summary>
    public SignalPoints GetSignalPoints(
        string dataFilePath,
        double rt,
        double beginOffsetTime,
        double endOffsetTime,
        double mass1,
        double beginOffsetMass1,
        double endOffsetMass1,
        double mass2,
        double beginOffsetMass2,
        double endOffsetMass2,
        IonPolarity? ionPolarity = null,
        double? fragmentorVoltage = null,
        double? collisionEnergy = null,
        ChromatogramAcquisitionMode preferredMode = ChromatogramAcquisitionMode.Auto)
    {
        bool product = mass2 > 0;
        ChemStationSampleLayout layout = ChemStationSampleLayout.Detect(dataFilePath);
        foreach (ChemStationAcquisitionMode mode in layout.BuildModeTryOrder(preferredMode))
        {
            SignalPoints points = ChemStationReader.ReadExtractedIon(
                layout.ResolveMsFile(mode)!,
                rt, beginOffsetTime, endOffsetTime,
                product ? mass2 : mass1,
                product ? beginOffsetMass2 : beginOffsetMass1,
                product ? endOffsetMass2 : endOffsetMass1,
                restrictTimeRange: SignalExtractionWindows.HasMethodRetentionTime(rt),
                excludeUnacquiredSimPoints: mode == ChemStationAcquisitionMode.Sim);
            if (points.PointCount > 0)
                return points;
        }

        return EmptyPoints;
    }

    public SignalPoints GetTotalSignal(string filePath)
        => GetTotalSignal(filePath, ChromatogramAcquisitionMode.Auto);

    public SignalPoints GetTotalSignal(string filePath, ChromatogramAcquisitionMode mode)
    {
        ChemStationSampleLayout layout = ChemStationSampleLayout.Detect(filePath);
        foreach (ChemStationAcquisitionMode fileMode in layout.BuildModeTryOrder(mode))
        {
            SignalPoints points = ChemStationReader.ReadTotalIon(layout.ResolveMsFile(fileMode)!);
            if (points.PointCount > 0)
                return points;
        }

        return EmptyPoints;
    }

    /// <summary>
    /// Any failure is stored on the sample as its status rather than thrown, so one bad folder
    /// does not stop the others.
    /// </summary>
    public void ReadSampleFile(SampleFile sampleFile)
    {
        try
        {
            string? msFile = ChemStationSampleLayout.Detect(sampleFile.FileName)
                .ResolveMsFile(ChemStationAcquisitionMode.Unknown);
            if (msFile is null)
            {
                sampleFile.Status = "Error: no readable MS file";
                return;
            }

            ChemStationReader.ReadHeader(msFile, sampleFile);
            InstrumentSerialNumberReader.ApplyIfMissing(sampleFile);
            sampleFile.Status = "Ready";
        }
        catch (Exception ex)
        {
            sampleFile.Status = "Error: " + ex.Message;
        }
    }

    /// <summary>A ChemStation data file is a .D folder with at least one readable MS file.</summary>
    public bool IsChemStationDataFile(string filePath)
    {
        if (!filePath.EndsWith(DataFileExtension, StringComparison.OrdinalIgnoreCase))
            return false;
        ChemStationSampleLayout layout = ChemStationSampleLayout.Detect(filePath);
        return layout.HasScan || layout.HasSim;
    }

    /// <summary>Only the folder's direct subfolders are searched.</summary>
    public HashSet<SampleFile> FindSamples(string path)
    {
        if (!Directory.Exists(path))
            return [];

        return Directory.GetDirectories(path, "*", SearchOption.TopDirectoryOnly)
            .Where(IsChemStationDataFile)
            .Select(GetSampleFile)
            .ToHashSet();
    }

    /// <summary>File and acquisition time start as the write time of the MS file.</summary>
    public SampleFile GetSampleFile(string dataFilePath)
    {
        var sampleFile = new SampleFile(dataFilePath)
        {
            DataProvider = this,
            FileName = dataFilePath
        };

        string? msFile = ChemStationSampleLayout.Detect(dataFilePath).ResolveMsFile(ChemStationAcquisitionMode.Unknown);
        if (msFile is not null && File.Exists(msFile))
            sampleFile.FileDateTime = File.GetLastWriteTime(msFile);
        sampleFile.AcqDateTime = sampleFile.FileDateTime;
        return sampleFile;
    }

    /// <summary>The ions of the SIM file; a scan-only sample lists none.</summary>
    public IReadOnlyList<MrmTransitionIdentity> GetMrmTransitions(string filePath)
    {
        string? simFile = ChemStationSampleLayout.Detect(filePath).SimFilePath;
        return simFile is null ? [] : ChemStationReader.ReadSimIons(simFile);
    }

    /// <summary>The MS files are read by managed code, so no vendor library is loaded.</summary>
    public string AlternativeDllPath => ".";

    public string? Version
    {
        get
        {
            Assembly assembly = GetType().Assembly;
            return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                   ?? assembly.GetName().Version?.ToString();
        }
    }
}
