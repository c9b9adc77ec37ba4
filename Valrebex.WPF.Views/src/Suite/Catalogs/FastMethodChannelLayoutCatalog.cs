/*
 * Describes fourteen read-only columns for MethodChannelLayoutRow objects, each keyed by the row
 * type name and the property it reads. Col gives every column a Title from
 * GridMetadata.TitleFor(header) in addition to the short header, plus an optional format. Every
 * getter casts the row directly, so a row of another type throws InvalidCastException.
 */
using System.Collections.Generic;
using Valrebex.GridViewModels.Metadata;
using Valrebex.Services;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for method channel layout rows.</summary>
internal static class FastMethodChannelLayoutCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        // Both retention-time columns share the "RetentionTime" format, and the mass columns use
        // "Mass1" and "Mass2". These strings are passed unchanged as FormatString, and every other
        // column leaves it null.
        return new List<FastColumnDefinition>
        {
            Col(nameof(MethodChannelLayoutRow.SourceLabel), "Source", 72, r => ((MethodChannelLayoutRow)r).SourceLabel),
            Col(nameof(MethodChannelLayoutRow.Use), "Use", 48, r => ((MethodChannelLayoutRow)r).Use),
            Col(nameof(MethodChannelLayoutRow.IsQuantifier), "Quantifier", 72, r => ((MethodChannelLayoutRow)r).IsQuantifier),
            Col(nameof(MethodChannelLayoutRow.IsQualifier), "Qualifier", 72, r => ((MethodChannelLayoutRow)r).IsQualifier),
            Col(nameof(MethodChannelLayoutRow.AnalyteName), "Analyte", 120, r => ((MethodChannelLayoutRow)r).AnalyteName),
            Col(nameof(MethodChannelLayoutRow.SigName), "Signal", 100, r => ((MethodChannelLayoutRow)r).SigName),
            Col(nameof(MethodChannelLayoutRow.Quant), "Quant", 100, r => ((MethodChannelLayoutRow)r).Quant),
            Col(nameof(MethodChannelLayoutRow.MethodUsage), "Mth use", 120, r => ((MethodChannelLayoutRow)r).MethodUsage),
            Col(nameof(MethodChannelLayoutRow.DataSource), "Data src", 120, r => ((MethodChannelLayoutRow)r).DataSource),
            Col(nameof(MethodChannelLayoutRow.Rt), "RT", 64, r => ((MethodChannelLayoutRow)r).Rt, "RetentionTime"),
            Col(nameof(MethodChannelLayoutRow.DataRt), "Data RT", 64, r => ((MethodChannelLayoutRow)r).DataRt, "RetentionTime"),
            Col(nameof(MethodChannelLayoutRow.Mass1), "Mass 1", 64, r => ((MethodChannelLayoutRow)r).Mass1, "Mass1"),
            Col(nameof(MethodChannelLayoutRow.Mass2), "Mass 2", 64, r => ((MethodChannelLayoutRow)r).Mass2, "Mass2"),
            Col(nameof(MethodChannelLayoutRow.PointCount), "Points", 56, r => ((MethodChannelLayoutRow)r).PointCount),
        };
    }

    /// <summary>
    /// Every column is essential and read-only. Keys use nameof(MethodChannelLayoutRow), so
    /// renaming the type changes the key text and any stored reference to it.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object> getter, string format = null)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(nameof(MethodChannelLayoutRow), property),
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
