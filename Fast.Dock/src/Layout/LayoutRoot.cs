using System.Collections.ObjectModel;

namespace Fast.Dock.Layout;

/// <summary>The side of the dock an auto-hide group is collapsed to.</summary>
public enum AnchorSide
{
    Left,
    Top,
    Right,
    Bottom
}

/// <summary>The top of a dock layout: the panel tree, the four auto-hide sides, floating windows and hidden tools.</summary>
public sealed class LayoutRoot : LayoutElement, ILayoutContainer
{
    private LayoutPanel _rootPanel = null!;
    private LayoutContent? _activeContent;

    public LayoutRoot()
    {
        TopSide = CreateSide(AnchorSide.Top);
        RightSide = CreateSide(AnchorSide.Right);
        LeftSide = CreateSide(AnchorSide.Left);
        BottomSide = CreateSide(AnchorSide.Bottom);
        FloatingWindows = new LayoutChildren<LayoutFloatingWindow>(this);
        Hidden = new LayoutChildren<LayoutTool>(this);
        RootPanel = new LayoutPanel();
    }

    /// <summary>Raised after any change to the tree or to a dock size.</summary>
    public event EventHandler? Updated;

    public event EventHandler? ActiveContentChanged;

    public LayoutPanel RootPanel
    {
        get => _rootPanel;
        set
        {
            ArgumentNullException.ThrowIfNull(value);
            if (ReferenceEquals(_rootPanel, value))
            {
                return;
            }

            _rootPanel?.SetParent(null);
            value.Parent?.RemoveChild(value);
            _rootPanel = value;
            value.SetParent(this);
            OnPropertyChanged();
            RaiseUpdated();
        }
    }

    public LayoutAnchorSide TopSide { get; }

    public LayoutAnchorSide RightSide { get; }

    public LayoutAnchorSide LeftSide { get; }

    public LayoutAnchorSide BottomSide { get; }

    public ObservableCollection<LayoutFloatingWindow> FloatingWindows { get; }

    /// <summary>Tools hidden by the user; <see cref="LayoutTool.Show"/> brings them back.</summary>
    public ObservableCollection<LayoutTool> Hidden { get; }

    /// <summary>The dock control that shows this layout, if any.</summary>
    public DockControl? Manager { get; internal set; }

    /// <summary>The content that has the user's attention; setting it deactivates the previous one.</summary>
    public LayoutContent? ActiveContent
    {
        get => _activeContent;
        set
        {
            if (ReferenceEquals(_activeContent, value))
            {
                return;
            }

            var previous = _activeContent;
            _activeContent = value;
            if (previous is not null)
            {
                previous.IsActive = false;
            }

            if (value is not null)
            {
                value.IsActive = true;
            }

            OnPropertyChanged();
            ActiveContentChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    public IEnumerable<ILayoutElement> Children
    {
        get
        {
            yield return RootPanel;
            yield return TopSide;
            yield return RightSide;
            yield return LeftSide;
            yield return BottomSide;
            foreach (var window in FloatingWindows)
            {
                yield return window;
            }

            foreach (var tool in Hidden)
            {
                yield return tool;
            }
        }
    }

    public int ChildrenCount => 5 + FloatingWindows.Count + Hidden.Count;

    public void RemoveChild(ILayoutElement element)
    {
        // The root panel and the four sides are fixed parts of the root.
        switch (element)
        {
            case LayoutFloatingWindow window:
                FloatingWindows.Remove(window);
                break;
            case LayoutTool tool:
                Hidden.Remove(tool);
                break;
        }
    }

    /// <summary>
    /// Drops what no longer shows anything (empty floating windows and auto-hide groups), forgets an
    /// active content that left the tree, and gives every pane a selected tab.
    /// </summary>
    public void CollectGarbage()
    {
        foreach (var window in FloatingWindows.ToList())
        {
            if (!window.Descendents().OfType<LayoutContent>().Any())
            {
                FloatingWindows.Remove(window);
            }
        }

        foreach (var side in new[] { TopSide, RightSide, LeftSide, BottomSide })
        {
            foreach (var group in side.Children.ToList())
            {
                if (group.ChildrenCount == 0)
                {
                    side.Children.Remove(group);
                }
            }
        }

        LayoutSelectionHelper.NormalizeActiveContentSelection(this);
    }

    internal void RaiseUpdated() => Updated?.Invoke(this, EventArgs.Empty);

    private LayoutAnchorSide CreateSide(AnchorSide side)
    {
        var anchorSide = new LayoutAnchorSide(side);
        anchorSide.SetParent(this);
        return anchorSide;
    }
}

/// <summary>One side of the dock, holding the groups of auto-hidden tools.</summary>
public sealed class LayoutAnchorSide : LayoutGroup<LayoutAnchorGroup>
{
    internal LayoutAnchorSide(AnchorSide side)
    {
        Side = side;
    }

    public AnchorSide Side { get; }
}

/// <summary>Auto-hidden tools that came from one pane.</summary>
public sealed class LayoutAnchorGroup : LayoutGroup<LayoutTool>, ILayoutPaneSerializable, ILayoutPreviousContainer
{
    string? ILayoutPaneSerializable.Id { get; set; }

    string? ILayoutPreviousContainer.PreviousContainerId { get; set; }
}

/// <summary>A window of panes that floats above the host window.</summary>
public abstract class LayoutFloatingWindow : LayoutElement, ILayoutContainer
{
    public abstract IEnumerable<ILayoutElement> Children { get; }

    public int ChildrenCount => Children.Count();

    public abstract void RemoveChild(ILayoutElement element);

    /// <summary>Sets the single root group of the window, keeping parent links right.</summary>
    protected void ReplaceRoot(LayoutElement? oldRoot, LayoutElement? newRoot)
    {
        oldRoot?.SetParent(null);
        if (newRoot is not null)
        {
            newRoot.Parent?.RemoveChild(newRoot);
            newRoot.SetParent(this);
        }

        NotifyLayoutChanged();
    }
}

/// <summary>A floating window whose panes hang under one root group.</summary>
public abstract class LayoutFloatingWindow<TPanel> : LayoutFloatingWindow
    where TPanel : LayoutElement
{
    private TPanel? _rootPanel;

    public TPanel? RootPanel
    {
        get => _rootPanel;
        set
        {
            var old = _rootPanel;
            _rootPanel = value;
            ReplaceRoot(old, value);
        }
    }

    public override IEnumerable<ILayoutElement> Children =>
        RootPanel is null ? Array.Empty<ILayoutElement>() : new ILayoutElement[] { RootPanel };

    public override void RemoveChild(ILayoutElement element)
    {
        if (ReferenceEquals(element, RootPanel))
        {
            RootPanel = null;
        }
    }
}

/// <summary>A floating window of tool panes.</summary>
public sealed class LayoutToolFloatingWindow : LayoutFloatingWindow<LayoutToolPaneGroup>
{
}

/// <summary>A floating window of document panes.</summary>
public sealed class LayoutDocumentFloatingWindow : LayoutFloatingWindow<LayoutDocumentPaneGroup>
{
}
