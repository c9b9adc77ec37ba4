namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Built-in essential field sets: the columns a view shows when it has no saved layout. Views
/// without a set here show their whole catalog (or the catalog's essential columns).
/// </summary>
internal static class FastEssentials
{
	/// <summary>The Key Review matrix: group, sum, analyte, flags, acq key, then every super cell.</summary>
	public static IReadOnlyList<FastFieldKey> KeyReview { get; } =
	[
		new("KeyReview", "Group"),
		new("KeyReview", "GroupSum"),
		new("KeyReview", "Analyte"),
		new("KeyReview", "Selected"),
		new("KeyReview", "Reject"),
		new("KeyReview", "AcqKey"),
		RepeatingFieldExpansion.KeyReviewSuperCellCanonical,
	];

	/// <summary>The saved-layouts list.</summary>
	public static IReadOnlyList<FastFieldKey> LayoutPreset { get; } =
	[
		new("LayoutPreset", "IsCurrent"),
		new("LayoutPreset", "Priority"),
		new("LayoutPreset", "Name"),
		new("LayoutPreset", "Comment"),
		new("LayoutPreset", "SavedUtcText"),
		new("LayoutPreset", "AutoSavedUtcText"),
	];

	/// <summary>The essential set of a view (its class name); empty when it has none.</summary>
	public static IReadOnlyList<FastFieldKey> ForView(string viewClassName, string? viewUserName = null) => viewClassName switch
	{
		"KeyReviewGridView" => KeyReview,
		"LayoutGridView" => LayoutPreset,
		_ => Array.Empty<FastFieldKey>(),
	};

	/// <summary>The essential set of a named preset of a view; the presets share the view's set.</summary>
	public static IReadOnlyList<FastFieldKey> ApplyPreset(string viewClassName, string preset) => ForView(viewClassName);
}
