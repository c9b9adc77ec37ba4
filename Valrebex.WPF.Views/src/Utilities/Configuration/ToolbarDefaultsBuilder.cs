namespace Valrebex.WPF.Views.Utilities.Configuration;

/// <summary>
/// Fluent builder for ToolbarDefaultsConfig.
/// </summary>
public sealed class ToolbarDefaultsBuilder
{
    private readonly LayoutBuilder _parent;
    private readonly ToolbarDefaultsConfig _config;

    internal ToolbarDefaultsBuilder(LayoutBuilder parent, ToolbarDefaultsConfig config)
    {
        _parent = parent;
        _config = config;
    }

    /// <summary>
    /// Sets the default for showing only the current sample.
    /// </summary>
    public ToolbarDefaultsBuilder FilterCurrentSample(bool value = true)
    {
        // ToolbarDefaultsConfig starts this at true, so calling with false is the only way to turn
        // it off.
        _config.FilterCurrentSample = value;
        return this;
    }

    /// <summary>
    /// Sets the default for showing only selected samples.
    /// </summary>
    public ToolbarDefaultsBuilder FilterSelection(bool value = true)
    {
        _config.FilterSelection = value;
        return this;
    }

    /// <summary>
    /// Sets the default for showing samples with the same name.
    /// </summary>
    public ToolbarDefaultsBuilder FilterSameName(bool value = true)
    {
        _config.FilterSameName = value;
        return this;
    }

    /// <summary>
    /// Sets the default for including selected samples.
    /// </summary>
    public ToolbarDefaultsBuilder Selection(bool value = true)
    {
        _config.Selection = value;
        return this;
    }

    /// <summary>
    /// Sets the TIC zoom options.
    /// </summary>
    public ToolbarDefaultsBuilder TicZoom(bool includeTic, bool includeCompounds, bool includeLabels)
    {
        // All three default to true in ToolbarDefaultsConfig; this call sets all three together.
        _config.TicZoomIncludeTic = includeTic;
        _config.TicZoomIncludeCompounds = includeCompounds;
        _config.TicZoomIncludeLabels = includeLabels;
        return this;
    }

    /// <summary>
    /// Sets the default for the current analyte.
    /// </summary>
    public ToolbarDefaultsBuilder CurrentCompound(bool value = true)
    {
        _config.CurrentCompound = value;
        return this;
    }

    /// <summary>
    /// Turns on the current-sample filter, current sample and current analyte.
    /// </summary>
    public ToolbarDefaultsBuilder WithCurrentSampleAndCompoundDefaults()
    {
        // Unlike the single setters, this only turns options on; other flags keep their values.
        _config.FilterCurrentSample = true;
        _config.CurrentSample = true;
        _config.CurrentCompound = true;
        return this;
    }

    /// <summary>
    /// Sets the default for including ISTD.
    /// </summary>
    public ToolbarDefaultsBuilder Istd(bool value = true)
    {
        _config.Istd = value;
        return this;
    }

    /// <summary>
    /// Sets the default for all assays.
    /// </summary>
    public ToolbarDefaultsBuilder AllAssays(bool value = true)
    {
        _config.AllAssays = value;
        return this;
    }

    /// <summary>
    /// Sets the default for all samples.
    /// </summary>
    public ToolbarDefaultsBuilder AllSamples(bool value = true)
    {
        _config.AllSamples = value;
        return this;
    }

    /// <summary>
    /// Sets the default for all analytes.
    /// </summary>
    public ToolbarDefaultsBuilder AllCompounds(bool value = true)
    {
        _config.AllCompounds = value;
        return this;
    }

    /// <summary>
    /// Sets the default for including the current sample.
    /// </summary>
    public ToolbarDefaultsBuilder CurrentSample(bool value = true)
    {
        _config.CurrentSample = value;
        return this;
    }

    /// <summary>
    /// Sets the default for including all calibrations.
    /// </summary>
    public ToolbarDefaultsBuilder AllCals(bool value = true)
    {
        _config.AllCals = value;
        return this;
    }

    /// <summary>
    /// Sets the default for including curve calibrations.
    /// </summary>
    public ToolbarDefaultsBuilder CurvePoints(bool value = true)
    {
        _config.CurvePoints = value;
        return this;
    }

    /// <summary>
    /// Sets the default dose-name filter.
    /// </summary>
    public ToolbarDefaultsBuilder DoseNames(string names)
    {
        // Stored as given; for example "L1,L3" separated by commas, with no splitting or
        // validation here.
        _config.DoseNames = names;
        return this;
    }

    /// <summary>
    /// Returns to the parent layout builder.
    /// </summary>
    public LayoutBuilder BackToLayout()
    {
        // Only returns the parent; the defaults were already written during each call.
        return _parent.BackFromToolbarDefaults();
    }
}
