/*
 * Builds the sample group grid columns through the shared named-master builder, which turns a
 * rejected name edit into a warning box titled "Sample groups", then wires the Color property as a
 * string colour column.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for Fast-backed <see cref="SampleGroup"/> masters.</summary>
internal static class FastSampleGroupCatalog
{
    public static List<FastColumnDefinition> Create(Func<Window?>? owner = null, Action? onNameEditRejected = null)
    {
        List<FastColumnDefinition> columns = FastNamedMasterCatalog.Create<MethodSampleGroupView>(
            nameof(SampleGroup), r => r as SampleGroup, nameof(SampleGroup.Name),
            "Sample groups", owner, onNameEditRejected);
        FastColorColumnWiring.WireStringColorColumn(columns, nameof(SampleGroup.Color));
        return columns;
    }
}
