/*
 * Holds the ordered segments of an HTML-summary cell; Clone copies each through
 * FastFieldChartOptions.CloneSegment, and DefaultsFor delegates to FastHtmlSummaryDefaults.For.
 */
using System.Collections.Generic;
using System.Linq;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Style/behaviour options for an HtmlSummary cell.
/// </summary>
public sealed class FastFieldHtmlOptions
{
    public List<FastPlotSegment> Segments { get; set; } = new();

    public FastFieldHtmlOptions Clone() => new()
    {
        Segments = Segments.Select(FastFieldChartOptions.CloneSegment).ToList(),
    };

    public static FastFieldHtmlOptions DefaultsFor(string sourceObjectName, string propertyName)
        => FastHtmlSummaryDefaults.For(sourceObjectName, propertyName);
}
