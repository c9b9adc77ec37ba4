namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Catalog for the sample-results grid's chromatogram-filled rows.</summary>
internal static class FastResultsCatalog
{
    /// <summary>Builds catalog columns. qualifierSlotCount null uses the display qualifier slot count.</summary>
    public static List<FastColumnDefinition> Create(int? qualifierSlotCount = null) => FastResultDetailsCatalog.Create(qualifierSlotCount);
}
