using Valrebex.Shared.Core.Interfaces;

namespace Valrebex.Services;

/// <summary>
/// The program's services, set up once at the start and reached through <see cref="Current"/>.
/// This part holds the add-in registries; the domain services live in the other parts.
/// </summary>
public partial class ServiceProvider
{
    /// <summary>Name of the folder, next to the program, that holds the add-ins.</summary>
    public const string AddInsFolderName = "AddIns";

    public ServiceProvider(IReadOnlyList<object> addIns)
    {
        DataProviderRegistry = new AddInRegistry<IDataProvider>(addIns);
        MethodImporterRegistry = new AddInRegistry<IMethodImporter>(addIns);
        IntegratorRegistry = new AddInRegistry<IIntegrator>(addIns);
    }

    /// <summary>The services of the running program; null until <see cref="Initialize"/> ran.</summary>
    public static ServiceProvider? TryCurrent { get; private set; }

    public static ServiceProvider Current =>
        TryCurrent ?? throw new InvalidOperationException("The services are not set up: call ServiceProvider.Initialize first.");

    /// <summary>Finds the add-ins of the folder and makes the services the current ones.</summary>
    public static ServiceProvider Initialize(string addInsFolder)
    {
        var services = new ServiceProvider(AddInLoader.Load(addInsFolder));
        TryCurrent = services;
        return services;
    }

    public AddInRegistry<IDataProvider> DataProviderRegistry { get; }

    public AddInRegistry<IMethodImporter> MethodImporterRegistry { get; }

    public AddInRegistry<IIntegrator> IntegratorRegistry { get; }
}
