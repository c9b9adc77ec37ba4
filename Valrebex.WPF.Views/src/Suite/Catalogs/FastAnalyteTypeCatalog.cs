/*
 * Builds four read-only columns over MethodAnalyteType rows: type name, analysis type, colour and
 * fixed flag.
 */
using System.Collections.Generic;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Metadata;

namespace Valrebex.WPF.Views.Suite.Catalogs;

internal static class FastAnalyteTypeCatalog
{
    public static System.Collections.Generic.List<FastColumnDefinition> Create()
    {
        // Each getter casts the row directly, so a row of any other type throws
        // InvalidCastException. The colour goes through AnalyteTypeColors.Normalize before
        // display.
        return
        [
            Col("TypeName", "Type", 100, r => ((MethodAnalyteType)r).Name),
            Col("AnalyteType", "Analysis", 90, r => ((MethodAnalyteType)r).AnalyteType),
            Col("Color", "Color", 90, r => AnalyteTypeColors.Normalize(((MethodAnalyteType)r).Color)),
            Col("IsFixed", "Fixed", 56, r => ((MethodAnalyteType)r).IsFixed),
        ];
    }

    /// <summary>
    /// Every column is essential and read-only, keyed by the MethodAnalyteType type name and the
    /// given property.
    /// </summary>
    private static FastColumnDefinition Col(string property, string header, double width, System.Func<object, object> getter)
    {
        return new FastColumnDefinition
        {
            Key = new FastFieldKey(nameof(MethodAnalyteType), property),
            Title = GridMetadata.TitleFor(header),
            Header = header,
            Width = width,
            Getter = getter,
            IsEssential = true,
            IsReadOnly = true,
        };
    }
}
