namespace Valrebex.WPF.Views.Utilities;

using Valrebex.Core.Interfaces;
using Valrebex.Services;
using Valrebex.Services.Interfaces;

/// <summary>
/// Bundles the services an embedded <see cref="Controls.ChromatogramPlotView"/> instance needs
/// for its drag-to-integrate / delete-peak / FillPane workflows, so they can be passed
/// explicitly instead of being read from the service locator.
/// </summary>
/// <remarks>
/// Construct via <see cref="FromServiceLocator"/> for the default behaviour.
/// </remarks>
internal sealed class ChromatogramPlotWorkflowContext
{
    /// <summary>
    /// Initialises a fully-explicit workflow context.
    /// </summary>
    internal ChromatogramPlotWorkflowContext(
        IPeakIntegrationService peakIntegrationService,
        IIntegrateService integrateService,
        IPeakSelectionService peakSelectionService,
        ICalculationService calculationService)
    {
        // All four services are stored as given; this constructor makes no null checks.
        PeakIntegrationService = peakIntegrationService;
        IntegrateService = integrateService;
        PeakSelectionService = peakSelectionService;
        CalculationService = calculationService;
    }

    /// <summary>
    /// Gets the peak integration service.
    /// </summary>
    internal IPeakIntegrationService PeakIntegrationService { get; }

    /// <summary>
    /// Gets the integrate service.
    /// </summary>
    internal IIntegrateService IntegrateService { get; }

    /// <summary>
    /// Gets the peak selection service.
    /// </summary>
    internal IPeakSelectionService PeakSelectionService { get; }

    /// <summary>
    /// Gets the calculation service.
    /// </summary>
    internal ICalculationService CalculationService { get; }

    /// <summary>
    /// Cached instance built from the service-locator singleton on first use.
    /// </summary>
    internal static ChromatogramPlotWorkflowContext Default => _lazyDefault.Value;

    /// <summary>
    /// Creates a context from the current service-locator singleton.
    /// </summary>
    internal static ChromatogramPlotWorkflowContext FromServiceLocator() => new(
        ServiceProvider.Current.PeakIntegrationService,
        ServiceProvider.Current.IntegrateService,
        ServiceProvider.Current.PeakSelectionService,
        ServiceProvider.Current.CalculationService);

    /// <summary>
    /// Lazy is thread-safe by default, so the locator is read once on first use of Default;
    /// services swapped in the locator later are not seen by Default, only by new
    /// FromServiceLocator calls.
    /// </summary>
    private static readonly Lazy<ChromatogramPlotWorkflowContext> _lazyDefault = new(FromServiceLocator);
}
