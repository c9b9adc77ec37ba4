/*
 * Generates MethodQualifierTolerance grid columns from MethodQualifierToleranceView, keyed under
 * that type name. Each row is resolved by an as cast, which yields null for any other type.
 */
using System.Collections.Generic;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for Fast-backed <see cref="MethodQualifierTolerance"/> grids.</summary>
internal static class FastQualifierToleranceCatalog
{
    public static List<FastColumnDefinition> Create() =>
        ViewFieldCatalogBuilder.FromView<MethodQualifierToleranceView>(nameof(MethodQualifierTolerance),
            r => r as MethodQualifierTolerance);
}
