using SciexWiff;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.Shared.Core.Types;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace SciexWiffMethod
{
    /// <summary>
    /// Imports SCIEX MRM methods from WIFF files.
    /// </summary>
    public class SciexWiffMethod : IMethodImporter, IAddIn
    {
        private const string WiffExtension = ".wiff";

        private ICompound[]? _compounds;

        /// <summary>
        /// Constructor.
        /// </summary>
        public SciexWiffMethod()
        {
            Name = GetType().Name;
        }

        /// <summary>
        /// Name of the importer.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Searches a directory for WIFF files which can be read by this assembly.
        /// </summary>
        /// <param name="path">The path to be searched.</param>
        /// <returns>The method files found in the directory.</returns>
        public HashSet<MethodFile> FindMethods(string path)
        {
            // Trailing separators are removed before the directory check and before the path is
            // stored as MethodPath.
            path = path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            
            // A blank or missing directory gives an empty set instead of throwing.
            if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path)) 
            {
                return [];
            }

            List<MethodFile> methods = [];

            // Only the top folder is searched. Subfolders are not scanned.
            foreach (var filePath in Directory.EnumerateFiles(path, $"*{WiffExtension}", SearchOption.TopDirectoryOnly))
            {
                TryAddMethodFile(filePath, path, methods);
            }

            // Duplicate removal in the set depends on how MethodFile defines equality.
            HashSet<MethodFile> result = [];
            foreach (var m in methods) result.Add(m);
            return result;
        }

        /// <summary>
        /// Loads method information from a WIFF file.
        /// </summary>
        /// <param name="filePath">Path to a SCIEX WIFF file.</param>
        public void LoadMethod(string filePath)
        {
            // Each load replaces the compounds from the previous load, including with an empty
            // array when the read fails.
            _compounds = ReadCompounds(filePath);
        }

        /// <summary>
        /// Returns the list of compounds that are defined in the loaded WIFF method.
        /// </summary>
        public ICompound[] GetCompounds() => _compounds ?? Array.Empty<ICompound>();

        /// <summary>
        /// Reads a method from a WIFF sample.
        /// </summary>
        /// <param name="info">Method File information.</param>
        public void ReadMethodFile(MethodFile info)
        {
            _compounds = ReadCompounds(info.PathAndName);
            // A file that fails to read still ends up "Ready", with a count of 0, because
            // ReadCompounds returns an empty array instead of throwing.
            info.CompoundCount = _compounds.Length;
            info.ReadDone = true;
            info.Status = "Ready";
        }

        private void TryAddMethodFile(string filePath, string methodPath, List<MethodFile> methods)
        {
            methods.Add(new MethodFile(filePath)
            {
                Name = Path.GetFileNameWithoutExtension(filePath),
                MethodImporter = this,
                MethodPath = methodPath,
            });
        }

        private ICompound[] ReadCompounds(string filePath)
        {
            // A path that WiffSamplePath does not accept gives no compounds, without going into
            // the reader.
            if (!WiffSamplePath.IsWiffPath(filePath))
            {
                return Array.Empty<ICompound>();
            }

            try
            {
                return SciexMrmCompoundBuilder.BuildCompounds(GetTransitions(filePath));
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error reading SCIEX method from " + filePath + ": " + ex.Message);
                return Array.Empty<ICompound>();
            }
        }

        private static IReadOnlyList<SciexMrmTransition> GetTransitions(string filePath)
        {
            // The path can carry a sample index. Parsing splits it into the file path and the
            // index passed to the reader.
            if (!WiffSamplePath.TryParse(filePath, out var wiffPath, out var sampleIndex))
            {
                return Array.Empty<SciexMrmTransition>();
            }

            // Only files ending in ".wiff", in any case, are passed to the reader.
            if (!string.Equals(Path.GetExtension(wiffPath), WiffExtension, StringComparison.OrdinalIgnoreCase))
            {
                return Array.Empty<SciexMrmTransition>();
            }

            return SciexWiffReader.GetMrmTransitions(wiffPath, sampleIndex);
        }

        /// <summary>
        /// Alternate path in which SCIEX runtime support files may be found.
        /// </summary>
        public string AlternativeDllPath { get => "AddIns\\VendorSupportFiles\\Sciex"; }

        /// <summary>
        /// The version of the SCIEX MRM method importer.
        /// </summary>
        public string? Version
        {
            get
            {
                var assembly = GetType().Assembly;
                // The informational version is used first, and the assembly version is used only
                // when that attribute is absent.
                return assembly.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion
                    ?? assembly.GetName().Version?.ToString();
            }
        }
    }
}
