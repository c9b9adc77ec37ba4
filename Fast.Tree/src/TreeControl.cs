/*
 * Shows a lazily loaded tree as a flat, virtualized list of indented rows and keeps the list's
 * selected row and the tree's current node in step. A TreeModel supplies the visible rows, and a
 * TreeSelection holds the current row index. Every model change rebuilds all rows, then re-finds
 * the node that was current. The _syncing flag stops the list's own selection events from being
 * written back into TreeSelection while the control fills or selects the list itself. Expand and
 * collapse requests come from the expander glyph, a double click or the Left and Right keys, and
 * all go through the model.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Fast.Config;
using Fast.Wpf;

namespace Fast.Tree;

/// <summary>
/// Themed tree: the visible rows of a <see cref="TreeModel"/> in a virtualized list, each indented
/// by depth with an expander. A click on the expander, a double click, or Right/Left expands and
/// collapses; the current row is <see cref="Selection"/>.
/// </summary>
public sealed class TreeControl : ChromeControl, IFastAttachable<TreeControl>
{
    /// <summary>
    /// Pixels per depth level, used for both the expander width and the row's left margin; a
    /// depth-2 row is indented 2 * 16 = 32.
    /// </summary>
    private const double Indent = 16;

    private readonly ListBox _list = new() { BorderThickness = new Thickness(0) };
    private readonly TextBlock _header = new() { Text = "Name", Padding = new Thickness(6, 3, 6, 3) };
    /// <summary>
    /// True while Rebuild or SyncListSelection changes the list, so the list's SelectionChanged
    /// handler does not push those changes back into Selection.
    /// </summary>
    private bool _syncing;

    public TreeControl()
    {
        Model = new TreeModel();
        Selection = new TreeSelection(Model);
        VirtualizingPanel.SetIsVirtualizing(_list, true);
        // Recycling reuses row containers as the list scrolls, so large trees do not create one
        // container per row.
        VirtualizingPanel.SetVirtualizationMode(_list, VirtualizationMode.Recycling);
        ScrollViewer.SetHorizontalScrollBarVisibility(_list, ScrollBarVisibility.Auto);
        var root = new DockPanel();
        DockPanel.SetDock(_header, Dock.Top);
        root.Children.Add(_header);
        root.Children.Add(_list);
        Content = root;

        // The node at the current index is captured before Rebuild, and Follow then moves
        // CurrentIndex to wherever that node now sits (or -1 if it is no longer visible).
        Model.Changed += () =>
        {
            var current = Selection.CurrentNode;
            Rebuild();
            Selection.Follow(current);
        };
        Selection.SelectionChanged += SyncListSelection;
        // Without the _syncing check, Items.Clear in Rebuild would report index -1 here and wipe
        // the current node.
        _list.SelectionChanged += (_, _) =>
        {
            if (!_syncing)
                Selection.SetCurrent(_list.SelectedIndex);
        };
        _list.PreviewKeyDown += OnListKeyDown;
        // Runs last so the first rows are built with the handlers above already connected.
        ApplyChrome();
    }

    public TreeModel Model { get; }

    public TreeSelection Selection { get; }

    /// <summary>The current node, or null.</summary>
    public TreeNode? CurrentNode => Selection.CurrentNode;

    /// <summary>Shows the column header above the rows.</summary>
    public bool ShowHeaders
    {
        get => _header.Visibility == Visibility.Visible;
        // Collapsed rather than Hidden, so a hidden header takes no space above the rows.
        set => _header.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>Width of the tree column (the rows scroll sideways past it).</summary>
    public double TreeColumnWidth { get; set; } = 240;

    /// <summary>
    /// Hides the base Attach so callers can chain and keep the TreeControl type.
    /// </summary>
    public new TreeControl Attach(FastServices services)
    {
        base.Attach(services);
        return this;
    }

    protected override void OnApplyChrome()
    {
        var background = Palette.Brush(ThemeKeys.Background);
        _list.Background = background;
        _list.Foreground = Palette.Brush(ThemeKeys.Foreground);
        _list.FontSize = Palette.FontSize;
        _list.ItemContainerStyle = ChromeSystemColors.CreateListBoxItemStyle(background, Palette.Brush(ThemeKeys.Foreground),
            Palette.Brush(ThemeKeys.SelectionColor), ChromeSystemColors.ContrastOf(Palette, ThemeKeys.SelectionColor));
        _header.Background = Palette.Brush(ThemeKeys.HeaderBackground);
        _header.Foreground = Palette.Brush(ThemeKeys.HeaderForeground);
        // The header is fixed at the tree column width and left-aligned, matching the rows'
        // MinWidth.
        _header.Width = TreeColumnWidth;
        _header.HorizontalAlignment = HorizontalAlignment.Left;
        // Rows capture brushes when they are built, so a theme change must rebuild them.
        Rebuild();
    }

    /// <summary>
    /// Discards and rebuilds every row from Model.VisibleNodes, then reselects the current index;
    /// SyncListSelection sets _syncing again itself.
    /// </summary>
    private void Rebuild()
    {
        _syncing = true;
        try
        {
            _list.Items.Clear();
            foreach (var node in Model.VisibleNodes)
                _list.Items.Add(BuildRow(node));
        }
        finally
        {
            _syncing = false;
        }

        SyncListSelection();
    }

    private FrameworkElement BuildRow(TreeNode node)
    {
        // The glyph shows expanded or collapsed only when the node has children; leaf rows get an
        // empty, same-width cell so their text stays aligned.
        var expander = new TextBlock
        {
            Width = Indent,
            Text = node.HasChildren ? (node.IsExpanded ? "\u25BE" : "\u25B8") : string.Empty,
            Foreground = Palette.Brush(ThemeKeys.HeaderForeground),
            Background = Brushes.Transparent,
            TextAlignment = TextAlignment.Center
        };
        expander.MouseLeftButtonDown += (_, e) =>
        {
            // Marking the click handled keeps it from reaching the row and the list item, so
            // clicking the glyph toggles without also changing the selection.
            e.Handled = true;
            // The toggle task is not awaited; a lazy child load finishes later and shows its rows
            // through Model.Changed.
            _ = ToggleAsync(node);
        };
        var row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(node.Depth * Indent, 0, 0, 0), MinWidth = TreeColumnWidth, Tag = node };
        row.Children.Add(expander);
        row.Children.Add(new TextBlock { Text = node.Text, VerticalAlignment = VerticalAlignment.Center });
        row.MouseLeftButtonDown += (_, e) =>
        {
            // A single click is left to the list for selection; only a double click toggles.
            if (e.ClickCount == 2)
            {
                e.Handled = true;
                _ = ToggleAsync(node);
            }
        };
        return row;
    }

    /// <summary>
    /// Collapse is immediate; expanding may first await the model's child loader.
    /// </summary>
    private async Task ToggleAsync(TreeNode node)
    {
        if (node.IsExpanded)
            Model.Collapse(node);
        else
            await Model.ExpandAsync(node);
    }

    /// <summary>
    /// Handled in PreviewKeyDown so these keys act before the ListBox's own navigation; any other
    /// key returns unhandled and keeps the default list behaviour.
    /// </summary>
    private void OnListKeyDown(object sender, KeyEventArgs e)
    {
        if (CurrentNode is not { } node)
            return;
        switch (e.Key)
        {
            case Key.Right when node.HasChildren && !node.IsExpanded:
                _ = Model.ExpandAsync(node);
                break;
            // This case comes before the parent case, so Left on an expanded node collapses it,
            // and only a second Left moves to the parent.
            case Key.Left when node.IsExpanded:
                Model.Collapse(node);
                break;
            case Key.Left when node.Parent is { } parent:
                // The parent of a visible node is itself visible, so IndexOf finds a real row.
                Selection.SetCurrent(Model.IndexOf(parent));
                break;
            default:
                return;
        }

        e.Handled = true;
    }

    private void SyncListSelection()
    {
        _syncing = true;
        try
        {
            // An index of -1 clears the list selection; scrolling is needed because a virtualized
            // list may not have created the row yet.
            _list.SelectedIndex = Selection.CurrentIndex;
            if (_list.SelectedItem is { } item)
                _list.ScrollIntoView(item);
        }
        finally
        {
            _syncing = false;
        }
    }
}
