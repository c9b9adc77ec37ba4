namespace Fast.Wpf
{
    /// <summary>Where the shell title is shown relative to the menu.</summary>
    public enum ShellTitlePlacement
    {
        AfterMenu,
        BeforeMenu,
        Hidden,

        /// <summary>The title stands in the menu bar, after the menu (<see cref="AfterMenu"/>).</summary>
        MenuBar = AfterMenu,

        /// <summary>The title is shown by the status bar, so the caption shows none (<see cref="Hidden"/>).</summary>
        StatusBar = Hidden
    }
}
