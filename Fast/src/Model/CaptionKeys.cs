namespace Fast.Model;

/// <summary>
/// Re-resolves column captions that are theme language keys (both the runtime sheet path and
/// the compiled-layout path route through this).
/// </summary>
public static class CaptionKeys
{
	/// <summary>
	/// Re-resolves each column's caption through the language provider when its
	/// <see cref="ColumnDef.CaptionKey"/> is set: captions in sheets are theme keys, and the
	/// theme language can change (user switch, theme swap) after load. Columns without a key
	/// keep their literal caption.
	/// </summary>
	public static void Apply(ILanguageProvider language, IEnumerable<ColumnDef> columns)
	{
		ArgumentNullException.ThrowIfNull(language);
		foreach (var column in columns)
		{
			// Blank keys count as no key. When the provider has no text for a key, the caption
			// keeps its previous value.
			if (!string.IsNullOrWhiteSpace(column.CaptionKey) && language.TryGetText(column.CaptionKey!, out var text))
			{
				column.Caption = Caption.FromLocalized(text);
			}
		}
	}
}
