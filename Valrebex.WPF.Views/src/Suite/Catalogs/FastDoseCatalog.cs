/*
 * Builds the dose grid columns from MethodDoseView metadata and wraps the Name column's setter so
 * refused renames are reported. If the inner setter throws InvalidOperationException, its message
 * is shown. If it silently keeps the old name, this is caught by comparing the stored name with
 * the typed text. Both paths show a warning box and call onNameEditRejected. The Color column is
 * then wired to the stock color editor.
 */
using System.Windows;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Dose column catalog. Built from <see cref="MethodDoseView"/>, with a single
/// seam that reports a rejected (duplicate) dose name.
///
/// Reuses Fast.Grid's stock color editor for the Color column via
/// <see cref="FastColorColumnWiring"/> (a string holding a color name).
/// </summary>
internal static class FastDoseCatalog
{
    public static List<FastColumnDefinition> Create(
        Func<Window?>? owner = null,
        Action? onNameEditRejected = null)
    {
        var list = new List<FastColumnDefinition>();
        list.AddRange(ViewFieldCatalogBuilder.FromView<MethodDoseView>("DoseName", r => r as DoseName));

        // With no Name column, or one without a setter, the list is returned without the wrapper.
        var nameCol = list.FirstOrDefault(c => string.Equals(c.Key.PropertyName, "Name", StringComparison.Ordinal));
        var innerSet = nameCol?.Setter;
        if (innerSet is not null)
        {
            nameCol!.Setter = (row, value) =>
            {
                // Rows that are not DoseName pass straight through with no checks.
                if (row is not DoseName dose)
                {
                    innerSet(row, value);
                    return;
                }

                // The old name is taken before the write so it can be compared with the result;
                // all comparisons trim and ignore case.
                var oldName = dose.Name?.Trim() ?? string.Empty;
                var newText = (value as string)?.Trim()
                              ?? (value?.ToString()?.Trim() ?? string.Empty);

                try
                {
                    innerSet(row, value);
                }
                catch (InvalidOperationException ex)
                {
                    WpfMessageBox.Show(
                        owner?.Invoke(),
                        ex.Message,
                        "Doses",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                    onNameEditRejected?.Invoke();
                    return;
                }

                // A rename counts as refused only if the stored name differs from the typed text
                // and the typed text differs from the old name. Old "Low", typed "High", still
                // stored as "Low" gives the message. Typed " low " over "Low" stays silent.
                var rejected = !string.Equals(
                    dose.Name?.Trim() ?? string.Empty,
                    newText,
                    StringComparison.OrdinalIgnoreCase);
                var differsFromOld = !string.Equals(oldName, newText, StringComparison.OrdinalIgnoreCase);
                if (!rejected || !differsFromOld)
                {
                    return;
                }

                // Blank input is shown as "(blank)" so the message never quotes an empty name.
                var shown = string.IsNullOrEmpty(newText)
                                ? "(blank)"
                                : newText;
                WpfMessageBox.Show(
                    owner?.Invoke(),
                    "The dose name '" + shown + "' is already used.",
                    "Doses",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                onNameEditRejected?.Invoke();
            };
        }

        FastColorColumnWiring.WireStringColorColumn(list, "Color");
        return list;
    }
}
