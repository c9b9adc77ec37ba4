/*
 * Builds the analyte grid's column list from two views: columns over the Analyte row itself, and
 * columns over that analyte's AnalyteName, reached through the row. The AnalyteName Name column's
 * setter is wrapped so that an InvalidOperationException from the original setter shows a warning
 * box and calls the rejection hook, rather than propagating. Dropdown source lists are applied to
 * the finished list. Hosts can apply them again later through RefreshMethodSourceLists.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Metadata;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Analyte grid catalog: Analyte row, overlaid <c>AnalyteName</c> columns, and table-dropdown lists.
/// </summary>
internal static class FastAnalyteCatalog
{
    public static System.Collections.Generic.List<FastColumnDefinition> Create(
        System.Func<Window>? owner = null,
        System.Action? onNameEditRejected = null)
    {
        var list = new System.Collections.Generic.List<FastColumnDefinition>();

        list.AddRange(ViewFieldCatalogBuilder.FromView<AnalyteView>(
            "Analyte",
            r => r as Analyte,
            p => p.Name == nameof(AnalyteView.Name)));

        // Rows are Analyte objects, so the getter follows each one to its AnalyteName and yields
        // null when the row is anything else.
        list.AddRange(ViewFieldCatalogBuilder.FromView<MethodAnalyteNameView>(
            "AnalyteName",
            r => (r as Analyte)?.AnalyteName));

        // Unique analyte names: intercept Setter so Grace rejects the cell edit on violation.
        var nameColumn = list.FirstOrDefault(c =>
            System.String.Equals(c.Key.SourceObjectName, "AnalyteName", System.StringComparison.Ordinal) &&
            System.String.Equals(c.Key.PropertyName, nameof(MethodAnalyteNameView.Name), System.StringComparison.Ordinal));
        // If no such column exists or it has no setter, the list is returned without the
        // uniqueness handling.
        var innerSetter = nameColumn?.Setter;
        if (innerSetter != null)
        {
            // innerSetter is captured before the replacement, so the wrapper calls the original
            // setter rather than itself.
            nameColumn!.Setter = (row, value) =>
            {
                try
                {
                    innerSetter(row, value);
                }
                catch (System.InvalidOperationException ex)
                {
                    // The exception is swallowed here, so the setter returns normally. The owner
                    // callback runs only at failure time; if it is null, no window is passed.
                    WpfMessageBox.Show(owner?.Invoke(), ex.Message, "Analytes", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
                    onNameEditRejected?.Invoke();
                }
            };
        }

        // Runs after both views' columns are added, so columns from each view get their lists.
        MethodDropdownSourceLists.ApplyToCatalog(list);
        return list;
    }

    /// <summary>Resolve dynamic dropdown pickers in <see cref="CatalogColumnRegistry"/> rows.</summary>
    public static void RefreshMethodSourceLists(System.Collections.Generic.IEnumerable<FastColumnDefinition> catalog)
    {
        MethodDropdownSourceLists.ApplyToCatalog(catalog);
    }
}
