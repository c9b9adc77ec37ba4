namespace Valrebex.WPF.Views.Utilities;

/// <summary>One saved workspace layout preset, a row of the layouts grid.</summary>
public sealed class LayoutPresetRow
{
	private readonly Func<LayoutPresetRow, object?, bool> _trySetPriority;

	public LayoutPresetRow(string filePath, WorkspaceLayoutManifest manifest, Func<LayoutPresetRow, object?, bool> trySetPriority)
	{
		FilePath = filePath;
		Manifest = manifest;
		_trySetPriority = trySetPriority;
	}

	public string FilePath { get; }

	public WorkspaceLayoutManifest Manifest { get; }

	/// <summary>True for the preset the active workspace was loaded from.</summary>
	public bool IsCurrent => string.Equals(
		WorkspaceLayoutArchiveService.CurrentLayoutPresetFileName, Path.GetFileName(FilePath), StringComparison.OrdinalIgnoreCase);

	/// <summary>Setting it writes the manifest through the owner; a rejected value leaves it unchanged.</summary>
	public int Priority
	{
		get => Manifest.Priority;
		set => _trySetPriority(this, value);
	}

	public string Name => Manifest.Name;

	public string Comment => Manifest.Comment;

	/// <summary>Local time the preset was saved.</summary>
	public DateTime? SavedUtcText => WorkspaceLayoutArchiveService.ToLocalDisplay(Manifest.SavedUtc);

	/// <summary>Local time of the preset's auto-saved working state, if there is one.</summary>
	public DateTime? AutoSavedUtcText
	{
		get
		{
			string key = WorkspaceLayoutArchiveService.GetBaselineKey(Path.GetFileName(FilePath));
			return WorkspaceLayoutArchiveService.HasAutoSnapshot(key)
				? WorkspaceLayoutArchiveService.ToLocalDisplay(WorkspaceLayoutArchiveService.GetAutoSavedUtc(key))
				: null;
		}
	}
}
