namespace Spreado.Design;

/// <summary>
/// One row of the designer's custom-function list: a Q.* function or a workbook name, with its
/// kind ("Function" or "Name"), short description and usage example.
/// </summary>
public sealed record ValrebexReferenceInfo(string Name, string Kind, string Description, string Usage);
