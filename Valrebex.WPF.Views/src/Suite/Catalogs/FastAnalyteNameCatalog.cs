using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Fast;
using Fast.Grid;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Dialog;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Row model for the analyte-name catalog: an analyte name overlaid with per-AcqKey inclusion flags.</summary>
internal sealed class AnalyteNameAcqRow
{
    /// <summary>Resolve the underlying analyte name across row shapes (overlay rows wrap another view).</summary>
    public static Valrebex.Core.Models.Method.AnalyteName? ResolveAnalyteName(object? row)
    {
        // Accepts either the overlay row or a bare AnalyteName; anything else, including null,
        // yields null.
        return row switch
        {
            AnalyteNameAcqRow acq => acq.AnalyteName,
            Valrebex.Core.Models.Method.AnalyteName raw => raw,
            _ => null,
        };
    }

    /// <summary>
    /// Required so that every row carries a name; DesiredByAcqKey starts empty, which reads as "not
    /// included" for every AcqKey.
    /// </summary>
    public required Valrebex.Core.Models.Method.AnalyteName AnalyteName { get; init; }

    /// <summary>Desired inclusion per AcqKey, keyed on <see cref="object.ReferenceEquals"/>.</summary>
    public System.Collections.Generic.Dictionary<Valrebex.Core.Models.Method.AcqKeyName, bool> DesiredByAcqKey { get; } =
        new System.Collections.Generic.Dictionary<Valrebex.Core.Models.Method.AcqKeyName, bool>();
}

/// <summary>
/// Analyte-name grid catalog: the name column plus one inclusion checkbox column per method AcqKey.
/// Presence columns are additional grid rows that scroll with the name rows — not a snapshot popup.
/// </summary>
internal static class FastAnalyteNameCatalog
{
    /// <summary>
    /// Source tag for the per-AcqKey inclusion columns. The property segment is derived from the
    /// AcqKey name so adding or reordering AcqKeys never collides with the fixed column property
    /// names of the view-derived columns.
    /// </summary>
    public const string AcqKeyPresenceSource = "AcqKeyPresence";

    /// <param name="acqKeys">Method AcqKeys in commit order; one checkbox column is emitted per entry.</param>
    /// <param name="owner">Owning window for the unique-name validation message.</param>
    /// <param name="onNameEditRejected">Refocus hook after a name edit is rejected.</param>
    /// <param name="onPresenceEdited">
    /// Fires after a presence checkbox changes, so the host can commit membership immediately —
    /// checkbox cells do not participate in Grace cell-edit commit.
    /// </param>
    public static System.Collections.Generic.List<FastColumnDefinition> Create(
        System.Collections.Generic.IReadOnlyList<AcqKeyName>? acqKeys = null,
        System.Func<System.Windows.Window>? owner = null,
        System.Action? onNameEditRejected = null,
        System.Action? onPresenceEdited = null)
    {
        // Columns run in a fixed order: the view-derived name columns, then one presence checkbox
        // per AcqKey in the order given.
        var list = new System.Collections.Generic.List<FastColumnDefinition>();
        list.AddRange(ViewFieldCatalogBuilder.FromView<MethodAnalyteNameView>(
            "AnalyteName",
            AnalyteNameAcqRow.ResolveAnalyteName));

        // Unique analyte names: intercept Setter so Grace rejects the cell edit on violation.
        var nameColumn = list.FirstOrDefault(c => System.String.Equals(c.Key.PropertyName, nameof(MethodAnalyteNameView.Name), System.StringComparison.Ordinal));
        var innerSetter = nameColumn?.Setter;
        if (innerSetter != null)
        {
            nameColumn!.Setter = (row, value) =>
            {
                try
                {
                    innerSetter(row, value);
                }
                catch (System.InvalidOperationException ex)
                {
                    Valrebex.WPF.Views.Dialog.WpfMessageBox.Show(owner?.Invoke(), ex.Message, "Analyte names", MessageBoxButton.OK, MessageBoxImage.Warning, MessageBoxResult.None);
                    onNameEditRejected?.Invoke();
                }
            };
        }

        MethodDropdownSourceLists.ApplyToCatalog(list);

        // With no AcqKeys the catalog is the name columns only.
        if (acqKeys == null || acqKeys.Count == 0)
        {
            return list;
        }

        foreach (var acq in acqKeys)
        {
            // Capture the exact AcqKey instance: rows key their flags by reference identity, so a
            // column must always read/write the one instance it was built for.
            var captured = acq;
            // Two unnamed AcqKeys both map to "__default", and equal trimmed names also collide,
            // so their columns share one key even though each still reads its own instance.
            var property = AcqKeyPresenceProperty(acq);
            var header = FormatAcqKeyHeader(acq);
            list.Add(new FastColumnDefinition
            {
                Key = new FastFieldKey(AcqKeyPresenceSource, property),
                Header = header,
                Tooltip = $"Include an analyte for AcqKey '{header}' (applied on Commit)",
                Width = 36.0,
                ValueType = typeof(bool),
                IsReadOnly = false,
                IsEssential = true,
                ContentAlignment = HAlign.Center,
                HeaderRotation = 90.0,
                Getter = row => row is AnalyteNameAcqRow acqRow &&
                    acqRow.DesiredByAcqKey.TryGetValue(captured, out var desired) && desired,
                Setter = (row, value) =>
                {
                    // Writes to rows that are not overlay rows are ignored and do not raise
                    // onPresenceEdited.
                    if (row is not AnalyteNameAcqRow acqRow)
                    {
                        return;
                    }

                    acqRow.DesiredByAcqKey[captured] = CoerceBool(value);
                    // Raised on every write, even when the value is unchanged.
                    onPresenceEdited?.Invoke();
                },
            });
        }

        return list;
    }

    /// <summary>Resolve dynamic dropdown pickers in <see cref="CatalogColumnRegistry"/> rows.</summary>
    public static void RefreshMethodSourceLists(System.Collections.Generic.IEnumerable<FastColumnDefinition> catalog)
    {
        MethodDropdownSourceLists.ApplyToCatalog(catalog);
    }

    /// <summary>Property segment for an AcqKey's presence column — unnamed AcqKeys share one sentinel.</summary>
    public static string AcqKeyPresenceProperty(AcqKeyName acq)
    {
        return string.IsNullOrWhiteSpace(acq.Name) ? "__default" : acq.Name!.Trim();
    }

    /// <summary>Column header for an AcqKey — the MassLynx function name, marked when unnamed.</summary>
    public static string FormatAcqKeyHeader(AcqKeyName acq)
    {
        return string.IsNullOrWhiteSpace(acq.Name) ? "(default)" : acq.Name!.Trim();
    }

    /// <summary>
    /// Turns grid input into a bool. "True"/"false" text parses case-insensitively; other
    /// IConvertible values go through Convert, so 0 gives false, any other number gives true, and
    /// text that does not parse throws. Null gives false.
    /// </summary>
    private static bool CoerceBool(object? value)
    {
        return value switch
        {
            bool b => b,
            string s when bool.TryParse(s, out var parsed) => parsed,
            System.IConvertible convertible => System.Convert.ToBoolean(convertible),
            _ => value != null,
        };
    }
}
