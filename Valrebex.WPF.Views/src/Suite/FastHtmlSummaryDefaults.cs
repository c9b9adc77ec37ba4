/*
 * Supplies default HTML segment options for the two summary properties, matched by property name
 * ignoring case. Any other property gets a new, default FastFieldHtmlOptions. Each default is a
 * fixed list of enabled, word-wrapping segments, each naming a source object, a property and a
 * header.
 */
namespace Valrebex.WPF.Views.Suite;

internal static class FastHtmlSummaryDefaults
{
	public const string SampleSummaryProperty = "SampleSummary";

	public const string CompoundSummaryProperty = "CompoundSummary";

	public static FastFieldHtmlOptions For(string? sourceObjectName, string? propertyName)
	{
		// Only the property name decides the defaults; sourceObjectName is not consulted.
		if (string.Equals(propertyName, SampleSummaryProperty, StringComparison.OrdinalIgnoreCase))
		{
			return new FastFieldHtmlOptions
			{
				Segments = SampleSummarySegments()
			};
		}
		if (string.Equals(propertyName, CompoundSummaryProperty, StringComparison.OrdinalIgnoreCase))
		{
			return new FastFieldHtmlOptions
			{
				Segments = CompoundSummarySegments()
			};
		}
		return new FastFieldHtmlOptions();
	}

	private static List<FastPlotSegment> SampleSummarySegments()
	{
		// The first segment needs no break because the composer puts no separator before the first
		// value shown.
		return
		[
			Seg("Sample", "SampleName", "Name"),
			Seg("Sample", "Comment", "Comment", lineBreak: true),
			Seg("Sample", "Type", "Type", lineBreak: true),
			Seg("Sample", "DoseName", "Dose", lineBreak: true),
			Seg("Sample", "Acquired", "Acquired", lineBreak: true),
			Seg("Sample", "Groups", "Groups", lineBreak: true),
			Seg("Sample", "Dil", "Dilution", lineBreak: true),
			Seg("Sample", "Position", "Position", lineBreak: true)
		];
	}

	private static List<FastPlotSegment> CompoundSummarySegments()
	{
		return
		[
			Seg("Analyte", "Name", "Analyte"),
			Seg("Quant", "QntKey", "Quant", lineBreak: true),
			Seg("Sample", "SampleName", "Sample", lineBreak: true),
			Seg("Sample", "Type", "Type", lineBreak: true),
			Seg("Sample", "DoseName", "Dose"),
			Seg("Sample", "Acquired", "Acquired", lineBreak: true),
			Seg("Channel", "Name", "Channel", lineBreak: true)
		];
	}

	private static FastPlotSegment Seg(string source, string property, string header, bool lineBreak = false)
	{
		return new FastPlotSegment
		{
			SourceObjectName = source,
			PropertyName = property,
			Header = header,
			Enabled = true,
			AddLineBreakBefore = lineBreak,
			WordWrap = true
		};
	}
}
