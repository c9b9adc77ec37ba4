using System.Collections.ObjectModel;

namespace Valrebex.Core.Models;

/// <summary>
/// The batch file (.qtb) of a batch: where it is stored, the data folder its sample paths are
/// relative to, and the values kept with it (<see cref="Values"/>).
/// </summary>
public sealed class BatchFile
{
    /// <summary>Batch name: the file name without extension.</summary>
    public string Name => string.IsNullOrEmpty(FilePath) ? string.Empty : Path.GetFileNameWithoutExtension(FilePath);

    /// <summary>Full path of the batch file; empty until the batch is saved.</summary>
    public string FilePath { get; set; } = string.Empty;

    /// <summary>Root data folder that the samples' relative paths start from.</summary>
    public string DataPath { get; set; } = string.Empty;

    /// <summary>Size of the batch file in bytes when it was last read or written.</summary>
    public long FileSize { get; set; }

    public InfoValues Values { get; set; } = new();

    /// <summary>The values stored in the batch file's info entry.</summary>
    public sealed class InfoValues
    {
        /// <summary>Path and name of the method the batch uses.</summary>
        public string Method { get; set; } = string.Empty;

        public string Comment { get; set; } = string.Empty;

        public int SampleCount { get; set; }

        /// <summary>Sum of the selected peak areas of the batch.</summary>
        public double AreaSum { get; set; }

        public DateTime? SaveTime { get; set; }

        public string SaveUser { get; set; } = string.Empty;

        public string ProductVersion { get; set; } = string.Empty;

        public List<SampleCompoundPosition>? NavigationHistory { get; set; }

        public int NavigationHistoryIndex { get; set; } = -1;

        public ObservableCollection<SampleCompoundBookmark>? NavigationBookmarks { get; set; }

        public Dictionary<string, string>? DoseColorMap { get; set; }

        public Dictionary<string, string>? BracketColorMap { get; set; }

        public Dictionary<string, string>? SampleTypeColorMap { get; set; }
    }
}

/// <summary>A sample and analyte the result views showed, as kept in the navigation history.</summary>
public class SampleCompoundPosition
{
    public string SampleRelativeFilePath { get; set; } = string.Empty;

    public string AnalyteName { get; set; } = string.Empty;

    /// <summary>Layout preset that was active, so going back restores it.</summary>
    public string LayoutPresetFileName { get; set; } = string.Empty;
}

/// <summary>A bookmarked sample and analyte.</summary>
public sealed class SampleCompoundBookmark : SampleCompoundPosition
{
    public DateTime CreatedUtc { get; set; }
}

/// <summary>Header under which a property is written in tab-separated debug dumps.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class TsvAttribute(string header) : Attribute
{
    public string Header { get; } = header;
}
