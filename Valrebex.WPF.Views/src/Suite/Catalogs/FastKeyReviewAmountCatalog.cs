/*
 * Assembles the Key Review Amount grid's columns from three sources, in this order: fields
 * generated from KeyReviewAmountView, fields from MethodAnalyteNameView fed by the row's result
 * compound analyte, and two review-mark fields. Both mark fields receive the same pair of
 * accessors: one for a key and one for the row's compound.
 */
using System.Collections.Generic;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.GridViewModels.Views.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs;

/// <summary>
/// Field catalog for the Key Review Amount grid: the KeyReviewAmountView fields, the method-level
/// analyte name, and the per-row Select/Reject Key review marks.
/// </summary>
internal static class FastKeyReviewAmountCatalog
{
    public static List<FastColumnDefinition> Create()
    {
        List<FastColumnDefinition> fields = new();
        fields.AddRange(ViewFieldCatalogBuilder.FromView<KeyReviewAmountView>(
            "KeyReviewAmount", row => row as KeyReviewAmountView));
        fields.AddRange(ViewFieldCatalogBuilder.FromView<MethodAnalyteNameView>(
            "AnalyteName",
            row => (row as KeyReviewAmountView)?.GetResult()?.Compound?.Analyte?.AnalyteName));
        // The key is the row's sample EffectiveSmpKey. It falls back to
        // SmpKeySelectionCoordinator.Current.CurrentKey when the row, result, compound, sample or
        // key is null, so the field always gets a key from one of the two.
        fields.Add(SmpKeySumGroupSelectedField.Create(
            row => (row as KeyReviewAmountView)?.GetResult()?.Compound?.Sample?.EffectiveSmpKey
                ?? SmpKeySelectionCoordinator.Current.CurrentKey,
            row => (row as KeyReviewAmountView)?.Compound));
        fields.Add(SmpKeySumGroupRejectField.Create(
            row => (row as KeyReviewAmountView)?.GetResult()?.Compound?.Sample?.EffectiveSmpKey
                ?? SmpKeySelectionCoordinator.Current.CurrentKey,
            row => (row as KeyReviewAmountView)?.Compound));
        return fields;
    }
}
