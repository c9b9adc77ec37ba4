using System;
using System.Collections.Generic;

namespace Valrebex.WPF.Views.Utilities.Configuration;

/// <summary>
/// Fluent builder for ViewLayoutConfig, making view layout configuration more concise and readable.
/// </summary>
public sealed class LayoutBuilder
{
    /// <summary>
    /// Build returns this same instance rather than a copy, so calling builder methods after Build
    /// still changes the returned config.
    /// </summary>
    private readonly ViewLayoutConfig _config = new();
    /// <summary>
    /// Set when a group builder is created and cleared by BackFromToolbarGroup; nothing in this
    /// class reads it.
    /// </summary>
    private ToolbarGroupConfig? _currentToolbarGroup;
    /// <summary>
    /// Holds the composition between WithHtmlComposition and SetHtmlComposition; the config only
    /// receives it when BackToLayout is called on the HtmlCompositionBuilder.
    /// </summary>
    private HtmlCompositionConfig? _currentHtmlComposition;
    /// <summary>
    /// Holds the plot between WithPlot and AddPlotConfig; a plot builder that never calls
    /// BackToLayout leaves the plot out of PlotConfigs.
    /// </summary>
    private PlotConfig? _currentPlot;

    public LayoutBuilder(string viewName)
    {
        _config.ViewName = viewName;
    }

    /// <summary>
    /// Sets the view description.
    /// </summary>
    public LayoutBuilder WithDescription(string description)
    {
        _config.ViewDescription = description;
        return this;
    }

    /// <summary>
    /// Marks this view as scalar-columns-only.
    /// </summary>
    public LayoutBuilder WithScalarColumnsOnly()
    {
        _config.ScalarColumnsOnly = true;
        return this;
    }

    /// <summary>
    /// Starts building a toolbar group.
    /// </summary>
    public ToolbarGroupBuilder WithToolbarGroup(string header, string? tag = null)
    {
        // The group joins ToolbarGroups here, in the ToolbarGroupBuilder constructor, so it is
        // kept even if BackToLayout is never called.
        return new ToolbarGroupBuilder(this, header, tag);
    }

    /// <summary>
    /// Internal method to add a toolbar group (called by the ToolbarGroupBuilder constructor).
    /// </summary>
    internal void AddToolbarGroup(ToolbarGroupConfig group)
    {
        // Groups are appended in call order and are not checked for duplicate headers or tags, so
        // calling a helper twice yields two identical groups.
        _config.ToolbarGroups.Add(group);
        _currentToolbarGroup = group;
    }

    /// <summary>
    /// Internal method to finish current toolbar group (called by ToolbarGroupBuilder.BackToLayout()).
    /// </summary>
    internal LayoutBuilder BackFromToolbarGroup()
    {
        _currentToolbarGroup = null;
        return this;
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: PrevBlank + NextBlank.
    /// </summary>
    public LayoutBuilder WithBlankToolbarGroup()
    {
        // Header and tag are both "Blank", which lets code find the group by tag.
        return WithToolbarGroup("Blank", "Blank")
            .AddPrevNextBlankCheckBoxes()
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: PrevQC + NextQC.
    /// </summary>
    public LayoutBuilder WithQcToolbarGroup()
    {
        return WithToolbarGroup("QC", "QC")
            .AddPrevNextQcCheckBoxes()
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: PrevBlank, NextBlank, PrevQC, NextQC.
    /// </summary>
    public LayoutBuilder WithOverlayBlankQcToolbarGroup()
    {
        return WithToolbarGroup("Overlay", "Overlay")
            .AddPrevNextBlankCheckBoxes()
            .AddPrevNextQcCheckBoxes()
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: Show only current sample + Show only selected samples.
    /// </summary>
    public LayoutBuilder WithSampleFilterToolbarGroup()
    {
        return WithToolbarGroup("Sample", "Sample")
            .AddSampleFilterCheckBoxes()
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: Zero + RestoreSignal + ApproveCompound buttons.
    /// </summary>
    public LayoutBuilder WithCompoundActionToolbarGroup()
    {
        return WithToolbarGroup("Action", "Action")
            .AddCompoundActionButtons()
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: Include ISTD + For each included analyte include its analyte group.
    /// </summary>
    public LayoutBuilder WithResultsIstdToolbarGroup()
    {
        // The "IS" icon is plain text, while "&#xE8EC;" is a character reference left unparsed
        // here for whatever renders the icon.
        return WithToolbarGroup("Results", "Results")
            .AddCheckBox("Istd", "Include ISTD", "IS")
            .AddCheckBox("AnalyteGroup", "For each included analyte, also include the same analyte group", "&#xE8EC;")
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: Current sample + Selected samples + Same sample name.
    /// </summary>
    public LayoutBuilder WithCompoundSampleIncludeToolbarGroup()
    {
        // Uses the same "Sample" header and tag as WithSampleFilterToolbarGroup, so a layout that
        // calls both has two groups sharing one tag.
        return WithToolbarGroup("Sample", "Sample")
            .AddCompoundSampleIncludeCheckBoxes()
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for the common pair: WithBlankToolbarGroup() + WithQcToolbarGroup().
    /// </summary>
    public LayoutBuilder WithBlankAndQcToolbarGroups()
    {
        return WithBlankToolbarGroup()
            .WithQcToolbarGroup();
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: DoseNames + LowCal + HighCal + AllCals + CurvePoints.
    /// </summary>
    public LayoutBuilder WithCalGridToolbarGroup()
    {
        // Same "Cal" header and tag as WithCalDetailsToolbarGroup; only the item tooltips differ.
        return WithToolbarGroup("Cal", "Cal")
            .AddCalGridCheckBoxes()
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: DoseNames + LowCal + HighCal + AllCals + CurvePoints.
    /// </summary>
    public LayoutBuilder WithCalDetailsToolbarGroup()
    {
        return WithToolbarGroup("Cal", "Cal")
            .AddCalDetailsCheckBoxes()
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: Show current sample only + Show current analyte only.
    /// </summary>
    public LayoutBuilder WithDetailsFilterToolbarGroup()
    {
        return WithToolbarGroup("Filter", "Filter")
            .AddDetailsFilterCheckBoxes()
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for a common toolbar group pattern: Include ISTD.
    /// </summary>
    public LayoutBuilder WithOverlayIstdToolbarGroup()
    {
        return WithToolbarGroup("Overlay", "Overlay")
            .AddCheckBox("Istd", "Include ISTD", "IS")
            .BackToLayout();
    }

    /// <summary>
    /// Helper method for the common compound-results tool bar group set:
    /// action, istd, sample include, blank/qc, and cal checkbox groups.
    /// </summary>
    public LayoutBuilder WithCompoundGridToolbarGroups()
    {
        // Group order here becomes the toolbar's left-to-right order: action, results, sample,
        // blank, QC, cal.
        return WithCompoundActionToolbarGroup()
            .WithResultsIstdToolbarGroup()
            .WithCompoundSampleIncludeToolbarGroup()
            .WithBlankAndQcToolbarGroups()
            .WithCalGridToolbarGroup();
    }

    /// <summary>
    /// Helper method for the common compound-details tool bar group set.
    /// </summary>
    public LayoutBuilder WithCompoundDetailsToolbarGroups()
    {
        // Produces four groups in order: filter, overlay, blank, QC and cal, five in all because
        // WithBlankAndQcToolbarGroups adds two.
        return WithDetailsFilterToolbarGroup()
            .WithOverlayIstdToolbarGroup()
            .WithBlankAndQcToolbarGroups()
            .WithCalDetailsToolbarGroup();
    }

    /// <summary>
    /// Helper method for the common compound plot group: T, Qualifier, Curve.
    /// </summary>
    public LayoutBuilder WithBasicCompoundPlots()
    {
        // Plots T and Qualifier get fill 1 and Curve gets fill 2, so Curve takes twice their
        // share; for example 400 spare pixels split 100/100/200.
        return WithPlot("T", 200)
            .WithFieldFill(1)
            .BackToLayout()
            .WithPlot("Qualifier", 200)
            .WithFieldFill(1)
            .BackToLayout()
            .WithPlot("Curve", 200)
            .WithFieldFill(2)
            .WithXAxis("Concentration", 0, "F0")
            .BackToLayout();
    }

    /// <summary>
    /// Sets which fields are visible in the grid.
    /// </summary>
    public LayoutBuilder ShowFields(params string[] fieldNames)
    {
        // Names are appended and not deduplicated; repeated calls accumulate, and order follows
        // the calls.
        _config.VisibleFieldNames.AddRange(fieldNames);
        return this;
    }

    /// <summary>
    /// Configures properties for a specific field.
    /// </summary>
    public LayoutBuilder WithFieldConfig(string fieldName, Action<FieldConfigBuilder> configure)
    {
        var builder = new FieldConfigBuilder(fieldName);
        // The callback runs synchronously, so the stored FieldConfig holds whatever it set before
        // returning.
        configure(builder);
        // A second call for the same field name replaces the earlier FieldConfig entirely instead
        // of merging it.
        _config.FieldConfigs[fieldName] = builder.Build();
        return this;
    }

    /// <summary>
    /// Configures the HTML composition for summary fields.
    /// </summary>
    public HtmlCompositionBuilder WithHtmlComposition(string name, int width = 180)
    {
        // Only one composition is kept; a later WithHtmlComposition plus BackToLayout overwrites
        // the earlier one.
        _currentHtmlComposition = new HtmlCompositionConfig
        {
            Name = name,
            Width = width
        };
        return new HtmlCompositionBuilder(this, _currentHtmlComposition);
    }

    /// <summary>
    /// Internal method to set HTML composition (called by HtmlCompositionBuilder).
    /// </summary>
    internal void SetHtmlComposition(HtmlCompositionConfig config)
    {
        // The config keeps this same instance, so edits through the builder after this call still
        // show up.
        _config.HtmlComposition = config;
        _currentHtmlComposition = null;
    }

    /// <summary>
    /// Configures a plot for summary fields.
    /// </summary>
    public PlotConfigBuilder WithPlot(string name, int width = 200)
    {
        _currentPlot = new PlotConfig
        {
            Name = name,
            Width = width
        };
        return new PlotConfigBuilder(this, _currentPlot);
    }

    /// <summary>
    /// Internal method to add plot config (called by PlotConfigBuilder).
    /// </summary>
    internal void AddPlotConfig(string name, PlotConfig config)
    {
        // Keyed by plot name; a second plot with the same name replaces the first.
        _config.PlotConfigs[name] = config;
        _currentPlot = null;
    }

    /// <summary>
    /// Sets grid default properties.
    /// </summary>
    public LayoutBuilder WithGridDefaults(int? visibleRecordCount = null, int? recordSpaceFill = null)
    {
        // Both values are assigned even when null, so a call clears counts set earlier, for
        // example by WithCompactRows.
        _config.GridDefaults.VisibleRecordCount = visibleRecordCount;
        _config.GridDefaults.RecordSpaceFill = recordSpaceFill;
        return this;
    }

    /// <summary>
    /// Helper method for a common compact summary-grid configuration:
    /// auto-sized visible records plus minimum record height.
    /// </summary>
    public LayoutBuilder WithCompactRows()
    {
        // 0 is distinct from null (the default); here it marks the visible-record count as
        // auto-sized.
        _config.GridDefaults.VisibleRecordCount = 0;
        _config.GridDefaults.UseMinimumRecordHeight = true;
        return this;
    }

    /// <summary>
    /// Helper method for the common scalar summary/detail grid configuration.
    /// </summary>
    public LayoutBuilder WithScalarDetailsGridDefaults()
    {
        // Sets every display flag explicitly so these grids don't depend on the nullable defaults,
        // which stay null otherwise.
        _config.GridDefaults.VisibleRecordCount = 0;
        _config.GridDefaults.RecordThickness = 22;
        _config.GridDefaults.ShowCellSelectionColoring = true;
        _config.GridDefaults.HideSelectionWhenGridLosesFocus = false;
        _config.GridDefaults.ShowCurrentCellColor = true;
        _config.GridDefaults.ShowRecordHeaderSelectionColoring = true;
        _config.GridDefaults.ShowFieldHeaderSelectionColoring = true;
        _config.GridDefaults.ShowEditCellColor = true;
        _config.GridDefaults.ShowSortingIndicators = true;
        _config.GridDefaults.ShowHorizontalScrollBar = true;
        _config.GridDefaults.ShowVerticalScrollBar = true;
        _config.GridDefaults.IsTransposed = false;
        _config.GridDefaults.ImmediatePlotEdit = false;
        return this;
    }

    /// <summary>
    /// Sets selection-navigation defaults for a summary-grid pair.
    /// </summary>
    public LayoutBuilder WithNavigationDefaults(bool followSample, bool followResult, bool publishSample, bool publishResult)
    {
        _config.GridDefaults.FollowSampleSelection = followSample;
        _config.GridDefaults.FollowResultSelection = followResult;
        _config.GridDefaults.PublishSampleSelection = publishSample;
        _config.GridDefaults.PublishResultSelection = publishResult;
        return this;
    }

    /// <summary>
    /// Configures default toolbar check-box states and related options.
    /// </summary>
    public ToolbarDefaultsBuilder WithToolbarDefaults()
    {
        // The builder edits the config's existing ToolbarDefaults object in place, so settings
        // apply immediately with or without BackToLayout.
        return new ToolbarDefaultsBuilder(this, _config.ToolbarDefaults);
    }

    /// <summary>
    /// Internal method called by <see cref="ToolbarDefaultsBuilder.BackToLayout"/>.
    /// </summary>
    internal LayoutBuilder BackFromToolbarDefaults()
    {
        return this;
    }

    /// <summary>
    /// Builds and returns the configured ViewLayoutConfig.
    /// </summary>
    public ViewLayoutConfig Build()
    {
        return _config;
    }
}
