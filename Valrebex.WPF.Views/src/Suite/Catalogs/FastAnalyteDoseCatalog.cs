/*
 * Defines three fixed read-only columns over Dose rows: the analyte's name, the dose name and its
 * concentration. Each is keyed by the Dose type name plus a property name.
 */
using System.Collections.Generic;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Metadata;

namespace Valrebex.WPF.Views.Suite.Catalogs;

internal static class FastAnalyteDoseCatalog
{
    public static System.Collections.Generic.List<FastColumnDefinition> Create()
    {
        return
        [
            Col("AnalyteName", "Analyte", 160, r => ((Dose)r).Analyte?.Name ?? string.Empty),
            Col("Name", "Dose", 200, r => ((Dose)r).Name),
            Col("Concentration", "Conc", 100, r =>
            {
                double value = ((Dose)r).Concentration;
                // NaN and infinities become null so the cell is blank instead of showing a
                // non-finite number; for example NaN gives null, while 2.5 stays 2.5.
                if (!double.IsFinite(value))
                {
                    return null;
                }
                return value;
            }, "Concentration"),
        ];
    }

    /// <summary>
    /// format becomes FormatString, and only the concentration column passes one.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object?> getter, string? format = null)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(nameof(Dose), property),
            Title = GridMetadata.TitleFor(header),
            Header = header,
            Width = width,
            FormatString = format,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = true,
        };
    }
}
