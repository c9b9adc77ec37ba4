/*
 * Keeps the window's visible text in step with the language and with the bound view. It localizes
 * menus and dock pane titles, and handles the Window menu commands that bring a pane forward. It
 * builds the window title and tab headers from the bound view's class and title. The view title
 * comes from the dock tool that hosts the bound surface, found directly or by walking up its
 * visual tree. Editing that title renames the tool, and the chrome is refreshed afterwards.
 */
using System.Windows;
using System.Windows.Media;
using Fast.Chart;
using Fast.Dock;
using Fast.Dock.Host;
using Fast.Dock.Layout;
using Valrebex.WPF.Views.Utilities;

#pragma warning disable CA1416
namespace Valrebex.WPF.Views.Suite;

public partial class GridConfigurationWindow
{
    private void OnLanguageChanged()
    {
        // BeginInvoke queues the work on this window's dispatcher, so it runs on the UI thread
        // whichever thread raised the event.
        Dispatcher.BeginInvoke(() =>
        {
            LocalizeChrome();
            RefreshLocalizedFieldHeaders();
        });
    }

    /// <summary>
    /// Each DialogChrome.T call pairs a resource key with fallback text. For six of the option
    /// panes, the content id doubles as the English fallback title.
    /// </summary>
    private void LocalizeChrome()
    {
        RefreshBoundViewChrome();
        FieldOptionsPlaceholder.Text = DialogChrome.T("Dialog.FieldOptionsPlaceholder",
            "Select a chart field to configure appearance, title, and labels.");
        WindowMenu.Header = DialogChrome.T("Dialog.WindowMenu", "_Window");
        ShowAppearanceMenu.Header = DialogChrome.T("Dialog.Appearance", AppearanceContentId);
        ShowHeadersMenu.Header = DialogChrome.T("Dialog.AppearanceHeaders", HeadersContentId);
        ShowLayoutMenu.Header = DialogChrome.T("Dialog.AppearanceLayout", LayoutContentId);
        ShowInteractionMenu.Header = DialogChrome.T("Dialog.AppearanceInteraction", InteractionContentId);
        ShowRecordsMenu.Header = DialogChrome.T("Dialog.Records", RecordsContentId);
        ShowNavigationMenu.Header = DialogChrome.T("Dialog.Navigation", NavigationContentId);
        ShowSelectedFieldsMenu.Header = DialogChrome.T("Dialog.SelectedFields", "Selected fields");
        ShowAvailableFieldsMenu.Header = DialogChrome.T("Dialog.AvailableFields", "Available fields");
        ResetLayoutMenu.Header = DialogChrome.T("Dialog.ResetLayout", "Reset layout");
        ResetLayoutMenu.ToolTip = DialogChrome.T("Dialog.ResetLayoutTip",
            "Reset this window's panes to the default arrangement");

        void LocalizeToolTitle(string contentId, string key, string fallback)
        {
            // Panes that are not in the dock are skipped, not created.
            if (FindTool(contentId) is { } tool)
                tool.Title = DialogChrome.T(key, fallback);
        }

        LocalizeToolTitle(AppearanceContentId, "Dialog.Appearance", AppearanceContentId);
        LocalizeToolTitle(HeadersContentId, "Dialog.AppearanceHeaders", HeadersContentId);
        LocalizeToolTitle(LayoutContentId, "Dialog.AppearanceLayout", LayoutContentId);
        LocalizeToolTitle(InteractionContentId, "Dialog.AppearanceInteraction", InteractionContentId);
        LocalizeToolTitle(RecordsContentId, "Dialog.Records", RecordsContentId);
        LocalizeToolTitle(NavigationContentId, "Dialog.Navigation", NavigationContentId);
        LocalizeToolTitle(SelectedContentId, "Dialog.SelectedFields", "Selected fields");
        LocalizeToolTitle(AvailableContentId, "Dialog.AvailableFields", "Available fields");
        MainMenuBar.ApplyChrome();
    }

    private void RefreshLocalizedFieldHeaders()
    {
        foreach (var field in _fields)
            field.NotifyLanguage();
        // Grids are rebound only outside a load, because LoadFromSelection rebinds them itself.
        if (!_loading)
            RebindFieldGrids();
        foreach (var refresh in _pickerLanguageRefreshers)
            refresh();
    }

    private void ShowAppearance_Click(object sender, RoutedEventArgs e) => ShowGridPane(AppearanceContentId);

    private void ShowHeaders_Click(object sender, RoutedEventArgs e) => ShowGridPane(HeadersContentId);

    private void ShowLayout_Click(object sender, RoutedEventArgs e) => ShowGridPane(LayoutContentId);

    private void ShowInteraction_Click(object sender, RoutedEventArgs e) => ShowGridPane(InteractionContentId);

    private void ShowRecords_Click(object sender, RoutedEventArgs e) => ShowGridPane(RecordsContentId);

    private void ShowNavigation_Click(object sender, RoutedEventArgs e) => ShowGridPane(NavigationContentId);

    private void ShowSelectedFields_Click(object sender, RoutedEventArgs e) => ShowGridPane(SelectedContentId);

    private void ShowAvailableFields_Click(object sender, RoutedEventArgs e) => ShowGridPane(AvailableContentId);

    private void ResetLayout_Click(object sender, RoutedEventArgs e) => ResetFieldsDockToDefault();

    private void ShowGridPane(string contentId)
    {
        // Switches to the Grid tab before revealing the pane.
        if (MainTabs.SelectedItem != GridConfigTab)
            MainTabs.SelectedItem = GridConfigTab;

        // Only these five option panes are recreated if missing. Appearance and the two field
        // lists are looked up as they are.
        if (contentId is RecordsContentId or NavigationContentId or HeadersContentId or LayoutContentId
            or InteractionContentId)
            EnsureAllOptionsPanesPresent();

        var tool = FindTool(contentId);
        if (tool == null)
            return;
        if (!tool.IsVisible)
            tool.Show();
        tool.IsSelected = true;
        tool.IsActive = true;
        // The layout is updated before the editor state is persisted, so the saved state reflects
        // the new arrangement.
        FieldsDock.UpdateLayout();
        PersistEditorUiState();
    }

    private void RefreshBoundViewChrome()
    {
        RefreshWindowTitle();
        RefreshMainTabHeaders();
        SyncViewTitleBox();
    }

    private void RefreshWindowTitle()
    {
        Title = GridConfigurationViewIdentity.FormatWindowTitle(
            DialogChrome.T("Dialog.GridConfiguration", "Grid configuration"), _boundViewClass,
            ResolveViewTitle());
    }

    private void RefreshMainTabHeaders()
    {
        var gridTab = DialogChrome.T("Dialog.GridTab", "Grid");
        var fieldTab = DialogChrome.T("Dialog.FieldTab", "Field");
        var identity = GridConfigurationViewIdentity.FormatIdentity(_boundViewClass, ResolveViewTitle());
        // Produces "Grid — " followed by the identity, or just the localized "Grid" when the
        // identity is blank.
        GridConfigTab.Header = string.IsNullOrWhiteSpace(identity) ? gridTab : gridTab + " — " + identity;
        FieldConfigTab.Header = _activeField is null ? fieldTab : fieldTab + " — " + FieldTabSuffix(_activeField);
    }

    /// <summary>
    /// Prefers the trimmed title of the hosting dock tool. A null or empty title falls back to a
    /// name derived from the view user name and class.
    /// </summary>
    private string ResolveViewTitle()
    {
        if (FindBoundLayoutTool() is LayoutTool tool)
        {
            var title = tool.Title;
            if (title is { Length: > 0 })
                return title.Trim();
        }

        return GridConfigurationViewIdentity.ViewTitleFromUserName(_boundViewUser, _boundViewClass);
    }

    private LayoutTool? FindBoundLayoutTool()
    {
        var surface = _boundSurface ?? FastSurfaceSelection.ActiveSurface;
        if (surface == null)
            return null;
        if (LayoutContentDiscovery.FindHostingLayoutContent(surface) is LayoutTool tool)
            return tool;
        // When the visual parent is null, the walk falls back to the FrameworkElement's logical
        // parent. It stops at the first BaseView ancestor.
        for (DependencyObject? walk = surface; walk != null;
             walk = VisualTreeHelper.GetParent(walk) ?? (walk as FrameworkElement)?.Parent)
        {
            if (walk is BaseView view)
                return LayoutContentDiscovery.FindLayoutContentFor(view) as LayoutTool;
        }

        return null;
    }

    private void SyncViewTitleBox()
    {
        _viewTitleStrip?.SetText("ViewTitle", ResolveViewTitle());
    }

    private void CommitViewTitle(string text)
    {
        // Ignored during a load. Nothing happens when the trimmed text equals the current title
        // under ordinal comparison.
        if (_loading)
            return;
        var next = text.Trim();
        var tool = FindBoundLayoutTool();
        if (string.Equals(tool?.Title ?? ResolveViewTitle(), next, StringComparison.Ordinal))
            return;
        // If there is no tool or the rename fails, the text box is reset to the current title.
        if (tool == null || !WorkspaceWindowNavigatorSupport.TryRenameTool(tool, next))
        {
            SyncViewTitleBox();
            return;
        }

        // After a rename, the user name is read again from the selection before the chrome is
        // refreshed.
        _boundViewUser = FastSurfaceSelection.ViewUserName;
        RefreshBoundViewChrome();
    }

    /// <summary>
    /// Qualifier fields show a one-based slot: slot 0 gives "Q1" and slot 2 gives "Q3". A null or
    /// negative slot gives "Qn".
    /// </summary>
    private string FieldTabSuffix(FieldRow field)
    {
        if (field.ChartKind == FastChartFieldKind.QualifierQn)
        {
            var slot = _surfaceQualifierSlot;
            if (slot is >= 0)
                return $"Q{slot.Value + 1}";
            return "Qn";
        }

        return field.Html is not null ? "Summary" : field.DisplayHeader;
    }
}
