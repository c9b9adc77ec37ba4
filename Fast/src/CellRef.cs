namespace Fast;

/// <summary>
/// Address of a cell inside a grid: data-row index and visible data-column
/// index (blank/group columns excluded). Platform neutral.
/// </summary>
public readonly record struct CellRef(int Row, int Column)
{
    public static readonly CellRef Invalid = new(-1, -1);

    /// <summary>
    /// Any negative coordinate is invalid, not only the -1 pair used by Invalid.
    /// </summary>
    public bool IsValid => Row >= 0 && Column >= 0;
}
