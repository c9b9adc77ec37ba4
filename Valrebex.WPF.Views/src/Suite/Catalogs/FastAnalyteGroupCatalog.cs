/*
 * Builds the analyte group grid columns through the shared named-master builder, which turns a
 * rejected name edit into a warning box titled "Analyte groups", then wires the Color property as
 * a string colour column before returning the list.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for Fast-backed <see cref="AnalyteGroup"/> masters.</summary>
internal static class FastAnalyteGroupCatalog
{
    public static List<FastColumnDefinition> Create(Func<Window?>? owner = null, Action? onNameEditRejected = null)
    {
        List<FastColumnDefinition> columns = FastNamedMasterCatalog.Create<MethodAnalyteGroupView>(
            nameof(AnalyteGroup), r => r as AnalyteGroup, nameof(AnalyteGroup.Name),
            "Analyte groups", owner, onNameEditRejected);
        FastColorColumnWiring.WireStringColorColumn(columns, nameof(AnalyteGroup.Color));
        return columns;
    }
}
