namespace Fast.Dock.Layout.Serialization;

/// <summary>
/// The saved form of a dock layout: plain values only, written and read by
/// <see cref="JsonLayoutSerializer"/>. Null members are left out of the file.
/// </summary>
public sealed class LayoutSnapshot
{
    public int SchemaVersion { get; set; }

    public LayoutSnapshotNode? RootPanel { get; set; }

    public LayoutSnapshotNode? TopSide { get; set; }

    public LayoutSnapshotNode? RightSide { get; set; }

    public LayoutSnapshotNode? LeftSide { get; set; }

    public LayoutSnapshotNode? BottomSide { get; set; }

    public List<LayoutSnapshotNode>? FloatingWindows { get; set; }

    public List<LayoutSnapshotNode>? Hidden { get; set; }
}

/// <summary>One element of a saved layout; <see cref="Kind"/> tells which members apply.</summary>
public sealed class LayoutSnapshotNode
{
    public string Kind { get; set; } = string.Empty;

    public List<LayoutSnapshotNode>? Children { get; set; }

    /// <summary>The root group of a floating window.</summary>
    public LayoutSnapshotNode? Root { get; set; }

    // ---- panels, groups and panes ----

    public string? Orientation { get; set; }

    public bool? CanDock { get; set; }

    public string? Id { get; set; }

    public string? Name { get; set; }

    public bool? ShowHeader { get; set; }

    public string? DockWidth { get; set; }

    public string? DockHeight { get; set; }

    public double? DockMinWidth { get; set; }

    public double? DockMinHeight { get; set; }

    public string? AnchorGroupPreviousContainerId { get; set; }

    // ---- contents ----

    public string? Title { get; set; }

    public string? ContentId { get; set; }

    public bool? IsSelected { get; set; }

    public bool? IsLastFocusedDocument { get; set; }

    public string? PreviousContainerId { get; set; }

    public int? PreviousContainerIndex { get; set; }

    public double? FloatingLeft { get; set; }

    public double? FloatingTop { get; set; }

    public double? FloatingWidth { get; set; }

    public double? FloatingHeight { get; set; }

    public bool? IsMaximized { get; set; }

    public bool? CanClose { get; set; }

    public bool? CanFloat { get; set; }

    public string? LastActivationTimeStamp { get; set; }

    public bool? CanShowOnHover { get; set; }

    public string? ToolTip { get; set; }

    public string? Description { get; set; }

    public bool? CanMove { get; set; }

    public bool? CanHide { get; set; }

    public bool? CanAutoHide { get; set; }

    public double? AutoHideWidth { get; set; }

    public double? AutoHideHeight { get; set; }

    public double? AutoHideMinWidth { get; set; }

    public double? AutoHideMinHeight { get; set; }

    public bool? CanDockAsTabbedDocument { get; set; }
}
