/*
 * A stored grid layout for one view class and user, holding appearance, navigation, editor UI
 * state, columns and sort. Normalize replaces null sections with defaults and sets the schema
 * version to 5. It also switches on UseCustomHeader for columns that carry a header. For
 * DoseGridView it removes the DoseName Amount and DefaultConcentration columns.
 */
namespace Valrebex.WPF.Views.Suite;

public sealed class FastLayoutDocument
{
	public int SchemaVersion { get; set; } = 5;

	public string ViewClassName { get; set; } = "";

	public string ViewUserName { get; set; } = "";

	public bool ShowAlternateRowColors { get; set; } = true;

	public string? PresetName { get; set; }

	public int FixedColumnCount { get; set; }

	public FastGridAppearance Appearance { get; set; } = new FastGridAppearance();

	public FastGridNavigation Navigation { get; set; } = new FastGridNavigation();

	public FastEditorUiState EditorUi { get; set; } = new FastEditorUiState();

	public List<FastLayoutColumn> Columns { get; set; } = new List<FastLayoutColumn>();

	public List<FastLayoutSort> Sort { get; set; } = new List<FastLayoutSort>();

	public void Normalize()
	{
		Appearance ??= new FastGridAppearance();
		Navigation ??= new FastGridNavigation();
		EditorUi ??= new FastEditorUiState();
		Sort ??= new List<FastLayoutSort>();
		// Appearance is the source of this flag; the top-level copy is overwritten with its value.
		ShowAlternateRowColors = Appearance.ShowAlternateRowColors;
		SchemaVersion = 5;
		foreach (FastLayoutColumn col in Columns)
		{
			// A non-empty header implies a custom header, so older entries that only set Header
			// keep showing it.
			if (!col.UseCustomHeader && !string.IsNullOrEmpty(col.Header))
			{
				col.UseCustomHeader = true;
			}
		}
		Columns.RemoveAll((FastLayoutColumn col) => string.Equals(ViewClassName, "DoseGridView", StringComparison.Ordinal) && string.Equals(col.SourceObjectName, "DoseName", StringComparison.Ordinal) && (string.Equals(col.PropertyName, "Amount", StringComparison.Ordinal) || string.Equals(col.PropertyName, "DefaultConcentration", StringComparison.Ordinal)));
	}
}
