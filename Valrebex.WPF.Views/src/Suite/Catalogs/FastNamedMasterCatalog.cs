/*
 * Takes the columns ViewFieldCatalogBuilder generates for a view and wraps the name column's
 * setter. An InvalidOperationException from the original setter becomes a warning box titled with
 * dialogTitle and is followed by the onNameEditRejected callback. The owner window is only asked
 * for when that happens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Valrebex.Core.Interfaces;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Shared builder for <see cref="AnalyteGroup"/>/<see cref="SampleGroup"/> masters.</summary>
internal static class FastNamedMasterCatalog
{
    public static List<FastColumnDefinition> Create<TView>(string sourceObjectName, Func<object, object?> resolveItem, string nameProperty, string dialogTitle, Func<Window?>? owner = null, Action? onNameEditRejected = null)
        where TView : IItemView, new()
    {
        List<FastColumnDefinition> columns = ViewFieldCatalogBuilder.FromView<TView>(
            sourceObjectName, resolveItem, onEdit: null);
        FastColumnDefinition? nameColumn = columns.FirstOrDefault(c =>
            string.Equals(c.Key.PropertyName, nameProperty, StringComparison.Ordinal));
        // The original setter is captured in a local before it is replaced, so the wrapper calls
        // it rather than itself. If no column matches nameProperty, or the match has no setter,
        // the list is returned unchanged.
        Action<object, object?>? baseSetter = nameColumn?.Setter;
        if (baseSetter != null)
        {
#pragma warning disable IL2026
            nameColumn!.Setter = (row, value) =>
            {
                // Only InvalidOperationException is caught; any other exception from the setter
                // still propagates.
                try
                {
                    baseSetter(row, value);
                }
                catch (InvalidOperationException ex)
                {
                    WpfMessageBox.Show(owner?.Invoke(), ex.Message, dialogTitle,
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    onNameEditRejected?.Invoke();
                }
            };
#pragma warning restore IL2026
        }

        return columns;
    }
}
