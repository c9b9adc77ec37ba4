/*
 * Event arguments that carry one read-only data path string.
 */
namespace AgilentMHData;

public sealed class IndexedDataConversionEventArgs(string dataPath) : System.EventArgs
{
    public string DataPath { get; } = dataPath;
}
