namespace Spreado.Design;

/// <summary>
/// One row of the designer's Names list: a data column (Source.Property) and its description.
/// </summary>
public sealed record NameInfo(string Source, string Property, string Description)
{
    /// <summary>
    /// The text the designer inserts or copies for this name: the bare property, or Source.Property
    /// when the source is asked for; a name without a property inserts its source.
    /// </summary>
    public string GetInsertText(bool includeSourcePrefix) =>
        string.IsNullOrEmpty(Property) ? Source
        : includeSourcePrefix ? Source + "." + Property
        : Property;
}
