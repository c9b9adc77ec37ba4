/*
 * Builds channel grid columns from three views over a Channel row: its analyte, that analyte's
 * name, and the channel itself, with predicates on the analyte and channel views. After dropdown
 * lists are applied, each column that has a setter can be wrapped to call onEdited once the write
 * has finished.
 */
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

internal static class FastChannelCatalog
{
    public static System.Collections.Generic.List<FastColumnDefinition> Create(System.Action? onEdited = null)
    {
        var list = new System.Collections.Generic.List<FastColumnDefinition>();
        list.AddRange(ViewFieldCatalogBuilder.FromView<AnalyteView>(
            "Analyte",
            r => (r as Channel)?.Analyte,
            p => p.Name == nameof(AnalyteView.Name)));
        list.AddRange(ViewFieldCatalogBuilder.FromView<MethodAnalyteNameView>(
            "AnalyteName",
            r => (r as Channel)?.Analyte?.AnalyteName));
        list.AddRange(ViewFieldCatalogBuilder.FromView<ChannelView>(
            "Channel",
            r => r as Channel,
            p => p.Name is nameof(ChannelView.AnalyteName) or nameof(ChannelView.AcqKey)));
        // Runs before the setter wrapping, on the full list from all three views.
        MethodDropdownSourceLists.ApplyToCatalog(list);

        if (onEdited != null)
        {
            foreach (var column in list.Where(c => c.Setter != null))
            {
                // inner is declared inside the loop, so each wrapper keeps its own column's
                // original setter.
                var inner = column.Setter!;
                column.Setter = (row, value) =>
                {
                    inner(row, value);
                    // onEdited runs only after inner returns; if inner throws, the callback is
                    // skipped.
                    onEdited();
                };
            }
        }
        return list;
    }

    /// <summary>Resolve dynamic dropdown pickers in <see cref="CatalogColumnRegistry"/> rows.</summary>
    public static void RefreshMethodSourceLists(System.Collections.Generic.IEnumerable<FastColumnDefinition> catalog)
    {
        MethodDropdownSourceLists.ApplyToCatalog(catalog);
    }
}
