namespace Valrebex.WPF.Views.Utilities.Configuration;

/// <summary>
/// Fluent builder for ToolbarGroupConfig.
/// </summary>
public sealed class ToolbarGroupBuilder
{
    private readonly LayoutBuilder _parent;
    private readonly ToolbarGroupConfig _group;

    internal ToolbarGroupBuilder(LayoutBuilder parent, string header, string? tag)
    {
        _parent = parent;
        _group = new ToolbarGroupConfig
        {
            Header = header,
            Tag = tag
        };
        // Registering in the constructor makes the group part of the layout before any item is
        // added; a group with no items is still kept.
        parent.AddToolbarGroup(_group);
    }

    /// <summary>
    /// Adds a CheckBox item to this toolbar group.
    /// </summary>
    public ToolbarGroupBuilder AddCheckBox(
        string name,
        string? tooltip = null,
        string? icon = null,
        bool defaultChecked = false,
        string? bindingProperty = null)
    {
        // Items keep their insertion order, which is their order within the group.
        _group.Items.Add(new ToolbarItemConfig
        {
            Name = name,
            Tooltip = tooltip,
            Type = ToolbarItemType.CheckBox,
            Icon = icon,
            DefaultChecked = defaultChecked,
            BindingProperty = bindingProperty
        });
        return this;
    }

    /// <summary>
    /// Adds a Button item to this toolbar group.
    /// </summary>
    public ToolbarGroupBuilder AddButton(
        string name,
        string? tooltip = null,
        string? icon = null,
        string? clickHandler = null)
    {
        _group.Items.Add(new ToolbarItemConfig
        {
            Name = name,
            Tooltip = tooltip,
            Type = ToolbarItemType.Button,
            Icon = icon,
            ClickHandler = clickHandler
        });
        return this;
    }

    /// <summary>
    /// Adds a Separator to this toolbar group.
    /// </summary>
    public ToolbarGroupBuilder AddSeparator()
    {
        // Separators have no name, so Name stays at whatever its default is and they cannot be
        // found by name.
        _group.Items.Add(new ToolbarItemConfig
        {
            Type = ToolbarItemType.Separator
        });
        return this;
    }

    /// <summary>
    /// Adds a ComboBox item to this toolbar group.
    /// </summary>
    public ToolbarGroupBuilder AddComboBox(
        string name,
        string? tooltip = null,
        string? bindingProperty = null)
    {
        _group.Items.Add(new ToolbarItemConfig
        {
            Name = name,
            Tooltip = tooltip,
            Type = ToolbarItemType.ComboBox,
            BindingProperty = bindingProperty
        });
        return this;
    }

    /// <summary>
    /// Adds a TextBox item to this toolbar group.
    /// </summary>
    public ToolbarGroupBuilder AddTextBox(
        string name,
        string? tooltip = null,
        string? bindingProperty = null)
    {
        _group.Items.Add(new ToolbarItemConfig
        {
            Name = name,
            Tooltip = tooltip,
            Type = ToolbarItemType.TextBox,
            BindingProperty = bindingProperty
        });
        return this;
    }

    /// <summary>
    /// Shorthand: adds PrevBlank and NextBlank checkboxes.
    /// </summary>
    public ToolbarGroupBuilder AddPrevNextBlankCheckBoxes()
    {
        // Both arrows sit in Blank groups and in Overlay; PrevQc and NextQc reuse the same glyphs,
        // so only the group tells them apart.
        return AddCheckBox("PrevBlank", "Include previous blank", "△")
            .AddCheckBox("NextBlank", "Include next blank", "▽");
    }

    /// <summary>
    /// Shorthand: adds PrevQC and NextQC checkboxes.
    /// </summary>
    public ToolbarGroupBuilder AddPrevNextQcCheckBoxes()
    {
        return AddCheckBox("PrevQc", "Include previous QC", "△")
            .AddCheckBox("NextQc", "Include next QC", "▽");
    }

    /// <summary>
    /// Shorthand: adds sample filter checkboxes (Current sample, Selected, SameName).
    /// </summary>
    public ToolbarGroupBuilder AddSampleFilterCheckBoxes()
    {
        // Current-sample filtering starts checked here, matching FilterCurrentSample = true in
        // ToolbarDefaultsConfig.
        return AddCheckBox("FilterCurrentSample", "Show only current sample", "&#xE81D;", defaultChecked: true)
            .AddCheckBox("FilterSelection", "Show only selected samples", "&#xE14E;")
            .AddCheckBox("FilterSameName", "Show samples with same name as current", "&#xE769;");
    }

    /// <summary>
    /// Shorthand: adds the compound action buttons (Zero, RestoreSignal, ApproveCompound).
    /// </summary>
    public ToolbarGroupBuilder AddCompoundActionButtons()
    {
        return AddButton("Zero", "Set responses to zero", "&#xE894;")
            .AddButton("RestoreSignal", "Restore signal", "&#xE7A7;")
            .AddButton("ApproveCompound", "Approve analyte", "&#xE10B;");
    }

    /// <summary>
    /// Shorthand: adds current/selected/same-name sample include options.
    /// </summary>
    public ToolbarGroupBuilder AddCompoundSampleIncludeCheckBoxes()
    {
        // Selection starts checked, while ToolbarDefaultsConfig.Selection defaults to false; the
        // two defaults are set independently.
        return AddCheckBox("CurrentSample", "Include current sample", "&#xE81D;")
            .AddCheckBox("Selection", "Include all selected samples", "&#xE14E;", defaultChecked: true)
            .AddCheckBox("SampleName", "Include all samples with the same sample key", "&#xE769;")
            .AddCheckBox("PrevSample", "Include previous sample", "△")
            .AddCheckBox("NextSample", "Include next sample", "▽");
    }

    /// <summary>
    /// Shorthand: adds the compound cal grid checkboxes and dose-name filter.
    /// </summary>
    public ToolbarGroupBuilder AddCalGridCheckBoxes()
    {
        // The dose-name text box comes first and is split from the check boxes by a separator.
        return AddTextBox("DoseNames", "Dose names filter (e.g. L1,L3)")
            .AddSeparator()
            .AddCheckBox("LowCal", "Include lowest-dose cal", "&#xE100;")
            .AddCheckBox("HighCal", "Include highest-dose cal", "&#xE101;")
            .AddCheckBox("AllCals", "Include all calibrations", "&#xE8A9;")
            .AddCheckBox("CurvePoints", "Include curve calibrations", "&#xECE7;");
    }

    /// <summary>
    /// Shorthand: adds the compound cal details checkboxes and dose-name filter.
    /// </summary>
    public ToolbarGroupBuilder AddCalDetailsCheckBoxes()
    {
        return AddTextBox("DoseNames", "Dose names filter")
            .AddSeparator()
            .AddCheckBox("LowCal", "Low dose", "&#xE100;")
            .AddCheckBox("HighCal", "High dose", "&#xE101;")
            .AddCheckBox("AllCals", "All calibrations", "&#xE8A9;")
            .AddCheckBox("CurvePoints", "Curve points", "&#xECE7;");
    }

    /// <summary>
    /// Shorthand: adds sample and analyte filter checkboxes used by compound details toolbars.
    /// </summary>
    public ToolbarGroupBuilder AddDetailsFilterCheckBoxes()
    {
        // Both filters start checked, so details views open narrowed to the current sample and
        // analyte.
        return AddCheckBox("FilterCurrentSample", "Show current sample", "&#xE81D;", defaultChecked: true)
            .AddCheckBox("FilterCurrentCompound", "Show current analyte", "&#xE14E;", defaultChecked: true);
    }

    /// <summary>
    /// Returns to the parent layout builder.
    /// </summary>
    public LayoutBuilder BackToLayout()
    {
        // Returning the parent ends this group; later items must start a new group.
        return _parent.BackFromToolbarGroup();
    }
}
