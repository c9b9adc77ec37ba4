using System.IO.Compression;
using System.Text.Json;
using Valrebex.Core.Configuration;
using Valrebex.Core.Infrastructure;

namespace Valrebex.WPF.Views.Utilities;

/// <summary>Folders of the method editor's layouts: its active state, saved presets and auto snapshots.</summary>
public static class MethodEditorLayoutPaths
{
	public static string ActiveRoot => Path.Combine(Paths.UserSettingsPath, "MethodEditor", "Workspace");

	public static string PresetsDirectory => Path.Combine(Paths.UserSettingsPath, "MethodEditor", "Presets");

	public static string AutosDirectory => Path.Combine(Paths.UserSettingsPath, "MethodEditor", "Autos");
}

/// <summary>
/// Saved method editor layouts: <c>.qtl</c> archives of the method editor's active state with the same
/// manifest as workspace presets, plus one auto snapshot per preset of the state last left there.
/// </summary>
public static class MethodEditorLayoutArchiveService
{
	private const string CurrentPresetStateFileName = ".current-layout-preset.txt";

	private static readonly JsonSerializerOptions JsonOptions = new() { WriteIndented = true, PropertyNamingPolicy = JsonNamingPolicy.CamelCase };

	/// <summary>File name of the preset the active state was loaded from or saved to; empty when none.</summary>
	public static string CurrentPresetFileName
	{
		get
		{
			try
			{
				string path = Path.Combine(MethodEditorLayoutPaths.ActiveRoot, CurrentPresetStateFileName);
				return File.Exists(path) ? Path.GetFileName(File.ReadAllText(path).Trim()) : string.Empty;
			}
			catch (Exception ex)
			{
				Logging.Exception(ex, "MethodEditorLayoutArchiveService.CurrentPresetFileName");
				return string.Empty;
			}
		}
	}

	/// <summary>Saved presets ordered by priority, then newest first.</summary>
	public static IReadOnlyList<(string filePath, WorkspaceLayoutManifest manifest)> ListSavedLayouts()
	{
		var list = new List<(string, WorkspaceLayoutManifest)>();
		string dir = MethodEditorLayoutPaths.PresetsDirectory;
		if (!Directory.Exists(dir))
			return list;
		foreach (string path in Directory.GetFiles(dir, "*" + WorkspaceLayoutArchiveService.FileExtension))
		{
			if (TryReadManifest(path) is { } manifest)
				list.Add((path, manifest));
		}
		return list.OrderBy(x => x.Item2.Priority).ThenByDescending(x => x.Item2.SavedUtc).ToList();
	}

	public static WorkspaceLayoutManifest? TryReadManifest(string zipPath)
		=> File.Exists(zipPath) ? WorkspaceLayoutArchiveService.TryReadManifest(zipPath) : null;

	public static string SanitizeFileName(string name) => WorkspaceLayoutArchiveService.SanitizeFileName(name);

	/// <summary>The preset's file name; empty for a blank name.</summary>
	public static string GetBaselineKey(string? presetFileName)
		=> string.IsNullOrWhiteSpace(presetFileName) ? string.Empty : Path.GetFileName(presetFileName);

	/// <summary>Writes the active state and the manifest into <paramref name="zipPath"/>, which becomes the current preset.</summary>
	public static void SaveActiveWorkspaceToZip(string zipPath, WorkspaceLayoutManifest manifest)
	{
		Directory.CreateDirectory(Path.GetDirectoryName(zipPath)!);
		manifest.SavedUtc = DateTime.UtcNow;
		SetCurrentPresetFileName(Path.GetFileName(zipPath));
		if (File.Exists(zipPath))
			File.Delete(zipPath);

		string activeRoot = MethodEditorLayoutPaths.ActiveRoot;
		using ZipArchive zip = ZipFile.Open(zipPath, ZipArchiveMode.Create);
		using (var writer = new StreamWriter(zip.CreateEntry(WorkspaceLayoutArchiveService.ManifestEntryName).Open()))
			writer.Write(JsonSerializer.Serialize(manifest, JsonOptions));
		if (!Directory.Exists(activeRoot))
			return;
		foreach (string file in Directory.GetFiles(activeRoot, "*", SearchOption.AllDirectories))
		{
			string relative = Path.GetRelativePath(activeRoot, file);
			if (string.Equals(relative, WorkspaceLayoutArchiveService.ManifestEntryName, StringComparison.OrdinalIgnoreCase))
				continue;
			zip.CreateEntryFromFile(file, relative.Replace(Path.DirectorySeparatorChar, '/'));
		}
	}

	/// <summary>Writes the active state over a preset, keeping its name, priority and comment.</summary>
	public static void OverwritePresetFromActive(string zipPath)
	{
		if (string.IsNullOrWhiteSpace(zipPath))
			return;
		try
		{
			WorkspaceLayoutManifest manifest = TryReadManifest(zipPath)
				?? new WorkspaceLayoutManifest { Name = Path.GetFileNameWithoutExtension(zipPath), Priority = 10 };
			SaveActiveWorkspaceToZip(zipPath, manifest);
		}
		catch (Exception ex)
		{
			Logging.Exception(ex, "MethodEditorLayoutArchiveService.OverwritePresetFromActive");
		}
	}

	public static string GetAutoDirectoryFor(string baselineKey)
		=> string.IsNullOrWhiteSpace(baselineKey)
			? string.Empty
			: Path.Combine(MethodEditorLayoutPaths.AutosDirectory, SanitizeFileName(baselineKey));

	public static bool HasAutoSnapshot(string baselineKey)
	{
		string dir = GetAutoDirectoryFor(baselineKey);
		try
		{
			return dir.Length > 0 && Directory.Exists(dir) && Directory.EnumerateFileSystemEntries(dir).Any();
		}
		catch
		{
			return false;
		}
	}

	/// <summary>Time of the newest file in the preset's auto snapshot; null without one.</summary>
	public static DateTime? GetAutoSavedUtc(string baselineKey)
	{
		if (!HasAutoSnapshot(baselineKey))
			return null;
		return Directory.EnumerateFiles(GetAutoDirectoryFor(baselineKey), "*", SearchOption.AllDirectories)
			.Select(File.GetLastWriteTimeUtc)
			.DefaultIfEmpty()
			.Max();
	}

	public static void ClearAutoSnapshot(string baselineKey)
	{
		string dir = GetAutoDirectoryFor(baselineKey);
		try
		{
			if (dir.Length > 0 && Directory.Exists(dir))
				Directory.Delete(dir, true);
		}
		catch (Exception ex)
		{
			Logging.Exception(ex, "MethodEditorLayoutArchiveService.ClearAutoSnapshot");
		}
	}

	/// <summary>Copies the active state into the preset's auto snapshot, replacing an older one.</summary>
	public static void SnapshotCurrentAsAutoFor(string baselineKey)
	{
		string target = GetAutoDirectoryFor(baselineKey);
		if (target.Length == 0)
			return;
		try
		{
			if (Directory.Exists(target))
				Directory.Delete(target, true);
			CopyTree(MethodEditorLayoutPaths.ActiveRoot, target);
		}
		catch (Exception ex)
		{
			Logging.Exception(ex, "MethodEditorLayoutArchiveService.SnapshotCurrentAsAutoFor");
		}
	}

	/// <summary>
	/// Replaces the active state with the preset's auto snapshot (when asked and one exists) or with the
	/// preset archive; the preset becomes current.
	/// </summary>
	public static void LoadPresetToActive(string zipPath, bool useAutoSnapshotIfExists)
	{
		string key = GetBaselineKey(zipPath);
		string activeRoot = MethodEditorLayoutPaths.ActiveRoot;
		try
		{
			if (Directory.Exists(activeRoot))
				Directory.Delete(activeRoot, true);
			Directory.CreateDirectory(activeRoot);
			if (useAutoSnapshotIfExists && HasAutoSnapshot(key))
			{
				CopyTree(GetAutoDirectoryFor(key), activeRoot);
			}
			else if (File.Exists(zipPath))
			{
				using ZipArchive zip = ZipFile.OpenRead(zipPath);
				string fullRoot = Path.GetFullPath(activeRoot) + Path.DirectorySeparatorChar;
				foreach (ZipArchiveEntry entry in zip.Entries)
				{
					if (string.IsNullOrEmpty(entry.Name)
						|| string.Equals(entry.FullName, WorkspaceLayoutArchiveService.ManifestEntryName, StringComparison.OrdinalIgnoreCase))
						continue;
					string target = Path.GetFullPath(Path.Combine(activeRoot, entry.FullName.Replace('/', Path.DirectorySeparatorChar)));
					if (!target.StartsWith(fullRoot, StringComparison.OrdinalIgnoreCase))
						continue;
					Directory.CreateDirectory(Path.GetDirectoryName(target)!);
					entry.ExtractToFile(target, true);
				}
			}
			SetCurrentPresetFileName(key);
		}
		catch (Exception ex)
		{
			Logging.Exception(ex, "MethodEditorLayoutArchiveService.LoadPresetToActive");
		}
	}

	private static void SetCurrentPresetFileName(string fileName)
	{
		Directory.CreateDirectory(MethodEditorLayoutPaths.ActiveRoot);
		File.WriteAllText(Path.Combine(MethodEditorLayoutPaths.ActiveRoot, CurrentPresetStateFileName), fileName);
	}

	private static void CopyTree(string source, string target)
	{
		Directory.CreateDirectory(target);
		if (!Directory.Exists(source))
			return;
		foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
		{
			string destination = Path.Combine(target, Path.GetRelativePath(source, file));
			Directory.CreateDirectory(Path.GetDirectoryName(destination)!);
			File.Copy(file, destination, true);
		}
	}
}
