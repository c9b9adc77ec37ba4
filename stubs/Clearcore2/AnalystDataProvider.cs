// Stand-in for the vendor SDK's file access (Clearcore2.Data.AnalystDataProvider): opens the plain
// JSON file described in WiffFile.cs that stands for a .wiff file.
using Clearcore2.Data.DataAccess.SampleData;

namespace Clearcore2.Data.AnalystDataProvider;

public sealed class AnalystWiffDataProvider
{
    /// <summary>Throws when the file is missing or not in the stand-in's format.</summary>
    public int GetNumberOfSamples(string wiffPath) => Open(wiffPath).Samples.Count;

    internal WiffFile Open(string wiffPath) => WiffFile.Load(wiffPath);
}

public static class AnalystDataProviderFactory
{
    /// <summary>Reads the whole file once; the batch does not see later changes to it.</summary>
    public static Batch CreateBatch(string wiffPath, AnalystWiffDataProvider provider) => new(provider.Open(wiffPath));
}
