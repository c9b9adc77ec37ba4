namespace Valrebex.Core.Attributes;

/// <summary>Marks a view property as a grid column, with its header.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class ColumnAttribute(string value) : Attribute
{
    public string Value { get; } = value;
}

[AttributeUsage(AttributeTargets.Property)]
public sealed class ToolTipAttribute(string value) : Attribute
{
    public string Value { get; } = value;
}

/// <summary>The value format of a column: a format key ("RetentionTime"), or a literal format string.</summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class FormatAttribute(string value) : Attribute
{
    public string Value { get; } = value;
}
