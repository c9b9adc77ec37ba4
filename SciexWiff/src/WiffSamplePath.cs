/*
 * Formats and parses "path#index" designators that pick one sample from a WIFF batch, and checks
 * that the file part exists on disk and has a .wiff extension.
 */
using System;
using System.IO;

namespace SciexWiff
{
    /// <summary>
    /// Batch sample designator for SCIEX WIFF paths (<c>path.wiff#0</c> == whole file).
    /// </summary>
    public static class WiffSamplePath
    {
        public const char SampleIndexSeparator = '#';

        /// <summary>
        /// Index 0 is left off unless asked for: (p, 0) gives p and (p, 2) gives "p#2".
        /// </summary>
        public static string Format(string wiffPath, int sampleIndex, bool alwaysIncludeIndex = false)
        {
            if (alwaysIncludeIndex || sampleIndex > 0)
            {
                return $"{wiffPath}{SampleIndexSeparator}{sampleIndex}";
            }

            return wiffPath;
        }

        public static bool TryParse(string path, out string wiffPath, out int sampleIndex)
        {
            wiffPath = path;
            sampleIndex = 0;
            if (string.IsNullOrWhiteSpace(path))
            {
                return false;
            }

            // Uses the last '#', so an earlier '#' in a folder name stays in the file part.
            int sep = path.LastIndexOf(SampleIndexSeparator);
            if (sep < 0)
            {
                return File.Exists(path);
            }

            // A non-numeric or negative suffix makes the whole string count as the file path.
            if (!int.TryParse(path.Substring(sep + 1), out sampleIndex) || sampleIndex < 0)
            {
                wiffPath = path;
                sampleIndex = 0;
                return File.Exists(path);
            }

            wiffPath = path.Substring(0, sep);
            return File.Exists(wiffPath);
        }

        public static bool IsWiffPath(string path)
        {
            return TryParse(path, out string wiff, out _)
                && string.Equals(Path.GetExtension(wiff), ".wiff", StringComparison.OrdinalIgnoreCase);
        }
    }
}
