namespace Valrebex.WPF.Views.Utilities.Configuration;

/// <summary>
/// Fluent builder for HtmlCompositionConfig.
/// </summary>
public sealed class HtmlCompositionBuilder
{
    private readonly LayoutBuilder _parent;
    private readonly HtmlCompositionConfig _config;

    internal HtmlCompositionBuilder(LayoutBuilder parent, HtmlCompositionConfig config)
    {
        _parent = parent;
        _config = config;
    }

    /// <summary>
    /// Adds a text segment to the HTML composition.
    /// </summary>
    public HtmlCompositionBuilder AddSegment(
        string sourceObjectName,
        string propertyName,
        string? header = null,
        bool addLineBreakBefore = false,
        string? format = null)
    {
        // Segments are always enabled when added; no builder method adds a disabled one.
        _config.Segments.Add(new HtmlSegmentConfig
        {
            SourceObjectName = sourceObjectName,
            PropertyName = propertyName,
            Header = header,
            AddLineBreakBefore = addLineBreakBefore,
            Enabled = true,
            Format = format
        });
        return this;
    }

    /// <summary>
    /// Sets the width of the HTML field.
    /// </summary>
    public HtmlCompositionBuilder WithWidth(int width)
    {
        _config.Width = width;
        return this;
    }

    /// <summary>
    /// Finishes configuration and returns to parent.
    /// </summary>
    public LayoutBuilder BackToLayout()
    {
        // Committing happens only here; a composition abandoned before BackToLayout never reaches
        // the config.
        _parent.SetHtmlComposition(_config);
        return _parent;
    }
}
