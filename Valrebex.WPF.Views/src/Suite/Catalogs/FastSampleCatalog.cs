namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Catalog for the samples data grid. Columns mirror
/// <see cref="FastSampleDetailsCatalog"/>: the sample details plus method.
/// </summary>
internal static class FastSampleCatalog
{
    /// <summary>
    /// This returns exactly the details catalog, so a change there changes this grid too.
    /// </summary>
    public static List<FastColumnDefinition> Create() => FastSampleDetailsCatalog.Create();
}
