using Fast.Chart.Core;

namespace Valrebex.WPF.Views.Suite;

/// <summary>The WPF cursor for a chart's cursor hint.</summary>
internal static class ChartCursors
{
	public static Cursor? FromHint(ChartCursor hint) => hint switch
	{
		ChartCursor.Cross => Cursors.Cross,
		ChartCursor.SizeWE => Cursors.SizeWE,
		ChartCursor.SizeNS => Cursors.SizeNS,
		ChartCursor.Hand => Cursors.Hand,
		ChartCursor.DownArrow => Cursors.ScrollS,
		_ => null,
	};
}
