using Valrebex.Shared.Core.Interfaces;

namespace Valrebex.Shared.Core.Types;

/// <summary>
/// A data file that a data provider found, with the details that its reader filled in.
/// </summary>
public sealed class SampleFile
{
    public SampleFile(string fileName)
    {
        FileName = fileName;
    }

    /// <summary>Path of the data file or folder.</summary>
    public string FileName { get; set; }

    /// <summary>The add-in that found the file and reads it.</summary>
    public IDataProvider? DataProvider { get; set; }

    public DateTime FileDateTime { get; set; }
    public DateTime AcqDateTime { get; set; }

    /// <summary>"Ready" once read, or "Error: ..." when the read failed.</summary>
    public string Status { get; set; } = string.Empty;

    public string SampleName { get; set; } = string.Empty;
    public string SampleGroup { get; set; } = string.Empty;
    public string SampleType { get; set; } = string.Empty;
    public string DoseName { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;
    public string OperatorName { get; set; } = string.Empty;
    public string InstrumentName { get; set; } = string.Empty;
    public string InstrumentSerialNumber { get; set; } = string.Empty;
    public string SamplePosition { get; set; } = string.Empty;
    public string AcqMethod { get; set; } = string.Empty;

    /// <summary>Further sample details as text, for matching by import rules.</summary>
    public string SampleInfo { get; set; } = string.Empty;

    public double Dilution { get; set; } = 1;
    public double Amount { get; set; }
}
