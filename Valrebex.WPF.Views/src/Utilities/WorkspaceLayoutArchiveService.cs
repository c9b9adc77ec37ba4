/*
 * Manages workspace layout presets as zip archives (.qtl) that hold a manifest.json plus a copy of
 * the active workspace folder tree, and per-baseline auto snapshots kept as plain extracted
 * folders under the autos directory. Saving zips the active tree. Applying a preset or an auto
 * snapshot removes the active top-level files, rebuilds the grid folder while keeping the
 * navigator grid files in memory across the wipe, and copies the archived files back. Navigator
 * width files, navigator grid settings files and the Report subfolder are filtered out when
 * zipping, extracting, snapshotting and applying. The current preset and its Saved/AutoSaved
 * version live in static properties mirrored to two marker files in the active workspace root, and
 * the static constructor reads them back.
 */
using Valrebex.Core.Configuration;
using Valrebex.Core.CrashRecovery;
using Valrebex.Core.Infrastructure;
using Valrebex.WPF.Views.Utilities;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Text.Json;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>
/// All state is static: the two current-baseline properties and files on disk, so every caller
/// shares one current preset and one version.
/// </summary>
public static class WorkspaceLayoutArchiveService
{
  public const string ManifestEntryName = "manifest.json";
  /// <summary>
  /// Shared by the manifest and auto-times JSON; the naming policy camel-cases manifest property
  /// names, and output is indented.
  /// </summary>
  private static readonly JsonSerializerOptions _jsonOptions= new() { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };
  /// <summary>
  /// Marker files written into the active workspace root; they carry the current preset file name
  /// and the Saved/AutoSaved version across restarts.
  /// </summary>
  const string _currentLayoutPresetStateFileName= ".current-layout-preset.txt";
  const string _currentLayoutVersionStateFileName= ".current-layout-version.txt";
  /// <summary>
  /// Lives directly in the autos directory, beside the per-baseline folders, and maps a baseline
  /// key to a round-trip ("o") timestamp string.
  /// </summary>
  const string _autoTimesFileName = "auto-times.json";

  /// <summary>Reserved factory preset name; never listed as a user preset.</summary>
  public const string ReservedResetPresetName = "Reset";

  /// <summary>Current workspace has no named baseline (Factory).</summary>
  public const string FactoryMarker = "<Factory>";

  /// <summary>
  /// Holds a bare file name such as "Work.qtl", the FactoryMarker, or empty for no baseline; after
  /// startup only SetCurrentLayoutPresetFileName changes it, and that also rewrites the marker
  /// file.
  /// </summary>
  public static string CurrentLayoutPresetFileName { get; private set; } = string.Empty;
  /// <summary>
  /// Stays Saved until the static constructor reads the version marker file.
  /// </summary>
  public static string CurrentLayoutVersion { get; private set; } = VersionSaved;

  /// <summary>Saved snapshot of the linked preset (the Save/Reset target).</summary>
  public const string VersionSaved = "Saved";

  /// <summary>Live edits on the linked preset that haven't been Saved yet.</summary>
  public const string VersionAutoSaved = "AutoSaved";
  public const string FileExtension = ".qtl";
  public const string DefaultPresetFileName = "Default.qtl";

  /// <summary>Sidecar in the shipped layouts folder that points to the development source folder of the presets.</summary>
  public const string SourcePathPointerFileName = "layouts.sourcepath";

  /// <summary>
  /// Runs once before first use, so both properties reflect the marker files left in the active
  /// workspace by the previous run; a missing or unreadable file falls back to empty and Saved.
  /// </summary>
  static WorkspaceLayoutArchiveService()
  {
    RestoreCurrentLayoutPresetFileNameFromActiveWorkspace();
    RestoreCurrentLayoutVersionFromActiveWorkspace();
  }

  /// <summary>Lists user presets merged with the shipped presets, ordered by priority and then newest first.</summary>
  public static IReadOnlyList<(string zipPath, WorkspaceLayoutManifest manifest)> ListSavedLayouts()
  {
    // Created up front so GetFiles below does not throw on a fresh install.
    Directory.CreateDirectory(WorkspaceLayoutPaths.PresetsDirectory);
    List<(string zipPath, WorkspaceLayoutManifest manifest)> list = new();

    foreach (string zipPath in Directory.GetFiles(WorkspaceLayoutPaths.PresetsDirectory, $"*{FileExtension}",
      SearchOption.TopDirectoryOnly))
    {
      // Reserved presets are filtered twice, by file name here and by manifest Name below, so a
      // manifest named "Reset" is hidden even when it is saved under another file name.
      if (IsReservedPresetFile(zipPath))
        continue;

      // Unreadable zips and zips without a manifest give null and are dropped instead of failing
      // the whole listing.
      WorkspaceLayoutManifest manifest = TryReadManifest(zipPath);
      if (manifest == null)
        continue;

      if (IsReservedPresetName(manifest.Name))
        continue;

      list.Add((zipPath, manifest));
    }

    IncludeShippedLayoutsInList(list);

    // Lower Priority values come first, and within equal priority the newest SavedUtc wins. For
    // example, priorities 1 (saved yesterday), 0 and 1 (saved today) sort as 0, then today's 1,
    // then yesterday's 1.
    return list.OrderBy(x => x.manifest.Priority).ThenByDescending(x => x.manifest.SavedUtc).ToList();
  }

  /// <summary>
  /// Returns null rather than throwing on any failure: an unopenable or corrupt archive, a missing
  /// manifest entry, or invalid JSON. The exception is only logged.
  /// </summary>
  public static WorkspaceLayoutManifest TryReadManifest(string zipPath)
  {
    try
    {
      using ZipArchive zip = ZipFile.OpenRead(zipPath);
      // GetEntry matches the full entry path, so the manifest must sit at the archive root.
      ZipArchiveEntry entry = zip.GetEntry(ManifestEntryName);
      if (entry == null)
        return null;

      using StreamReader reader = new StreamReader(entry.Open());
      return JsonSerializer.Deserialize<WorkspaceLayoutManifest>(reader.ReadToEnd(), _jsonOptions);
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "TryReadManifest");
      return null;
    }
  }

  /// <summary>
  /// Writes the manifest as the first entry, then every active workspace file except the filtered
  /// ones, and afterwards copies the preset to the shipped and development folders when they are
  /// known.
  /// </summary>
  public static void SaveActiveWorkspaceToZip(string zipPath, WorkspaceLayoutManifest manifest)
  {
    Directory.CreateDirectory(WorkspaceLayoutPaths.PresetsDirectory);
    // Mutates the caller's manifest object, so its SavedUtc reflects this save after the call
    // returns.
    manifest.SavedUtc = DateTime.UtcNow;
    // The saved preset becomes the current baseline before any file work, so the marker is already
    // updated even if archiving later throws.
    SetCurrentLayoutPresetFileName(Path.GetFileName(zipPath));
    // ZipFile.Open in Create mode fails when the file already exists, so the old archive is
    // removed first.
    if (File.Exists(zipPath))
      File.Delete(zipPath);

    string activeRoot = WorkspaceLayoutPaths.ActiveWorkspaceRoot;

    using (ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create))
    {
      string manifestJson = JsonSerializer.Serialize(manifest, _jsonOptions);
      using (StreamWriter manifestWriter = new StreamWriter(zip.CreateEntry(ManifestEntryName, CompressionLevel.Optimal).Open()))
        manifestWriter.Write(manifestJson);

      if (Directory.Exists(activeRoot))
      {
        foreach (string fullPath in Directory.GetFiles(activeRoot, "*", SearchOption.AllDirectories))
        {
          // The active root's own marker files are not filtered, so they travel inside the preset
          // and already name this preset because of the marker update above.
          string relative = Path.GetRelativePath(activeRoot, fullPath);
          // A stray manifest.json in the workspace is skipped so it cannot clash with the entry
          // written above.
          if (string.Equals(relative, ManifestEntryName, StringComparison.OrdinalIgnoreCase))
            continue;

          if (IsNavigatorWidthFile(relative))
            continue;

          if (IsNavigatorGridSettingsFile(relative))
            continue;

          if (IsReportSubfolderPath(relative))
            continue;

          // Zip entry names use forward slashes, so "Grid\Main.xml" on Windows is stored as
          // "Grid/Main.xml"; ExtractZipToActiveWorkspace converts them back.
          zip.CreateEntryFromFile(fullPath, relative.Replace(Path.DirectorySeparatorChar, '/'), CompressionLevel.Optimal);
        }
      }
    }

    TryPublishPresetSidecars(zipPath);
  }

  /// <summary>
  /// Order matters: top-level files are wiped, navigator grid files are read into memory, the grid
  /// folder is recreated with them, and only then are archive entries written over the tree.
  /// Subfolders other than the grid folder are not emptied, so their files that are absent from the
  /// archive remain.
  /// </summary>
  public static void ExtractZipToActiveWorkspace(string zipPath)
  {
    // The scope is disposed when the method exits, normally or by exception, so the apply is
    // tagged with this zip path for its whole run.
    using var crashScope = CrashContext.Begin(CrashOperationKind.ApplyPreset, zipPath);

    string activeRoot = WorkspaceLayoutPaths.ActiveWorkspaceRoot;
    Directory.CreateDirectory(activeRoot);
    SetCurrentLayoutPresetFileName(Path.GetFileName(zipPath));

    // Only top-level files are removed, and these include both marker files, including the one
    // just written; that is why the preset name is written again at the end.
    foreach (string file in Directory.GetFiles(activeRoot))
      File.Delete(file);

    // Must run before the grid folder is deleted below, or these app-wide grid settings would be
    // lost.
    Dictionary<string, byte[]> keptNavigatorGridFiles = PreserveNavigatorGridFiles();

    if (Directory.Exists(WorkspaceLayoutPaths.ActiveGridRoot))
      Directory.Delete(WorkspaceLayoutPaths.ActiveGridRoot, true);

    Directory.CreateDirectory(WorkspaceLayoutPaths.ActiveGridRoot);
    RestoreNavigatorGridFiles(keptNavigatorGridFiles);

    using ZipArchive zip = ZipFile.OpenRead(zipPath);
    foreach (ZipArchiveEntry entry in zip.Entries)
    {
      // An entry with an empty Name is a directory entry; folders are created as needed from file
      // paths instead.
      if (string.IsNullOrEmpty(entry.Name))
        continue;

      if (string.Equals(entry.FullName, ManifestEntryName, StringComparison.OrdinalIgnoreCase))
        continue;

      if (IsNavigatorWidthFile(entry.FullName))
        continue;

      if (IsNavigatorGridSettingsFile(entry.FullName))
        continue;

      if (IsReportSubfolderPath(entry.FullName))
        continue;

      // Entry names use '/' and are converted to the platform separator before they are combined
      // with the root.
      string targetPath = Path.Combine(activeRoot, entry.FullName.Replace('/', Path.DirectorySeparatorChar));
      // An entry whose resolved path lands outside the active root, such as "../x.txt", is skipped
      // rather than written.
      if (!IsInsideDirectory(activeRoot, targetPath))
        continue;

      string? directory = Path.GetDirectoryName(targetPath);
      if (!string.IsNullOrEmpty(directory))
        Directory.CreateDirectory(directory);

      entry.ExtractToFile(targetPath, true);
    }

    // The top-level wipe keeps subfolders, so a Report folder from before the apply would survive
    // without this cleanup; the width file at the root is removed the same way.
    TryDeleteNavigatorWidthFile(activeRoot);
    DeleteReportSubfolder(activeRoot);

    // Rewrites the marker file, which the wipe deleted and which an extracted copy from the
    // archive may have overwritten.
    SetCurrentLayoutPresetFileName(Path.GetFileName(zipPath));
  }

  /// <summary>
  /// Appends a separator to the root before the prefix test so that a sibling such as
  /// "C:\Work2\a.txt" does not count as inside the root "C:\Work"; GetFullPath collapses ".."
  /// segments first.
  /// </summary>
  static bool IsInsideDirectory(string root, string path)
  {
    string fullRoot = Path.GetFullPath(root)
      .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
    return Path.GetFullPath(path).StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// True for factory-internal presets that must NOT appear in the user-facing preset list
  /// (e.g. the reserved "Reset" factory preset). Identified by manifest Name, not filename.
  /// </summary>
  public static bool IsReservedPresetName(string? name)
  {
    // Null becomes empty and surrounding spaces are ignored, so " reset " matches
    // case-insensitively while "Reset2" does not.
    string trimmed = name?.Trim() ?? string.Empty;
    return string.Equals(trimmed, ReservedResetPresetName, StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>Navigator pane width is app-global; never stored inside a preset or its auto snapshot.</summary>
  static bool IsNavigatorWidthFile(string relativeOrFileName)
  {
    // Only the last path segment is compared, so the file is excluded at any depth.
    string name = Path.GetFileName(relativeOrFileName);
    return string.Equals(name, "NavigatorPaneWidth.txt", StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>Workspace-scoped <c>Report</c> subfolder: not stored or restored from presets.</summary>
  static bool IsReportSubfolderPath(string relative)
  {
    // Normalizes separators and a leading slash, so "Report", "\Report\x.txt" and "Report/x.txt"
    // all match, while "Reports/x.txt" does not because the prefix includes the slash.
    string r = relative.Replace('\\', '/').TrimStart('/');

    return r.Equals(
      @"Report",
      StringComparison.OrdinalIgnoreCase) || r.StartsWith(
      @"Report/",
      StringComparison.OrdinalIgnoreCase);
  }

  /// <summary>
  /// Removes the root-level Report folder and everything beneath it; does nothing when the folder
  /// is absent.
  /// </summary>
  static void DeleteReportSubfolder(string root)
  {
    string report = Path.Combine(root, "Report");
    if (Directory.Exists(report))
      Directory.Delete(report, recursive: true);
  }

  /// <summary>
  /// Grid settings of the navigator panels (FastLayout history, find, bookmarks and layout lists) stay with the app
  /// and are not snapshotted or restored with named presets. Matches on the file name only.
  /// </summary>
  public static bool IsNavigatorGridSettingsFile(string relativeOrFileName)
  {
    // A path ending in a separator yields an empty file name and is treated as not matching.
    string fileName = Path.GetFileName(relativeOrFileName);
    if (string.IsNullOrEmpty(fileName))
      return false;

    // Both conditions must hold: the name contains "FastLayout" and also one of the listed words,
    // all case-insensitive. For example "FastLayoutHistory.xml" matches, while "History.xml" and
    // "FastLayoutMain.xml" do not.
    return fileName.Contains("FastLayout", StringComparison.OrdinalIgnoreCase) &&
      (fileName.Contains("History", StringComparison.OrdinalIgnoreCase) ||
        fileName.Contains("Find", StringComparison.OrdinalIgnoreCase) ||
        fileName.Contains("Bookmarks", StringComparison.OrdinalIgnoreCase) ||
        fileName.Contains("Layouts", StringComparison.OrdinalIgnoreCase) ||
        fileName.Contains("ResultHistorySidePanel", StringComparison.OrdinalIgnoreCase) ||
        fileName.Contains("FindTextGridView", StringComparison.OrdinalIgnoreCase) ||
        fileName.Contains("ResultBookmarksSidePanel", StringComparison.OrdinalIgnoreCase) ||
        fileName.Contains("LayoutGridView", StringComparison.OrdinalIgnoreCase) ||
        fileName.Contains("NavigatorWindowsPanel", StringComparison.OrdinalIgnoreCase));
  }

  /// <summary>
  /// Failures are swallowed, and a width file left behind is not reported.
  /// </summary>
  static void TryDeleteNavigatorWidthFile(string root)
  {
    try
    {
      string path = Path.Combine(root, "NavigatorPaneWidth.txt");
      if (File.Exists(path))
        File.Delete(path);
    }
    catch
    {
    }
  }

  /// <summary>
  /// Reads only the top level of the grid folder into memory, keyed by file name, so callers can
  /// delete and recreate that folder and then write these bytes back. On error it logs and returns
  /// whatever was read so far.
  /// </summary>
  static Dictionary<string, byte[]> PreserveNavigatorGridFiles()
  {
    Dictionary<string, byte[]> kept = new();
    try
    {
      string fastLayout = WorkspaceLayoutPaths.ActiveGridRoot;
      if (!Directory.Exists(fastLayout))
        return kept;

      foreach (string file in Directory.GetFiles(fastLayout))
      {
        string name = Path.GetFileName(file);
        if (IsNavigatorGridSettingsFile(name))
          kept[name] = File.ReadAllBytes(file);
      }
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "PreserveNavigatorGridFiles");
    }

    return kept;
  }

  /// <summary>
  /// Writes the kept bytes back into the recreated grid folder and overwrites any file of the same
  /// name; a null or empty map does nothing.
  /// </summary>
  static void RestoreNavigatorGridFiles(Dictionary<string, byte[]> kept)
  {
    if (kept == null || kept.Count == 0)
      return;

    try
    {
      string fastLayout = WorkspaceLayoutPaths.ActiveGridRoot;
      Directory.CreateDirectory(fastLayout);
      foreach (KeyValuePair<string, byte[]> kv in kept)
        File.WriteAllBytes(Path.Combine(fastLayout, kv.Key), kv.Value);
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "RestoreNavigatorGridFiles");
    }
  }

  /// <summary>
  /// Folder and extension are stripped, so "C:\x\reset.qtl" is reserved, and so is "Reset" with no
  /// extension.
  /// </summary>
  public static bool IsReservedPresetFile(string zipPath)
  {
    string fileName = Path.GetFileNameWithoutExtension(zipPath);
    return IsReservedPresetName(fileName);
  }

  /// <summary>Name suggested when linking: current manifest name, else filename without ext (empty for reserved Reset).</summary>
  public static string GetSuggestedLayoutName()
  {
    // An empty marker or a reserved file name gives an empty suggestion.
    string file = CurrentLayoutPresetFileName;
    if (string.IsNullOrWhiteSpace(file) || IsReservedPresetFile(file))
      return string.Empty;

    // Looks only in the user presets directory. When the file is missing there or has no usable
    // manifest name, the bare file name is used, such as "Work" for "Work.qtl".
    string zipPath = Path.Combine(WorkspaceLayoutPaths.PresetsDirectory, file);
    WorkspaceLayoutManifest manifest = File.Exists(zipPath) ? TryReadManifest(zipPath) : null;
    if (!string.IsNullOrWhiteSpace(manifest?.Name) && !IsReservedPresetName(manifest.Name))
      return manifest.Name;

    return Path.GetFileNameWithoutExtension(file) ?? string.Empty;
  }

  /// <summary>Forget the current baseline. Disk preset files are untouched.</summary>
  public static void ClearCurrentLayoutPreset()
  {
    // The marker file is rewritten with an empty value as well.
    SetCurrentLayoutPresetFileName(string.Empty);
  }

  /// <summary>True when the current baseline is the Factory marker (no linked preset).</summary>
  public static bool IsCurrentFactory =>
    string.Equals(CurrentLayoutPresetFileName, FactoryMarker, StringComparison.Ordinal);

  /// <summary>Mark the current baseline as Factory.</summary>
  public static void SetCurrentToFactory()
  {
    // Stored as the literal marker text, which the setter's Path.GetFileName leaves unchanged
    // because it holds no separator.
    SetCurrentLayoutPresetFileName(FactoryMarker);
  }

  /// <summary>Replaces characters that are invalid in file names with '_' and trims the result.</summary>
  public static string SanitizeFileName(string name)
  {
    // Uses the platform's invalid-character set, so on Windows "A:B?" becomes "A_B_" and
    // "<Factory>" becomes "_Factory_"; other platforms replace fewer characters.
    char[] invalid = Path.GetInvalidFileNameChars();
    string cleaned = new(name.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    return cleaned.Trim();
  }

  /// <summary>
  /// Stable key for a preset (or Factory) used by the per-baseline auto-save routing and the per-baseline
  /// modified flag. Factory maps to <see cref="FactoryMarker"/>, named presets to their zip filename, and
  /// anything else to empty (callers should treat empty as "no auto-save target").
  /// </summary>
  public static string GetBaselineKey(string presetFileNameOrMarker)
  {
    // Whitespace-only input yields empty, and this class treats an empty key as nothing to do.
    if (string.IsNullOrWhiteSpace(presetFileNameOrMarker))
      return string.Empty;

    // Factory is matched exactly and case-sensitively, so "<factory>" falls through and is treated
    // as a file name.
    if (string.Equals(presetFileNameOrMarker, FactoryMarker, StringComparison.Ordinal))
      return FactoryMarker;

    // Any folder is stripped, so "C:\p\Work.qtl" and "Work.qtl" give the same key, "Work.qtl".
    return Path.GetFileName(presetFileNameOrMarker);
  }

  /// <summary>Auto snapshot lives under <c>Autos/&lt;sanitized baseline key&gt;</c> as an extracted tree of the workspace.</summary>
  public static string GetAutoDirectoryFor(string baselineKey)
  {
    if (string.IsNullOrWhiteSpace(baselineKey))
      return string.Empty;

    // Sanitizing lets the FactoryMarker serve as a folder name.
    string safe = SanitizeFileName(baselineKey);
    return Path.Combine(WorkspaceLayoutPaths.AutosDirectory, safe);
  }

  /// <summary>
  /// Never throws: a missing file, bad JSON or an I/O error yields an empty map, and errors are
  /// logged.
  /// </summary>
  static Dictionary<string, string> LoadAutoTimes()
  {
    try
    {
      string dir = WorkspaceLayoutPaths.AutosDirectory;
      Directory.CreateDirectory(dir);
      string path = Path.Combine(dir, _autoTimesFileName);
      if (!File.Exists(path))
        return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
      string json = File.ReadAllText(path);
      // Copies into a new dictionary because the deserialized one uses the default case-sensitive
      // comparer; after the copy, keys match regardless of case.
      return new Dictionary<string, string>(
        JsonSerializer.Deserialize<Dictionary<string, string>>(json, _jsonOptions) ?? new Dictionary<string, string>(),
        StringComparer.OrdinalIgnoreCase);
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "LoadAutoTimes");
      return new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
    }
  }

  /// <summary>
  /// Overwrites the whole auto-times file with the given map. Failures are only logged, and
  /// GetAutoSavedUtc then falls back to file times.
  /// </summary>
  static void SaveAutoTimes(Dictionary<string, string> map)
  {
    try
    {
      string dir = WorkspaceLayoutPaths.AutosDirectory;
      Directory.CreateDirectory(dir);
      string path = Path.Combine(dir, _autoTimesFileName);
      string json = JsonSerializer.Serialize(map, _jsonOptions);
      File.WriteAllText(path, json);
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "SaveAutoTimes");
    }
  }

  /// <summary>UTC → local; null if input is null / MinValue.</summary>
  public static DateTime? ToLocalDisplay(DateTime? utc)
  {
    // default here is DateTime.MinValue, so an unset time shows nothing instead of year 1.
    if (!utc.HasValue || utc.Value == default)
      return null;

    // AsUtc runs first, so an Unspecified value is taken as UTC rather than as local time.
    return AsUtc(utc.Value).ToLocalTime();
  }

  /// <summary>Best-effort UTC timestamp of the per-baseline auto snapshot; null if no snapshot exists.</summary>
  public static DateTime? GetAutoSavedUtc(string baselineKey)
  {
    if (string.IsNullOrWhiteSpace(baselineKey))
      return null;

    // The stored time wins; the folder scan below runs only when the key is absent or its text
    // does not parse.
    Dictionary<string, string> times = LoadAutoTimes();
    if (times.TryGetValue(baselineKey, out string stored) &&
      DateTime.TryParse(stored,
        CultureInfo.InvariantCulture,
        DateTimeStyles.RoundtripKind, out DateTime normalized))
    {
      // RoundtripKind keeps the kind carried by the "o" text: a trailing Z parses as Utc, an
      // offset parses as Local and is converted back here, and text without either is relabeled as
      // Utc.
      return AsUtc(normalized);
    }

    try
    {
      string dir = GetAutoDirectoryFor(baselineKey);
      if (Directory.Exists(dir))
      {
        // Falls back to the newest last-write time among all files in the snapshot folder;
        // auto-times.json sits outside that folder, so it does not affect the result.
        FileInfo newest = Directory.EnumerateFiles(dir, "*", SearchOption.AllDirectories)
          .Select(f => new FileInfo(f))
          .OrderByDescending(fi => fi.LastWriteTimeUtc)
          .FirstOrDefault();
        if (newest != null)
          return newest.LastWriteTimeUtc;
      }
    }
    catch
    {
    }

    return null;
  }

  /// <summary>
  /// Utc is kept and Local is converted, while Unspecified is relabeled as Utc without shifting the
  /// clock value.
  /// </summary>
  static DateTime AsUtc(DateTime dt) => dt.Kind switch
  {
    DateTimeKind.Utc => dt,
    DateTimeKind.Local => dt.ToUniversalTime(),
    _ => DateTime.SpecifyKind(dt, DateTimeKind.Utc)
  };

  public static void SetAutoSavedUtc(string baselineKey, DateTime utc)
  {
    if (string.IsNullOrWhiteSpace(baselineKey))
      return;

    // Read-modify-write, so the times stored for other keys are kept.
    Dictionary<string, string> map = LoadAutoTimes();
    // The "o" format round-trips exactly and is the form GetAutoSavedUtc parses back.
    map[baselineKey] = utc.ToString("o");
    SaveAutoTimes(map);
  }

  /// <summary>True iff there is at least one entry under the baseline's auto directory.</summary>
  public static bool HasAutoSnapshot(string baselineKey)
  {
    if (string.IsNullOrWhiteSpace(baselineKey))
      return false;

    string dir = GetAutoDirectoryFor(baselineKey);
    try
    {
      // Any entry counts, including an empty subfolder; an empty folder, such as one left by a
      // snapshot taken with no active workspace, counts as no snapshot.
      return Directory.Exists(dir) && Directory.EnumerateFileSystemEntries(dir).Any();
    }
    catch
    {
      return false;
    }
  }

  /// <summary>Copy current active workspace tree into <c>Autos/&lt;baselineKey&gt;</c>, replacing any prior snapshot. No-op for empty keys.</summary>
  public static void SnapshotCurrentAsAutoFor(string baselineKey)
  {
    if (string.IsNullOrWhiteSpace(baselineKey))
      return;

    try
    {
      // The previous snapshot is deleted before copying, so files that have left the workspace do
      // not linger in the new one.
      string target = GetAutoDirectoryFor(baselineKey);
      if (Directory.Exists(target))
        Directory.Delete(target, true);
      Directory.CreateDirectory(target);

      string source = WorkspaceLayoutPaths.ActiveWorkspaceRoot;
      // With no active workspace, the freshly created empty folder remains, and HasAutoSnapshot
      // reports that as no snapshot.
      if (!Directory.Exists(source))
        return;

      foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
      {
        // The marker files in the active root are copied too, so applying this snapshot later
        // brings them back along with the layout.
        string rel = Path.GetRelativePath(source, file);
        if (IsNavigatorWidthFile(rel))
          continue;

        if (IsNavigatorGridSettingsFile(rel))
          continue;

        if (IsReportSubfolderPath(rel))
          continue;

        string destinationFilePath = Path.Combine(
          target,
          rel.Replace('\\', '/'));
        string? directory = Path.GetDirectoryName(destinationFilePath);
        if (!string.IsNullOrEmpty(directory))
          Directory.CreateDirectory(directory);
        // Any failure stops the copy partway, is logged, and leaves a partial snapshot.
        File.Copy(file, destinationFilePath, true);
      }
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "SnapshotCurrentAsAutoFor");
    }
  }

  /// <summary>Remove the auto snapshot for <paramref name="baselineKey"/> (used on Reset / successful Save).</summary>
  public static void ClearAutoSnapshot(string baselineKey)
  {
    // Both the folder and the stored time are removed, so GetAutoSavedUtc cannot report a time for
    // a cleared snapshot.
    if (string.IsNullOrWhiteSpace(baselineKey))
      return;

    try
    {
      string dir = GetAutoDirectoryFor(baselineKey);
      if (Directory.Exists(dir))
        Directory.Delete(dir, true);

      Dictionary<string, string> map = LoadAutoTimes();
      // The times file is rewritten only when the key was actually present.
      if (map.Remove(baselineKey))
        SaveAutoTimes(map);
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "ClearAutoSnapshot");
    }
  }

  /// <summary>Replace zip's manifest with the result of <paramref name="update"/>; preserves other entries.</summary>
  public static bool TryUpdateManifest(string zipPath, Func<WorkspaceLayoutManifest, WorkspaceLayoutManifest?> update)
  {
    // Returns false without changing the archive when the file is missing, has no readable
    // manifest, or any step throws.
    try
    {
      if (!File.Exists(zipPath))
        return false;

      WorkspaceLayoutManifest existing = TryReadManifest(zipPath);
      if (existing == null)
        return false;

      // An update that returns null keeps the existing manifest, and the archive is still
      // rewritten with the same content.
      WorkspaceLayoutManifest newManifest = update(existing) ?? existing;

      // The new archive is built in a temporary file beside the preset because the source stays
      // open for reading while entries are copied.
      string tempPath = Path.Combine(Path.GetDirectoryName(zipPath), Guid.NewGuid().ToString() + ".tmp");

      using (ZipArchive src = ZipFile.OpenRead(zipPath))
      using (ZipArchive dst = ZipFile.Open(tempPath, ZipArchiveMode.Create))
      {
        string manifestJson = JsonSerializer.Serialize(newManifest, _jsonOptions);
        // The new manifest is written first, then every other entry is copied byte for byte with
        // its original timestamp.
        using (StreamWriter w = new StreamWriter(dst.CreateEntry(ManifestEntryName, CompressionLevel.Optimal).Open()))
          w.Write(manifestJson);

        foreach (ZipArchiveEntry entry in src.Entries)
        {
          if (string.Equals(entry.FullName, ManifestEntryName, StringComparison.OrdinalIgnoreCase))
            continue;

          ZipArchiveEntry dstEntry = dst.CreateEntry(entry.FullName, CompressionLevel.Optimal);
          dstEntry.LastWriteTime = entry.LastWriteTime;
          using Stream srcStream = entry.Open();
          using Stream dstStream = dstEntry.Open();
          srcStream.CopyTo(dstStream);
        }
      }

      // The copy with overwrite replaces the preset's contents, and the temporary file is then
      // removed.
      File.Copy(tempPath, zipPath, true);
      File.Delete(tempPath);
      // Keeps the shipped and development copies in step with the updated manifest.
      TryPublishPresetSidecars(zipPath);
      return true;
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "TryUpdateManifest");
      return false;
    }
  }

  /// <summary>Copies preset <paramref name="writtenPath"/> into the shipped layouts folder and, when known, the development source folder. No-op if reserved, missing, or not a <c>*.qtl</c>.</summary>
  static void TryPublishPresetSidecars(string writtenPath)
  {
    // Only existing files with the preset extension are published; the comparison ignores case, so
    // "X.QTL" qualifies.
    if (string.IsNullOrWhiteSpace(writtenPath) ||
      !string.Equals(Path.GetExtension(writtenPath), FileExtension, StringComparison.OrdinalIgnoreCase) ||
      !File.Exists(writtenPath))
      return;

    try
    {
      string leaf = Path.GetFileName(writtenPath);
      if (string.IsNullOrEmpty(leaf) || IsReservedPresetFile(leaf))
        return;

      // The shipped folder is created if needed; with no known application path this step is
      // skipped.
      if (!string.IsNullOrEmpty(ShippedLayoutsDirectory))
      {
        Directory.CreateDirectory(ShippedLayoutsDirectory);
        CopyIfDifferentPath(writtenPath, Path.Combine(ShippedLayoutsDirectory, leaf));
      }

      string? sourceDirectory = TryGetDevelopmentSourceDirectory();
      if (!string.IsNullOrEmpty(sourceDirectory))
      {
        Directory.CreateDirectory(sourceDirectory);
        CopyIfDifferentPath(writtenPath, Path.Combine(sourceDirectory, leaf));
      }
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "TryPublishPresetSidecars");
    }
  }

  /// <summary>
  /// File.Copy throws when source and destination are the same file, which happens when the written
  /// preset already lives in the target folder.
  /// </summary>
  static void CopyIfDifferentPath(string source, string dest)
  {
    if (string.Equals(Path.GetFullPath(source), Path.GetFullPath(dest), StringComparison.OrdinalIgnoreCase))
      return;

    File.Copy(source, dest, overwrite: true);
  }

  static bool IsExistingFile(string? path)
  {
    // Null or whitespace counts as absent without a call to File.Exists.
    return !string.IsNullOrWhiteSpace(path) && File.Exists(path);
  }

  /// <summary>Overwrite a preset zip with the current active workspace; preserves the manifest name when present.</summary>
  public static void OverwritePresetFromActive(string zipPath)
  {
    // Errors are logged and swallowed, so callers get no signal of failure.
    try
    {
      if (string.IsNullOrWhiteSpace(zipPath))
        return;

      string originalPath = zipPath;
      // The target is always the user presets directory, even when a shipped path is given; only
      // the file name is kept.
      zipPath = Path.Combine(WorkspaceLayoutPaths.PresetsDirectory, Path.GetFileName(zipPath));

      // The manifest comes from the user copy first, then from the given path, such as a shipped
      // preset, and otherwise a new one is built from the file name with priority 1.
      WorkspaceLayoutManifest manifest =
        (File.Exists(zipPath) ? TryReadManifest(zipPath) : null) ??
          (File.Exists(originalPath) ? TryReadManifest(originalPath) : null);
      if (manifest == null)
        manifest = new WorkspaceLayoutManifest
        {
          Name = Path.GetFileNameWithoutExtension(zipPath) ?? "Layout",
          Priority = 1
        };

      manifest.SavedUtc = DateTime.UtcNow;

      // SaveActiveWorkspaceToZip makes the saved file the current baseline, so the previous marker
      // is captured here to keep the current baseline unchanged when another preset is
      // overwritten.
      string originalPresetBaseline = CurrentLayoutPresetFileName;
      SaveActiveWorkspaceToZip(zipPath, manifest);

      string savedFileName = Path.GetFileName(zipPath);
      // When the overwritten preset was already current, the marker set by the save is left as is.
      if (!string.Equals(originalPresetBaseline, savedFileName, StringComparison.OrdinalIgnoreCase))
      {
        SetCurrentLayoutPresetFileName(originalPresetBaseline);
      }
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "OverwritePresetFromActive");
    }
  }

  /// <summary>Overwrite the Default preset with the current workspace; the on-disk filename is preserved even if the manifest name differs.</summary>
  public static void SaveDefaultPresetFromActive()
  {
    string defaultPath = Path.Combine(WorkspaceLayoutPaths.PresetsDirectory, DefaultPresetFileName);
    OverwritePresetFromActive(defaultPath);
    // The Default preset's auto snapshot is discarded because the saved preset now holds the
    // current state.
    ClearAutoSnapshot(GetBaselineKey(Path.GetFileName(defaultPath)));
  }

  /// <summary>Extract the Default preset zip into the active workspace and reset version to Saved.</summary>
  public static bool TryLoadDefaultPresetToActive()
  {
    // Null when neither the shipped nor the user Default exists, and nothing is changed then.
    string? zipPath = TryGetDefaultPresetPath();
    if (zipPath == null)
      return false;

    ExtractZipToActiveWorkspace(zipPath);
    // The extract leaves the in-memory version untouched, so it is reset to Saved here.
    SetCurrentLayoutVersion(VersionSaved);
    return true;
  }

  /// <summary>
  /// Bring up a preset baseline. Preference order: per-baseline Auto snapshot (if any) -> the named preset zip
  /// -> no baseline. Factory without an Auto snapshot only sets the Factory marker.
  /// </summary>
  /// <param name="presetFileNameOrMarker">Zip filename, or <see cref="FactoryMarker"/> for Factory.</param>
  /// <param name="preferAuto">When false, skip the Auto snapshot and load the named preset only.</param>
  public static void LoadBaseline(string presetFileNameOrMarker, bool preferAuto = true)
  {
    // An empty or whitespace argument gives an empty key, and the method then does nothing.
    string key = GetBaselineKey(presetFileNameOrMarker);
    if (string.IsNullOrWhiteSpace(key))
      return;

    try
    {
      // On the snapshot path the marker is set to the key itself. Any failure is logged, and the
      // code falls through to the Factory or named-preset handling below.
      if (preferAuto && HasAutoSnapshot(key))
      {
        ApplyAutoDirectoryToActive(GetAutoDirectoryFor(key));
        SetCurrentLayoutPresetFileName(key);
        return;
      }
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "LoadBaseline");
    }

    // Factory has no archive, so without a usable snapshot only the marker changes.
    if (key.Equals(FactoryMarker, StringComparison.Ordinal))
    {
      SetCurrentToFactory();
      return;
    }

    // ResolveNamedPresetZipPath chooses the shipped or the user copy; when neither exists the
    // baseline is cleared without touching the workspace.
    string zipPath = ResolveNamedPresetZipPath(key);
    if (File.Exists(zipPath))
      ExtractZipToActiveWorkspace(zipPath);
    else
      ClearCurrentLayoutPreset();
  }

  /// <summary>Apply an Auto snapshot by replacing the active workspace entirely (auto is the full-state baseline).</summary>
  public static void ApplyAutoSnapshotToActive(string baselineKey)
  {
    // The in-memory preset marker is not set here; the marker files come back only if the snapshot
    // contained them.
    ApplyAutoDirectoryToActive(GetAutoDirectoryFor(baselineKey));
  }

  /// <summary>Reload the original preset for a baseline; clears the per-baseline auto snapshot first.</summary>
  public static void ResetBaselineToSaved(string presetFileNameOrMarker)
  {
    string key = GetBaselineKey(presetFileNameOrMarker);
    // Clearing first means a later LoadBaseline cannot pick up the discarded edits.
    ClearAutoSnapshot(key);

    if (key.Equals(FactoryMarker, StringComparison.Ordinal))
    {
      SetCurrentToFactory();
      return;
    }

    // An empty key resolves to the presets folder itself, which File.Exists reports as missing, so
    // the baseline is cleared.
    string path = ResolveNamedPresetZipPath(key);
    if (File.Exists(path))
      ExtractZipToActiveWorkspace(path);
    else
      ClearCurrentLayoutPreset();
  }

  /// <summary>
  /// Mirrors ExtractZipToActiveWorkspace but copies from a plain folder: wipe the top-level files,
  /// keep navigator grid files across the grid-folder rebuild, then copy. When the snapshot folder
  /// is missing, the active workspace stays wiped.
  /// </summary>
  static void ApplyAutoDirectoryToActive(string autoDir)
  {
    string activeRoot = WorkspaceLayoutPaths.ActiveWorkspaceRoot;
    Directory.CreateDirectory(activeRoot);
    foreach (string file in Directory.GetFiles(activeRoot))
      File.Delete(file);

    Dictionary<string, byte[]> kept = PreserveNavigatorGridFiles();
    if (Directory.Exists(WorkspaceLayoutPaths.ActiveGridRoot))
      Directory.Delete(WorkspaceLayoutPaths.ActiveGridRoot, true);

    Directory.CreateDirectory(WorkspaceLayoutPaths.ActiveGridRoot);
    RestoreNavigatorGridFiles(kept);

    if (!Directory.Exists(autoDir))
      return;

    foreach (string file in Directory.GetFiles(autoDir, "*", SearchOption.AllDirectories))
    {
      string rel = Path.GetRelativePath(autoDir, file);
      if (IsNavigatorWidthFile(rel))
        continue;

      if (IsNavigatorGridSettingsFile(rel))
        continue;

      if (IsReportSubfolderPath(rel))
        continue;

      // Relative paths are converted to the platform separator before they are combined with the
      // active root.
      string destinationFilePath = Path.Combine(activeRoot, rel.Replace('/', Path.DirectorySeparatorChar));
      string? directory = Path.GetDirectoryName(destinationFilePath);
      if (!string.IsNullOrEmpty(directory))
        Directory.CreateDirectory(directory);
      File.Copy(file, destinationFilePath, true);
    }

    TryDeleteNavigatorWidthFile(activeRoot);
    DeleteReportSubfolder(activeRoot);
  }

  /// <summary>
  /// A missing, blank or unreadable marker means no baseline, and only the file-name part of the
  /// stored text is kept.
  /// </summary>
  static void RestoreCurrentLayoutPresetFileNameFromActiveWorkspace()
  {
    try
    {
      string statePath = GetCurrentLayoutPresetStateFilePath();
      if (!File.Exists(statePath))
      {
        CurrentLayoutPresetFileName = string.Empty;
        return;
      }

      string saved = File.ReadAllText(statePath).Trim();
      if (string.IsNullOrWhiteSpace(saved))
      {
        CurrentLayoutPresetFileName = string.Empty;
        return;
      }

      CurrentLayoutPresetFileName = Path.GetFileName(saved);
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "RestoreCurrentLayoutPresetFileNameFromActiveWorkspace");
      CurrentLayoutPresetFileName = string.Empty;
    }
  }

  /// <summary>
  /// Whitespace becomes empty and any folder part is dropped, then the value is persisted at once,
  /// so memory and the marker file agree after each call unless the write fails.
  /// </summary>
  static void SetCurrentLayoutPresetFileName(string fileName)
  {
    CurrentLayoutPresetFileName = string.IsNullOrWhiteSpace(fileName) ? string.Empty : Path.GetFileName(fileName);
    PersistCurrentLayoutPresetFileName();
  }

  /// <summary>
  /// The active root is created first because the marker can be written before any workspace
  /// exists; write errors are only logged.
  /// </summary>
  static void PersistCurrentLayoutPresetFileName()
  {
    try
    {
      Directory.CreateDirectory(WorkspaceLayoutPaths.ActiveWorkspaceRoot);
      File.WriteAllText(GetCurrentLayoutPresetStateFilePath(), CurrentLayoutPresetFileName);
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "PersistCurrentLayoutPresetFileName");
    }
  }

  static string GetCurrentLayoutPresetStateFilePath()
  {
    return Path.Combine(WorkspaceLayoutPaths.ActiveWorkspaceRoot, _currentLayoutPresetStateFileName);
  }

  /// <summary>
  /// Any text other than AutoSaved, compared case-insensitively, reads as Saved, so a damaged
  /// marker falls back to Saved.
  /// </summary>
  static void RestoreCurrentLayoutVersionFromActiveWorkspace()
  {
    try
    {
      string statePath = GetCurrentLayoutVersionStateFilePath();
      if (!File.Exists(statePath))
      {
        CurrentLayoutVersion = VersionSaved;
        return;
      }

      string saved = File.ReadAllText(statePath).Trim();
      CurrentLayoutVersion = string.Equals(saved, VersionAutoSaved, StringComparison.OrdinalIgnoreCase)
        ? VersionAutoSaved
        : VersionSaved;
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "RestoreCurrentLayoutVersionFromActiveWorkspace");
      CurrentLayoutVersion = VersionSaved;
    }
  }

  /// <summary>Set the current version marker (Saved or AutoSaved) without clearing the workspace.</summary>
  public static void SetCurrentLayoutVersion(string version)
  {
    // Normalizes the same way as the restore, so "autosaved" is stored as "AutoSaved" and anything
    // else as "Saved".
    CurrentLayoutVersion = string.Equals(version, VersionAutoSaved, StringComparison.OrdinalIgnoreCase)
      ? VersionAutoSaved
      : VersionSaved;
    PersistCurrentLayoutVersion();
  }

  /// <summary>Set both the current baseline marker and version together. Used after load/save transitions.</summary>
  public static void SetCurrentBaseline(string keyOrMarker, string version)
  {
    // Two separate writes, with the preset marker persisted before the version.
    SetCurrentLayoutPresetFileName(keyOrMarker);
    SetCurrentLayoutVersion(version);
  }

  static void PersistCurrentLayoutVersion()
  {
    try
    {
      Directory.CreateDirectory(WorkspaceLayoutPaths.ActiveWorkspaceRoot);
      File.WriteAllText(GetCurrentLayoutVersionStateFilePath(), CurrentLayoutVersion);
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "PersistCurrentLayoutVersion");
    }
  }

  static string GetCurrentLayoutVersionStateFilePath()
  {
    return Path.Combine(WorkspaceLayoutPaths.ActiveWorkspaceRoot, _currentLayoutVersionStateFileName);
  }

  /// <summary>Folder containing shipped .qtl files (next to the executable, under <c>Layouts/</c>).</summary>
  public static string ShippedLayoutsDirectory
  {
    get
    {
      // Empty when no application path is known, which makes the shipped paths below empty and
      // turns off shipped lookups.
      if (!string.IsNullOrEmpty(Paths.ApplicationPath))
        return Path.Combine(Paths.ApplicationPath, "Layouts");

      return string.Empty;
    }
  }
  /// <summary>Path to the shipped <see cref="DefaultPresetFileName"/> (installer default).</summary>
  public static string ShippedDefaultPresetPath =>
    string.IsNullOrEmpty(ShippedLayoutsDirectory)
      ? string.Empty
      : Path.Combine(ShippedLayoutsDirectory, DefaultPresetFileName);

  /// <summary>Path to the shipped <see cref="SourcePathPointerFileName"/> sidecar.</summary>
  public static string ShippedLayoutsSourcePathPointerPath =>
    string.IsNullOrEmpty(ShippedLayoutsDirectory)
      ? string.Empty
      : Path.Combine(ShippedLayoutsDirectory, SourcePathPointerFileName);

  /// <summary>True when <paramref name="zipPath"/> is a shipped preset inside <see cref="ShippedLayoutsDirectory"/>.</summary>
  public static bool IsShippedPreset(string zipPath)
  {
    if (string.IsNullOrWhiteSpace(zipPath) || string.IsNullOrEmpty(ShippedLayoutsDirectory))
      return false;

    try
    {
      // GetFullPath resolves relative and ".." segments first, and the appended separator stops
      // "Layouts2\x.qtl" from matching the "Layouts" folder.
      string full = Path.GetFullPath(zipPath);
      string shippedRoot = Path.GetFullPath(ShippedLayoutsDirectory)
        .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;

      return full.StartsWith(shippedRoot, StringComparison.OrdinalIgnoreCase) &&
        string.Equals(Path.GetExtension(full), FileExtension, StringComparison.OrdinalIgnoreCase);
    }
    catch
    {
      return false;
    }
  }

  /// <summary>Picks the shipped or the user preset path, whichever exists, trying the preferred one first; null when neither exists.</summary>
  public static string? ResolveDefaultPresetPath(string? shippedPath, string userPresetPath, bool preferShipped)
  {
    // With both files present, preferShipped true returns the shipped path and false returns the
    // user path; with only one present, that one is returned either way.
    if (preferShipped)
    {
      if (IsExistingFile(shippedPath))
        return shippedPath;

      return IsExistingFile(userPresetPath) ? userPresetPath : null;
    }

    if (IsExistingFile(userPresetPath))
      return userPresetPath;

    return IsExistingFile(shippedPath) ? shippedPath : null;
  }

  /// <summary>
  /// Adds shipped presets to the user presets, matched by file name. When <paramref name="preferShipped"/> is true a shipped
  /// preset replaces a user preset of the same file name; otherwise it is only added when no such user preset exists.
  /// </summary>
  public static List<(string zipPath, WorkspaceLayoutManifest manifest)> MergeShippedLayouts(
    IReadOnlyList<(string zipPath, WorkspaceLayoutManifest manifest)> userLayouts,
    IReadOnlyList<(string zipPath, WorkspaceLayoutManifest manifest)> shippedLayouts,
    bool preferShipped)
  {
    // Copied so the caller's list stays unchanged; user presets come first, then shipped
    // additions, and ListSavedLayouts sorts afterwards.
    List<(string zipPath, WorkspaceLayoutManifest manifest)> merged = userLayouts.ToList();

    foreach ((string zipPath, WorkspaceLayoutManifest manifest) shipped in shippedLayouts)
    {
      string fileName = Path.GetFileName(shipped.zipPath);
      // Matching uses the file name only, ignoring case and folder, so a shipped "Default.qtl"
      // pairs with the user's "default.qtl".
      int existingIndex = merged.FindIndex(x =>
        string.Equals(Path.GetFileName(x.zipPath), fileName, StringComparison.OrdinalIgnoreCase));

      if (preferShipped)
      {
        // Removing and then appending moves a replaced entry to the end; the later sort decides
        // the final order.
        if (existingIndex >= 0)
          merged.RemoveAt(existingIndex);

        merged.Add(shipped);
      }
      else if (existingIndex < 0)
      {
        merged.Add(shipped);
      }
    }

    return merged;
  }

  /// <summary>
  /// The shipped Default is preferred only while a development source pointer resolves; otherwise
  /// the user's copy wins and the shipped one is the fallback.
  /// </summary>
  public static string? TryGetDefaultPresetPath()
  {
    return ResolveDefaultPresetPath(
      IsExistingFile(ShippedDefaultPresetPath) ? ShippedDefaultPresetPath : null,
      Path.Combine(WorkspaceLayoutPaths.PresetsDirectory, DefaultPresetFileName),
      TryGetDevelopmentSourceDirectory() != null);
  }

  /// <summary>
  /// The pointer file sits in the shipped layouts folder and names either a folder or a file whose
  /// folder is used. Anything else, including a missing target or a read error, gives null.
  /// </summary>
  public static string? TryGetDevelopmentSourceDirectory()
  {
    try
    {
      string pointerPath = ShippedLayoutsSourcePathPointerPath;
      if (string.IsNullOrEmpty(pointerPath) || !File.Exists(pointerPath))
        return null;

      string recorded = File.ReadAllText(pointerPath).Trim();
      if (string.IsNullOrWhiteSpace(recorded))
        return null;

      if (Directory.Exists(recorded))
        return recorded;

      if (File.Exists(recorded))
        return Path.GetDirectoryName(recorded);

      return null;
    }
    catch (Exception ex)
    {
      Logging.Exception(ex, "TryGetDevelopmentSourceDirectory");
      return null;
    }
  }

  /// <summary>Resolve a preset filename to the zip path used by ExtractZipToActiveWorkspace.</summary>
  static string ResolveNamedPresetZipPath(string key)
  {
    // Uses the same preference rule as the Default preset: the shipped copy of this file name wins
    // only while a development source pointer resolves. When neither file exists, the user path is
    // still returned so callers can test it with File.Exists.
    string? shipped = string.IsNullOrEmpty(ShippedLayoutsDirectory)
      ? null
      : Path.Combine(ShippedLayoutsDirectory, key);
    string local = Path.Combine(WorkspaceLayoutPaths.PresetsDirectory, key);
    return ResolveDefaultPresetPath(IsExistingFile(shipped) ? shipped : null, local, TryGetDevelopmentSourceDirectory() != null) ?? local;
  }

  /// <summary>
  /// Replaces the list contents in place, so ListSavedLayouts keeps using the same list.
  /// </summary>
  static void IncludeShippedLayoutsInList(List<(string zipPath, WorkspaceLayoutManifest manifest)> list)
  {
    List<(string zipPath, WorkspaceLayoutManifest manifest)> shipped = ListShippedLayouts();
    if (shipped.Count == 0)
      return;

    List<(string zipPath, WorkspaceLayoutManifest manifest)> merged =
      MergeShippedLayouts(list, shipped, TryGetDevelopmentSourceDirectory() != null);

    list.Clear();
    list.AddRange(merged);
  }

  /// <summary>
  /// Applies the same reserved-name and manifest filters as the user listing; a missing shipped
  /// folder yields an empty list.
  /// </summary>
  static List<(string zipPath, WorkspaceLayoutManifest manifest)> ListShippedLayouts()
  {
    List<(string zipPath, WorkspaceLayoutManifest manifest)> list = new();
    string dir = ShippedLayoutsDirectory;
    if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
      return list;

    foreach (string zipPath in Directory.GetFiles(dir, $"*{FileExtension}", SearchOption.TopDirectoryOnly))
    {
      if (IsReservedPresetFile(zipPath))
        continue;

      WorkspaceLayoutManifest manifest = TryReadManifest(zipPath);
      if (manifest == null)
        continue;

      if (IsReservedPresetName(manifest.Name))
        continue;

      list.Add((zipPath, manifest));
    }

    return list;
  }
}
