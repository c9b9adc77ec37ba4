/*
 * Renders a LayoutRoot model as WPF visuals and keeps the two in step. Any model change, theme
 * change or load only marks the control dirty. The next measure pass rebuilds the whole tree:
 * views leave their old hosts, panels and pane groups become grids with splitters, panes become
 * tab controls, and floating windows are opened, refreshed or closed to match the model.
 * ActiveContent and the model's active content follow each other, and a flag stops each write from
 * echoing back. A static list of weak references lets other code find every live dock.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Fast.Config;
using Fast.Dock.Controls;
using Fast.Dock.Layout;
using Fast.Wpf;

namespace Fast.Dock;

/// <summary>Arguments of <see cref="DockControl.ToolHidden"/>.</summary>
public sealed class ToolHiddenEventArgs : EventArgs
{
    public ToolHiddenEventArgs(LayoutTool tool)
    {
        Tool = tool;
    }

    public LayoutTool Tool { get; }
}

/// <summary>
/// Shows a <see cref="LayoutRoot"/>: panels become split grids with splitters, panes become tab
/// strips, floating windows become owned windows. Tabs can be dragged onto another pane, closed or
/// hidden; splitter drags are written back into the dock sizes of the model.
/// </summary>
public class DockControl : ChromeControl, IFastAttachable<DockControl>
{
    /// <summary>
    /// Changing the layout rewires the model events, re-syncs ActiveContent and schedules a
    /// rebuild.
    /// </summary>
    public static readonly DependencyProperty LayoutProperty = DependencyProperty.Register(
        nameof(Layout), typeof(LayoutRoot), typeof(DockControl),
        new PropertyMetadata(null, (d, e) => ((DockControl)d).OnLayoutChanged((LayoutRoot?)e.OldValue, (LayoutRoot?)e.NewValue)));

    /// <summary>
    /// Setting this from outside looks up the tab that shows the given view and activates it in the
    /// model.
    /// </summary>
    public static readonly DependencyProperty ActiveContentProperty = DependencyProperty.Register(
        nameof(ActiveContent), typeof(object), typeof(DockControl),
        new PropertyMetadata(null, (d, e) => ((DockControl)d).OnActiveContentPropertyChanged(e.NewValue)));

    /// <summary>
    /// Fixed pixel thickness of the grid row or column that holds each splitter.
    /// </summary>
    private const double SplitterSize = 4;
    /// <summary>
    /// Weak references keep a dock from being held alive by this list; every access takes a lock on
    /// the list itself.
    /// </summary>
    private static readonly List<WeakReference<DockControl>> Instances = new();

    /// <summary>
    /// Hosts that were given a view in the last rebuild; the next rebuild empties them so each view
    /// can be placed in a new host.
    /// </summary>
    private readonly List<ContentControl> _contentHosts = new();
    /// <summary>
    /// One open window per floating-window model; entries go away when a window closes, whatever
    /// closed it.
    /// </summary>
    private readonly Dictionary<LayoutFloatingWindow, LayoutFloatingWindowControl> _floatingWindows = new();
    /// <summary>
    /// Starts true so the first measure pass builds the visuals.
    /// </summary>
    private bool _dirty = true;
    /// <summary>
    /// True only while ActiveContent is being written from the model, so
    /// OnActiveContentPropertyChanged does not push the value back.
    /// </summary>
    private bool _syncingActiveContent;
    /// <summary>
    /// Mouse-down position on a tab header, relative to the dock; null when no drag is pending.
    /// </summary>
    private Point? _dragStart;

    public DockControl()
    {
        lock (Instances)
        {
            // Dead references are pruned on each construction, so the list grows only with live
            // docks.
            Instances.RemoveAll(w => !w.TryGetTarget(out _));
            Instances.Add(new WeakReference<DockControl>(this));
        }

        // The assignment runs OnLayoutChanged, so even the default empty layout is hooked up and
        // has this dock as its Manager.
        Layout = new LayoutRoot();
        // Floating windows need a loaded control with an owner window, so loading triggers another
        // rebuild.
        Loaded += (_, _) => MarkDirty();
        Unloaded += (_, _) => CloseFloatingWindows();
    }

    /// <summary>Raised after the user (or code) hid a tool.</summary>
    public event EventHandler<ToolHiddenEventArgs>? ToolHidden;

    public LayoutRoot Layout
    {
        get => (LayoutRoot)GetValue(LayoutProperty);
        set => SetValue(LayoutProperty, value);
    }

    /// <summary>The view of the active tab; setting a view activates its tab.</summary>
    public object? ActiveContent
    {
        get => GetValue(ActiveContentProperty);
        set => SetValue(ActiveContentProperty, value);
    }

    /// <summary>While true, activation does not move keyboard focus and other docks are not deactivated.</summary>
    public bool SuspendFocusManagement { get; set; }

    /// <summary>While true, <see cref="ActiveContent"/> does not follow the layout's active content.</summary>
    public bool SuspendActiveContentSynchronization { get; set; }

    /// <summary>
    /// Hides the base method only to return the derived type, so calls can be chained.
    /// </summary>
    public new DockControl Attach(FastServices services)
    {
        base.Attach(services);
        return this;
    }

    /// <summary>The dock controls that are still alive.</summary>
    internal static List<DockControl> LiveInstances()
    {
        // Returns a snapshot, so callers can enumerate it without holding the lock.
        lock (Instances)
        {
            var live = new List<DockControl>();
            foreach (var reference in Instances)
            {
                if (reference.TryGetTarget(out var dock))
                {
                    live.Add(dock);
                }
            }

            return live;
        }
    }

    internal void OnToolHidden(LayoutTool tool) => ToolHidden?.Invoke(this, new ToolHiddenEventArgs(tool));

    /// <summary>
    /// The splitter brush is read when the grid is built, so a theme change needs a rebuild as well
    /// as new brushes here.
    /// </summary>
    protected override void OnApplyChrome()
    {
        Background = Palette.Brush(ThemeKeys.Background);
        Foreground = Palette.Brush(ThemeKeys.Foreground);
        MarkDirty();
    }

    protected override Size MeasureOverride(Size constraint)
    {
        // The visuals are rebuilt lazily, once per layout pass, however many model changes came in.
        if (_dirty)
        {
            Rebuild();
        }

        return base.MeasureOverride(constraint);
    }

    /// <summary>
    /// Unhooks the old layout. Its Manager is cleared only if it still points at this dock, because
    /// another dock may have taken it over.
    /// </summary>
    private void OnLayoutChanged(LayoutRoot? oldLayout, LayoutRoot? newLayout)
    {
        if (oldLayout is not null)
        {
            oldLayout.Updated -= OnLayoutUpdated;
            oldLayout.ActiveContentChanged -= OnLayoutActiveContentChanged;
            if (ReferenceEquals(oldLayout.Manager, this))
            {
                oldLayout.Manager = null;
            }
        }

        if (newLayout is not null)
        {
            newLayout.Manager = this;
            newLayout.Updated += OnLayoutUpdated;
            newLayout.ActiveContentChanged += OnLayoutActiveContentChanged;
        }

        // Runs the sync at once, so ActiveContent reflects the new layout; with a null layout it
        // becomes null.
        OnLayoutActiveContentChanged(newLayout, EventArgs.Empty);
        MarkDirty();
    }

    private void OnLayoutUpdated(object? sender, EventArgs e) => MarkDirty();

    private void MarkDirty()
    {
        _dirty = true;
        InvalidateMeasure();
    }

    /// <summary>
    /// Copies the model's active view into ActiveContent unless synchronization is suspended, then
    /// tells the activation coordinator. The floating captions are refreshed only when nothing is
    /// active.
    /// </summary>
    private void OnLayoutActiveContentChanged(object? sender, EventArgs e)
    {
        var active = Layout?.ActiveContent;
        if (!SuspendActiveContentSynchronization)
        {
            _syncingActiveContent = true;
            try
            {
                ActiveContent = active?.Content;
            }
            finally
            {
                _syncingActiveContent = false;
            }
        }

        if (active is null)
        {
            DockActivationCoordinator.RefreshFloatingCaptions();
            return;
        }

        DockActivationCoordinator.OnContentActivated(this);
        if (!SuspendFocusManagement && active.Content is UIElement view)
        {
            // After the next layout pass the view is in the tree; focus moves into it unless the
            // click that activated it already put focus there.
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // Checked again when the callback runs, because the content may have been
                // deactivated or hidden before the queued work ran.
                if (active.IsActive && view.IsVisible && !view.IsKeyboardFocusWithin)
                {
                    // Focus returns false when the view itself cannot take focus; focus then goes
                    // to its first focusable descendant.
                    if (!view.Focus())
                    {
                        view.MoveFocus(new TraversalRequest(FocusNavigationDirection.First));
                    }
                }
            }), DispatcherPriority.Input);
        }
    }

    private void OnActiveContentPropertyChanged(object? view)
    {
        // A null view does not clear the model's active content; it is simply ignored.
        if (_syncingActiveContent || view is null || Layout is null)
        {
            return;
        }

        // Views are matched by reference across the whole layout tree; a view that no tab shows is
        // ignored.
        var content = Layout.Descendents().OfType<LayoutContent>().FirstOrDefault(c => ReferenceEquals(c.Content, view));
        if (content is not null)
        {
            content.IsActive = true;
        }
    }

    // ---- building the visuals ----

    private void Rebuild()
    {
        _dirty = false;

        // Views leave their old tab hosts first, so each can be placed in its new host.
        foreach (var host in _contentHosts)
        {
            host.Content = null;
        }

        _contentHosts.Clear();
        // Every rebuild creates new grids and tab controls; nothing from the previous visual tree
        // is reused.
        Content = Layout is null ? null : BuildElement(Layout.RootPanel);
        SyncFloatingWindows();
    }

    /// <summary>
    /// Panels and both pane-group kinds become split grids, and content panes become tabs or a bare
    /// host. Any other element yields null, so its space is left out.
    /// </summary>
    private UIElement? BuildElement(ILayoutElement? element) => element switch
    {
        LayoutPanel panel => BuildSplit(panel.Orientation, panel.Children.OfType<ILayoutPositionableElement>()),
        LayoutToolPaneGroup group => BuildSplit(group.Orientation, group.Children),
        LayoutDocumentPaneGroup group => BuildSplit(group.Orientation, group.Children),
        ILayoutContentPane pane => BuildPane(pane),
        _ => null
    };

    /// <summary>Only elements that hold at least one content take space; empty panes stay out of view.</summary>
    private static bool HasContent(ILayoutElement element) =>
        element is LayoutContent || element.Descendents().OfType<LayoutContent>().Any();

    /// <summary>
    /// Returns null when no child holds content, so the parent split drops this branch as well.
    /// </summary>
    private UIElement? BuildSplit(Orientation orientation, IEnumerable<ILayoutPositionableElement> children)
    {
        var visible = children.Where(HasContent).ToList();
        if (visible.Count == 0)
        {
            return null;
        }

        var horizontal = orientation == Orientation.Horizontal;
        // With no star child the pixel sizes are used as weights, so the panel still fills its space.
        var anyStar = visible.Any(c => (horizontal ? c.DockWidth : c.DockHeight).IsStar);
        // Definitions alternate content and splitter. For three visible children the columns are
        // 0, 2 and 4 for content and 1 and 3 for the 4 px splitters.
        var grid = new Grid();
        var slots = new List<(DefinitionBase Definition, ILayoutPositionableElement Element)>();
        for (var i = 0; i < visible.Count; i++)
        {
            var child = visible[i];
            if (i > 0)
            {
                var splitterDefinition = AddDefinition(grid, horizontal, new GridLength(SplitterSize), 0);
                var splitter = new Fast.Wpf.GridSplitter
                {
                    ResizeBehavior = GridResizeBehavior.PreviousAndNext,
                    ResizeDirection = horizontal ? GridResizeDirection.Columns : GridResizeDirection.Rows,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch,
                    Background = Palette.Brush(ThemeKeys.BorderColor),
                    Focusable = false
                };
                // The lambda captures the slots list, which is still being filled here; by the
                // time a drag ends it holds every child of this grid.
                splitter.DragCompleted += (_, _) => WriteBackSizes(slots, horizontal);
                Place(grid, splitter, horizontal, IndexOf(grid, splitterDefinition, horizontal));
                grid.Children.Add(splitter);
            }

            var length = horizontal ? child.DockWidth : child.DockHeight;
            // Example: widths of 200 px and 100 px with no star child become 200* and 100*, a 2:1
            // split that fills the grid. Auto lengths and zero lengths are kept as they are.
            if (!anyStar && length.IsAbsolute && length.Value > 0)
            {
                length = new GridLength(length.Value, GridUnitType.Star);
            }

            var min = horizontal ? child.DockMinWidth : child.DockMinHeight;
            // A pane sized to 0 px is collapsed on purpose, so its minimum does not apply.
            if (length.IsAbsolute && length.Value < min)
            {
                min = 0;
            }

            var definition = AddDefinition(grid, horizontal, length, min);
            slots.Add((definition, child));
            // The definition stays even if the child builds to nothing, so the indexes of later
            // children do not shift.
            var built = BuildElement(child);
            if (built is not null)
            {
                Place(grid, built, horizontal, IndexOf(grid, definition, horizontal));
                grid.Children.Add(built);
            }
        }

        return grid;
    }

    private static DefinitionBase AddDefinition(Grid grid, bool horizontal, GridLength length, double min)
    {
        if (horizontal)
        {
            var column = new ColumnDefinition { Width = length, MinWidth = min };
            grid.ColumnDefinitions.Add(column);
            return column;
        }

        var row = new RowDefinition { Height = length, MinHeight = min };
        grid.RowDefinitions.Add(row);
        return row;
    }

    private static int IndexOf(Grid grid, DefinitionBase definition, bool horizontal) =>
        horizontal ? grid.ColumnDefinitions.IndexOf((ColumnDefinition)definition) : grid.RowDefinitions.IndexOf((RowDefinition)definition);

    private static void Place(Grid grid, UIElement element, bool horizontal, int index)
    {
        if (horizontal)
        {
            Grid.SetColumn(element, index);
        }
        else
        {
            Grid.SetRow(element, index);
        }
    }

    /// <summary>After a splitter drag the sizes the grid now uses become the dock sizes of the model.</summary>
    private static void WriteBackSizes(List<(DefinitionBase Definition, ILayoutPositionableElement Element)> slots, bool horizontal)
    {
        // Reads back the lengths the splitter left on every definition of this grid, splitter rows
        // excluded since they are not in slots.
        foreach (var (definition, element) in slots)
        {
            var length = definition is ColumnDefinition column ? column.Width : ((RowDefinition)definition).Height;
            if (length.IsAuto || element is not ILayoutViewSized sized)
            {
                continue;
            }

            // The model is updated without a layout notification: the grid already shows these sizes.
            sized.SetSizeFromView(horizontal ? length : element.DockWidth, horizontal ? element.DockHeight : length);
        }
    }

    private UIElement BuildPane(ILayoutContentPane pane)
    {
        var contents = pane.Contents.ToList();
        // A headerless document pane holding exactly one content shows the view bare, with no tab
        // strip.
        if (pane is LayoutDocumentPane { ShowHeader: false } && contents.Count == 1)
        {
            var single = new ContentControl { Content = contents[0].Content, Tag = contents[0], Focusable = false };
            _contentHosts.Add(single);
            // A click or focus anywhere inside the bare view makes its content active.
            single.PreviewMouseDown += (_, _) => Activate(contents[0]);
            single.PreviewGotKeyboardFocus += (_, _) => Activate(contents[0]);
            return single;
        }

        // The pane is stored in Tag, and each tab item stores its content, so handlers can get
        // back to the model.
        var tabs = new Fast.Wpf.TabControl
        {
            Tag = pane,
            AllowDrop = true,
            Padding = new Thickness(0)
        };
        foreach (var content in contents)
        {
            var item = new Fast.Wpf.TabItem
            {
                Header = BuildHeader(content),
                Content = content.Content,
                Tag = content,
                ToolTip = content.ToolTip
            };
            // The tab's selection and the model's IsSelected follow each other.
            BindingOperations.SetBinding(item, System.Windows.Controls.TabItem.IsSelectedProperty,
                new Binding(nameof(LayoutContent.IsSelected)) { Source = content, Mode = BindingMode.TwoWay });
            _contentHosts.Add(item);
            tabs.Items.Add(item);
        }

        // Clicking or moving focus into the strip activates whichever tab is then selected.
        tabs.PreviewMouseDown += (_, _) => ActivateSelected(tabs);
        tabs.PreviewGotKeyboardFocus += (_, _) => ActivateSelected(tabs);
        tabs.SelectionChanged += (_, e) =>
        {
            // SelectionChanged bubbles up from selectors inside the views, so only the tab
            // control's own changes count. They count only while it has keyboard focus, as with
            // keyboard tab switching.
            if (ReferenceEquals(e.OriginalSource, tabs) && tabs.IsKeyboardFocusWithin)
            {
                ActivateSelected(tabs);
            }
        };
        tabs.DragOver += (_, e) =>
        {
            // The cursor shows a move only when CanDrop accepts the dragged content for this pane.
            e.Effects = CanDrop(e.Data, pane) is not null ? DragDropEffects.Move : DragDropEffects.None;
            e.Handled = true;
        };
        tabs.Drop += (_, e) =>
        {
            // The drop is marked handled only when it is accepted; otherwise it keeps routing.
            if (CanDrop(e.Data, pane) is { } dropped)
            {
                e.Handled = true;
                MoveContent(dropped, pane);
            }
        };
        return tabs;
    }

    private FrameworkElement BuildHeader(LayoutContent content)
    {
        var header = new StackPanel { Orientation = Orientation.Horizontal, Background = Brushes.Transparent };
        var title = new TextBlock { VerticalAlignment = VerticalAlignment.Center };
        title.SetBinding(TextBlock.TextProperty, new Binding(nameof(LayoutContent.Title)) { Source = content });
        header.Children.Add(title);

        // The close button is shown for a content that can close, or for a tool that can at least
        // be hidden.
        var canDismiss = content.CanClose || content is LayoutTool { CanHide: true };
        if (canDismiss)
        {
            var close = new System.Windows.Controls.Button
            {
                Content = "\u00D7",
                Margin = new Thickness(6, 0, 0, 0),
                Padding = new Thickness(3, 0, 3, 0),
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Foreground = Brushes.Gray,
                Focusable = false,
                ToolTip = Translate("Dock.Close", "Close")
            };
            // A closable content closes; a tool that may only hide goes to the hidden list.
            close.Click += (_, _) =>
            {
                if (content.CanClose)
                {
                    content.Close();
                }
                else if (content is LayoutTool tool)
                {
                    tool.Hide();
                }
            };
            header.Children.Add(close);
        }

        // Position is taken relative to the dock, so the threshold check below measures movement
        // across the control.
        header.MouseLeftButtonDown += (_, e) => _dragStart = e.GetPosition(this);
        header.MouseLeftButtonUp += (_, _) => _dragStart = null;
        header.MouseMove += (_, e) =>
        {
            // A drag starts only after a press on this header while the left button is still down.
            if (_dragStart is not { } start || e.LeftButton != MouseButtonState.Pressed)
            {
                return;
            }

            var delta = e.GetPosition(this) - start;
            // Movement under the system drag threshold in both axes is treated as a click, not a
            // drag.
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
            {
                return;
            }

            // Cleared before DoDragDrop, which blocks until the drop ends, so further mouse moves
            // do not start a second drag.
            _dragStart = null;
            // The content is stored under the LayoutContent type key, which is the key CanDrop
            // reads.
            DragDrop.DoDragDrop(header, new DataObject(typeof(LayoutContent), content), DragDropEffects.Move);
        };
        return header;
    }

    /// <summary>The dragged content when <paramref name="target"/> may take it: tools go to tool panes, documents (and tools that may) to document panes.</summary>
    private static LayoutContent? CanDrop(IDataObject data, ILayoutContentPane target)
    {
        // Dropping a tab onto the pane it already sits in is refused.
        if (data.GetData(typeof(LayoutContent)) is not LayoutContent content || ReferenceEquals(content.Parent, target))
        {
            return null;
        }

        // A tool goes to a tool pane. A document goes to a document pane. A tool goes to a
        // document pane only when it may dock as a tabbed document. Each case also requires
        // CanMove.
        return (content, target) switch
        {
            (LayoutTool { CanMove: true }, LayoutToolPane) => content,
            (LayoutDocument { CanMove: true }, LayoutDocumentPane) => content,
            (LayoutTool { CanMove: true, CanDockAsTabbedDocument: true }, LayoutDocumentPane) => content,
            _ => null
        };
    }

    private static void MoveContent(LayoutContent content, ILayoutContentPane target)
    {
        // The root is read before the content is added to the target pane.
        var root = content.Root;
        switch (target)
        {
            // The type guard keeps a document out of a tool pane even if CanDrop were to let one
            // through.
            case LayoutToolPane toolPane when content is LayoutTool tool:
                toolPane.Children.Add(tool);
                break;
            case LayoutDocumentPane documentPane:
                documentPane.Children.Add(content);
                break;
        }

        // Activating the moved content also makes it the selected tab of its new pane.
        content.IsActive = true;
        root?.CollectGarbage();
    }

    private static void ActivateSelected(System.Windows.Controls.TabControl tabs)
    {
        // Only tab items built by BuildPane carry a LayoutContent in Tag; a selection without one
        // does nothing.
        if ((tabs.SelectedItem as System.Windows.Controls.TabItem)?.Tag is LayoutContent content)
        {
            Activate(content);
        }
    }

    private static void Activate(LayoutContent content)
    {
        if (!content.IsActive)
        {
            content.IsActive = true;
        }
    }

    // ---- floating windows ----

    private void SyncFloatingWindows()
    {
        // A null layout counts as having no floating windows, so all open ones are closed.
        var models = Layout?.FloatingWindows.ToList() ?? new List<LayoutFloatingWindow>();
        // Stale windows are closed before the loaded check, so a window whose model is gone is
        // closed even when no new ones can be shown.
        foreach (var stale in _floatingWindows.Keys.Except(models).ToList())
        {
            var window = _floatingWindows[stale];
            _floatingWindows.Remove(stale);
            // Set before Close so the window can tell a model-driven close from one the user
            // started.
            window.ClosingFromModel = true;
            window.Close();
        }

        var owner = Window.GetWindow(this);
        // New windows need an owner window, so nothing is created until the dock is loaded inside
        // one.
        if (owner is null || !IsLoaded)
        {
            return;
        }

        foreach (var model in models)
        {
            if (!_floatingWindows.TryGetValue(model, out var window))
            {
                window = new LayoutFloatingWindowControl(this, model) { Owner = owner };
                // Whichever way the window closes, its entry leaves the map, so a later sync may
                // open a new one for the same model.
                window.Closed += (_, _) => _floatingWindows.Remove(model);
                _floatingWindows[model] = window;
                window.Content = BuildElement(model.Children.FirstOrDefault());
                window.RefreshActiveCaption();
                window.Show();
                continue;
            }

            // Rebuild emptied the old hosts, so an existing window gets freshly built content on
            // each sync.
            window.Content = BuildElement(model.Children.FirstOrDefault());
            window.RefreshActiveCaption();
        }
    }

    private void CloseFloatingWindows()
    {
        // Copied first because each Close runs the Closed handler, which removes the entry from
        // the dictionary being enumerated.
        foreach (var window in _floatingWindows.Values.ToList())
        {
            window.ClosingFromModel = true;
            window.Close();
        }

        _floatingWindows.Clear();
    }
}

/// <summary>Visual tree walks used by the dock.</summary>
internal static class DockVisualTreeExtensions
{
    /// <summary>Every descendant of type <typeparamref name="T"/>, depth first.</summary>
    public static IEnumerable<T> FindVisualChildren<T>(this DependencyObject parent) where T : DependencyObject
    {
        // Pre-order walk: each child is yielded before its own descendants, and the starting
        // element itself is never yielded.
        var count = VisualTreeHelper.GetChildrenCount(parent);
        for (var i = 0; i < count; i++)
        {
            var child = VisualTreeHelper.GetChild(parent, i);
            if (child is T typed)
            {
                yield return typed;
            }

            foreach (var descendant in child.FindVisualChildren<T>())
            {
                yield return descendant;
            }
        }
    }
}
