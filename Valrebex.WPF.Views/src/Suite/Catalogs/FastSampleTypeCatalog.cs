/*
 * Builds the column catalog for the method sample-type grid from MethodSampleTypeView. It wires
 * the Color column as a string color column that is locked on fixed rows, then attaches dropdown
 * sources drawn from the method, and finally narrows DefaultDose to a dose-name snapshot.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Models.Method;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Field catalog for the method sample-type suite card grid.
/// </summary>
internal static class FastSampleTypeCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        var catalog = ViewFieldCatalogBuilder.FromView<MethodSampleTypeView>(
            "MethodSampleType",
            r => r as MethodSampleType);

        FastColorColumnWiring.WireStringColorColumn(catalog, "Color");

        var colorColumn = catalog.FirstOrDefault(c => string.Equals(c.Key.PropertyName, "Color", StringComparison.Ordinal));
        if (colorColumn != null)
        {
            // Rows that are not a MethodSampleType, or whose IsFixed is false, stay editable; only
            // fixed sample types lock their color.
            colorColumn.IsReadOnlyForRow = r =>
            {
                var row = r as MethodSampleType;
                return row is { IsFixed: true };
            };
        }

        // Dropdown sources (dropdown only — no autocomplete).
        MethodDropdownSourceLists.ApplyToCatalog(catalog);

        // DefaultDose: dose names visible in this method.
        var doseColumn = catalog.FirstOrDefault(c =>
            string.Equals(c.Key.PropertyName, "DefaultDose", StringComparison.Ordinal));
        if (doseColumn != null)
        {
            var vals = MethodDropdownSourceLists.DoseNames();
            // This replaces the live dose list that ApplyToCatalog just set with a snapshot taken
            // when Create runs, and a method with no doses leaves the source list null.
            doseColumn.SourceList = vals.Count > 0 ? vals : null;
        }

        return catalog;
    }
}
