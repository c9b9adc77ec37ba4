/*
 * Maps a view class name and optional dock title to one of the built-in layouts, and turns a
 * layout's toolbar defaults into grid toolbar overlay settings. Resolve is the single lookup and
 * throws ArgumentException for views it does not know. TryToolBarOverlay catches that exception
 * and falls back to hard-coded overlays for some views, or null for the rest. The dock title
 * "Result details" selects the plot layout and two qualifier columns; any other title selects the
 * scalar layout and three.
 */
namespace Valrebex.WPF.Views.Utilities.Configuration;

/// <summary>Built-in layout and toolbar defaults.</summary>
public static class BuiltInLayoutApplication
{
	public const int QualifierColumnCount = 2;

	public const int ScalarDetailsQualifierColumnCount = 3;

	/// <summary>
	/// Case-insensitive match; a null title yields false.
	/// </summary>
	public static bool UsesPlotDetailsLayout(string? dockTitle) =>
		string.Equals(dockTitle, "Result details", StringComparison.OrdinalIgnoreCase);

	public static int ResolveQualifierColumnCount(string? dockTitle) =>
		UsesPlotDetailsLayout(dockTitle) ? QualifierColumnCount : ScalarDetailsQualifierColumnCount;

	public static ViewLayoutConfig Resolve(string viewClassName, string? dockTitle = null)
	{
		// Checked before the class name, so a dock titled "Calibration" gets the calibration
		// layout whatever view it hosts.
		if (string.Equals(dockTitle, "Calibration", StringComparison.OrdinalIgnoreCase))
		{
			return BuiltInLayouts.CalibrationDetailsLayout;
		}

		if (viewClassName == "ResultDetailsView")
		{
			return UsesPlotDetailsLayout(dockTitle)
				? BuiltInLayouts.CompoundDetailsLayout
				: BuiltInLayouts.CompoundDetailsScalarLayout;
		}

		return viewClassName switch
		{
			"SampleGridView" => BuiltInLayouts.SampleGridLayout,
			"ResultsGridView" => BuiltInLayouts.CompoundGridLayout,
			"SampleGridDetailsView" => BuiltInLayouts.SampleDetailsLayout,
			_ => throw new ArgumentException($"No built-in layout for view '{viewClassName}'.", nameof(viewClassName)),
		};
	}

	/// <summary>Default toolbar overlay for a view, with per-view fallbacks for views without a built-in layout.</summary>
	public static GridToolBarOverlaySettings? TryToolBarOverlay(string viewClassName, string? dockTitle = null)
	{
		try
		{
			return ToolBarOverlay(Resolve(viewClassName, dockTitle));
		}
		catch (ArgumentException)
		{
			// Reached when Resolve or the conversion throws ArgumentException; a view named in
			// neither Resolve nor this switch gets null.
			return viewClassName switch
			{
				"SignalChoiceGridView" or "MethodChannelLayoutGridView" => new GridToolBarOverlaySettings
				{
					CurrentCompound = true,
				},
				"ResultResponseGridView" => new GridToolBarOverlaySettings
				{
					FilterIncludedInCurve = true,
				},
				"KeyReviewGridView" => new GridToolBarOverlaySettings
				{
					AllCompounds = true,
				},
				_ => null,
			};
		}
	}

	public static GridToolBarOverlaySettings ToolBarOverlay(ViewLayoutConfig config)
	{
		var d = config.ToolbarDefaults;
		// Copies each toolbar default one to one, except CurrentSample, which is also on when
		// FilterCurrentSample is on: CurrentSample false with FilterCurrentSample true gives true.
		return new GridToolBarOverlaySettings
		{
			FilterCurrentSample = d.FilterCurrentSample,
			FilterSelection = d.FilterSelection,
			FilterSameName = d.FilterSameName,
			Selection = d.Selection,
			CurrentCompound = d.CurrentCompound,
			Istd = d.Istd,
			AllAssays = d.AllAssays,
			AllSamples = d.AllSamples,
			AllCompounds = d.AllCompounds,
			CurrentSample = d.CurrentSample || d.FilterCurrentSample,
			SampleName = d.SampleName,
			AnalyteGroup = d.AnalyteGroup,
			LowCal = d.LowCal,
			HighCal = d.HighCal,
			AllCals = d.AllCals,
			CurvePoints = d.CurvePoints,
			DoseNames = d.DoseNames,
			TicZoomIncludeTic = d.TicZoomIncludeTic,
			TicZoomIncludeCompounds = d.TicZoomIncludeCompounds,
			TicZoomIncludeLabels = d.TicZoomIncludeLabels,
    };
  }
}
