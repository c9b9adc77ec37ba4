/*
 * Runs as a module initializer before other code in this assembly runs. On Windows only, it looks
 * for libSkiaSharp.dll next to the app, this assembly or SkiaSharp's assembly, and sends
 * SkiaSharp's native imports to the file it finds.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using SkiaSharp;

namespace Fast.Chart;

// Locates libSkiaSharp.dll for the current process architecture (runtimes/<rid>/native or a flat layout)
// and registers it as the DllImport resolver for the SkiaSharp assembly.
internal static class SkiaNativeBootstrap
{
    private static int _initialized;

    [ModuleInitializer]
    internal static void Initialize()
    {
        // Interlocked.Exchange lets only the first call proceed, even if calls happen concurrently
        // or Initialize is also called directly.
        if (Interlocked.Exchange(ref _initialized, 1) != 0)
        {
            return;
        }

        // Only the win-<arch> layout is searched; elsewhere SkiaSharp's own resolution loads its
        // native asset, and a Windows DLL found in runtimes/win-*/native must not be loaded.
        if (!OperatingSystem.IsWindows())
        {
            return;
        }

        var path = FindNativeLibrary();
        if (path is null)
        {
            return;
        }

        try
        {
            // Only SkiaSharp library names are redirected; returning IntPtr.Zero leaves any other
            // name to the default resolution.
            NativeLibrary.SetDllImportResolver(typeof(SKObject).Assembly, (libraryName, _, _) =>
                IsSkiaNative(libraryName) ? NativeLibrary.Load(path) : IntPtr.Zero);
        }
        catch (InvalidOperationException)
        {
            // SetDllImportResolver throws this when the assembly already has a resolver, and the
            // library is then loaded directly.
            _ = NativeLibrary.Load(path);
        }
    }

    private static bool IsSkiaNative(string libraryName)
    {
        return libraryName.Contains("libSkiaSharp", StringComparison.OrdinalIgnoreCase)
               || libraryName.Equals("SkiaSharp", StringComparison.OrdinalIgnoreCase);
    }

    private static string? FindNativeLibrary()
    {
        // Any architecture other than Arm64 and X86 uses the win-x64 folder.
        var implemented = RuntimeInformation.ProcessArchitecture switch
        {
            Architecture.Arm64 => "win-arm64",
            Architecture.X86 => "win-x86",
            _ => "win-x64",
        };

        // Roots are tried in order (app base, this assembly's folder, SkiaSharp's folder), and
        // within each root the runtimes/<rid>/native file comes before a flat file.
        foreach (var root in CandidateRoots())
        {
            var native = Path.Combine(root, "runtimes", implemented, "native", "libSkiaSharp.dll");
            if (File.Exists(native))
            {
                return native;
            }

            var flat = Path.Combine(root, "libSkiaSharp.dll");
            if (File.Exists(flat))
            {
                return flat;
            }
        }

        return null;
    }

    private static IEnumerable<string> CandidateRoots()
    {
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var root in new[]
                 {
                     AppContext.BaseDirectory,
                     Path.GetDirectoryName(typeof(SkiaNativeBootstrap).Assembly.Location),
                     Path.GetDirectoryName(typeof(SKObject).Assembly.Location),
                 })
        {
            // Assembly.Location is empty for single-file or in-memory assemblies, which leaves no
            // directory to search, so that root is skipped. Duplicates are dropped
            // case-insensitively after being turned into full paths.
            if (string.IsNullOrWhiteSpace(root))
            {
                continue;
            }

            var full = Path.GetFullPath(root);
            if (seen.Add(full))
            {
                yield return full;
            }
        }
    }
}
