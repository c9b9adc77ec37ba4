/*
 * Assembles the quant grid from three views in turn: analyte name columns read through
 * Quant.Analyte, the quant's own columns, then its Channel columns. Each resolver yields null when
 * the row or link is missing. It finally fills the Istd picklist from the current batch method.
 * RefreshIstdSourceList can also be run again on an existing list.
 */
using System;
using System.Collections.Generic;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for Fast-backed <see cref="Quant"/> grids.</summary>
internal static class FastQuantCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        List<FastColumnDefinition> columns = [];
        columns.AddRange(ViewFieldCatalogBuilder.FromView<MethodAnalyteNameView>(
            "AnalyteName",
            r => (r as Quant)?.Analyte?.AnalyteName));

        columns.AddRange(ViewFieldCatalogBuilder.FromView<QuantView>(nameof(Quant),
            r => r as Quant));
        columns.AddRange(ViewFieldCatalogBuilder.FromView<ChannelView>(nameof(Channel),
            r => (r as Quant)?.Channel));

        RefreshIstdSourceList(columns);

        return columns;
    }

    /// <summary>
    /// Refreshes the Istd column's picklist from the internal standards of the current method.
    /// </summary>
    public static void RefreshIstdSourceList(IList<FastColumnDefinition> catalog)
    {
        if (catalog == null || catalog.Count == 0) return;

        // Labels are fetched once, even when the catalog has no Istd column, and the same list
        // instance is handed to every matching column.
        IReadOnlyList<object> labels = QuantView.ListExistingIstdLabels(
            ApplicationContext.Batch?.Method);
        foreach (FastColumnDefinition column in catalog)
        {
            if (!string.Equals(column.Key.SourceObjectName, nameof(Quant), StringComparison.Ordinal)) continue;
            if (!string.Equals(column.Key.PropertyName, nameof(Quant.Istd), StringComparison.Ordinal)) continue;
            // An empty label list sets SourceList to null rather than to an empty picklist.
            column.SourceList = labels.Count > 0 ? labels : null;
        }
    }
}
