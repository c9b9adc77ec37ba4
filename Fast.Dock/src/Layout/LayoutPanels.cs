using System.Windows.Controls;

namespace Fast.Dock.Layout;

/// <summary>Splits its children side by side or one above the other.</summary>
public sealed class LayoutPanel : LayoutPositionableGroup<ILayoutPanelElement>, ILayoutPanelElement
{
    private Orientation _orientation;
    private bool _canDock = true;

    public LayoutPanel()
    {
    }

    public LayoutPanel(ILayoutPanelElement firstChild)
    {
        Children.Add(firstChild);
    }

    public Orientation Orientation { get => _orientation; set => Set(ref _orientation, value, affectsLayout: true); }

    public bool CanDock { get => _canDock; set => Set(ref _canDock, value); }
}

/// <summary>Splits tool panes; the root of a tool floating window.</summary>
public sealed class LayoutToolPaneGroup : LayoutPositionableGroup<LayoutToolPane>, ILayoutPanelElement
{
    private Orientation _orientation;

    public Orientation Orientation { get => _orientation; set => Set(ref _orientation, value, affectsLayout: true); }
}

/// <summary>Splits document panes; the root of a document floating window.</summary>
public sealed class LayoutDocumentPaneGroup : LayoutPositionableGroup<LayoutDocumentPane>, ILayoutPanelElement
{
    private Orientation _orientation;

    public Orientation Orientation { get => _orientation; set => Set(ref _orientation, value, affectsLayout: true); }
}

/// <summary>A pane whose children are shown as tabs, one selected at a time.</summary>
public interface ILayoutContentPane : ILayoutContainer
{
    IEnumerable<LayoutContent> Contents { get; }
}

/// <summary>A tabbed pane of tools.</summary>
public sealed class LayoutToolPane : LayoutPositionableGroup<LayoutTool>, ILayoutPanelElement, ILayoutContentPane, ILayoutPaneSerializable
{
    private string? _name;

    public LayoutToolPane()
    {
    }

    public LayoutToolPane(LayoutTool tool)
    {
        Children.Add(tool);
    }

    /// <summary>A persisted name; hosts find their dock sites by it after a layout load.</summary>
    public string? Name { get => _name; set => Set(ref _name, value); }

    string? ILayoutPaneSerializable.Id { get; set; }

    IEnumerable<LayoutContent> ILayoutContentPane.Contents => Children;

    protected override void OnChildInserted(LayoutTool child) => LayoutSelectionHelper.OnContentInserted(this, child);
}

/// <summary>A tabbed pane of documents (and tools docked as documents).</summary>
public sealed class LayoutDocumentPane : LayoutPositionableGroup<LayoutContent>, ILayoutPanelElement, ILayoutContentPane, ILayoutPaneSerializable
{
    private bool _showHeader = true;

    public bool ShowHeader { get => _showHeader; set => Set(ref _showHeader, value, affectsLayout: true); }

    string? ILayoutPaneSerializable.Id { get; set; }

    IEnumerable<LayoutContent> ILayoutContentPane.Contents => Children;

    protected override void OnChildInserted(LayoutContent child) => LayoutSelectionHelper.OnContentInserted(this, child);
}
