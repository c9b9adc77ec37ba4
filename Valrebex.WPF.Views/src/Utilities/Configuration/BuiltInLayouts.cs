/*
 * Declares the built-in view layouts as LayoutBuilder chains, plus the naming helpers for grid
 * fields. Each property is expression-bodied, so every read builds and returns a new
 * ViewLayoutConfig rather than a shared instance. Inside a chain, each call that opens a toolbar
 * group, plot or toolbar-defaults section is closed with BackToLayout before layout-level calls
 * resume, and Build ends the chain. GridLayoutFieldNames supplies the dotted
 * SourceObjectName.PropertyName keys used for registered properties.
 */
namespace Valrebex.WPF.Views.Utilities.Configuration;

public static class BuiltInLayouts
{
  /// <summary>
  /// Used by Resolve for SampleGridView; Selection is the only toolbar default turned on explicitly
  /// here.
  /// </summary>
  public static ViewLayoutConfig SampleGridLayout =>
    new LayoutBuilder("SampleGrid")
      .WithDescription("Sample list with acq set, dose, and acq time")
      .WithSampleFilterToolbarGroup()
      .WithNavigationDefaults(false, true, true, false)
      .ShowFields(new[] { "SampleName", "Type", "AcqKey", "DoseName", "Acquired" })
      .WithCompactRows()
      .WithToolbarDefaults()
        .Selection(true)
        .BackToLayout()
      .Build();

  /// <summary>
  /// Used for SampleGridDetailsView. In the Sample toolbar group, the current-sample checkbox
  /// starts on and the selected-samples checkbox starts off. The TIC plot title takes its segment
  /// from SampleName.
  /// </summary>
  public static ViewLayoutConfig SampleDetailsLayout =>
    new LayoutBuilder("SampleDetails")
      .WithDescription("Sample details: TIC plot and metadata")
      .WithNavigationDefaults(true, true, false, false)
      .WithToolbarGroup("Sample", "Sample")
        .AddCheckBox("CurrentSample", "Show current sample", "&#xE81D;", true, null)
        .AddCheckBox("SelectionSample", "Show selected samples", "&#xE14E;", false, null)
        .BackToLayout()
      .WithOverlayBlankQcToolbarGroup()
      .ShowFields(new[] { "SampleSummary", "TotalSignal" })
      .WithPlot("TIC", 200)
        .WithFieldFill(1)
        .AddTitleSegment("Sample", "SampleName", null, false, false)
        .BackToLayout()
      .WithGridDefaults(10, 10)
      .WithToolbarDefaults()
        .Selection(true)
        .TicZoom(false, true, false)
        .BackToLayout()
      .Build();

  /// <summary>
  /// Used for ResultsGridView. Its qualifier columns stop at Q2, which matches QualifierColumnCount
  /// of 2, while the scalar details layout also lists Q3.
  /// </summary>
  public static ViewLayoutConfig CompoundGridLayout =>
    new LayoutBuilder("CompoundGrid")
      .WithDescription("Analyte table with qualifier review")
      .WithNavigationDefaults(true, true, true, true)
      .WithCompoundGridToolbarGroups()
      .ShowFields(new[]
      {
        "Name", "QuantCount", "QntKey", "PeakSelected", "PeakRejected", "PeakSource", "IsManualIntegrated",
        "Title", "MthRt", "AvgRt", "Response", "Concentration", "FinalConcentration", "Accuracy",
        "Q1Act", "Q1Diff", "Q1Rev", "Q1Coe", "Q2Act", "Q2Diff", "Q2Rev", "Q2Coe",
      })
      .WithScalarColumnsOnly()
      .WithCompactRows()
      .WithToolbarDefaults()
        .AllAssays(true)
        .BackToLayout()
      .Build();

  /// <summary>
  /// Chosen for ResultDetailsView when the dock title is "Result details"; its fields are the
  /// result and qualifier signals and the curve, not a column table.
  /// </summary>
  public static ViewLayoutConfig CompoundDetailsLayout =>
    new LayoutBuilder("CompoundDetails")
      .WithDescription("Quantifier, Q1, Q2, calibration curve")
      .WithNavigationDefaults(true, true, true, true)
      .WithCompoundDetailsToolbarGroups()
      .ShowFields(new[] { "ResultSignal", "QualifierSignal", "Curve" })
      .WithBasicCompoundPlots()
      .WithGridDefaults(5, 5)
      .WithToolbarDefaults()
        .WithCurrentSampleAndCompoundDefaults()
        .AllAssays(true)
        .BackToLayout()
      .Build();

  /// <summary>
  /// Chosen for ResultDetailsView under any other dock title, including null. The field list
  /// carries four columns each for Q1 to Q3, in line with ScalarDetailsQualifierColumnCount of 3.
  /// Its toolbar defaults turn on CurrentCompound and AllSamples.
  /// </summary>
  public static ViewLayoutConfig CompoundDetailsScalarLayout =>
    new LayoutBuilder("CompoundDetailsScalar")
      .WithDescription("Scalar result details with qualifier review columns")
      .WithScalarColumnsOnly()
      .WithScalarDetailsGridDefaults()
      .WithNavigationDefaults(true, true, true, true)
      .ShowFields(new[]
      {
        "SampleName", "SmpKey", "SampleAmount", "Comment", "Type", "Dil",
        "PeakSelected", "PeakRejected", "PeakSource", "IsManualIntegrated",
        "Title", "MthRt", "AvgRt", "Response", "Concentration", "FinalConcentration", "Accuracy",
        "Q1Act", "Q1Diff", "Q1Rev", "Q1Coe", "Q2Act", "Q2Diff", "Q2Rev", "Q2Coe",
        "Q3Act", "Q3Diff", "Q3Rev", "Q3Coe",
      })
      .WithToolbarDefaults()
        .CurrentCompound(true)
        .AllSamples(true)
        .BackToLayout()
      .Build();

  /// <summary>
  /// Not returned by Resolve; its FilterIncludedInCurve checkbox matches the fallback overlay that
  /// TryToolBarOverlay gives ResultResponseGridView.
  /// </summary>
  public static ViewLayoutConfig AssayResponsesLayout =>
    new LayoutBuilder("AssayResponses")
      .WithDescription("Quant responses: scalar data with curve filter")
      .WithToolbarGroup("Filter", "Filter")
        .AddCheckBox("FilterIncludedInCurve", "Show included in curve", "&#xE14E;", true, null)
        .BackToLayout()
      .ShowFields(new[] { "DoseName", "File", "Name", "Resp", "ActualConcentration", "Use" })
      .WithGridDefaults(1, 10)
      .Build();

  /// <summary>
  /// Returned by Resolve for any view docked under the title "Calibration". The checkbox starting
  /// states, AllCals off and CurvePoints on, are repeated in the toolbar defaults section.
  /// </summary>
  public static ViewLayoutConfig CalibrationDetailsLayout =>
    new LayoutBuilder("CalibrationDetails")
      .WithDescription("Calibration: curve and points for current result")
      .WithToolbarGroup("Cal", "Cal")
        .AddTextBox("DoseNames", "Filter doses (e.g. L1,L3)", null)
        .AddSeparator()
        .AddCheckBox("AllCals", "All calibrations", "&#xE8A9;", false, null)
        .AddCheckBox("CurvePoints", "Curve points", "&#xECE7;", true, null)
        .BackToLayout()
      .ShowFields(new[] { "ResultSignal" })
      .WithNavigationDefaults(true, true, false, false)
      .WithPlot("CalibrationCurve", 220)
        .WithFieldFill(1)
        .WithXAxis("Concentration", 1, "F1")
        .AddTitleSegment("Analyte", "Name", null, false, true)
        .BackToLayout()
      .WithGridDefaults(10, null)
      .WithToolbarDefaults()
        .AllCals(false)
        .CurvePoints(true)
        .BackToLayout()
      .Build();

  /// <summary>
  /// Neither this nor NavigationHistoryLayout is returned by Resolve; both set only a description,
  /// fields and grid defaults.
  /// </summary>
  public static ViewLayoutConfig MethodEditorSamplesLayout =>
    new LayoutBuilder("MethodEditorSamples")
      .WithDescription("Method editor: sample list")
      .ShowFields(new[] { "SampleName", "Type", "Groups", "InjectionVolume", "DoseName" })
      .WithGridDefaults(5, null)
      .Build();

  public static ViewLayoutConfig NavigationHistoryLayout =>
    new LayoutBuilder("NavigationHistory")
      .WithDescription("Navigation history: recent sample/compound selections")
      .ShowFields(new[] { "Name", "SampleName", "Acquired" })
      .WithGridDefaults(10, null)
      .Build();
}

/// <summary>
/// Technical name for a single grid source property or hosted member used by layout field names and XML layouts.
/// </summary>
/// <remarks>
/// Registered properties use the form <c>SourceObjectName.PropertyName</c>.
/// </remarks>
internal static class GridLayoutFieldNames
{
  internal enum HistoryGridMember
  {
    CurrentPositionGraphic,
    LayoutPresetFileName,
  }

  internal enum LayoutPresetGridMember
  {
    CurrentPresetGraphic,
    Priority,
    Name,
    Comment,
    SavedUtcText,
    AutoSavedUtcText,
  }

  internal enum ResultHostedMember
  {
    ResultSignal,
    IstdSignal,
    Curve,
  }

  internal enum SampleHostedMember
  {
    InjectionVolume,
    TotalSignal,
  }

  /// <summary>
  /// Dotted source paths in the same SourceObjectName.PropertyName style; passed as the source
  /// object to RegistrationKey, Result.Quant with Response gives Result.Quant.Response.
  /// </summary>
  public const string ResultIstdResultSource = "Result.IstdResult";
  public const string ResultChannelSource = "Result.Signal.Channel";
  public const string ResultQuantSource = "Result.Quant";

  /// <summary>
  /// Joins the two parts with a dot: ("Sample", "SampleName") gives "Sample.SampleName".
  /// </summary>
  public static string RegistrationKey(string sourceObjectName, string propertyName) => $"{sourceObjectName}.{propertyName}";

  public static string SmpKey(string propertyName) => RegistrationKey("Sample", propertyName);

  public static string AnalyteKey(string propertyName) => RegistrationKey("Analyte", propertyName);

  public static string IstdKey(string propertyName) => RegistrationKey("Istd", propertyName);

  /// <summary>
  /// The source object already contains a dot, so PeakKey("Title") gives the three-part key
  /// "Compound.Peak.Title".
  /// </summary>
  public static string PeakKey(string propertyName) => RegistrationKey("Compound.Peak", propertyName);

  public static string ResultKey(string propertyName) => RegistrationKey("Result", propertyName);
}
