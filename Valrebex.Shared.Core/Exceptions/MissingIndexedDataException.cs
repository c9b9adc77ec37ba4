namespace Valrebex.Shared.Core.Exceptions;

/// <summary>Thrown when a sample lacks the indexed data that its reader needs.</summary>
public sealed class MissingIndexedDataException : Exception
{
    public MissingIndexedDataException(string dataFilePath)
        : base("No indexed data for " + dataFilePath)
    {
        DataFilePath = dataFilePath;
    }

    public string DataFilePath { get; }
}
