using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Licensing;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;

namespace Valrebex.Services;

/// <summary>
/// Brings sample data into the batch through the data-provider add-ins: finds and reads the
/// sample files, gives each sample a compound per analyte, and extracts the compounds' signals.
/// </summary>
public sealed class LoadSampleDataService(ServiceProvider services)
{
    /// <summary>
    /// Adds the samples that the data providers find in the batch's data folder (or the given
    /// folder under it) and are not in the batch yet. A file that cannot be read is added with its
    /// error, not thrown.
    /// </summary>
    public IReadOnlyList<Sample> AddSamples(Batch batch, string? folder = null)
    {
        string dataPath = batch.BatchInfo.DataPath;
        folder ??= dataPath;
        var added = new List<Sample>();
        var known = new HashSet<string>(batch.Samples.Where(s => !s.IsDeleted).Select(s => s.RelativeFilePath), StringComparer.OrdinalIgnoreCase);
        foreach (IDataProvider provider in services.DataProviderRegistry.All)
        {
            if (provider is not ISampleFinder finder)
                continue;
            HashSet<SampleFile> files;
            try
            {
                files = finder.FindSamples(folder);
            }
            catch (Exception ex)
            {
                Logging.Exception(ex, $"{AddInRegistry<IDataProvider>.NameOf(provider)} could not search {folder}");
                continue;
            }

            foreach (SampleFile file in files.OrderBy(f => f.FileName, StringComparer.OrdinalIgnoreCase))
            {
                string relative = string.IsNullOrEmpty(dataPath) ? file.FileName : Path.GetRelativePath(dataPath, file.FileName);
                if (!known.Add(relative))
                    continue;
                file.DataProvider ??= provider;
                if (provider is ISampleFileReader reader)
                    reader.ReadSampleFile(file);
                Sample sample = CreateSample(batch, file, relative);
                added.Add(sample);
            }
        }

        foreach (Sample sample in added.OrderBy(s => s.AcqDateTime))
            if (sample.Error.Length > 0)
                Logging.Error($"Sample {sample.RelativeFilePath}: {sample.Error}");
        if (added.Count > 0)
            batch.Data.SetDataChanged(this);
        return added;
    }

    private Sample CreateSample(Batch batch, SampleFile file, string relativePath)
    {
        Sample sample = services.ModelFactory.CreateSample(batch);
        sample.RelativeFilePath = relativePath;
        sample.SmpKey = relativePath;
        sample.DataProvider = file.DataProvider is null ? string.Empty : AddInRegistry<IDataProvider>.NameOf(file.DataProvider);
        sample.Name = string.IsNullOrWhiteSpace(file.SampleName) ? Path.GetFileNameWithoutExtension(file.FileName) : file.SampleName;
        sample.AcqDateTime = file.AcqDateTime;
        sample.SampleType = file.SampleType;
        sample.DoseName = file.DoseName;
        sample.Comment = file.Comment;
        sample.OperatorName = file.OperatorName;
        sample.InstrumentName = file.InstrumentName;
        sample.InstrumentSerialNumber = file.InstrumentSerialNumber;
        sample.InstrumentSerialNumberLicensed = InstrumentLicenses.IsLicensed(file.InstrumentSerialNumber);
        sample.SamplePosition = file.SamplePosition;
        sample.AcqMethod = file.AcqMethod;
        sample.Information = file.SampleInfo;
        sample.Groups = file.SampleGroup;
        sample.Dilution = file.Dilution > 0 ? file.Dilution : 1;
        sample.SampleAmount = file.Amount;
        if (file.Status.StartsWith("Error", StringComparison.OrdinalIgnoreCase))
            sample.Error = file.Status;
        if (sample.Method is { } method)
            SampleExtractionMatching.Apply(sample, method);
        return sample;
    }

    /// <summary>
    /// Gives the sample a compound for each analyte of its acquisition key that it lacks, and each
    /// compound a signal for each live channel of its analyte.
    /// </summary>
    public void EnsureCompoundsForSample(Sample sample)
    {
        ModelFactory factory = services.ModelFactory;
        foreach (Analyte analyte in AnalyteMatching.GetForSample(sample))
        {
            Compound? compound = sample.CompoundList.FirstOrDefault(c => !c.IsDeleted && ReferenceEquals(c.Analyte, analyte));
            compound ??= factory.CreateCompound(sample, analyte);
            foreach (Channel channel in analyte.ChannelList.Where(c => !c.IsDeleted))
                if (!compound.SignalList.Any(s => !s.IsDeleted && ReferenceEquals(s.Channel, channel)))
                    factory.CreateSignal(compound, channel);
        }
    }

    /// <summary>
    /// Extracts every signal of the sample from its data file. A missing file or data provider is
    /// recorded as the sample's error and logged; nothing is thrown.
    /// </summary>
    public bool LoadSignals(Sample sample)
    {
        EnsureCompoundsForSample(sample);
        string filePath = sample.GetFilePath(sample.Data?.Batch?.BatchInfo.DataPath);
        string dataFile = DataFileOf(filePath);
        if (!File.Exists(dataFile) && !Directory.Exists(dataFile))
            return Fail(sample, $"Data file not found: {dataFile}");
        if (services.DataProviderRegistry.Get(sample.DataProvider) is not ISignalReader reader)
            return Fail(sample, $"No data provider named '{sample.DataProvider}' reads signals");

        sample.Error = string.Empty;
        foreach (Signal signal in sample.CompoundList.Where(c => !c.IsDeleted).SelectMany(c => c.SignalList).Where(s => !s.IsDeleted))
            ReloadSignal(signal, reader);
        return true;
    }

    /// <summary>Extracts the signal again from its sample's data file, with its channel's masses and the analyte's window.</summary>
    public void ReloadSignal(Signal signal, ISignalReader reader)
    {
        Channel? channel = signal.Channel;
        Compound? compound = signal.Compound;
        Sample? sample = compound?.Sample;
        Analyte? analyte = compound?.Analyte;
        if (channel is null || sample is null || analyte is null)
            return;

        Method? method = analyte.Method;
        bool transition = channel.Mass2 > 0;
        double rt = SignalExtractionWindows.HasMethodRetentionTime(compound!.Time) ? compound.Time
            : SignalExtractionWindows.HasMethodRetentionTime(analyte.Time) ? analyte.Time : 0;
        double? collisionEnergy = method?.UseChannelCollisionEnergy == false ? null : channel.CollisionEnergy;
        double? fragmentorVoltage = method?.UseChannelFragmentorVoltage == false ? null : channel.FragmentorVoltage;
        ChromatogramAcquisitionMode mode = channel.Detector switch
        {
            ChannelDetector.Primary => ChromatogramAcquisitionMode.Mrm,
            ChannelDetector.SIM => ChromatogramAcquisitionMode.Sim,
            ChannelDetector.SCAN => ChromatogramAcquisitionMode.Scan,
            _ => ChromatogramAcquisitionMode.Auto
        };

        // Single-ion channels hold their mass in Mass1; readers take a single ion as the product mass.
        SignalPoints points = reader.GetSignalPoints(
            sample.GetFilePath(sample.Data?.Batch?.BatchInfo.DataPath),
            rt, analyte.BeginOffset, analyte.EndOffset,
            transition ? channel.Mass1 : 0,
            channel.Mass1BeginOffset,
            channel.Mass1EndOffset,
            transition ? channel.Mass2 : channel.Mass1,
            transition ? channel.Mass2BeginOffset : channel.Mass1BeginOffset,
            transition ? channel.Mass2EndOffset : channel.Mass1EndOffset,
            channel.IonPolarity, fragmentorVoltage, collisionEnergy, mode);

        signal.SignalPoints = points;
        signal.Mass1 = channel.Mass1;
        signal.Mass2 = channel.Mass2;
        signal.CollisionEnergy = collisionEnergy;
        signal.FragmentorVoltage = fragmentorVoltage;
        signal.IonPolarity = channel.IonPolarity;
        signal.IntegratorSettings = channel.IntegratorSettings;
    }

    /// <summary>
    /// The file that holds the sample: a sample of a file holding several is written
    /// "file#index" (as the data providers read it), whose file is the part before the last '#'.
    /// </summary>
    private static string DataFileOf(string filePath)
    {
        int mark = filePath.LastIndexOf('#');
        return mark > 0 && !File.Exists(filePath) && int.TryParse(filePath.AsSpan(mark + 1), out int index) && index >= 0
            ? filePath[..mark] : filePath;
    }

    private static bool Fail(Sample sample, string error)
    {
        sample.Error = error;
        Logging.Error($"Sample {sample.RelativeFilePath}: {error}");
        return false;
    }
}
