namespace Spreado.Viewport;

/// <summary>
/// Identifies the current visible location of one of the standard splitter panes.
/// </summary>
public enum PanePosition
{
    TopLeft,
    Top,
    TopRight,
    Left,
    /// <summary>
    /// None sits in the middle, so the nine values follow a 3×3 grid in row order.
    /// </summary>
    None,
    Right,
    BottomLeft,
    Bottom,
    BottomRight,
}
