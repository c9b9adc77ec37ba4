/*
 * Describes one grid column: its key, header texts, format, width, editability, and delegates that
 * read, write, color or lock a value given the row object. Most properties are init-only, but
 * ValueType, SourceList and the delegates can be set after construction.
 */
using System.Drawing;
using Fast;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Declarative column spec keyed by <see cref="Key"/>.
/// </summary>
public sealed class FastColumnDefinition
{
	public required FastFieldKey Key { get; init; }

	/// <summary>
	/// Caption uses Title for its full text and falls back to Header when Title is null.
	/// </summary>
	public string? Title { get; init; }
	public required string Header { get; init; }
	public string? CaptionKey { get; init; }
	public string? ShortTitle { get; init; }

	public string? FormatString { get; init; }
	public string? Tooltip { get; init; }

	/// <summary>Full caption for captions/row headers; separate from header abbreviation.</summary>
	public Caption Caption => new(Title ?? Header, Header, Tooltip);
	/// <summary>
	/// Unless overridden, a column is 100 units wide and read-only.
	/// </summary>
	public double Width { get; init; } = 100;
	public bool IsReadOnly { get; init; } = true;
	public bool? EditableIndicator { get; init; }
	public bool IsEssential { get; init; }
	public Type? ValueType { get; set; }
	public HAlign? ContentAlignment { get; init; }
	public IReadOnlyList<object>? SourceList { get; set; }
	public Func<object, Color?>? ColorGetter { get; set; }
	/// <summary>
	/// This per-row delegate takes the row object and decides editability row by row.
	/// </summary>
	public Func<object, bool>? IsReadOnlyForRow { get; set; }
	public Func<object, object?>? Getter { get; set; }
	public Action<object, object?>? Setter { get; set; }
	public double? HeaderRotation { get; init; }
}
