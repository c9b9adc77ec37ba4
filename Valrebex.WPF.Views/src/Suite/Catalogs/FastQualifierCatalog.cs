/*
 * Builds Qualifier grid columns directly from QualifierView, keyed under Qualifier; a row that is
 * not a Qualifier resolves to null through the as cast.
 */
using System.Collections.Generic;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for Fast-backed <see cref="Qualifier"/> grids.</summary>
internal static class FastQualifierCatalog
{
    public static List<FastColumnDefinition> Create() =>
        ViewFieldCatalogBuilder.FromView<QualifierView>(nameof(Qualifier),
            r => r as Qualifier);
}
