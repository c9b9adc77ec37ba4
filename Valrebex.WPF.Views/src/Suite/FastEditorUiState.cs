/*
 * A settable holder of editor UI state: three optional tab names, an optional side-pane width and
 * a list of checked source names.
 */
namespace Valrebex.WPF.Views.Suite;

public sealed class FastEditorUiState
{
	public string? MainTab { get; set; }

	public string? GridOptionsTab { get; set; }

	public string? FieldOptionsTab { get; set; }

	public double? SidePaneWidth { get; set; }

	public List<string> CheckedSources { get; set; } = new List<string>();
}
