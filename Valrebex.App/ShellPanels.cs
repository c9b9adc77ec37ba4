/*
 * Lists the panels the shell can dock, each with its View group, text key, title, dock site, view
 * type, and a factory taking a string and a navigator scope. MainWindow builds its View submenus
 * from All and Groups, and hands FactoryWorkspace and FactoryMethodEditor to its workspaces.
 * ByTitle and ByTypeName find a panel again by title or by view type name. The Panel helper takes
 * ViewType from its generic argument and drops the scope, so of all the panels only Windows, built
 * with the record constructor, receives it.
 */
using Fast.Dock;
using Valrebex.WPF.Views;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.App;

/// <summary>
/// A panel the shell can dock: its View menu group, the text key of its entry (a "Menu." key of the
/// language catalog translates it), default title and site, and how it is made.
/// </summary>
internal sealed record ShellPanel(string Group, string TextKey, string Title, DockSites Site, Type ViewType, Func<string, WorkspaceNavigatorScope, object> Create);

/// <summary>
/// The panels of the suite. A docked tool's content id is "ViewTypeName|Title", so a saved layout
/// names the type to create again and the title it had.
/// </summary>
internal static class ShellPanels
{
    /// <summary>
    /// These group names are also the View submenu headers, in the order given by Groups.
    /// </summary>
    private const string Batch = "Batch";
    private const string Method = "Method";
    private const string Navigator = "Navigator";
    private const string Tools = "Tools";

    /// <summary>
    /// Titles and view type names are how the factory lists, ByTitle and ByTypeName find panels.
    /// ByTitle and ByTypeName both return the first match. Method layouts and Field formats ignore
    /// the string argument.
    /// </summary>
    public static IReadOnlyList<ShellPanel> All { get; } =
    [
        Panel(Batch, "Menu.View.Samples", "Samples", DockSites.TopLeft, t => new SampleGridView(t)),
        Panel(Batch, "Menu.View.Results", "Results", DockSites.TopRight, t => new ResultsGridView(t)),
        Panel(Batch, "Menu.View.SampleDetails", "Sample details", DockSites.BottomCenter, t => new SampleGridDetailsView(t)),
        Panel(Batch, "Menu.View.ResultDetails", "Result details", DockSites.BottomRight, t => new ResultDetailsView(t)),
        Panel(Batch, "Menu.View.KeyReview", "Key Review", DockSites.TopRight, t => new KeyReviewGridView(t)),
        Panel(Batch, "Menu.View.Report", "Report", DockSites.TopRight, t => new ReportSpreadView(t)),
        Panel(Batch, "Menu.View.SampleKeys", "Sample keys", DockSites.BottomCenter, t => new SmpKeyGridView(t)),
        Panel(Batch, "Menu.View.IstdConcentrations", "ISTD / surrogate concentrations", DockSites.TopRight, t => new CompoundConcentrationGridView(t)),
        Panel(Batch, "Menu.View.CalSamples", "Calibration samples", DockSites.BottomCenter, t => new CalibrationSampleGridView(t)),
        Panel(Batch, "Menu.View.Responses", "Responses", DockSites.BottomRight, t => new ResponseGridView(t)),
        Panel(Batch, "View.ResultResponses", "Result responses", DockSites.BottomRight, t => new ResultResponseGridView(t)),
        Panel(Batch, "Menu.View.SampleGroups", "Sample groups", DockSites.BottomCenter, t => new SampleGroupGridView(t)),
        Panel(Batch, "Menu.View.SampleTypes", "Sample types", DockSites.BottomCenter, t => new SampleTypeGridView(t)),
        Panel(Batch, "Menu.View.ExtractionTable", "Extraction table", DockSites.BottomCenter, t => new SampleExtractionGridView(t)),
        Panel(Batch, "View.SampleImport", "Sample import", DockSites.BottomCenter, t => new SampleImportGridView(t)),
        Panel(Batch, "View.SignalChoice", "Signal choice", DockSites.BottomCenter, t => new SignalChoiceGridView(t)),

        Panel(Method, "Menu.View.Analytes", "Analytes", DockSites.TopRight, t => new AnalyteGridView(t)),
        Panel(Method, "Menu.View.AnalyteNames", "Analyte names", DockSites.TopRight, t => new AnalyteNameGridView(t)),
        Panel(Method, "Menu.View.AnalyteGroups", "Analyte groups", DockSites.TopRight, t => new AnalyteGroupGridView(t)),
        Panel(Method, "View.AnalyteTypes", "Analyte types", DockSites.TopRight, t => new AnalyteTypeGridView(t)),
        Panel(Method, "Menu.View.AcqKeys", "AcqKeys", DockSites.TopRight, t => new AcqKeyGridView(t)),
        Panel(Method, "Menu.View.Channels", "Channels", DockSites.TopRight, t => new ChannelGridView(t)),
        Panel(Method, "View.ChannelLayout", "Channel layout", DockSites.TopRight, t => new MethodChannelLayoutGridView(t)),
        Panel(Method, "Menu.View.Quants", "Quants", DockSites.TopRight, t => new QuantGridView(t)),
        Panel(Method, "Menu.View.QuantChannels", "Quant channels", DockSites.TopRight, t => new QuantChannelGridView(t)),
        Panel(Method, "View.Qualifiers", "Qualifiers", DockSites.TopRight, t => new QualifierGridView(t)),
        Panel(Method, "Menu.View.Doses", "Doses", DockSites.TopRight, t => new DoseGridView(t)),
        Panel(Method, "Menu.View.AnalyteDoses", "Analyte doses", DockSites.TopRight, t => new AnalyteDoseGridView(t)),
        Panel(Method, "View.QuantDoses", "Quant doses", DockSites.TopRight, t => new QuantDoseGridView(t)),
        Panel(Method, "View.QuantResponses", "Quant responses", DockSites.TopRight, t => new QuantResponseGridView(t)),
        Panel(Method, "View.MethodProperties", "Method properties", DockSites.TopRight, t => new MethodPropertiesGridView(t)),
        Panel(Method, "View.QualifierTolerances", "Qualifier tolerances", DockSites.TopRight, t => new QualifierToleranceGridView(t)),
        Panel(Method, "View.AreaThreshold", "Area threshold", DockSites.TopRight, t => new MethodAreaThresholdGridView(t)),
        Panel(Method, "View.MethodLayouts", "Method layouts", DockSites.Left, _ => new MethodEditorLayoutView()),

        new(Navigator, "View.Windows", "Windows", DockSites.Left, typeof(NavigatorWindowsPanel), (t, scope) => new NavigatorWindowsPanel(t, scope)),
        Panel(Navigator, "View.Layouts", "Layouts", DockSites.Left, t => new LayoutGridView(t)),
        Panel(Navigator, "View.AnalyteGroupFilter", "Analyte group filter", DockSites.Left, t => new CompoundGroupsSidePanel(t)),
        Panel(Navigator, "View.SampleGroupFilter", "Sample group filter", DockSites.Left, t => new SampleGroupsSidePanel(t)),
        Panel(Navigator, "View.AcqKeyFilter", "AcqKey filter", DockSites.Left, t => new AcqKeySidePanel(t)),
        Panel(Navigator, "View.History", "History", DockSites.Left, t => new ResultHistorySidePanel(t)),
        Panel(Navigator, "View.Bookmarks", "Bookmarks", DockSites.Left, t => new ResultBookmarksSidePanel(t)),
        Panel(Navigator, "View.Find", "Find", DockSites.Left, t => new FindTextGridView(t)),

        Panel(Tools, "Menu.Tools.Logbook", "Logbook", DockSites.BottomCenter, t => new LogbookView(t)),
        Panel(Tools, "View.FieldRegistrations", "Field registrations", DockSites.BottomCenter, t => new FieldRegistrationGridView(t)),
        Panel(Tools, "View.FieldFormats", "Field formats", DockSites.BottomCenter, _ => new FieldFormatEditorView()),
    ];

    /// <summary>
    /// The submenus follow this order. A panel whose group is not listed here gets no View entry.
    /// </summary>
    public static IReadOnlyList<string> Groups { get; } = [Batch, Method, Navigator, Tools];

    /// <summary>The panels of the main workspace's factory layout, in docking order.</summary>
    public static IReadOnlyList<string> FactoryWorkspace { get; } =
        ["Windows", "Layouts", "Analyte group filter", "Sample group filter", "AcqKey filter", "Samples", "Results", "Sample details", "Result details"];

    /// <summary>The panels of the method editor's factory layout.</summary>
    public static IReadOnlyList<string> FactoryMethodEditor { get; } = ["Method layouts", "Analytes", "Quants", "Channels", "Qualifiers", "Doses"];

    /// <summary>
    /// Uses First, so a title no panel has throws InvalidOperationException. The match is exact and
    /// case-sensitive: "Sample details" matches but "Sample Details" does not.
    /// </summary>
    public static ShellPanel ByTitle(string title) => All.First(p => p.Title == title);

    /// <summary>The panel whose view type has the name, for a content id read from a saved layout.</summary>
    public static ShellPanel? ByTypeName(string typeName) => All.FirstOrDefault(p => p.ViewType.Name == typeName);

    /// <summary>
    /// Wraps a one-argument factory into the two-argument Create, discarding the scope. It records
    /// typeof(TView) as ViewType, which ByTypeName matches by name.
    /// </summary>
    private static ShellPanel Panel<TView>(string group, string textKey, string title, DockSites site, Func<string, TView> create)
        where TView : class
        => new(group, textKey, title, site, typeof(TView), (t, _) => create(t));
}
