/*
 * Stored settings for one grid column: the source object and property it shows, its order,
 * visibility, width, fill, format and optional header, plus optional chart, HTML and super-cell
 * options.
 */
namespace Valrebex.WPF.Views.Suite;

public sealed class FastLayoutColumn
{
	public string SourceObjectName { get; set; } = "";

	public string PropertyName { get; set; } = "";

	public int Order { get; set; }

	public bool Visible { get; set; } = true;

	public double Width { get; set; } = 100.0;

	public int Fill { get; set; }

	public string? FormatString { get; set; }

	public bool UseCustomHeader { get; set; }

	public string? Header { get; set; }

	public FastFieldChartOptions? Chart { get; set; }

	public FastFieldHtmlOptions? Html { get; set; }

	public FastFieldSuperCellOptions? SuperCell { get; set; }
}
