namespace Spreado.Design;

/// <summary>
/// One row of the designer's Names list: a data column (Source.Property) and its description.
/// </summary>
public sealed record NameInfo(string Source, string Property, string Description);
