using System.Collections.Generic;
using Valrebex.GridViewModels.Views.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Field catalog for the sample name (batch SMP key) suite card.
/// </summary>
internal static class FastSmpKeyCatalog
{
    /// <summary>
    /// No dropdown sources are applied here; the columns come only from the SmpKeyView field list.
    /// </summary>
    public static List<FastColumnDefinition> Create()
    {
        var list = new List<FastColumnDefinition>();

        list.AddRange(ViewFieldCatalogBuilder.FromView<SmpKeyView>(
            "SmpKey",
            r => r as SmpKeyView));

        return list;
    }
}
