using System.IO;
using System.Windows;
using Fast.Dock;
using Fast.Dock.Host;
using Fast.Dock.Layout;
using Valrebex.Core.Infrastructure;
using Valrebex.WPF.Views;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.App;

/// <summary>
/// One docking workspace of the shell (the main workspace or the method editor): its factory
/// layout, the panels it creates again from a saved layout, and the layout file in its active root.
/// </summary>
internal sealed class ShellWorkspace : WorkspaceLayoutHelper
{
    private readonly WorkspaceNavigatorScope _scope;
    private readonly string _layoutFile;
    private readonly IReadOnlyList<string> _factoryPanels;

    public ShellWorkspace(Window hostWindow, DockControl dock, WorkspaceNavigatorScope scope, string activeRoot, IReadOnlyList<string> factoryPanels)
        : base(hostWindow, dock)
    {
        _scope = scope;
        _layoutFile = Path.Combine(activeRoot, "DockingLayout.json");
        _factoryPanels = factoryPanels;
        WorkspaceWindowNavigatorSupport.RegisterWorkspaceDockControl(dock, scope);
    }

    public DockControl Dock => DockControl;

    /// <summary>The saved layout of the active root, else the factory layout.</summary>
    public void LoadActive()
    {
        if (File.Exists(_layoutFile))
        {
            LoadLayout(_layoutFile);
            if (HasContent())
                return;
        }

        LoadFactory();
    }

    /// <summary>The factory layout: the workspace's default panels at their sites.</summary>
    public void LoadFactory()
    {
        ResetLayoutTree();
        InitializeLayout();
        if (_scope == WorkspaceNavigatorScope.MethodEditor)
            ConfigureMethodEditorWorkspaceLayout();
        else
            ConfigureDefaultMainWindowLayoutSizes();
        foreach (string title in _factoryPanels)
            Open(ShellPanels.ByTitle(title), activate: false);
        WorkspaceWindowNavigatorSupport.ScheduleRefresh();
    }

    /// <summary>Writes the views' settings and the dock arrangement into the active root.</summary>
    public void Capture()
    {
        foreach (BaseView view in DockedContents().OfType<BaseView>())
            view.SaveViewSettings();
        foreach (MethodEditorLayoutView view in DockedContents().OfType<MethodEditorLayoutView>())
            view.FlushGridSettings();
        SaveLayout(_layoutFile);
    }

    /// <summary>Activates the panel's tool when one is docked, else docks a new one at the panel's site.</summary>
    public void Open(ShellPanel panel, bool activate = true)
    {
        LayoutTool? tool = DockControl.Layout.Descendents().OfType<LayoutTool>()
            .FirstOrDefault(t => t.Content?.GetType() == panel.ViewType);
        if (tool is null)
        {
            object content = Create(panel, panel.Title);
            tool = DockContentAtSite(panel.Site, panel.Title, content);
        }

        if (!activate)
            return;
        if (tool.IsHidden)
            tool.Show();
        tool.IsSelected = true;
        tool.IsActive = true;
        WorkspaceWindowNavigatorSupport.ScheduleRefresh();
    }

    private IEnumerable<object> DockedContents() =>
        DockControl.Layout.Descendents().OfType<LayoutTool>().Select(t => t.Content).OfType<object>();

    private object Create(ShellPanel panel, string title)
    {
        object content = panel.Create(title, _scope);
        if (content is MethodEditorLayoutView layouts)
            layouts.LoadGridSettings();
        return content;
    }

    protected override void EnsureLayoutSaveDirectoriesExist() =>
        Directory.CreateDirectory(Path.GetDirectoryName(_layoutFile)!);

    /// <summary>A panel already docked is reused; another is created from the type and title of its content id.</summary>
    protected override bool TryResolveLayoutContent(string contentId, Dictionary<string, object> reusableContentById,
        HashSet<string> reusedContentIds, out object? resolvedContent,
        ref int reusedCount, ref int createdCount, ref int canceledCount)
    {
        resolvedContent = null;
        if (string.IsNullOrWhiteSpace(contentId))
        {
            canceledCount++;
            return false;
        }

        if (reusableContentById.TryGetValue(contentId, out object? reusable))
        {
            reusedContentIds.Add(contentId);
            MarkContentReused(contentId);
            resolvedContent = reusable;
            reusedCount++;
            return true;
        }

        int bar = contentId.IndexOf('|');
        string typeName = bar < 0 ? contentId : contentId[..bar];
        string title = bar < 0 ? string.Empty : contentId[(bar + 1)..];
        if (ShellPanels.ByTypeName(typeName) is not { } panel)
        {
            canceledCount++;
            return false;
        }

        resolvedContent = Create(panel, string.IsNullOrEmpty(title) ? panel.Title : title);
        createdCount++;
        return true;
    }

    /// <summary>Views kept across a layout load read the settings the loaded layout brought.</summary>
    protected override void ReloadReusedViewSettings(HashSet<string> reusedContentIds)
    {
        foreach (LayoutTool tool in DockControl.Layout.Descendents().OfType<LayoutTool>())
        {
            if (tool.ContentId is { } id && reusedContentIds.Contains(id) && tool.Content is BaseView view)
                view.LoadViewSettings(tool.Title ?? string.Empty);
        }
    }

    protected override void LogWarning(string message) => Logging.Warning(message);

    protected override void LogException(Exception ex, string? message = null) => Logging.Exception(ex, message ?? "Workspace layout");
}
