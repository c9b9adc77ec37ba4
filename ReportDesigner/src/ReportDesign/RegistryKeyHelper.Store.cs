/*
 * Stores named string values in the current user's registry key on Windows, or otherwise in a
 * sorted "name=value" text file, and decides which on every call. Single values and lists both end
 * in WriteValues. For lists, WriteValues first removes the old indexed entries and then writes the
 * new ones. In file mode each read loads the whole file, and each write loads it, edits the
 * dictionary and rewrites it, so nothing is cached between calls. Lists are read back by probing
 * name0, name1, ... until the first missing index.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace ReportDesign
{
    /// <summary>
    /// Where the designer keeps its window layout, settings and recent lists: the current user's
    /// registry key on Windows, and a plain settings file (one "name=value" line each) under the
    /// user's application data folder where the registry is absent.
    /// </summary>
    internal static partial class RegistryKeyHelper
    {
        /// <summary>
        /// Opened under HKEY_CURRENT_USER by both the read and write paths.
        /// </summary>
        const string RegistryPath = @"Software\ReportDesigner";

        /// <summary>
        /// The settings file used where there is no registry.
        /// </summary>
        internal static string SettingsFilePath { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "ReportDesigner", "settings.txt");

        /// <summary>
        /// Checked on each access, so one process never mixes the two stores.
        /// </summary>
        static bool UseRegistry => OperatingSystem.IsWindows();

        internal static string ReadValue(string name, string defaultValue)
        {
            if (UseRegistry)
            {
#pragma warning disable CA1416
                using var key = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(RegistryPath);
                // A key that was never created gives null and so the default. A value stored with
                // a non-string registry type also falls back to the default, because of the "as
                // string".
                return key?.GetValue(name) as string ?? defaultValue;
#pragma warning restore CA1416
            }
            // A missing file reads as an empty dictionary, so the default is returned.
            return ReadFile().TryGetValue(name, out var value) ? value : defaultValue;
        }

        internal static void WriteValue(string name, string value)
        {
            // A null predicate removes nothing, so every other stored value is kept.
            WriteValues(new[] { new KeyValuePair<string, string>(name, value) }, null);
        }

        /// <summary>
        /// A list is kept as the values name0, name1, ... in order; writing a list replaces all of
        /// the values it had before.
        /// </summary>
        internal static List<string> ReadList(string name)
        {
            var list = new List<string>();
            // Stops at the first gap. With RecentFile0, RecentFile1 and RecentFile3 stored, two
            // items come back.
            for (int i = 0; ; i++)
            {
                var value = ReadValue(name + i.ToString(CultureInfo.InvariantCulture), null);
                if (value == null)
                    return list;
                list.Add(value);
            }
        }

        internal static void WriteList(string name, IEnumerable<string> values)
        {
            var items = values.Select((v, i) => new KeyValuePair<string, string>(name + i.ToString(CultureInfo.InvariantCulture), v)).ToList();
            // Matches only the name followed by digits, such as "RecentFile12", and not
            // "RecentFile" itself. Removing first matters: writing two items over five stored ones
            // would otherwise leave name2 to name4, and ReadList would still return five. An empty
            // sequence clears the list.
            WriteValues(items, n => n.Length > name.Length && n.StartsWith(name, StringComparison.Ordinal) && n.Substring(name.Length).All(char.IsDigit));
        }

        static void WriteValues(IList<KeyValuePair<string, string>> values, Func<string, bool> removeFirst)
        {
            if (UseRegistry)
            {
#pragma warning disable CA1416
                using var key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(RegistryPath);
                if (removeFirst != null)
                    foreach (var old in key.GetValueNames().Where(removeFirst))
                        key.DeleteValue(old, false);
                foreach (var pair in values)
                    key.SetValue(pair.Key, pair.Value);
#pragma warning restore CA1416
                return;
            }
            var all = ReadFile();
            if (removeFirst != null)
                foreach (var old in all.Keys.Where(removeFirst).ToList())
                    all.Remove(old);
            foreach (var pair in values)
                all[pair.Key] = pair.Value;
            Directory.CreateDirectory(Path.GetDirectoryName(SettingsFilePath));
            // The whole file is rewritten in ordinal key order.
            File.WriteAllLines(SettingsFilePath, all.Select(p => p.Key + "=" + p.Value));
        }

        static SortedDictionary<string, string> ReadFile()
        {
            var values = new SortedDictionary<string, string>(StringComparer.Ordinal);
            if (!File.Exists(SettingsFilePath))
                return values;
            foreach (var line in File.ReadAllLines(SettingsFilePath))
            {
                int separator = line.IndexOf('=');
                // Only the first '=' splits the line, so values may contain '='. Lines with no '='
                // or an empty name are skipped, and a later duplicate name overrides an earlier
                // one.
                if (separator > 0)
                    values[line.Substring(0, separator)] = line.Substring(separator + 1);
            }
            return values;
        }
    }
}
