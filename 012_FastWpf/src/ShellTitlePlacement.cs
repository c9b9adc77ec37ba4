namespace Fast.Wpf
{
    /// <summary>Where the shell title is shown relative to the menu.</summary>
    public enum ShellTitlePlacement { AfterMenu, BeforeMenu, Hidden }
}
