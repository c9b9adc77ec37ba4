/*
 * Defines a fixed, read-only column set for the signal-choice grid, where each column reads one
 * property of a SignalChoiceRow. Create sizes a list to exactly 14 slots and fills them through a
 * span in display order. Col gives every column the same source object name, the essential flag
 * and the read-only flag.
 */
using System;
using System.Collections.Generic;
using Valrebex.GridViewModels.Metadata;
using Valrebex.Services;

namespace Valrebex.WPF.Views.Suite.Catalogs;

internal static class FastSignalChoiceCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        const int count = 14;
        var list = new List<FastColumnDefinition>(count);
        // SetCount makes the list hold count null slots so the span can be written by index; every
        // index from 0 to 13 must be assigned, or a null column is returned, so count must match
        // the assignments below.
        System.Runtime.InteropServices.CollectionsMarshal.SetCount(list, count);
        var span = System.Runtime.InteropServices.CollectionsMarshal.AsSpan(list);

        // Getters cast the row directly, so a row of any other type throws InvalidCastException
        // instead of yielding null.
        span[0] = Col("SortSection", "Section", 56,
            r => ((SignalChoiceRow)r).SortSection);
        span[1] = Col("AnalyteName", "Analyte", 120,
            r => ((SignalChoiceRow)r).AnalyteName);
        span[2] = Col("AcqKey", "AcqKey", 80,
            r => ((SignalChoiceRow)r).AcqKey);
        span[3] = Col("QntKey", "Quant", 100,
            r => ((SignalChoiceRow)r).QntKey);
        span[4] = Col("SigName", "Signal", 100,
            r => ((SignalChoiceRow)r).SigName);
        span[5] = Col("Use", "Use", 48,
            r => ((SignalChoiceRow)r).Use);
        span[6] = Col("IsQuantifier", "Quantifier", 72,
            r => ((SignalChoiceRow)r).IsQuantifier);
        span[7] = Col("IsQualifier", "Qualifier", 72,
            r => ((SignalChoiceRow)r).IsQualifier);
        span[8] = Col("SourceLabel", "Source", 72,
            r => ((SignalChoiceRow)r).SourceLabel);
        // Both retention-time columns share the RetentionTime format string, while the two mass
        // columns use Mass1 and Mass2; columns without a format pass null.
        span[9] = Col("Rt", "RT", 64,
            r => ((SignalChoiceRow)r).Rt, "RetentionTime");
        span[10] = Col("DataRt", "Data RT", 64,
            r => ((SignalChoiceRow)r).DataRt, "RetentionTime");
        span[11] = Col("Mass1", "Mass 1", 64,
            r => ((SignalChoiceRow)r).Mass1, "Mass1");
        span[12] = Col("Mass2", "Mass 2", 64,
            r => ((SignalChoiceRow)r).Mass2, "Mass2");
        span[13] = Col("PointCount", "Points", 56,
            r => ((SignalChoiceRow)r).PointCount);
        return list;
    }

    /// <summary>
    /// Title comes from GridMetadata.TitleFor applied to the header text, not to the property name.
    /// </summary>
    private static FastColumnDefinition Col(
        string property,
        string header,
        double width,
        Func<object, object?> getter,
        string? format = null) =>
        new()
        {
            Key = new FastFieldKey("SignalChoiceRow", property),
            Title = GridMetadata.TitleFor(header),
            Header = header,
            Width = width,
            FormatString = format,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = true
        };
}
