namespace Fast;

/// <summary>Well-known <see cref="IAppSettings" /> keys — the theme/language/
/// layout trio <see cref="FastApp.SwitchTheme"/>/<see cref="FastApp.SwitchLanguage"/>/
/// <see cref="FastApp.SwitchLayout"/> persist automatically.</summary>
public static class SettingKeys {
/// <summary>
/// These strings are the persisted keys; renaming one orphans any value saved under the old name,
/// and the setting reverts to whatever the reader uses when GetString returns null.
/// </summary>
public const string Theme = "Fast.Theme";
public const string Language = "Fast.Language";
public const string Layout = "Fast.Layout";
public const string Zoom = "Fast.Zoom";
public const string ChartFontSize = "Fast.Chart.FontSize";

/// <summary>How a calibrator's identity color is displayed in the app (<see cref="IdentityColorMode" />) —
/// a Settings-menu choice, unlike the theme/language/layout trio (not tied to a JSON brick, not part of
/// the automatic switch persistence).</summary>
public const string IdentityColorDisplay = "Fast.Grid.IdentityColorMode";

/// <summary>How a calibrator-identity checkbox is rendered (<see cref="CheckboxIdentityMode" />).</summary>
public const string CheckboxIdentityColor = "Fast.Grid.CheckboxIdentityColorMode";

/// <summary>
/// Grid, tree and dock keys follow the same dotted "Fast." prefix scheme as the rest.
/// </summary>
public const string FixedRows = "Fast.Grid.FixedRows";
public const string FixedColumns = "Fast.Grid.FixedColumns";
public const string TreeQuickAccessPinned = "Fast.Tree.QuickAccess.Pinned";
public const string TreeQuickAccessUnpinnedAuto = "Fast.Tree.QuickAccess.UnpinnedAuto";
public const string TreeRootPath = "Fast.Tree.RootPath";
public const string DockSortDocumentsByName = "Fast.Dock.SortDocumentsByName";
}
