/*
 * Presents a saved method editor layout as a read-only grid row; the current-preset and
 * auto-snapshot values are looked up again on every read.
 */
namespace Valrebex.WPF.Views.Utilities;

/// <summary>One saved method editor layout, a row of the method editor's layouts grid.</summary>
public sealed class MethodEditorLayoutRow
{
	public MethodEditorLayoutRow(string filePath, WorkspaceLayoutManifest manifest)
	{
		FilePath = filePath;
		Manifest = manifest;
	}

	public string FilePath { get; }

	public WorkspaceLayoutManifest Manifest { get; }

	/// <summary>
	/// Compares bare file names, ignoring case, so the row matches the stored current preset
	/// whatever folder it sits in.
	/// </summary>
	public bool IsCurrent => string.Equals(
		MethodEditorLayoutArchiveService.CurrentPresetFileName, Path.GetFileName(FilePath), StringComparison.OrdinalIgnoreCase);

	public int Priority => Manifest.Priority;

	public string Name => Manifest.Name;

	public string Comment => Manifest.Comment;

	public DateTime? SavedUtcText => WorkspaceLayoutArchiveService.ToLocalDisplay(Manifest.SavedUtc);

	public DateTime? AutoSavedUtcText
	{
		get
		{
			string key = MethodEditorLayoutArchiveService.GetBaselineKey(Path.GetFileName(FilePath));
			// Null, and so a blank cell, only when the preset has no auto snapshot folder with
			// entries.
			return MethodEditorLayoutArchiveService.GetAutoSavedUtc(key) is { } utc
				? WorkspaceLayoutArchiveService.ToLocalDisplay(utc)
				: null;
		}
	}
}
