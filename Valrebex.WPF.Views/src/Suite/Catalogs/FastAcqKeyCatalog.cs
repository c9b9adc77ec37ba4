/*
 * Builds the column definitions for the acquisition-key grid from the MethodAcqKeyView fields. It
 * wraps the Name column's setter so that an InvalidOperationException from an edit shows as a
 * warning box instead of propagating. It then wires the Color column as a string color column.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Fast;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs
{
    internal static class FastAcqKeyCatalog
    {
        public static List<FastColumnDefinition> Create(Func<Window> owner = null, Action onNameEditRejected = null)
        {
            List<FastColumnDefinition> columns = new();
            columns.AddRange(ViewFieldCatalogBuilder.FromView<MethodAcqKeyView>(
                "AcqKeyName", r => r as Valrebex.Core.Models.Method.AcqKeyName));
            FastColumnDefinition nameColumn = System.Linq.Enumerable.FirstOrDefault(columns,
                c => string.Equals(c.Key.PropertyName, nameof(Valrebex.Core.Models.Method.AcqKeyName.Name), StringComparison.Ordinal));
            // The original setter is captured before it is replaced, so the wrapper calls the real
            // setter rather than itself.
            Action<object, object> nameSetter = nameColumn?.Setter;
            if (nameSetter is not null)
            {
                nameColumn!.Setter = (row, value) =>
                {
                    try
                    {
                        nameSetter(row, value);
                    }
                    catch (InvalidOperationException ex)
                    {
                        // The owner window may be null. Only InvalidOperationException is caught,
                        // and other exceptions still propagate; after the message, the caller is
                        // notified through onNameEditRejected.
                        WpfMessageBox.Show(owner?.Invoke(), ex.Message, "AcqKeys", MessageBoxButton.OK,
                            MessageBoxImage.Warning);
                        onNameEditRejected?.Invoke();
                    }
                };
            }
            FastColorColumnWiring.WireStringColorColumn(columns, "Color");
            return columns;
        }
    }
}
