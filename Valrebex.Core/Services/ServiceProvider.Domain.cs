/*
 * Holds the program's domain services. Those backed by the fields below are built on the first
 * read of their property through LazyInitializer, which stores one instance even when threads
 * race. The others are built with the provider itself. Services built with this can reach every
 * other service, while the rest get only the ModelFactory or the services they are passed.
 */
using Valrebex.Core.Services;

namespace Valrebex.Services;

/// <summary>The domain services of the program, created on first use.</summary>
public partial class ServiceProvider
{
    /// <summary>
    /// Each field stays null until its property is first read, and holds that one instance from
    /// then on.
    /// </summary>
    private LoadSampleDataService? _loadSampleDataService;
    private MethodImportService? _methodImportService;
    private IntegrateService? _integrateService;
    private PeakIntegrationService? _peakIntegrationService;
    private CalculationService? _calculationService;
    private BatchProcessingService? _batchProcessingService;
    private MethodItemAssignmentService? _methodItemAssignmentService;

    public ModelFactory ModelFactory { get; } = new();

    public LoadSampleDataService LoadSampleDataService => LazyInitializer.EnsureInitialized(ref _loadSampleDataService, () => new(this));

    public MethodImportService MethodImportService => LazyInitializer.EnsureInitialized(ref _methodImportService, () => new(this));

    public IntegrateService IntegrateService => LazyInitializer.EnsureInitialized(ref _integrateService, () => new(this));

    public PeakIntegrationService PeakIntegrationService => LazyInitializer.EnsureInitialized(ref _peakIntegrationService, () => new(ModelFactory));

    public PeakSelectionService PeakSelectionService { get; } = new(null);

    public ResultSelectionService ResultSelectionService { get; } = new();

    public SmpKeySelectionService SmpKeySelectionService { get; } = new();

    /// <summary>
    /// BracketPointReplacementService is read only when this property is first used, after
    /// construction, so its initializer has already run by then, whatever the order of the partial
    /// files.
    /// </summary>
    public CalculationService CalculationService => LazyInitializer.EnsureInitialized(ref _calculationService, () => new(ModelFactory, BracketPointReplacementService));

    public BracketPointReplacementService BracketPointReplacementService { get; } = new();

    public BatchProcessingService BatchProcessingService => LazyInitializer.EnsureInitialized(ref _batchProcessingService, () => new(this));

    public MethodItemAssignmentService MethodItemAssignmentService => LazyInitializer.EnsureInitialized(ref _methodItemAssignmentService, () => new(ModelFactory));
}
