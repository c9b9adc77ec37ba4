namespace Fast.Wpf
{
    /// <summary>
    /// Placement of the tab strip.
    /// </summary>
    public enum TabStripPlacement { Top, Bottom, Left, Right }

}
