using System.Collections.Generic;

namespace Fast.Model;

/// <summary>One cell's content and style.</summary>
public sealed class CellDef
{
    /// <summary>
    /// Value and HasValue are set independently. Assigning Value does not change HasValue, so a
    /// stored null and an unset value can only be told apart through HasValue.
    /// </summary>
    public object? Value { get; set; }
    public bool HasValue { get; set; }

    /// <summary>Per-cell style, highest precedence of the three layers.</summary>
    public CellStyle? Style { get; set; }

    /// <summary>
    /// A typed property or field reference; with it set, <see cref="Value"/> is
    /// never stored and the reported value is read from the model on demand.
    /// </summary>
    public CellBinding? Binding { get; set; }

    /// <summary>
    /// Per-cell source list of displayable values. With it set,
    /// <see cref="Value"/> is not used for content instead the first value
    /// to be displayed initially.
    /// </summary>
    public IReadOnlyList<object>? SourceList { get; set; }

    /// <summary>
    /// Explicit read-only override; <see langword="null"/> keeps the inherited
    /// value (column, then grid).
    /// </summary>
    public bool? IsReadOnly { get; set; }
}
