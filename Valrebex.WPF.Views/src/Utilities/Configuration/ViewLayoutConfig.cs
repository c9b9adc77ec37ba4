using System.Collections.Generic;

namespace Valrebex.WPF.Views.Utilities.Configuration;

/// <summary>
/// Declarative configuration for a view layout.
/// Specifies toolbar groups, fields, plots, and grid defaults.
/// </summary>
public sealed class ViewLayoutConfig
{
    /// <summary>
    /// Name of the view.
    /// </summary>
    public string ViewName { get; set; } = string.Empty;

    /// <summary>
    /// Human-readable description of this summary view.
    /// </summary>
    public string? ViewDescription { get; set; }

    /// <summary>
    /// Configuration for the HTML header/title generation.
    /// </summary>
    public HtmlCompositionConfig? HtmlComposition { get; set; }

    /// <summary>
    /// Toolbar group configurations in order.
    /// </summary>
    public List<ToolbarGroupConfig> ToolbarGroups { get; set; } = new();

    /// <summary>
    /// List of field names to show, in order.
    /// </summary>
    public List<string> VisibleFieldNames { get; set; } = new();

    /// <summary>
    /// Configurations for specific fields.
    /// </summary>
    public Dictionary<string, FieldConfig> FieldConfigs { get; set; } = new();

    /// <summary>
    /// Default configuration settings for the grid.
    /// </summary>
    public GridDefaultsConfig GridDefaults { get; set; } = new();

    /// <summary>
    /// Default configuration settings for the toolbar checkboxes.
    /// </summary>
    public ToolbarDefaultsConfig ToolbarDefaults { get; set; } = new();

    /// <summary>
    /// Plot configurations for summary fields (T, Qualifier, Curve, etc.).
    /// </summary>
    public Dictionary<string, PlotConfig> PlotConfigs { get; set; } = new();

    /// <summary>
    /// Whether this layout should be treated as scalar-columns-only.
    /// </summary>
    public bool ScalarColumnsOnly { get; set; }
}

/// <summary>
/// Configuration for a toolbar group within the summary header.
/// </summary>
public sealed class ToolbarGroupConfig
{
    /// <summary>
    /// Display header for this group (e.g., "Action", "Filter", "QC").
    /// </summary>
    public string Header { get; set; } = string.Empty;

    /// <summary>
    /// Optional tag for programmatic identification.
    /// </summary>
    public string? Tag { get; set; }

    /// <summary>
    /// Items in this group (checkboxes, buttons, etc.).
    /// </summary>
    public List<ToolbarItemConfig> Items { get; set; } = new();
}

/// <summary>
/// Configuration for a summary field.
/// </summary>
public sealed class FieldConfig
{
    /// <summary>
    /// Internal field name.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Display header/label for this field.
    /// </summary>
    public string Header { get; set; } = string.Empty;

    /// <summary>
    /// Whether this field is visible in the grid.
    /// </summary>
    public bool Visible { get; set; } = true;

    /// <summary>
    /// Explicit width; null for auto/fill.
    /// </summary>
    public int? Width { get; set; }

    /// <summary>
    /// Field type.
    /// </summary>
    public FieldType FieldType { get; set; }

    /// <summary>
    /// Display order (lower = earlier).
    /// </summary>
    public int? Order { get; set; }

    /// <summary>
    /// Column width fill factor (ratio).
    /// </summary>
    public int? FieldFill { get; set; }

    /// <summary>
    /// Row height fill factor (ratio).
    /// </summary>
    public int? RecordFill { get; set; }

    /// <summary>
    /// Custom format string.
    /// </summary>
    public string? Format { get; set; }
}

/// <summary>
/// Configuration for HTML composition (aggregating fields into one HTML).
/// </summary>
public sealed class HtmlCompositionConfig
{
    /// <summary>
    /// Field name for the composed HTML field.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Display width of the HTML field.
    /// </summary>
    public int Width { get; set; } = 180;

    /// <summary>
    /// Text segments to aggregate into HTML.
    /// </summary>
    public List<HtmlSegmentConfig> Segments { get; set; } = new();
}

/// <summary>
/// Configuration for a single text segment in HTML composition.
/// </summary>
public sealed class HtmlSegmentConfig
{
    /// <summary>
    /// Name of the source object (e.g., "SampleSummary").
    /// </summary>
    public string SourceObjectName { get; set; } = string.Empty;

    /// <summary>
    /// Property name on the source object.
    /// </summary>
    public string PropertyName { get; set; } = string.Empty;

    /// <summary>
    /// Optional label/header for this segment.
    /// </summary>
    public string? Header { get; set; }

    /// <summary>
    /// Whether to add a line break before this segment.
    /// </summary>
    public bool AddLineBreakBefore { get; set; }

    /// <summary>
    /// Whether this segment is currently enabled.
    /// </summary>
    public bool Enabled { get; set; } = true;

    /// <summary>
    /// Optional format string.
    /// </summary>
    public string? Format { get; set; }
}

/// <summary>
/// Configuration for a plot field (e.g., T, Qualifier, Curve).
/// </summary>
public sealed class PlotConfig
{
    /// <summary>
    /// Name of the plot field.
    /// </summary>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Width of this plot field.
    /// </summary>
    public int Width { get; set; } = 200;

    /// <summary>
    /// Column width fill factor (ratio).
    /// </summary>
    public int? FieldFill { get; set; }

    /// <summary>
    /// X-axis title for the plot.
    /// </summary>
    public string? XAxisTitle { get; set; }

    /// <summary>
    /// Label precision for the X-axis axis labels.
    /// </summary>
    public int? XAxisLabelPrecision { get; set; }

    /// <summary>
    /// Label format string for the X-axis axis labels.
    /// </summary>
    public string? XAxisLabelFormat { get; set; }

    /// <summary>
    /// Optional key that can be used to keep viewport zoom synchronized with another plot.
    /// </summary>
    public string? ViewportZoomKey { get; set; }

    /// <summary>
    /// Configuration for plot title segments.
    /// </summary>
    public List<PlotTitleSegmentConfig> TitleSegments { get; set; } = new();

    /// <summary>
    /// Configuration for plot label segments.
    /// </summary>
    public List<PlotLabelSegmentConfig> LabelSegments { get; set; } = new();
}

/// <summary>
/// Configuration for a single plot title segment.
/// </summary>
public sealed class PlotTitleSegmentConfig
{
    /// <summary>
    /// Name of the source object (e.g., "ResultSummary").
    /// </summary>
    public string SourceObjectName { get; set; } = string.Empty;

    /// <summary>
    /// Property name on the source object.
    /// </summary>
    public string PropertyName { get; set; } = string.Empty;

    /// <summary>
    /// Optional label/header for this segment.
    /// </summary>
    public string? Header { get; set; }

    /// <summary>
    /// Whether to add a line break before this segment.
    /// </summary>
    public bool AddLineBreakBefore { get; set; }

    /// <summary>
    /// Whether this segment is currently enabled.
    /// </summary>
    public bool Enabled { get; set; } = true;
}

/// <summary>
/// Configuration for a single plot label segment.
/// </summary>
public sealed class PlotLabelSegmentConfig
{
    /// <summary>
    /// Name of the source object (e.g., "ResultSummary").
    /// </summary>
    public string SourceObjectName { get; set; } = string.Empty;

    /// <summary>
    /// Property name on the source object.
    /// </summary>
    public string PropertyName { get; set; } = string.Empty;

    /// <summary>
    /// Optional label/header for this segment.
    /// </summary>
    public string? Header { get; set; }

    /// <summary>
    /// Whether this segment is currently enabled.
    /// </summary>
    public bool Enabled { get; set; } = true;
}

/// <summary>
/// Grid-level default settings.
/// </summary>
public sealed class GridDefaultsConfig
{
    /// <summary>
    /// Visible record count; null for default.
    /// </summary>
    public int? VisibleRecordCount { get; set; }

    /// <summary>
    /// Record space fill (vertical spacing).
    /// </summary>
    public int? RecordSpaceFill { get; set; }

    /// <summary>
    /// Record thickness (vertical size).
    /// </summary>
    public int? RecordThickness { get; set; }

    /// <summary>
    /// Whether to use minimum record height.
    /// </summary>
    public bool UseMinimumRecordHeight { get; set; }

    /// <summary>
    /// Show cell selection coloring.
    /// </summary>
    public bool? ShowCellSelectionColoring { get; set; }

    /// <summary>
    /// Hide selection when grid loses focus.
    /// </summary>
    public bool? HideSelectionWhenGridLosesFocus { get; set; }

    /// <summary>
    /// Show current cell color.
    /// </summary>
    public bool? ShowCurrentCellColor { get; set; }

    /// <summary>
    /// Show record header selection coloring.
    /// </summary>
    public bool? ShowRecordHeaderSelectionColoring { get; set; }

    /// <summary>
    /// Show field header selection coloring.
    /// </summary>
    public bool? ShowFieldHeaderSelectionColoring { get; set; }

    /// <summary>
    /// Show edit cell color.
    /// </summary>
    public bool? ShowEditCellColor { get; set; }

    /// <summary>
    /// Show sorting indicators.
    /// </summary>
    public bool? ShowSortingIndicators { get; set; }

    /// <summary>
    /// Show horizontal scroll bar.
    /// </summary>
    public bool? ShowHorizontalScrollBar { get; set; }

    /// <summary>
    /// Show vertical scroll bar.
    /// </summary>
    public bool? ShowVerticalScrollBar { get; set; }

    /// <summary>
    /// Whether grid is transposed.
    /// </summary>
    public bool? IsTransposed { get; set; }

    /// <summary>
    /// Whether plot edits apply immediately.
    /// </summary>
    public bool? ImmediatePlotEdit { get; set; }

    /// <summary>
    /// Whether changing sample selection can move this grid selection.
    /// </summary>
    public bool? FollowSampleSelection { get; set; }

    /// <summary>
    /// Whether changing result selection can move this grid selection.
    /// </summary>
    public bool? FollowResultSelection { get; set; }

    /// <summary>
    /// Whether this grid publishes sample selection changes.
    /// </summary>
    public bool? PublishSampleSelection { get; set; }

    /// <summary>
    /// Whether this grid publishes result selection changes.
    /// </summary>
    public bool? PublishResultSelection { get; set; }
}

/// <summary>
/// Configuration for default toolbar checkbox settings.
/// </summary>
public sealed class ToolbarDefaultsConfig
{
    // ------- Sample filter -------

    public bool FilterCurrentSample { get; set; } = true;
    /// <summary>
    /// Only FilterCurrentSample and the three TIC options start true; every other flag starts
    /// false.
    /// </summary>
    public bool FilterSelection { get; set; } = false;
    public bool FilterSameName { get; set; } = false;

    public bool Selection { get; set; } = false;
    public bool CurrentCompound { get; set; } = false;

    public bool Istd { get; set; } = false;

    public bool AllAssays { get; set; } = false;

    public bool AllSamples { get; set; } = false;
    public bool AllCompounds { get; set; } = false;
    /// <summary>
    /// No builder method sets Selected, so it stays false unless assigned directly.
    /// </summary>
    public bool Selected { get; set; } = false;
    public bool CurrentSample { get; set; } = false;
    /// <summary>
    /// PrevSample, NextSample, SampleName and AnalyteGroup match toolbar items but have no
    /// ToolbarDefaultsBuilder setter.
    /// </summary>
    public bool PrevSample { get; set; } = false;
    public bool NextSample { get; set; } = false;
    public bool SampleName { get; set; } = false;
    public bool AnalyteGroup { get; set; } = false;

    // ------- QC/Blank -------
    public bool PrevBlank { get; set; } = false;
    /// <summary>
    /// These four have no ToolbarDefaultsBuilder setter.
    /// </summary>
    public bool NextBlank { get; set; } = false;
    public bool PrevQc { get; set; } = false;
    public bool NextQc { get; set; } = false;

    // ------- Calibration grids / details -------
    public bool LowCal { get; set; } = false;
    /// <summary>
    /// LowCal and HighCal have no setter on ToolbarDefaultsBuilder; AllCals and CurvePoints do.
    /// </summary>
    public bool HighCal { get; set; } = false;
    public bool AllCals { get; set; } = false;
    public bool CurvePoints { get; set; } = false;

    /// <summary>Dose-name filter.</summary>
    public string DoseNames { get; set; } = string.Empty;

    // ------- TIC zoom options -------
    public bool TicZoomIncludeTic { get; set; } = true;
    /// <summary>
    /// Set together through ToolbarDefaultsBuilder.TicZoom.
    /// </summary>
    public bool TicZoomIncludeCompounds { get; set; } = true;
    public bool TicZoomIncludeLabels { get; set; } = true;
}
