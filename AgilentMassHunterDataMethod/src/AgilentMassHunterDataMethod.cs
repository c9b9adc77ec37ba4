/*
 * Finds MassHunter data folders under a directory and turns their MRM transitions into compounds
 * for the host importer. FindMethods scans only the top level and builds a MethodFile for each
 * qualifying folder. It drops any folder whose top-level XML size sum matches one already listed.
 * LoadMethod and ReadMethodFile both store compounds in the shared _compounds field, so
 * GetCompounds returns whatever the last of those calls read, or an empty array before either
 * runs.
 */
using AgilentMHData;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using System.Reflection;

namespace AgilentMassHunterDataMethod;

public class AgilentMassHunterDataMethod : IMethodImporter, IAddIn
{
  public AgilentMassHunterDataMethod()
  {
    Name = this.GetType().Name;
  }

  public string Name { get; set; }

  public HashSet<MethodFile> FindMethods(string path)
  {
    // Trailing separators are trimmed first, so a bare root such as "/" becomes empty and yields
    // an empty set.
    path = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
    if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
    {
      return [];
    }

    List<MethodFile> methods = [];
    foreach (var directoryPath in Directory.EnumerateDirectories(path,
      "*" + AgilentMrmReader.GetDataFileExtension(), SearchOption.TopDirectoryOnly))
    {
      if (AgilentMrmReader.IsMassHunterDataFile(directoryPath))
      {
        TryAddMethodFile(directoryPath, path, methods);
      }
    }

    return methods.Aggregate(new HashSet<MethodFile>(), (hs, x) => { hs.Add(x); return hs; });
  }

  private ICompound[]? _compounds;

  public void LoadMethod(string filePath)
  {
    _compounds = ReadCompounds(filePath);
  }

  public ICompound[] GetCompounds()
  {
    return _compounds ?? Array.Empty<ICompound>();
  }

  public void GetTopFolderXmlFilesSizeSum(MethodFile info)
  {
    info.TopFolderXmlFilesSizeSum = DataMethodSimilarity.ComputeTopFolderXmlFilesSizeSum(info.PathAndName);
  }

  public void ReadMethodFile(MethodFile info)
  {
    _compounds = ReadCompounds(info.PathAndName);
    info.CompoundCount = _compounds.Length;
    info.ReadDone = true;
    info.Status = "Ready";
  }

  private void TryAddMethodFile(string filePath, string methodPath, List<MethodFile> methods)
  {
    var method = new MethodFile(filePath)
    {
      Name = Path.GetFileName(filePath.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar)),
      MethodImporter = this,
      MethodPath = methodPath
    };

    GetTopFolderXmlFilesSizeSum(method);

    // The XML size sum serves as the duplicate key: a folder is skipped when any earlier folder
    // has the same sum.
    if (methods.All(m => m.TopFolderXmlFilesSizeSum != method.TopFolderXmlFilesSizeSum))
    {
      methods.Add(method);
    }
  }

  private ICompound[] ReadCompounds(string filePath)
  {
    if (!AgilentMrmReader.IsMassHunterDataFile(filePath))
    {
      return Array.Empty<ICompound>();
    }

    try
    {
      var transitions = AgilentMrmReader.GetMrmTransitions(filePath);
      return AgilentMrmCompoundBuilder.BuildCompounds(transitions);
    }
    catch (Exception e)
    {
      // Read failures are logged and returned as an empty array, so callers cannot tell a failed
      // read from a file with no transitions.
      Console.WriteLine($"Error reading Agilent method from {filePath}: {e.Message}");
      return Array.Empty<ICompound>();
    }
  }

  public string AlternativeDllPath => "AddIns\\VendorSupportFiles\\Agilent";

  public string? Version
  {
    get
    {
      var assembly = this.GetType().Assembly;
      // Prefers the informational version, falls back to the assembly version, and is null if
      // neither is present.
      return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
        ?? assembly.GetName().Version?.ToString();
    }
  }
}
