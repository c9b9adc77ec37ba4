namespace Spreado.Design;

/// <summary>
/// One row of the designer's built-in function list: the engine's function name, its category and
/// its help HTML.
/// </summary>
public sealed record FunctionInfo(string Name, string Category, string Description);
