namespace Fast.Dock.Layout;

/// <summary>Keeps one selected tab per pane and a valid active content.</summary>
public static class LayoutSelectionHelper
{
    /// <summary>Every pane gets exactly one selected tab; an active content outside the tree is dropped.</summary>
    public static void NormalizeActiveContentSelection(LayoutRoot root)
    {
        ArgumentNullException.ThrowIfNull(root);
        foreach (var element in root.Descendents().ToList())
        {
            switch (element)
            {
                case LayoutToolPane toolPane:
                    EnsurePaneHasSelection(toolPane);
                    break;
                case LayoutDocumentPane documentPane:
                    EnsureDocumentPaneHasSelection(documentPane);
                    break;
            }
        }

        if (root.ActiveContent is { } active && !ReferenceEquals(active.Root, root))
        {
            root.ActiveContent = null;
        }
    }

    public static void EnsurePaneHasSelection(LayoutToolPane pane) => EnsureSingleSelection(pane.Children);

    public static void EnsureDocumentPaneHasSelection(LayoutDocumentPane pane) => EnsureSingleSelection(pane.Children);

    /// <summary>A content added to a pane becomes its selected tab when it is marked so or the pane has none.</summary>
    internal static void OnContentInserted(ILayoutContentPane pane, LayoutContent content)
    {
        if (content.IsSelected || !pane.Contents.Any(c => c.IsSelected))
        {
            // Re-selecting deselects the siblings now that the content has its parent.
            content.IsSelected = false;
            content.IsSelected = true;
        }
    }

    private static void EnsureSingleSelection(IEnumerable<LayoutContent> contents)
    {
        var list = contents.ToList();
        if (list.Count == 0)
        {
            return;
        }

        // The first selected tab wins; with none, the most recently activated one (or the first) is chosen.
        var keep = list.FirstOrDefault(c => c.IsSelected)
                   ?? list.OrderByDescending(c => c.LastActivationTimeStamp ?? DateTime.MinValue).First();
        keep.IsSelected = true;
    }
}
