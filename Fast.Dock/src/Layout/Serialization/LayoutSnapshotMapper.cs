/*
 * Turns a Dock layout tree into a tree of LayoutSnapshotNode objects and back again. Each node
 * carries a Kind string and only the properties it needs. Export starts at ToSnapshot and walks
 * panels, groups, panes and contents recursively. It writes a property only when it differs from
 * the value the code treats as the default. Import starts at FromSnapshot, creates fresh objects,
 * dispatches on Kind, and sets a property only when the node has it, so any omitted value keeps
 * the value of the newly created object. The two directions agree only as long as the skipped
 * export defaults match what those new objects start with.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;

namespace Fast.Dock.Layout.Serialization;

/// <summary>
/// Converts the public, in-memory Dock layout model to and from a
/// DTO that is safe for System.Text.Json.
/// </summary>
internal static class LayoutSnapshotMapper
{
    /// <summary>
    /// One converter instance serves both directions: it formats GridLength values as invariant
    /// strings on export and parses them back on import.
    /// </summary>
    private static readonly GridLengthConverter GridLengthConverter = new();

    /// <summary>
    /// Captures the current layout as a serialization DTO.
    /// </summary>
    public static LayoutSnapshot ToSnapshot(LayoutRoot root)
    {
        // The four anchor sides are always emitted, even when empty, while floating windows and
        // hidden tools become lists that may be empty.
        return new LayoutSnapshot
        {
            SchemaVersion = 1,
            RootPanel = ToPanelNode(root.RootPanel),
            TopSide = ToAnchorSideNode(root.TopSide),
            RightSide = ToAnchorSideNode(root.RightSide),
            LeftSide = ToAnchorSideNode(root.LeftSide),
            BottomSide = ToAnchorSideNode(root.BottomSide),
            FloatingWindows = root.FloatingWindows.Select(ToFloatingWindowNode).ToList(),
            Hidden = root.Hidden.Select(ToToolNode).ToList()
        };
    }

    /// <summary>
    /// Builds a new layout root from a DTO.
    /// </summary>
    public static LayoutRoot FromSnapshot(LayoutSnapshot snapshot)
    {
        // Every object is built new, so the result shares no instances with any earlier root.
        var root = new LayoutRoot();

        // If the snapshot has no root panel, the root panel the new LayoutRoot already has is kept
        // rather than set to null.
        if (snapshot.RootPanel is not null)
        {
            root.RootPanel = FromPanelNode(snapshot.RootPanel);
        }

        // Each side is cleared and refilled in place, because LayoutRoot exposes the side objects
        // themselves and not setters for them.
        ApplyAnchorSide(root.TopSide, snapshot.TopSide);
        ApplyAnchorSide(root.RightSide, snapshot.RightSide);
        ApplyAnchorSide(root.LeftSide, snapshot.LeftSide);
        ApplyAnchorSide(root.BottomSide, snapshot.BottomSide);

        // Clearing first means the result holds only the snapshot's windows, not anything a new
        // LayoutRoot might start with. A null list leaves the collection empty.
        root.FloatingWindows.Clear();
        if (snapshot.FloatingWindows is not null)
        {
            foreach (var windowNode in snapshot.FloatingWindows)
            {
                root.FloatingWindows.Add(FromFloatingWindowNode(windowNode));
            }
        }

        // Same clear-then-fill rule for hidden tools. Each entry is read as a tool node whatever
        // its Kind says.
        root.Hidden.Clear();
        if (snapshot.Hidden is not null)
        {
            foreach (var toolNode in snapshot.Hidden)
            {
                root.Hidden.Add(FromToolNode(toolNode));
            }
        }

        return root;
    }

    // ---- export ----

    private static LayoutSnapshotNode ToPanelNode(LayoutPanel panel)
    {
        // Orientation is stored as the enum name, for example "Horizontal", and FromPanelNode
        // parses it back case-insensitively.
        var node = new LayoutSnapshotNode
        {
            Kind = "panel",
            Orientation = panel.Orientation.ToString()
        };
        ApplyPositionable(panel, node);
        // CanDock is written only when false; on import, a missing value leaves the new panel's
        // own setting.
        if (!panel.CanDock)
        {
            node.CanDock = false;
        }

        // Children can be any mix of the five panel element types; ToPanelChildNode picks the
        // right exporter for each.
        node.Children = panel.Children.Select(ToPanelChildNode).ToList();
        return node;
    }

    private static LayoutSnapshotNode ToPanelChildNode(ILayoutPanelElement element)
    {
        // Order matters only if one of these types derives from another, because the first
        // matching arm wins. Any other element type stops the whole export with an exception.
        return element switch
        {
            LayoutPanel nested => ToPanelNode(nested),
            LayoutToolPaneGroup toolGroup => ToToolPaneGroupNode(toolGroup),
            LayoutToolPane toolPane => ToToolPaneNode(toolPane),
            LayoutDocumentPaneGroup documentGroup => ToDocumentPaneGroupNode(documentGroup),
            LayoutDocumentPane documentPane => ToDocumentPaneNode(documentPane),
            _ => throw new InvalidOperationException(
                $"Unsupported panel child: {element.GetType().Name}")
        };
    }

    private static LayoutSnapshotNode ToToolPaneGroupNode(LayoutToolPaneGroup group)
    {
        var node = new LayoutSnapshotNode
        {
            Kind = "toolPaneGroup",
            Orientation = group.Orientation.ToString()
        };
        ApplyPositionable(group, node);
        // OfType keeps only LayoutToolPane children, so any other kind of child in the group is
        // silently left out of the snapshot.
        node.Children = group.Children.OfType<LayoutToolPane>().Select(ToToolPaneNode).ToList();
        return node;
    }

    private static LayoutSnapshotNode ToDocumentPaneGroupNode(LayoutDocumentPaneGroup group)
    {
        var node = new LayoutSnapshotNode
        {
            Kind = "documentPaneGroup",
            Orientation = group.Orientation.ToString()
        };
        ApplyPositionable(group, node);
        // As with tool groups, children that are not LayoutDocumentPane are dropped without error.
        node.Children = group.Children.OfType<LayoutDocumentPane>().Select(ToDocumentPaneNode).ToList();
        return node;
    }

    private static LayoutSnapshotNode ToToolPaneNode(LayoutToolPane pane)
    {
        var node = new LayoutSnapshotNode
        {
            Kind = "toolPane"
        };
        ApplyPositionable(pane, node);
        // Id comes from an explicit interface implementation, hence the cast. A null Id writes
        // nothing, and import then leaves the new pane's Id unset.
        if (((ILayoutPaneSerializable)pane).Id is { } id) node.Id = id;
        if (pane.Name is not null) node.Name = pane.Name;
        node.Children = pane.Children.Select(ToToolNode).ToList();
        return node;
    }

    private static LayoutSnapshotNode ToDocumentPaneNode(LayoutDocumentPane pane)
    {
        var node = new LayoutSnapshotNode
        {
            Kind = "documentPane"
        };
        ApplyPositionable(pane, node);
        if (((ILayoutPaneSerializable)pane).Id is { } id) node.Id = id;
        if (!pane.ShowHeader) node.ShowHeader = false;
        // A document pane may hold both documents and tools, so each child goes through
        // ToContentNode rather than a single exporter.
        node.Children = pane.Children.Select(ToContentNode).ToList();
        return node;
    }

    private static LayoutSnapshotNode ToContentNode(LayoutContent content)
    {
        return content switch
        {
            LayoutDocument document => ToDocumentNode(document),
            LayoutTool tool => ToToolNode(tool),
            _ => throw new InvalidOperationException(
                $"Unsupported pane content: {content.GetType().Name}")
        };
    }

    private static LayoutSnapshotNode ToDocumentNode(LayoutDocument document)
    {
        var node = new LayoutSnapshotNode
        {
            Kind = "document"
        };
        // The CanClose baseline is the document's own _canCloseDefault. ApplyContent writes
        // CanClose only when the current value differs from it.
        ApplyContent(document, node, document._canCloseDefault);
        if (!string.IsNullOrWhiteSpace(document.Description))
        {
            node.Description = document.Description;
        }

        if (!document.CanMove)
        {
            node.CanMove = false;
        }

        return node;
    }

    /// <summary>
    /// Tools are written the same way in panes, anchor groups and the hidden list, so this one
    /// exporter covers every place a tool can appear.
    /// </summary>
    private static LayoutSnapshotNode ToToolNode(LayoutTool tool)
    {
        var node = new LayoutSnapshotNode
        {
            Kind = "tool"
        };
        ApplyContent(tool, node, tool._canCloseDefault);
        if (!tool.CanHide)
        {
            node.CanHide = false;
        }

        if (!tool.CanAutoHide)
        {
            node.CanAutoHide = false;
        }

        // Auto-hide sizes are written only when positive; zero or negative values are treated as
        // unset and omitted.
        if (tool.AutoHideWidth > 0)
        {
            node.AutoHideWidth = tool.AutoHideWidth;
        }

        if (tool.AutoHideHeight > 0)
        {
            node.AutoHideHeight = tool.AutoHideHeight;
        }

        // 25 is the value treated as the default minimum. For example, 25 is omitted while 40 is
        // written as 40.
        if (tool.AutoHideMinWidth != 25)
        {
            node.AutoHideMinWidth = tool.AutoHideMinWidth;
        }

        if (tool.AutoHideMinHeight != 25)
        {
            node.AutoHideMinHeight = tool.AutoHideMinHeight;
        }

        if (!tool.CanDockAsTabbedDocument)
        {
            node.CanDockAsTabbedDocument = false;
        }

        if (!tool.CanMove)
        {
            node.CanMove = false;
        }

        return node;
    }

    private static LayoutSnapshotNode ToAnchorSideNode(LayoutAnchorSide side)
    {
        // An empty side still produces a node, but with no Children. ApplyAnchorSide treats that
        // null list as "no groups".
        if (side.ChildrenCount == 0)
        {
            return new LayoutSnapshotNode { Kind = "anchorSide" };
        }

        return new LayoutSnapshotNode
        {
            Kind = "anchorSide",
            Children = side.Children.Select(ToAnchorGroupNode).ToList()
        };
    }

    private static LayoutSnapshotNode ToAnchorGroupNode(LayoutAnchorGroup group)
    {
        var node = new LayoutSnapshotNode
        {
            Kind = "anchorGroup"
        };
        if (((ILayoutPaneSerializable)group).Id is { } id) node.Id = id;
        // The group's previous-container id goes into AnchorGroupPreviousContainerId, not into
        // PreviousContainerId, and FromAnchorGroupNode reads it from that same property.
        if (((ILayoutPreviousContainer)group).PreviousContainerId is { } previousId) node.AnchorGroupPreviousContainerId = previousId;
        node.Children = group.Children.Select(ToToolNode).ToList();
        return node;
    }

    /// <summary>
    /// The window's own placement is not written here; only its Kind and its root group, which
    /// carries the positional data through ApplyPositionable.
    /// </summary>
    private static LayoutSnapshotNode ToFloatingWindowNode(LayoutFloatingWindow window)
    {
        return window switch
        {
            LayoutToolFloatingWindow toolWindow => new LayoutSnapshotNode
            {
                Kind = "toolFloatingWindow",
                Root = ToToolPaneGroupNode(toolWindow.RootPanel)
            },
            LayoutDocumentFloatingWindow documentWindow => new LayoutSnapshotNode
            {
                Kind = "documentFloatingWindow",
                Root = ToDocumentPaneGroupNode(documentWindow.RootPanel)
            },
            _ => throw new InvalidOperationException(
                $"Unsupported floating window: {window.GetType().Name}")
        };
    }

    private static void ApplyContent(LayoutContent content, LayoutSnapshotNode node, bool canCloseDefault)
    {
        if (!string.IsNullOrWhiteSpace(content.Title)) node.Title = content.Title;
        if (!string.IsNullOrWhiteSpace(content.ContentId)) node.ContentId = content.ContentId;
        if (content.IsSelected) node.IsSelected = true;
        if (content.IsLastFocusedDocument) node.IsLastFocusedDocument = true;
        // PreviousContainerId is reached through an explicit interface, so it is read via a cast.
        // A null id writes nothing.
        if (((ILayoutPreviousContainer)content).PreviousContainerId is { } previousId) node.PreviousContainerId = previousId;
        // A negative index means none and is omitted, so an index of 0 is still written.
        if (content.PreviousContainerIndex >= 0) node.PreviousContainerIndex = content.PreviousContainerIndex;
        if (content.FloatingLeft != 0) node.FloatingLeft = content.FloatingLeft;
        if (content.FloatingTop != 0) node.FloatingTop = content.FloatingTop;
        if (content.FloatingWidth != 0) node.FloatingWidth = content.FloatingWidth;
        if (content.FloatingHeight != 0) node.FloatingHeight = content.FloatingHeight;
        if (content.IsMaximized) node.IsMaximized = true;
        // On import, CanClose is set whenever present, so a value written here always overrides
        // the new object's own value.
        if (content.CanClose != canCloseDefault) node.CanClose = content.CanClose;
        if (!content.CanFloat) node.CanFloat = false;
        // The timestamp is formatted with the invariant culture so that DateTime.Parse in
        // ApplyContentFromNode reads it the same way whatever the user's culture settings are.
        if (content.LastActivationTimeStamp is { } ts)
        {
            node.LastActivationTimeStamp = ts.ToString(CultureInfo.InvariantCulture);
        }

        if (!content.CanShowOnHover) node.CanShowOnHover = false;
        // Only string tooltips that are not blank are kept; a tooltip of any other type is not
        // written at all.
        if (content.ToolTip is string tip && !string.IsNullOrWhiteSpace(tip))
        {
            node.ToolTip = tip;
        }
    }

    private static void ApplyPositionable(ILayoutPositionableElement element, LayoutSnapshotNode node)
    {
        // A size is skipped only when it is exactly 1*. For example, 2* is written as "2*", Auto
        // is written as "Auto" because it is not a star size, and 1* is omitted.
        if (element.DockWidth.Value != 1 || !element.DockWidth.IsStar)
        {
            // Absolute sizes pass through SerializeDockSize first, so the stored pixel value may
            // come from the element's fixed dock size instead of DockWidth.
            node.DockWidth = GridLengthConverter.ConvertToInvariantString(
                SerializeDockSize(element.DockWidth, element, width: true));
        }

        if (element.DockHeight.Value != 1 || !element.DockHeight.IsStar)
        {
            node.DockHeight = GridLengthConverter.ConvertToInvariantString(
                SerializeDockSize(element.DockHeight, element, width: false));
        }

        // The minimum sizes use the same default of 25 as the tool auto-hide minimums; floating
        // values use 0 as their default.
        if (element.DockMinWidth != 25)
        {
            node.DockMinWidth = element.DockMinWidth;
        }

        if (element.DockMinHeight != 25)
        {
            node.DockMinHeight = element.DockMinHeight;
        }

        if (element.FloatingWidth != 0)
        {
            node.FloatingWidth = element.FloatingWidth;
        }

        if (element.FloatingHeight != 0)
        {
            node.FloatingHeight = element.FloatingHeight;
        }

        if (element.FloatingLeft != 0)
        {
            node.FloatingLeft = element.FloatingLeft;
        }

        if (element.FloatingTop != 0)
        {
            node.FloatingTop = element.FloatingTop;
        }

        if (element.IsMaximized) node.IsMaximized = true;
    }

    // ---- import ----

    private static LayoutPanel FromPanelNode(LayoutSnapshotNode node)
    {
        // Positional values are applied first, then orientation, flags and children, all on the
        // new panel.
        var panel = new LayoutPanel();
        ApplyPositionableFromNode(panel, node);

        if (node.Orientation is not null)
        {
            // An orientation string that does not name an enum value makes Enum.Parse throw, which
            // aborts the whole import.
            panel.Orientation = Enum.Parse<System.Windows.Controls.Orientation>(node.Orientation, ignoreCase: true);
        }

        // CanDock is nullable in the DTO, so only an explicit false changes the panel; null and
        // true both leave it as it is.
        if (node.CanDock == false)
        {
            panel.CanDock = false;
        }

        if (node.Children is not null)
        {
            foreach (var child in node.Children)
            {
                panel.Children.Add(FromPanelChildNode(child));
            }
        }

        return panel;
    }

    private static ILayoutPanelElement FromPanelChildNode(LayoutSnapshotNode node)
    {
        // Kind strings must match the ones the exporters write exactly, because this switch is
        // case-sensitive, unlike the orientation parse.
        return node.Kind switch
        {
            "panel" => FromPanelNode(node),
            "toolPaneGroup" => FromToolPaneGroupNode(node),
            "toolPane" => FromToolPaneNode(node),
            "documentPaneGroup" => FromDocumentPaneGroupNode(node),
            "documentPane" => FromDocumentPaneNode(node),
            _ => throw new InvalidOperationException($"Unsupported panel child kind: {node.Kind}")
        };
    }

    private static LayoutToolPaneGroup FromToolPaneGroupNode(LayoutSnapshotNode node)
    {
        var group = new LayoutToolPaneGroup();
        ApplyPositionableFromNode(group, node);
        if (node.Orientation is not null)
        {
            group.Orientation = Enum.Parse<System.Windows.Controls.Orientation>(node.Orientation, ignoreCase: true);
        }

        if (node.Children is not null)
        {
            foreach (var child in node.Children)
            {
                // Children are read as tool panes without checking their Kind. This mirrors the
                // export, which writes only tool panes under a tool pane group.
                group.Children.Add(FromToolPaneNode(child));
            }
        }

        return group;
    }

    private static LayoutDocumentPaneGroup FromDocumentPaneGroupNode(LayoutSnapshotNode node)
    {
        var group = new LayoutDocumentPaneGroup();
        ApplyPositionableFromNode(group, node);
        if (node.Orientation is not null)
        {
            group.Orientation = Enum.Parse<System.Windows.Controls.Orientation>(node.Orientation, ignoreCase: true);
        }

        if (node.Children is not null)
        {
            foreach (var child in node.Children)
            {
                group.Children.Add(FromDocumentPaneNode(child));
            }
        }

        return group;
    }

    private static LayoutToolPane FromToolPaneNode(LayoutSnapshotNode node)
    {
        var pane = new LayoutToolPane();
        ApplyPositionableFromNode(pane, node);
        // The Id is assigned only when present, which keeps whatever Id a new pane generates on
        // its own when the snapshot has none.
        if (node.Id is not null) ((ILayoutPaneSerializable)pane).Id = node.Id;
        if (node.Name is not null) pane.Name = node.Name;

        if (node.Children is not null)
        {
            foreach (var child in node.Children)
            {
                pane.Children.Add(FromToolNode(child));
            }
        }

        return pane;
    }

    private static LayoutDocumentPane FromDocumentPaneNode(LayoutSnapshotNode node)
    {
        var pane = new LayoutDocumentPane();
        ApplyPositionableFromNode(pane, node);
        if (node.Id is not null) ((ILayoutPaneSerializable)pane).Id = node.Id;
        if (node.ShowHeader == false) pane.ShowHeader = false;

        if (node.Children is not null)
        {
            foreach (var child in node.Children)
            {
                pane.Children.Add(FromContentNode(child));
            }
        }

        return pane;
    }

    private static LayoutContent FromContentNode(LayoutSnapshotNode node)
    {
        // Unknown content kinds throw, so a document pane containing an unrecognised child fails
        // the whole import rather than skipping that child.
        return node.Kind switch
        {
            "document" => FromDocumentNode(node),
            "tool" => FromToolNode(node),
            _ => throw new InvalidOperationException($"Unsupported content kind: {node.Kind}")
        };
    }

    private static LayoutDocument FromDocumentNode(LayoutSnapshotNode node)
    {
        var document = new LayoutDocument();
        ApplyContentFromNode(document, node);
        // Description is restored whenever present, but export writes it only when it is not
        // blank, so a blank description round-trips as the new document's default.
        if (node.Description is not null) document.Description = node.Description;
        if (node.CanMove == false) document.CanMove = false;
        return document;
    }

    private static LayoutTool FromToolNode(LayoutSnapshotNode node)
    {
        var tool = new LayoutTool();
        ApplyContentFromNode(tool, node);
        if (node.CanHide == false) tool.CanHide = false;
        if (node.CanAutoHide == false) tool.CanAutoHide = false;
        // Each nullable size is copied only when present; a missing size keeps the new tool's
        // value, which covers every size that ToToolNode omitted as a default.
        if (node.AutoHideWidth is { } w) tool.AutoHideWidth = w;
        if (node.AutoHideHeight is { } h) tool.AutoHideHeight = h;
        if (node.AutoHideMinWidth is { } mw) tool.AutoHideMinWidth = mw;
        if (node.AutoHideMinHeight is { } mh) tool.AutoHideMinHeight = mh;
        if (node.CanDockAsTabbedDocument == false) tool.CanDockAsTabbedDocument = false;
        if (node.CanMove == false) tool.CanMove = false;
        return tool;
    }

    private static void ApplyContentFromNode(LayoutContent content, LayoutSnapshotNode node)
    {
        if (node.Title is not null) content.Title = node.Title;
        if (node.ContentId is not null) content.ContentId = node.ContentId;
        // Boolean flags that export writes only as true, or only as false, are applied only in
        // that direction, so a stored value of the opposite sense changes nothing.
        if (node.IsSelected == true) content.IsSelected = true;
        if (node.IsLastFocusedDocument == true) content.IsLastFocusedDocument = true;
        if (node.PreviousContainerId is not null) ((ILayoutPreviousContainer)content).PreviousContainerId = node.PreviousContainerId;
        if (node.PreviousContainerIndex is { } idx) content.PreviousContainerIndex = idx;
        if (node.FloatingLeft is { } fl) content.FloatingLeft = fl;
        if (node.FloatingTop is { } ft) content.FloatingTop = ft;
        if (node.FloatingWidth is { } fw) content.FloatingWidth = fw;
        if (node.FloatingHeight is { } fhh) content.FloatingHeight = fhh;
        if (node.IsMaximized == true) content.IsMaximized = true;
        // Unlike the other flags, CanClose is copied whenever present, because export may write it
        // as either true or false depending on the type's baseline.
        if (node.CanClose is { } cc) content.CanClose = cc;
        if (node.CanFloat == false) content.CanFloat = false;
        if (node.LastActivationTimeStamp is not null)
        {
            // The timestamp is parsed with the same invariant culture used to format it; a string
            // that does not parse throws FormatException.
            content.LastActivationTimeStamp = DateTime.Parse(
                node.LastActivationTimeStamp, CultureInfo.InvariantCulture);
        }

        if (node.CanShowOnHover == false) content.CanShowOnHover = false;
        if (node.ToolTip is not null) content.ToolTip = node.ToolTip;
    }

    private static void ApplyPositionableFromNode(ILayoutPositionableElement element, LayoutSnapshotNode node)
    {
        if (node.DockWidth is not null)
        {
            // The converter returns an object, so the result is cast to GridLength; invariant
            // strings such as "Auto", "2*" or "180" are accepted.
            element.DockWidth = (GridLength)GridLengthConverter.ConvertFromInvariantString(node.DockWidth)!;
        }

        if (node.DockHeight is not null)
        {
            element.DockHeight = (GridLength)GridLengthConverter.ConvertFromInvariantString(node.DockHeight)!;
        }

        if (node.DockMinWidth is { } mw) element.DockMinWidth = mw;
        if (node.DockMinHeight is { } mh) element.DockMinHeight = mh;
        if (node.FloatingWidth is { } fw2) element.FloatingWidth = fw2;
        if (node.FloatingHeight is { } fh2) element.FloatingHeight = fh2;
        if (node.FloatingLeft is { } fl2) element.FloatingLeft = fl2;
        if (node.FloatingTop is { } ft2) element.FloatingTop = ft2;
        if (node.IsMaximized == true) element.IsMaximized = true;
    }

    private static void ApplyAnchorSide(LayoutAnchorSide side, LayoutSnapshotNode? node)
    {
        // Existing groups are removed first, so the side always ends up holding exactly the
        // snapshot's groups, or none when the node or its children are null.
        side.Children.Clear();
        if (node?.Children is null)
        {
            return;
        }

        foreach (var groupNode in node.Children)
        {
            side.Children.Add(FromAnchorGroupNode(groupNode));
        }
    }

    private static LayoutAnchorGroup FromAnchorGroupNode(LayoutSnapshotNode node)
    {
        // The id and previous-container id are assigned through their interfaces, matching how
        // ToAnchorGroupNode read them.
        var group = new LayoutAnchorGroup();
        if (node.Id is not null) ((ILayoutPaneSerializable)group).Id = node.Id;
        if (node.AnchorGroupPreviousContainerId is not null)
        {
            ((ILayoutPreviousContainer)group).PreviousContainerId = node.AnchorGroupPreviousContainerId;
        }

        if (node.Children is not null)
        {
            foreach (var childNode in node.Children)
            {
                group.Children.Add(FromToolNode(childNode));
            }
        }

        return group;
    }

    private static GridLength SerializeDockSize(GridLength size, ILayoutPositionableElement element, bool width)
    {
        // Star and Auto sizes are returned unchanged; only pixel sizes are replaced.
        if (!size.IsAbsolute)
        {
            return size;
        }

        // For an absolute size, the pixel value comes from the element's FixedDockWidth or
        // FixedDockHeight. For example, DockWidth 200 with FixedDockWidth 180 is stored as "180".
        // Other element types keep their own value.
        double dimension = element switch
        {
            LayoutPanel panel => width ? panel.FixedDockWidth : panel.FixedDockHeight,
            LayoutToolPane toolPane => width ? toolPane.FixedDockWidth : toolPane.FixedDockHeight,
            LayoutDocumentPane documentPane => width ? documentPane.FixedDockWidth : documentPane.FixedDockHeight,
            LayoutToolPaneGroup toolGroup => width ? toolGroup.FixedDockWidth : toolGroup.FixedDockHeight,
            LayoutDocumentPaneGroup documentGroup => width ? documentGroup.FixedDockWidth : documentGroup.FixedDockHeight,
            _ => size.Value
        };

        return new GridLength(dimension);
    }

    private static LayoutFloatingWindow FromFloatingWindowNode(LayoutSnapshotNode node)
    {
        // A floating-window node with no Root produces a window whose RootPanel is null instead of
        // throwing.
        return node.Kind switch
        {
            "toolFloatingWindow" => new LayoutToolFloatingWindow
            {
                RootPanel = node.Root is null ? null : FromToolPaneGroupNode(node.Root)
            },
            "documentFloatingWindow" => new LayoutDocumentFloatingWindow
            {
                RootPanel = node.Root is null ? null : FromDocumentPaneGroupNode(node.Root)
            },
            _ => throw new InvalidOperationException($"Unsupported floating window kind: {node.Kind}")
        };
    }
}
