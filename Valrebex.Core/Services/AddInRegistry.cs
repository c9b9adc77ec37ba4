namespace Valrebex.Services;

/// <summary>
/// The add-ins of one kind (data providers, method importers, integrators), found by the name that
/// the program stores for them: the add-in's class name, such as "Valrebex" or "Slice".
/// </summary>
public sealed class AddInRegistry<T> where T : class
{
    public AddInRegistry(IEnumerable<object> addIns)
    {
        All = addIns.OfType<T>().ToList();
    }

    /// <summary>The add-ins of this kind, in the order they were found.</summary>
    public IReadOnlyList<T> All { get; }

    /// <summary>The add-in of that name, ignoring case; null when none bears it.</summary>
    public T? Get(string name) =>
        All.FirstOrDefault(addIn => string.Equals(NameOf(addIn), name, StringComparison.OrdinalIgnoreCase));

    /// <summary>The name under which the program stores and finds an add-in.</summary>
    public static string NameOf(object addIn) => addIn.GetType().Name;
}
