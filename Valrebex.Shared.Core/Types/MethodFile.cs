using Valrebex.Shared.Core.Interfaces;

namespace Valrebex.Shared.Core.Types;

/// <summary>A method file or folder that a method importer found.</summary>
public sealed class MethodFile
{
    public MethodFile(string pathAndName)
    {
        PathAndName = pathAndName;
    }

    /// <summary>Path of the file or folder the importer reads.</summary>
    public string PathAndName { get; set; }

    public string Name { get; set; } = string.Empty;

    /// <summary>The folder that was searched.</summary>
    public string MethodPath { get; set; } = string.Empty;

    public IMethodImporter? MethodImporter { get; set; }

    /// <summary>Size sum by which an importer tells methods apart.</summary>
    public long TopFolderXmlFilesSizeSum { get; set; }

    public int CompoundCount { get; set; }
    public bool ReadDone { get; set; }
    public string Status { get; set; } = string.Empty;
}
