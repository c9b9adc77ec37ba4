namespace AgilentMassHunterDataMethod;

/// <summary>
/// Tells whether data folders were acquired with the same method: the XML files directly inside
/// each acquisition method folder (AcqData/*.m) are summed by size, and equal sums count as one
/// method.
/// </summary>
internal static class DataMethodSimilarity
{
    /// <summary>0 when the data folder holds no method folder or its files cannot be listed.</summary>
    public static long ComputeTopFolderXmlFilesSizeSum(string dataFilePath)
    {
        string acqData = Path.Combine(dataFilePath, "AcqData");
        if (!Directory.Exists(acqData))
            return 0;
        try
        {
            return Directory.EnumerateDirectories(acqData, "*.m")
                .SelectMany(method => Directory.EnumerateFiles(method, "*.xml", SearchOption.TopDirectoryOnly))
                .Sum(file => new FileInfo(file).Length);
        }
        catch (IOException)
        {
            return 0;
        }
    }
}
