/*
 * Builds the HTML text for a summary cell from a list of segments, each naming a field of the row
 * record, along with a plain-text form for copying. The cell overload looks up the configured HTML
 * options for the view and field. It then picks the sample or the result column catalog by the
 * record's type. The general overload resolves each enabled segment through its catalog getter,
 * formats the value, HTML-encodes it and joins the pieces.
 */
using System.Globalization;
using System.Net;
using System.Text;
using Fast;
using Fast.Model;
using Valrebex.Core.Configuration;
using Valrebex.Core.Enums;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Suite.Catalogs;

namespace Valrebex.WPF.Views.Suite;

internal static class FastHtmlSegmentComposer
{
	/// <summary>
	/// Each catalog is built on first use and then reused for all later calls.
	/// </summary>
	private static readonly Lazy<List<FastColumnDefinition>> SampleCatalog = new Lazy<List<FastColumnDefinition>>(FastSampleDetailsCatalog.Create);

	private static readonly Lazy<List<FastColumnDefinition>> ResultCatalog = new Lazy<List<FastColumnDefinition>>(() => FastResultDetailsCatalog.Create());

	public static Fast.Model.HtmlContent Compose(HtmlSummaryCell cell)
	{
		string viewUser = cell.ViewUserName ?? "";
		string viewClass = cell.ViewClassName ?? "";
		FastFieldHtmlOptions options = FastLayoutLive.ResolveHtmlOptions(viewUser, viewClass, cell.SourceObjectName, cell.PropertyName);
		// Any record that is not a Sample, including null, uses the result catalog.
		List<FastColumnDefinition> catalog = ((!(cell.Record is Sample)) ? ResultCatalog.Value : SampleCatalog.Value);
		return Compose(cell.Record, catalog, options.Segments);
	}

	public static Fast.Model.HtmlContent Compose(object? record, IReadOnlyList<FastColumnDefinition> catalog, IReadOnlyList<FastPlotSegment>? segments)
	{
		// With no segments, the result is empty HTML and null clipboard text.
		if (segments == null || segments.Count == 0)
		{
			return new Fast.Model.HtmlContent("", null);
		}
		StringBuilder html = new StringBuilder();
		List<string> clipboardParts = new List<string>();
		bool first = true;
		foreach (FastPlotSegment seg in segments.Where((FastPlotSegment s) => s.Enabled))
		{
			string? value = ResolveValue(record, catalog, seg);
			// A segment with a blank value is skipped entirely, separator included.
			if (string.IsNullOrWhiteSpace(value))
			{
				continue;
			}
			if (!first)
			{
				// Separators go only between shown values. For example, values A, B and C, with
				// only C flagged for a line break, give "A · B<br/>C".
				html.Append(seg.AddLineBreakBefore ? "<br/>" : " · ");
			}
			string header = seg.EffectiveHeader;
			if (!string.IsNullOrWhiteSpace(header))
			{
				html.Append("<b>").Append(WebUtility.HtmlEncode(header.Trim())).Append("</b>");
				html.Append(": ");
			}
			// When WordWrap is off, spaces become non-breaking so the value stays on one line.
			string output = (seg.WordWrap ? value : value.Replace(' ', '\u00A0'));
			html.Append(WebUtility.HtmlEncode(output));
			first = false;
			clipboardParts.Add(FormatClipboardSegment(header, value));
		}
		// Clipboard text is "Header=value" parts joined by '|', which is why SanitizeClipboardPart
		// turns '|', tabs and line breaks into spaces.
		return new Fast.Model.HtmlContent(html.ToString(), string.Join('|', clipboardParts));
	}

	private static string FormatClipboardSegment(string? header, string value)
	{
		string sanitized = SanitizeClipboardPart(value);
		if (string.IsNullOrWhiteSpace(header))
		{
			return sanitized;
		}
		return SanitizeClipboardPart(header.Trim()) + "=" + sanitized;
	}

	private static string SanitizeClipboardPart(string? text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return string.Empty;
		}
		StringBuilder sb = new StringBuilder(text.Length);
		foreach (char c in text)
		{
			bool replace = c is '\n' or '\r' or '\t' or '|';
			if (replace)
			{
				sb.Append(' ');
			}
			else
			{
				sb.Append(c);
			}
		}
		return sb.ToString().Trim();
	}

	private static string? ResolveValue(object? record, IReadOnlyList<FastColumnDefinition> catalog, FastPlotSegment seg)
	{
		FastColumnDefinition? def = FindDefinition(catalog, seg);
		if (def?.Getter == null)
		{
			return null;
		}
		object raw;
		try
		{
			// A getter that throws makes the segment count as empty instead of failing the whole
			// summary.
			raw = def.Getter(record);
		}
		catch
		{
			return null;
		}
		if (raw == null)
		{
			return null;
		}
		// Nested HTML, plot and chart cell values have no text form here and are left out.
		if (raw is Fast.Model.HtmlContent || raw is HtmlSummaryCell)
		{
			return null;
		}
		if (raw is SampleTicCell || raw is AnalyteChromCell || raw is QualifierChromCell || raw is CalibrationCurveCell)
		{
			return null;
		}
		// The segment's own format string takes precedence over the catalog definition's format
		// string.
		return FormatValue(raw, seg.FormatString ?? def.FormatString);
	}

	private static FastColumnDefinition? FindDefinition(IReadOnlyList<FastColumnDefinition> catalog, FastPlotSegment seg)
	{
		FastFieldKey key = new FastFieldKey(seg.SourceObjectName, seg.PropertyName);
		return catalog.FirstOrDefault((FastColumnDefinition c) => c.Key.Equals(key));
	}

	private static string? FormatValue(object value, string? format)
	{
		try
		{
			if (value is Enum)
			{
				return EnumDisplayFormatting.FormatValue(value);
			}
			// If the resolved format is blank or the value is not IFormattable, plain
			// current-culture conversion is used.
			string fmt = AppSettings.ResolveFormatSpecifier(format);
			if (value is IFormattable formattable && !string.IsNullOrWhiteSpace(fmt))
			{
				return formattable.ToString(fmt, CultureInfo.CurrentCulture);
			}
			return Convert.ToString(value, CultureInfo.CurrentCulture);
		}
		catch
		{
			// A format that throws falls back to plain conversion.
			return Convert.ToString(value, CultureInfo.CurrentCulture);
		}
	}
}
