/*
 * Lists, per grid view class, the overlay options a toolbar shows, and reads, writes and copies
 * the matching flags on GridToolBarOverlaySettings by string key. The first argument of each
 * option is the key that GetBool and SetBool switch on with exact, case-sensitive matching, so
 * catalog entries and switch arms must be spelled alike. An unknown key reads false and writes
 * nothing. ApplyExclusiveToggle layers radio-like scope rules on top of SetBool, and Clone copies
 * every listed settings field into a new instance.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Windows;
using Fast.Chart;
using Valrebex.Core;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite
{
	/// <summary>Per-view overlay option catalog (checkboxes and text inputs).</summary>
	internal static class FastOverlayOptionCatalog
	{
		/// <summary>
		/// The last argument is true only for DoseNames, the one entry whose text asks for
		/// comma-separated input, and DoseNames has no arm in GetBool or SetBool. Here and in
		/// SampleDetails, Selection is the selected-samples choice, which ApplyExclusiveToggle
		/// groups with CurrentSample and AllSamples.
		/// </summary>
		private static readonly FastOverlayOption[] Results =
		{
			new("AllAssays", "Results", "All quants", "Show one grid row per quant for each analyte", false),
			new("AnalyteGroup", "Results", "Same Analyte Group", "For each included analyte, also include every analyte in the same group", false),
			new("CurrentSample", "Sample", "Include current sample", "Include current sample", false),
			new("Selection", "Sample", "Include selected samples", "Include all selected samples (when off: only the current sample)", false),
			new("AllSamples", "Sample", "Include all samples", "Include all samples", false),
			new("SampleName", "Sample", "Same sample key", "Include all samples with the same sample key", false),
			new("PrevSample", "Sample", "Previous sample", "Include previous sample", false),
			new("NextSample", "Sample", "Next sample", "Include next sample", false),
			new("PrevBlank", "Blank", "Previous blank", "Include previous blank sample", false),
			new("NextBlank", "Blank", "Next blank", "Include next blank sample", false),
			new("PrevQc", "QC", "Previous QC", "Include previous QC sample", false),
			new("NextQc", "QC", "Next QC", "Include next QC sample", false),
			new(
				"DoseNames",
				"Cal",
				"Dose names",
				"Comma-separated dose names (e.g. L1,L3). Empty = all doses.",
				true),
			new("LowCal", "Cal", "Lowest cal", "Include lowest-dose calibration run", false),
			new("HighCal", "Cal", "Highest cal", "Include highest-dose calibration run", false),
			new("AllCals", "Cal", "All calibrations", "Include all calibration samples", false),
			new("CurvePoints", "Cal", "Curve points", "Include all calibration runs for the current compound", false)
		};

		/// <summary>
		/// Same entries as Results except AllAssays, AnalyteGroup and AllSamples, so the sample
		/// scope offered here has no all-samples choice.
		/// </summary>
		private static readonly FastOverlayOption[] SampleDetails =
		{
			new("CurrentSample", "Sample", "Include current sample", "Include current sample", false),
			new("Selection", "Sample", "Include selected samples", "Include all selected samples", false),
			new("SampleName", "Sample", "Same sample key", "Include all samples with the same sample key", false),
			new("PrevSample", "Sample", "Previous sample", "Include previous sample", false),
			new("NextSample", "Sample", "Next sample", "Include next sample", false),
			new("PrevBlank", "Blank", "Previous blank", "Include previous blank sample", false),
			new("NextBlank", "Blank", "Next blank", "Include next blank sample", false),
			new("PrevQc", "QC", "Previous QC", "Include previous QC sample", false),
			new("NextQc", "QC", "Next QC", "Include next QC sample", false),
			new(
				"DoseNames",
				"Cal",
				"Dose names",
				"Comma-separated dose names (e.g. L1,L3). Empty = all doses.",
				true),
			new("LowCal", "Cal", "Lowest cal", "Include lowest-dose calibration run", false),
			new("HighCal", "Cal", "Highest cal", "Include highest-dose calibration run", false),
			new("AllCals", "Cal", "All calibrations", "Include all calibration samples", false),
			new("CurvePoints", "Cal", "Curve points", "Include all calibration runs for the current compound", false)
		};

		/// <summary>
		/// The only catalog with both an analyte scope and a sample scope: Selection means selected
		/// analytes and Selected means selected samples. ApplyExclusiveToggle checks for this view
		/// class by name to pick the matching groups, so renaming either key or the view changes
		/// which flags clear each other.
		/// </summary>
		private static readonly FastOverlayOption[] ResultDetails =
		{
			new("CurrentCompound", "Result", "Include current analyte", "Include current analyte", false),
			new("Selection", "Result", "Include selected analytes", "Include all selected analytes", false),
			new("AllCompounds", "Result", "Include all analytes", "Include all analytes", false),
			new("Istd", "Result", "Include ISTD", "Include the ISTD analyte in the same sample", false),
			new("AllAssays", "Result", "All quants", "Show one grid row per quant for each analyte", false),
			new("AnalyteGroup", "Result", "Same Analyte Group", "For each included analyte, also include every analyte in the same group", false),
			new("CurrentSample", "Sample", "Include current sample", "Include current sample", false),
			new("Selected", "Sample", "Include selected samples", "Include compounds from all selected samples", false),
			new("AllSamples", "Sample", "Include all samples", "Include all samples", false),
			new("SampleName", "Sample", "Same sample key", "Include all samples with the same sample key", false),
			new("PrevSample", "Sample", "Previous sample", "Include previous sample", false),
			new("NextSample", "Sample", "Next sample", "Include next sample", false),
			new("PrevBlank", "Blank", "Previous blank", "Include previous blank sample", false),
			new("NextBlank", "Blank", "Next blank", "Include next blank sample", false),
			new("PrevQc", "QC", "Previous QC", "Include previous QC sample", false),
			new("NextQc", "QC", "Next QC", "Include next QC sample", false),
			new(
				"DoseNames",
				"Cal",
				"Dose names",
				"Comma-separated dose names (e.g. L1,L3). Empty = all doses.",
				true),
			new("LowCal", "Cal", "Lowest cal", "Include lowest-dose calibration run", false),
			new("HighCal", "Cal", "Highest cal", "Include highest-dose calibration run", false),
			new("AllCals", "Cal", "All calibrations", "Include all calibration samples", false),
			new("CurvePoints", "Cal", "Curve points", "Include all calibration runs for the current compound", false)
		};

		/// <summary>
		/// SignalChoice and MethodChannel hold the same four entries in separate arrays; only the
		/// first three take part in an exclusive group.
		/// </summary>
		private static readonly FastOverlayOption[] SignalChoice =
		{
			new("CurrentCompound", "Analyte", "Current analyte", "Scope to the current analyte", false),
			new("Selection", "Analyte", "Selected analytes", "Scope to selected analytes", false),
			new("AllCompounds", "Analyte", "All analytes", "Scope to all analytes", false),
			new("PendingDataAnalytes", "Analyte", "Pending data analytes", "Include analytes with pending data", false)
		};

		private static readonly FastOverlayOption[] MethodChannel =
		{
			new("CurrentCompound", "Analyte", "Current analyte", "Scope to the current analyte", false),
			new("Selection", "Analyte", "Selected analytes", "Scope to selected analytes", false),
			new("AllCompounds", "Analyte", "All analytes", "Scope to all analytes", false),
			new("PendingDataAnalytes", "Analyte", "Pending data analytes", "Include analytes with pending data", false)
		};

		/// <summary>
		/// Like SignalChoice without the pending-data entry.
		/// </summary>
		private static readonly FastOverlayOption[] KeyReview =
		{
			new("CurrentCompound", "Analyte", "Current analyte", "Show only the current analyte", false),
			new("Selection", "Analyte", "Selected analytes", "Show selected analytes", false),
			new("AllCompounds", "Analyte", "All analytes", "Show every analyte for the current sample key", false)
		};

		/// <summary>
		/// Filter keys only. None of them belongs to an exclusive group in ApplyExclusiveToggle, so
		/// any mix can be on at once.
		/// </summary>
		private static readonly FastOverlayOption[] ResultResponse =
		{
			new("FilterIncludedInCurve", "Filter", "Included in curve", "Show only points included in the calibration curve", false),
			new("FilterCurrentSample", "Filter", "Current sample", "Filter to the current sample", false),
			new("FilterSelection", "Filter", "Selected samples", "Filter to selected samples", false),
			new("FilterSameName", "Filter", "Same name", "Filter to samples with the same name", false),
			new("FilterQc", "Filter", "QC", "Filter QC samples", false),
			new("FilterPrevQc", "Filter", "Previous QC", "Filter previous QC", false),
			new("FilterNextQc", "Filter", "Next QC", "Filter next QC", false),
			new("FilterCal", "Filter", "Calibrations", "Filter calibration samples", false)
		};

		/// <summary>Overlay options for a given view (empty when none configured).</summary>
		public static IReadOnlyList<FastOverlayOption> ForView(string? viewClassName)
			=> viewClassName switch
			{
				"ResultsGridView" => Results,
				"SampleGridDetailsView" => SampleDetails,
				"ResultDetailsView" => ResultDetails,
				"SignalChoiceGridView" => SignalChoice,
				"MethodChannelLayoutGridView" => MethodChannel,
				"ResultResponseGridView" => ResultResponse,
				"KeyReviewGridView" => KeyReview,
				_ => Array.Empty<FastOverlayOption>()
			};

		/// <summary>
		/// The Tic* fields and DoseNames have no arm here, so asking for them returns false like
		/// any unknown key.
		/// </summary>
		public static bool GetBool(GridToolBarOverlaySettings s, string key) => key switch
		{
			"CurrentSample" => s.CurrentSample,
			"Selection" => s.Selection,
			"AllSamples" => s.AllSamples,
			"SampleName" => s.SampleName,
			"AnalyteGroup" => s.AnalyteGroup,
			"PrevSample" => s.PrevSample,
			"NextSample" => s.NextSample,
			"PrevBlank" => s.PrevBlank,
			"NextBlank" => s.NextBlank,
			"PrevQc" => s.PrevQc,
			"NextQc" => s.NextQc,
			"LowCal" => s.LowCal,
			"HighCal" => s.HighCal,
			"AllCals" => s.AllCals,
			"CurvePoints" => s.CurvePoints,
			"AllAssays" => s.AllAssays,
			"CurrentCompound" => s.CurrentCompound,
			"AllCompounds" => s.AllCompounds,
			"Istd" => s.Istd,
			"Selected" => s.Selected,
			"FilterCurrentSample" => s.FilterCurrentSample,
			"FilterSelection" => s.FilterSelection,
			"FilterSameName" => s.FilterSameName,
			"FilterQc" => s.FilterQc,
			"FilterPrevQc" => s.FilterPrevQc,
			"FilterNextQc" => s.FilterNextQc,
			"FilterCal" => s.FilterCal,
			"FilterIncludedInCurve" => s.FilterIncludedInCurve,
			"PendingDataAnalytes" => s.PendingDataAnalytes,
			_ => false
		};

		/// <summary>
		/// Unknown keys, including a misspelled catalog key, change nothing and raise no error.
		/// </summary>
		public static void SetBool(GridToolBarOverlaySettings s, string key, bool value)
		{
			switch (key)
			{
				case "CurrentSample": s.CurrentSample = value; break;
				case "Selection": s.Selection = value; break;
				case "AllSamples": s.AllSamples = value; break;
				case "SampleName": s.SampleName = value; break;
				case "AnalyteGroup": s.AnalyteGroup = value; break;
				case "PrevSample": s.PrevSample = value; break;
				case "NextSample": s.NextSample = value; break;
				case "PrevBlank": s.PrevBlank = value; break;
				case "NextBlank": s.NextBlank = value; break;
				case "PrevQc": s.PrevQc = value; break;
				case "NextQc": s.NextQc = value; break;
				case "LowCal": s.LowCal = value; break;
				case "HighCal": s.HighCal = value; break;
				case "AllCals": s.AllCals = value; break;
				case "CurvePoints": s.CurvePoints = value; break;
				case "AllAssays": s.AllAssays = value; break;
				case "CurrentCompound": s.CurrentCompound = value; break;
				case "AllCompounds": s.AllCompounds = value; break;
				case "Istd": s.Istd = value; break;
				case "Selected": s.Selected = value; break;
				case "FilterCurrentSample": s.FilterCurrentSample = value; break;
				case "FilterSelection": s.FilterSelection = value; break;
				case "FilterSameName": s.FilterSameName = value; break;
				case "FilterQc": s.FilterQc = value; break;
				case "FilterPrevQc": s.FilterPrevQc = value; break;
				case "FilterNextQc": s.FilterNextQc = value; break;
				case "FilterCal": s.FilterCal = value; break;
				case "FilterIncludedInCurve": s.FilterIncludedInCurve = value; break;
				case "PendingDataAnalytes": s.PendingDataAnalytes = value; break;
			}
		}

		/// <summary>
		/// Apply an overlay toggle; turning one on clears its mutually-exclusive siblings.
		/// - CurrentX / XSelection / AllX are a mutually-exclusive scope set per group, so a new pick clears the others.
		/// - CurrentCompound / Selection / AllCompounds are mutually exclusive in the layout UI.
		/// </summary>
		public static void ApplyExclusiveToggle(
	GridToolBarOverlaySettings s,
	string key,
	bool value,
	string? viewClassName = null)
		{
			// The flag is written before any rule runs, and turning a flag off touches no
			// siblings, so clearing the current choice can leave a whole group off.
			SetBool(s, key, value);
			if (!value)
				return;

			// Ordinal comparison, so the view class must match exactly; only ResultDetailsView
			// uses Selected rather than Selection for the sample scope.
			var isDetails = string.Equals(
				viewClassName,
				"ResultDetailsView",
				StringComparison.Ordinal);

			// Example: in ResultDetailsView, turning on AllSamples clears CurrentSample and
			// Selected but leaves Selection, the analyte scope, as it was.
			if (isDetails
				&& (key == "CurrentSample" || key == "Selected" || key == "AllSamples"))
			{
				if (key != "CurrentSample") s.CurrentSample = false;
				if (key != "Selected") s.Selected = false;
				if (key != "AllSamples") s.AllSamples = false;
			}
			else if (!isDetails
				&& (key == "CurrentSample" || key == "Selection" || key == "AllSamples"))
			{
				// Outside ResultDetailsView, Selection is the sample choice. In
				// SignalChoiceGridView, turning it on still clears CurrentSample and AllSamples
				// even though that catalog lists neither.
				if (key != "CurrentSample") s.CurrentSample = false;
				if (key != "Selection") s.Selection = false;
				if (key != "AllSamples") s.AllSamples = false;
			}

			// Views whose Selection is the analyte choice, plus a null view class, get the analyte
			// rule. With a null view, Selection sits in both groups: turning it on first clears
			// CurrentSample and AllSamples above, then CurrentCompound and AllCompounds here. In
			// ResultsGridView this block never runs, so CurrentCompound and AllCompounds are not
			// cleared there.
			if ((key == "CurrentCompound" || key == "Selection" || key == "AllCompounds")
				&& (isDetails
					|| string.Equals(viewClassName, "SignalChoiceGridView", StringComparison.Ordinal)
					|| string.Equals(viewClassName, "MethodChannelLayoutGridView", StringComparison.Ordinal)
					|| string.Equals(viewClassName, "KeyReviewGridView", StringComparison.Ordinal)
					|| viewClassName == null))
			{
				if (key == "CurrentCompound")
				{
					s.Selection = false;
					s.AllCompounds = false;
				}
				else if (key == "Selection")
				{
					s.CurrentCompound = false;
					s.AllCompounds = false;
				}
				else if (key == "AllCompounds")
				{
					s.CurrentCompound = false;
					s.Selection = false;
				}
			}
		}

		/// <summary>
		/// Copies each settings field by value into a new instance, including the Tic* flags and
		/// DoseNames that the catalog does not list, and turns a null DoseNames into an empty
		/// string. A field added to the settings but not listed here is lost in every copy.
		/// </summary>
		public static GridToolBarOverlaySettings Clone(GridToolBarOverlaySettings s) => new()
		{
			Selection = s.Selection,
			AllCompounds = s.AllCompounds,
			CurrentCompound = s.CurrentCompound,
			Istd = s.Istd,
			AllAssays = s.AllAssays,
			Selected = s.Selected,
			AllSamples = s.AllSamples,
			CurrentSample = s.CurrentSample,
			PrevSample = s.PrevSample,
			NextSample = s.NextSample,
			SampleName = s.SampleName,
			AnalyteGroup = s.AnalyteGroup,
			PrevBlank = s.PrevBlank,
			NextBlank = s.NextBlank,
			PrevQc = s.PrevQc,
			NextQc = s.NextQc,
			DoseNames = s.DoseNames ?? "",
			LowCal = s.LowCal,
			HighCal = s.HighCal,
			AllCals = s.AllCals,
			CurvePoints = s.CurvePoints,
			FilterCurrentSample = s.FilterCurrentSample,
			FilterSelection = s.FilterSelection,
			FilterSameName = s.FilterSameName,
			FilterQc = s.FilterQc,
			FilterPrevQc = s.FilterPrevQc,
			FilterNextQc = s.FilterNextQc,
			FilterCal = s.FilterCal,
			FilterIncludedInCurve = s.FilterIncludedInCurve,
			TicShowSignal = s.TicShowSignal,
			TicZoomIncludeTic = s.TicZoomIncludeTic,
			TicZoomIncludeCompounds = s.TicZoomIncludeCompounds,
			TicZoomIncludeLabels = s.TicZoomIncludeLabels,
			PendingDataAnalytes = s.PendingDataAnalytes
		};
	}
}
