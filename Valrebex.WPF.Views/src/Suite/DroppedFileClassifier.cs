using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Valrebex.Core.Licensing;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite
{
    public static class DroppedFileClassifier
    {
        /// <summary>
        /// Maps a dropped path to a suite-openable kind.
        /// Returns <see cref="DroppedFileKind.Unknown"/> for directories, missing files, or anything with a non-qualifying extension.
        /// </summary>
        public static DroppedFileKind Classify(string path)
        {
            // Directories and missing paths fail File.Exists and come back as Unknown.
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path)) return DroppedFileKind.Unknown;

            string ext = Path.GetExtension(path);
            if (ext.Equals(".qtm", StringComparison.OrdinalIgnoreCase)) return DroppedFileKind.Method;
            if (ext.Equals(".qtb", StringComparison.OrdinalIgnoreCase)) return DroppedFileKind.Batch;
            // The order matters. Method and batch extensions are decided by extension alone before
            // the licence check, so such a file is never classified as a licence.
            if (LicenseFileInstaller.IsLicenseFile(path)) return DroppedFileKind.License;

            // A .qtl is accepted as a layout only when its manifest is readable.
            if (ext.Equals(".qtl", StringComparison.OrdinalIgnoreCase) &&
                WorkspaceLayoutArchiveService.TryReadManifest(path) != null) return DroppedFileKind.Layout;

            return DroppedFileKind.Unknown;
        }

        /// <summary>True when at least one path classifies as openable.</summary>
        public static bool CanOpen(IEnumerable<string> paths) => paths.Any(p => Classify(p) != DroppedFileKind.Unknown);

        /// <summary>Classified buckets keyed by kind.</summary>
        public static ILookup<DroppedFileKind, string> Group(IEnumerable<string> paths) => paths.ToLookup(Classify);

        /// <summary>
        /// SelectMethod-style intersection: only files living in the first method's directory are proposed.
        /// </summary>
        public static (string CatalogPath, IReadOnlyList<string> FileNames) ProposeSelectMethod(IReadOnlyList<string> methodPaths)
        {
            // Empty input gives an empty catalog and an empty list of names.
            if (methodPaths.Count == 0) return (string.Empty, Array.Empty<string>());

            // First file's parent IS the catalog; later files are intersected if they share it.
            string catalog = Path.GetDirectoryName(methodPaths[0]) ?? string.Empty;
            // Directory comparison ignores case. Methods from other folders are dropped silently
            // rather than reported.
            var names = methodPaths
                .Where(p => string.Equals(Path.GetDirectoryName(p), catalog, StringComparison.OrdinalIgnoreCase))
                .Select(Path.GetFileName)
                .OfType<string>()
                .Where(n => n.Length > 0)
                .ToArray();

            return (catalog, names);
        }
    }
}
