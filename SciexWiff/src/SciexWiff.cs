/*
 * Implements the Valrebex provider interfaces for Sciex WIFF files. Chromatogram and transition
 * reads are delegated to SciexWiffReader, and metadata reads go to SampleInfoImporter. A data path
 * may carry a sample index, which WiffSamplePath parses and formats. Discovery expands each
 * top-level .wiff file into one SampleFile per contained sample. GetSampleFile creates SampleFile
 * objects that point back to this provider, and ReadSampleFile later fills their metadata and sets
 * a status string.
 */
using System.Linq;
using System.Reflection;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Licensing;
using Valrebex.Shared.Core.Types;

namespace SciexWiff;

/// <summary>
/// Sciex WIFF data provider for Valrebex.
/// Backend libraries: <c>Clearcore2.Data.AnalystDataProvider</c>, <c>Clearcore2.Data</c>.
/// </summary>
public class SciexWiff : IDataProvider, ISignalReader, ISampleFileReader, ISampleFinder, IAddIn, IMrmTransitionCatalog
{
    private const string DataFileExtension = ".wiff";

    /// <summary>
    /// Relative folder to load Sciex vendor DLLs from.
    /// </summary>
    public string AlternativeDllPath => @"AddIns\VendorSupportFiles\Sciex";

    /// <inheritdoc />
    public string? Version
    {
        get
        {
            Assembly assembly = GetType().Assembly;
            // Prefers the informational version, falls back to the assembly version, and returns
            // null if neither is available.
            return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                ?? assembly.GetName().Version?.ToString();
        }
    }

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
        ChromatogramAcquisitionMode preferredMode = ChromatogramAcquisitionMode.Auto
        ) =>
        SciexWiffReader.ReadMrmChromatogram(
            dataFilePath,
            rt,
            beginOffsetTime,
            endOffsetTime,
            mass1,
            beginOffsetMass1,
            endOffsetMass1,
            mass2,
            beginOffsetMass2,
            endOffsetMass2,
            collisionEnergy,
            ionPolarity);

    public SignalPoints GetTotalSignal(string filePath) => GetTotalSignal(filePath, ChromatogramAcquisitionMode.Auto);

    public SignalPoints GetTotalSignal(string filePath, ChromatogramAcquisitionMode mode) =>
        SciexWiffReader.ReadTotalSignal(filePath, mode);

    /// <summary>
    /// Errors from the import and the serial-number step are not thrown. They are recorded as
    /// "Error: " plus the exception message in Status. Success sets Status to "Ready".
    /// </summary>
    public void ReadSampleFile(SampleFile sampleFile)
    {
        try
        {
            SampleInfoImporter.ImportFromWiffSample(sampleFile.FileName, sampleFile);
            InstrumentSerialNumberReader.ApplyIfMissing(sampleFile);
            sampleFile.Status = "Ready";
        }
        catch (Exception ex)
        {
            sampleFile.Status = "Error: " + ex.Message;
        }
    }

    public bool IsSciexDataFile(string filePath)
    {
        // The extension test runs on the parsed file path, not on the raw string, and ignores
        // case.
        if (!WiffSamplePath.TryParse(filePath, out string wiffPath, out _))
            return false;
        return string.Equals(Path.GetExtension(wiffPath), DataFileExtension, StringComparison.OrdinalIgnoreCase);
    }

    public HashSet<SampleFile> FindSamples(string path)
    {
        // A missing directory yields an empty set instead of throwing.
        if (!Directory.Exists(path))
            return new HashSet<SampleFile>();

        var retVal = new HashSet<SampleFile>();
        // Subfolders are not searched. Each match is rechecked with IsSciexDataFile before its
        // samples are read.
        foreach (string file in Directory.GetFiles(path, "*" + DataFileExtension, SearchOption.TopDirectoryOnly))
        {
            if (!IsSciexDataFile(file))
                continue;

            try
            {
                int count = SciexWiffReader.GetSampleCount(file);
                // A file with three samples produces paths for indexes 0, 1 and 2, with the
                // multi-sample flag set to true. A single-sample file passes false. A count of
                // zero adds nothing for that file.
                for (int i = 0; i < count; i++)
                    retVal.Add(GetSampleFile(WiffSamplePath.Format(file, i, count > 1)));
            }
            catch
            {
                // Fall back to one row per file if Clearcore cannot enumerate samples.
                retVal.Add(GetSampleFile(file));
            }
        }

        return retVal;
    }

    public SampleFile GetSampleFile(string dataPathAndFile)
    {
        var sampleFile = new SampleFile(dataPathAndFile)
        {
            DataProvider = this,
            FileName = dataPathAndFile
        };

        // FileDateTime is set only when the path parses and the file exists.
        if (WiffSamplePath.TryParse(dataPathAndFile, out string wiffPath, out _) && File.Exists(wiffPath))
            sampleFile.FileDateTime = File.GetLastWriteTime(wiffPath);

        // The acquisition time starts as the file time. It is a placeholder until a successful
        // import in ReadSampleFile replaces it with the vendor acquisition time.
        sampleFile.AcqDateTime = sampleFile.FileDateTime;
        return sampleFile;
    }

    public IReadOnlyList<MrmTransitionIdentity> GetMrmTransitions(string filePath)
    {
        // An unparseable path yields an empty list rather than an error.
        if (!WiffSamplePath.TryParse(filePath, out string wiffPath, out int sampleIndex))
            return Array.Empty<MrmTransitionIdentity>();

        // A transition with no vendor polarity is reported as Switching, which
        // SciexPolarity.MatchesRequest accepts for any requested polarity.
        return SciexWiffReader.GetMrmTransitions(wiffPath, sampleIndex)
            .Select(transition => new MrmTransitionIdentity(
                transition.Q1Mass,
                transition.Q3Mass,
                transition.ExpectedRt,
                transition.CollisionEnergy,
                null,
                transition.IonPolarity ?? IonPolarity.Switching))
            .ToList();
    }
}
