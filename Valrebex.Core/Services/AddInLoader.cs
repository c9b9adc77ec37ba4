using System.Diagnostics;
using System.Reflection;
using System.Runtime.Loader;
using Valrebex.Shared.Core.Interfaces;

namespace Valrebex.Services;

/// <summary>
/// Finds the add-ins of the program: every assembly in the add-ins folder is loaded, and each
/// public class in it that implements <see cref="IAddIn"/>, <see cref="IDataProvider"/>,
/// <see cref="IMethodImporter"/> or <see cref="IIntegrator"/> and has a public parameterless
/// constructor is created once. The libraries that add-ins use are found in the add-ins folder and
/// in the vendor folder that each add-in names (<see cref="IAddIn.AlternativeDllPath"/>, relative
/// to the program folder, the add-ins folder's parent). An assembly or class that fails to load is
/// skipped.
/// </summary>
public static class AddInLoader
{
    private static readonly Type[] ContractTypes =
        [typeof(IAddIn), typeof(IDataProvider), typeof(IMethodImporter), typeof(IIntegrator)];

    private static readonly List<string> ProbeFolders = [];

    static AddInLoader()
    {
        AssemblyLoadContext.Default.Resolving += (context, name) =>
        {
            string[] folders;
            lock (ProbeFolders)
                folders = ProbeFolders.ToArray();
            string? path = folders.Select(f => Path.Combine(f, name.Name + ".dll")).FirstOrDefault(File.Exists);
            return path is null ? null : context.LoadFromAssemblyPath(path);
        };
    }

    /// <summary>The add-ins of the folder, one instance each, in file and type-name order.</summary>
    public static IReadOnlyList<object> Load(string addInsFolder)
    {
        if (!Directory.Exists(addInsFolder))
            return [];

        addInsFolder = Path.GetFullPath(addInsFolder);
        AddProbeFolder(addInsFolder);
        var addIns = new List<object>();
        foreach (string file in Directory.GetFiles(addInsFolder, "*.dll").Order(StringComparer.OrdinalIgnoreCase))
        {
            Assembly? assembly = TryLoad(file);
            if (assembly is null)
                continue;

            foreach (Type type in AddInTypes(assembly))
            {
                try
                {
                    object addIn = Activator.CreateInstance(type)!;
                    if (addIn is IAddIn { AlternativeDllPath: { Length: > 0 } vendorPath })
                        AddProbeFolder(Path.Combine(Path.GetDirectoryName(addInsFolder)!,
                            vendorPath.Replace('\\', Path.DirectorySeparatorChar)));
                    addIns.Add(addIn);
                }
                catch (Exception ex)
                {
                    Trace.WriteLine($"Add-in {type.FullName} could not be created: {ex.Message}");
                }
            }
        }

        return addIns;
    }

    /// <summary>
    /// An assembly already loaded under the same name is used as it is, so the program and its
    /// add-ins share one copy of the contract.
    /// </summary>
    private static Assembly? TryLoad(string file)
    {
        try
        {
            AssemblyName name = AssemblyName.GetAssemblyName(file);
            return AssemblyLoadContext.Default.Assemblies.FirstOrDefault(a =>
                       string.Equals(a.GetName().Name, name.Name, StringComparison.OrdinalIgnoreCase))
                   ?? AssemblyLoadContext.Default.LoadFromAssemblyPath(file);
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"Add-in assembly {file} could not be loaded: {ex.Message}");
            return null;
        }
    }

    private static IEnumerable<Type> AddInTypes(Assembly assembly)
    {
        Type[] types;
        try
        {
            types = assembly.GetExportedTypes();
        }
        catch (Exception ex)
        {
            Trace.WriteLine($"Add-in assembly {assembly.FullName} could not be read: {ex.Message}");
            return [];
        }

        return types
            .Where(t => t is { IsClass: true, IsAbstract: false } && t.GetConstructor(Type.EmptyTypes) is not null
                        && ContractTypes.Any(c => c.IsAssignableFrom(t)))
            .OrderBy(t => t.FullName, StringComparer.Ordinal);
    }

    private static void AddProbeFolder(string folder)
    {
        folder = Path.GetFullPath(folder);
        lock (ProbeFolders)
            if (!ProbeFolders.Contains(folder, StringComparer.OrdinalIgnoreCase))
                ProbeFolders.Add(folder);
    }
}
