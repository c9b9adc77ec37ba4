using Valrebex.Core.Infrastructure;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite;

/// <summary>
/// Colour of a compound's peaks overlaid on a sample's TIC: the colour of the analyte's first
/// coloured group, else of its analyte type in the method, else the type's default, else a colour
/// that stays the same for the analyte's name.
/// </summary>
internal static class TicCompoundOverlayColorResolver
{
	/// <summary>Alpha of the overlay fills, so the TIC stays visible under them.</summary>
	public const byte OverlayAlpha = 110;

	public static (byte r, byte g, byte b) ResolveOverlayColor(Compound compound, Method? method)
	{
		Analyte? analyte = compound.Analyte;
		string? display = analyte is null ? null : AnalyteGroupInclude.GroupsOf(analyte)
			.Select(name => method?.AnalyteGroupList.FirstOrDefault(g => !g.IsDeleted
				&& string.Equals(g.Name, name, StringComparison.OrdinalIgnoreCase))?.Color)
			.FirstOrDefault(color => !string.IsNullOrWhiteSpace(color));
		if (display is null && analyte?.AnalyteType is { } type)
			display = AnalyteTypeMatching.ResolveDisplayColor(method, null, type) ?? AnalyteTypeColors.DefaultFor(type);
		System.Drawing.Color color = MethodDisplayColor.ToDrawingColor(display)
			?? MethodDisplayColor.ToDrawingColor(CatalogColors.GetStableColor(analyte?.Name))
			?? System.Drawing.Color.SteelBlue;
		return (color.R, color.G, color.B);
	}
}
