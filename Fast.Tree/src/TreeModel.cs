namespace Fast.Tree;

/// <summary>One row of a tree: text, an optional payload, and children loaded on first expand.</summary>
public sealed class TreeNode
{
    private readonly List<TreeNode> _children = new();

    public TreeNode(string text, object? tag = null, bool hasChildren = false)
    {
        Text = text;
        Tag = tag;
        HasChildren = hasChildren;
    }

    public string Text { get; set; }

    /// <summary>The caller's payload (a file system node keeps its full path here).</summary>
    public object? Tag { get; set; }

    /// <summary>True when the node can be expanded (its children may not be loaded yet).</summary>
    public bool HasChildren { get; set; }

    public bool IsExpanded { get; internal set; }

    public bool ChildrenLoaded { get; internal set; }

    public TreeNode? Parent { get; private set; }

    public int Depth => Parent is null ? 0 : Parent.Depth + 1;

    public IReadOnlyList<TreeNode> Children => _children;

    public void SetChildren(IEnumerable<TreeNode> children)
    {
        _children.Clear();
        foreach (var child in children)
        {
            child.Parent = this;
            _children.Add(child);
        }

        ChildrenLoaded = true;
        HasChildren = _children.Count > 0;
    }
}

/// <summary>
/// The nodes of a tree and which of them are expanded; <see cref="VisibleNodes"/> is the flat
/// list of rows a tree control shows. Children load lazily through <see cref="LoadChildrenAsync"/>.
/// </summary>
public sealed class TreeModel
{
    private readonly List<TreeNode> _roots = new();
    private List<TreeNode>? _visible;

    /// <summary>Raised after roots, expansion or children changed.</summary>
    public event Action? Changed;

    /// <summary>Loads the children of a node on its first expand; null leaves nodes without children.</summary>
    public Func<TreeNode, Task<IReadOnlyList<TreeNode>>>? LoadChildrenAsync { get; set; }

    public IReadOnlyList<TreeNode> Roots => _roots;

    /// <summary>Roots and the children of expanded nodes, depth first.</summary>
    public IReadOnlyList<TreeNode> VisibleNodes => _visible ??= Flatten();

    public void SetRoots(IEnumerable<TreeNode> roots)
    {
        _roots.Clear();
        _roots.AddRange(roots);
        Invalidate();
    }

    /// <summary>The row index of a visible node, or -1.</summary>
    public int IndexOf(TreeNode node)
    {
        var visible = VisibleNodes;
        for (var i = 0; i < visible.Count; i++)
        {
            if (ReferenceEquals(visible[i], node))
                return i;
        }

        return -1;
    }

    /// <summary>Expands a node, loading its children first when they are not loaded yet.</summary>
    public async Task ExpandAsync(TreeNode node)
    {
        if (node.IsExpanded)
            return;
        if (!node.ChildrenLoaded && node.HasChildren && LoadChildrenAsync is { } load)
            node.SetChildren(await load(node).ConfigureAwait(true));
        node.IsExpanded = node.HasChildren;
        Invalidate();
    }

    public void Collapse(TreeNode node)
    {
        if (!node.IsExpanded)
            return;
        node.IsExpanded = false;
        Invalidate();
    }

    private void Invalidate()
    {
        _visible = null;
        Changed?.Invoke();
    }

    private List<TreeNode> Flatten()
    {
        var rows = new List<TreeNode>();

        void Add(TreeNode node)
        {
            rows.Add(node);
            if (!node.IsExpanded)
                return;
            foreach (var child in node.Children)
                Add(child);
        }

        foreach (var root in _roots)
            Add(root);
        return rows;
    }
}

/// <summary>The current row of a tree.</summary>
public sealed class TreeSelection
{
    private readonly TreeModel _model;

    public TreeSelection(TreeModel model)
    {
        _model = model;
    }

    public event Action? SelectionChanged;

    /// <summary>Row index of the current node in <see cref="TreeModel.VisibleNodes"/>, or -1.</summary>
    public int CurrentIndex { get; private set; } = -1;

    public TreeNode? CurrentNode => CurrentIndex >= 0 && CurrentIndex < _model.VisibleNodes.Count ? _model.VisibleNodes[CurrentIndex] : null;

    public void SetCurrent(int index)
    {
        index = index < 0 || index >= _model.VisibleNodes.Count ? -1 : index;
        if (index == CurrentIndex)
            return;
        CurrentIndex = index;
        SelectionChanged?.Invoke();
    }

    /// <summary>Keeps the same node current after rows were added or removed above it.</summary>
    internal void Follow(TreeNode? node)
    {
        var index = node is null ? -1 : _model.IndexOf(node);
        if (index == CurrentIndex)
            return;
        CurrentIndex = index;
        SelectionChanged?.Invoke();
    }
}
