using System.ComponentModel;

namespace Fast.Dock.Layout;

/// <summary>A dockable view: the model of one tab.</summary>
public abstract class LayoutContent : LayoutElement, ILayoutPreviousContainer
{
    /// <summary>The CanClose value a new content of this kind starts with.</summary>
    internal readonly bool _canCloseDefault;

    private string? _title;
    private string? _contentId;
    private object? _content;
    private object? _toolTip;
    private bool _isSelected;
    private bool _isActive;
    private bool _isLastFocusedDocument;
    private bool _canClose;
    private bool _canFloat = true;
    private bool _canShowOnHover = true;
    private bool _isMaximized;
    private DateTime? _lastActivationTimeStamp;

    protected LayoutContent(bool canCloseDefault)
    {
        _canCloseDefault = canCloseDefault;
        _canClose = canCloseDefault;
    }

    public event EventHandler? IsActiveChanged;

    public event EventHandler? IsSelectedChanged;

    public event CancelEventHandler? Closing;

    public event EventHandler? Closed;

    public string? Title { get => _title; set => Set(ref _title, value); }

    public string? ContentId { get => _contentId; set => Set(ref _contentId, value); }

    /// <summary>The view shown in the tab.</summary>
    public object? Content { get => _content; set => Set(ref _content, value, affectsLayout: true); }

    public object? ToolTip { get => _toolTip; set => Set(ref _toolTip, value); }

    public bool CanClose { get => _canClose; set => Set(ref _canClose, value, affectsLayout: true); }

    public bool CanFloat { get => _canFloat; set => Set(ref _canFloat, value); }

    public bool CanShowOnHover { get => _canShowOnHover; set => Set(ref _canShowOnHover, value); }

    public bool IsLastFocusedDocument { get => _isLastFocusedDocument; set => Set(ref _isLastFocusedDocument, value); }

    public bool IsMaximized { get => _isMaximized; set => Set(ref _isMaximized, value); }

    public DateTime? LastActivationTimeStamp { get => _lastActivationTimeStamp; set => Set(ref _lastActivationTimeStamp, value); }

    public int PreviousContainerIndex { get; set; } = -1;

    string? ILayoutPreviousContainer.PreviousContainerId { get; set; }

    public double FloatingLeft { get; set; }

    public double FloatingTop { get; set; }

    public double FloatingWidth { get; set; }

    public double FloatingHeight { get; set; }

    /// <summary>The selected tab of its pane; selecting one deselects its siblings.</summary>
    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if (!Set(ref _isSelected, value))
            {
                return;
            }

            if (value && Parent is ILayoutContentPane pane)
            {
                foreach (var sibling in pane.Contents.ToList())
                {
                    if (!ReferenceEquals(sibling, this))
                    {
                        sibling.IsSelected = false;
                    }
                }
            }

            IsSelectedChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>The one content of the layout that has the user's attention.</summary>
    public bool IsActive
    {
        get => _isActive;
        set
        {
            if (_isActive == value)
            {
                return;
            }

            if (value)
            {
                // An active content is always the selected tab of its pane.
                IsSelected = true;
                LastActivationTimeStamp = DateTime.Now;
            }

            _isActive = value;
            OnPropertyChanged();
            var root = Root;
            if (root is not null)
            {
                if (value)
                {
                    root.ActiveContent = this;
                }
                else if (ReferenceEquals(root.ActiveContent, this))
                {
                    root.ActiveContent = null;
                }
            }

            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>True while the content stands in a floating window.</summary>
    public bool IsFloating
    {
        get
        {
            for (var parent = Parent; parent is not null; parent = parent.Parent)
            {
                if (parent is LayoutFloatingWindow)
                {
                    return true;
                }
            }

            return false;
        }
    }

    /// <summary>
    /// Raises Closing; unless a handler cancels, removes the content from the layout and raises Closed.
    /// </summary>
    public void Close()
    {
        var args = new CancelEventArgs();
        Closing?.Invoke(this, args);
        if (args.Cancel)
        {
            return;
        }

        var root = Root;
        IsActive = false;
        Parent?.RemoveChild(this);
        root?.CollectGarbage();
        Closed?.Invoke(this, EventArgs.Empty);
    }

    protected override void OnParentChanged()
    {
        // A content that leaves the tree can no longer be the active one.
        if (Parent is null && _isActive)
        {
            _isActive = false;
            OnPropertyChanged(nameof(IsActive));
            IsActiveChanged?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>Remembers the pane and index this content leaves, so <see cref="LayoutTool.Show"/> can put it back.</summary>
    internal void RememberPreviousContainer()
    {
        if (Parent is not ILayoutContentPane pane)
        {
            return;
        }

        var serializable = (ILayoutPaneSerializable)pane;
        serializable.Id ??= Guid.NewGuid().ToString("N");
        ((ILayoutPreviousContainer)this).PreviousContainerId = serializable.Id;
        PreviousContainerIndex = pane.Contents.ToList().IndexOf(this);
    }
}

/// <summary>A document tab.</summary>
public sealed class LayoutDocument : LayoutContent
{
    private string? _description;

    public LayoutDocument() : base(canCloseDefault: true)
    {
    }

    public string? Description { get => _description; set => Set(ref _description, value); }

    public bool CanMove { get; set; } = true;
}

/// <summary>A tool window tab; it can be hidden and shown again.</summary>
public sealed class LayoutTool : LayoutContent
{
    private bool _canHide = true;

    public LayoutTool() : base(canCloseDefault: false)
    {
    }

    public bool CanHide { get => _canHide; set => Set(ref _canHide, value, affectsLayout: true); }

    public bool CanAutoHide { get; set; } = true;

    public bool CanDockAsTabbedDocument { get; set; } = true;

    public bool CanMove { get; set; } = true;

    public double AutoHideWidth { get; set; }

    public double AutoHideHeight { get; set; }

    public double AutoHideMinWidth { get; set; } = 25;

    public double AutoHideMinHeight { get; set; } = 25;

    /// <summary>True while the tool sits in the layout's hidden list.</summary>
    public bool IsHidden => Parent is LayoutRoot;

    /// <summary>True while the tool is in the tree and not hidden.</summary>
    public bool IsVisible => Parent is not null && !IsHidden;

    /// <summary>True while the tool is collapsed to a side of the dock.</summary>
    public bool IsAutoHidden => Parent is LayoutAnchorGroup;

    /// <summary>Moves the tool to the hidden list and tells the dock control.</summary>
    public void Hide()
    {
        var root = Root;
        if (!CanHide || root is null || IsHidden)
        {
            return;
        }

        RememberPreviousContainer();
        IsActive = false;
        root.Hidden.Add(this);
        root.Manager?.OnToolHidden(this);
    }

    /// <summary>Puts a hidden tool back into the pane it left (or the first tool pane).</summary>
    public void Show()
    {
        if (!IsHidden)
        {
            return;
        }

        var root = Root!;
        var previousId = ((ILayoutPreviousContainer)this).PreviousContainerId;
        var pane = root.Descendents().OfType<LayoutToolPane>()
                       .FirstOrDefault(p => previousId is not null && ((ILayoutPaneSerializable)p).Id == previousId)
                   ?? root.Descendents().OfType<LayoutToolPane>().FirstOrDefault(p => p.Root == root);
        if (pane is null)
        {
            pane = new LayoutToolPane();
            root.RootPanel.Children.Add(pane);
        }

        pane.Children.Insert(PreviousContainerIndex < 0 ? pane.Children.Count : PreviousContainerIndex, this);
        IsSelected = true;
    }
}
