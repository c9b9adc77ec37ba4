namespace Valrebex.WPF.Views.Utilities;

/// <summary>The <c>manifest.json</c> entry of a saved layout preset (<c>.qtl</c>).</summary>
public sealed class WorkspaceLayoutManifest
{
	public string Name { get; set; } = string.Empty;

	/// <summary>List order of the preset; lower comes first.</summary>
	public int Priority { get; set; } = 1;

	public string Comment { get; set; } = string.Empty;

	public DateTime SavedUtc { get; set; }
}
