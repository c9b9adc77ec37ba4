namespace Valrebex.WPF.Views.Utilities.Configuration;

/// <summary>
/// Fluent builder for PlotConfig.
/// </summary>
public sealed class PlotConfigBuilder
{
    private readonly LayoutBuilder _parent;
    private readonly PlotConfig _config;

    internal PlotConfigBuilder(LayoutBuilder parent, PlotConfig config)
    {
        _parent = parent;
        _config = config;
    }

    /// <summary>
    /// Sets the field fill for this plot (column width ratio).
    /// </summary>
    public PlotConfigBuilder WithFieldFill(int fill)
    {
        // Ratio against other fill values; for example 1 beside 2 takes a third of the shared
        // space.
        _config.FieldFill = fill;
        return this;
    }

    /// <summary>
    /// Adds a segment to the plot title.
    /// </summary>
    public PlotConfigBuilder AddTitleSegment(
        string sourceObjectName,
        string propertyName,
        string? header = null,
        bool addLineBreakBefore = false,
        bool enabled = true)
    {
        _config.TitleSegments.Add(new PlotTitleSegmentConfig
        {
            SourceObjectName = sourceObjectName,
            PropertyName = propertyName,
            Header = header,
            AddLineBreakBefore = addLineBreakBefore,
            Enabled = enabled
        });
        return this;
    }

    /// <summary>
    /// Adds a segment to the plot label.
    /// </summary>
    public PlotConfigBuilder AddLabelSegment(
        string sourceObjectName,
        string propertyName,
        string? header = null)
    {
        _config.LabelSegments.Add(new PlotLabelSegmentConfig
        {
            SourceObjectName = sourceObjectName,
            PropertyName = propertyName,
            Header = header,
            Enabled = true
        });
        return this;
    }

    /// <summary>
    /// Precision and format are stored independently and both may be set, as in
    /// WithBasicCompoundPlots (0 and "F0").
    /// </summary>
    public PlotConfigBuilder WithXAxis(
        string title,
        int? precision = null,
        string? format = null)
    {
        _config.XAxisTitle = title;
        _config.XAxisLabelPrecision = precision;
        _config.XAxisLabelFormat = format;
        return this;
    }

    /// <summary>
    /// Plots given the same key can be synchronized through it.
    /// </summary>
    public PlotConfigBuilder WithViewportZoomKey(string key)
    {
        _config.ViewportZoomKey = key;
        return this;
    }

    /// <summary>
    /// Finishes configuration and returns to parent.
    /// </summary>
    public LayoutBuilder BackToLayout()
    {
        // The name comes from the config at commit time, so the name given to WithPlot is the
        // dictionary key.
        _parent.AddPlotConfig(_config.Name, _config);
        return _parent;
    }
}
