/*
 * Immutable cell value pairing a record with a source-object name and property name, plus optional
 * init-only view names. FastHtmlFieldKinds recognises it by exact type match, directly or through
 * a column definition's ValueType.
 */
using System;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Cell value for an HTML-summary field.
/// </summary>
public sealed class HtmlSummaryCell
{
    public HtmlSummaryCell(object record, string sourceObjectName, string propertyName)
    {
        Record = record;
        SourceObjectName = sourceObjectName;
        PropertyName = propertyName;
    }

    public object Record { get; }
    public string SourceObjectName { get; }
    public string PropertyName { get; }

    public string? ViewUserName { get; init; }

    public string? ViewClassName { get; init; }
}

public static class FastHtmlFieldKinds
{
    /// <summary>
    /// A null definition gives false.
    /// </summary>
    public static bool IsHtmlSummary(FastColumnDefinition? def)
        => def?.ValueType == typeof(HtmlSummaryCell);
    public static bool IsHtmlSummary(Type? valueType) => valueType == typeof(HtmlSummaryCell);
}
