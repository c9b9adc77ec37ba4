namespace Fast.Dock;

/// <summary>
/// The named places of the workspace layout. Each value is also the persisted Name of the tool pane
/// that stands there, so a loaded layout finds its sites again.
/// </summary>
public enum DockSites
{
    Left,
    Top,
    RightOuterUpper,
    RightOuterMiddle,
    RightOuterLower,
    RightOuterBottom,
    Bottom,
    TopLeft,
    TopRight,
    BottomLeft,
    BottomCenter,
    BottomRight,
    CenterUpperDock,
    NamesLeft,
    NamesStack1,
    NamesStack2,
    NamesStack3,
    NamesStack4,
    NamesStack5
}
