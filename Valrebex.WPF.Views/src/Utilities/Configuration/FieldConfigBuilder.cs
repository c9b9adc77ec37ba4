namespace Valrebex.WPF.Views.Utilities.Configuration;

/// <summary>
/// Fluent builder for FieldConfig.
/// </summary>
public sealed class FieldConfigBuilder
{
    private readonly FieldConfig _config;

    internal FieldConfigBuilder(string name)
    {
        // Every other property keeps its FieldConfig default until a builder method sets it;
        // Visible starts true.
        _config = new FieldConfig { Name = name };
    }

    /// <summary>
    /// Sets the header (label) for this field.
    /// </summary>
    public FieldConfigBuilder WithHeader(string header)
    {
        _config.Header = header;
        return this;
    }

    /// <summary>
    /// Sets an explicit fixed width for this field.
    /// </summary>
    public FieldConfigBuilder WithWidth(int width)
    {
        _config.Width = width;
        return this;
    }

    /// <summary>
    /// Sets the field fill factor (proportional width for remaining space).
    /// </summary>
    public FieldConfigBuilder WithFieldFill(int fill)
    {
        _config.FieldFill = fill;
        return this;
    }

    /// <summary>
    /// Sets the record fill factor (for vertical sizing).
    /// </summary>
    public FieldConfigBuilder WithRecordFill(int fill)
    {
        _config.RecordFill = fill;
        return this;
    }

    /// <summary>
    /// Sets the format string.
    /// </summary>
    public FieldConfigBuilder WithFormat(string format)
    {
        _config.Format = format;
        return this;
    }

    /// <summary>
    /// Sets the field type.
    /// </summary>
    public FieldConfigBuilder WithType(FieldType type)
    {
        _config.FieldType = type;
        return this;
    }

    /// <summary>
    /// Sets the display order of this field.
    /// </summary>
    public FieldConfigBuilder WithOrder(int order)
    {
        _config.Order = order;
        return this;
    }

    /// <summary>
    /// Marks this field as visible (or invisible).
    /// </summary>
    public FieldConfigBuilder Visible(bool visible = true)
    {
        _config.Visible = visible;
        return this;
    }

    /// <summary>
    /// Builds the FieldConfig.
    /// </summary>
    internal FieldConfig Build()
    {
        // Returns the live instance, not a copy.
        return _config;
    }
}
