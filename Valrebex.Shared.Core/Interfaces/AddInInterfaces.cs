using Valrebex.Shared.Core.Enums;
using Valrebex.Shared.Core.Types;

namespace Valrebex.Shared.Core.Interfaces;

/// <summary>An add-in that the program finds in its add-ins folder and creates once.</summary>
public interface IAddIn
{
    /// <summary>Folder, relative to the program, that holds vendor libraries the add-in loads.</summary>
    string AlternativeDllPath { get; }

    string? Version { get; }
}

/// <summary>Finds the peaks of a signal; the program chooses an integrator by its name.</summary>
public interface IIntegrator
{
    /// <summary>Returns the integrated peaks, never null.</summary>
    PeakValues[] Integrate(double[] x, double[] y, string settings);
}

/// <summary>
/// A data add-in, looked up by name. What it can do comes through the other interfaces it
/// implements: <see cref="ISampleFinder"/>, <see cref="ISampleFileReader"/>, <see cref="ISignalReader"/>,
/// <see cref="IMrmTransitionCatalog"/>, <see cref="IDataFilePrefetch"/>.
/// </summary>
public interface IDataProvider
{
}

/// <summary>Extracts chromatograms from a data file.</summary>
public interface ISignalReader
{
    SignalPoints GetSignalPoints(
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
        ChromatogramAcquisitionMode preferredMode = ChromatogramAcquisitionMode.Auto);

    SignalPoints GetTotalSignal(string filePath);

    SignalPoints GetTotalSignal(string filePath, ChromatogramAcquisitionMode mode);
}

/// <summary>Fills a found sample with the details that its data file holds.</summary>
public interface ISampleFileReader
{
    void ReadSampleFile(SampleFile sampleFile);
}

/// <summary>Finds the data files of a folder.</summary>
public interface ISampleFinder
{
    HashSet<SampleFile> FindSamples(string path);
}

/// <summary>Lists the transitions or ions that a data file holds.</summary>
public interface IMrmTransitionCatalog
{
    IReadOnlyList<MrmTransitionIdentity> GetMrmTransitions(string filePath);
}

/// <summary>Opens data files ahead of the reads that follow.</summary>
public interface IDataFilePrefetch
{
    void Prefetch(IReadOnlyList<string> filePaths, int maxDegreeOfParallelism = 0);
}

/// <summary>Imports compounds from method files of another program.</summary>
public interface IMethodImporter
{
    string Name { get; }

    HashSet<MethodFile> FindMethods(string path);

    void LoadMethod(string filePath);

    ICompound[] GetCompounds();

    void ReadMethodFile(MethodFile info);
}
