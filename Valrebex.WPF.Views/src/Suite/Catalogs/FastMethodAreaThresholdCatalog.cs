/*
 * Merges fields generated from MethodAreaThresholdView and from MethodView into one catalog, with
 * both reading the row as Method, and then attaches the dose choice list. The MethodView fields
 * leave out Name, Path and PathAndName.
 */
using System.Collections.Generic;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>Field catalog for the area-threshold grid.</summary>
internal static class FastMethodAreaThresholdCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        var catalog = ViewFieldCatalogBuilder.FromView<MethodAreaThresholdView>(
            "MethodAreaThreshold",
            r => r as Method);

        catalog.AddRange(ViewFieldCatalogBuilder.FromView<MethodView>(
            nameof(Method),
            r => r as Method,
            p => !(p.Name == nameof(Method.Name)
                 || p.Name == nameof(Method.Path)
                 || p.Name == nameof(Method.PathAndName))));

        RefreshDoseSourceList(catalog);
        return catalog;
    }

    /// <summary>
    /// Can be called again on an existing catalog to reload the choices. Every field whose property
    /// name is "Dose" gets the same list instance, taken from a single AreaThresholdDoseChoices
    /// call.
    /// </summary>
    public static void RefreshDoseSourceList(IList<FastColumnDefinition> catalog)
    {
        var doseChoices = MethodDropdownSourceLists.AreaThresholdDoseChoices();
        foreach (var field in catalog)
        {
            if (field.Key.PropertyName == "Dose")
            {
                field.SourceList = doseChoices;
            }
        }
    }
}
