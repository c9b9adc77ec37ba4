/*
 * Assembles the result grid's column groups, one group per view type, each with a resolver that
 * maps a grid record to the model object behind it. Resolvers try the record's Result first and
 * then fall back to its compound or display quant, so the same columns serve rows with and without
 * a result. Qualifier and qualified groups repeat once per qualifier slot. The finished list then
 * goes through SelectionFlagMultiSampleApply.WrapCatalog and
 * MethodDropdownSourceLists.ApplyToCatalog.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.DataTypes;
using Valrebex.Core.MethodMatching;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.GridViewModels.Views.Method;
using Valrebex.GridViewModels.Views.Run;
using Valrebex.WPF.Views.Utilities;

namespace Valrebex.WPF.Views.Suite.Catalogs
{
    /// <summary>
    /// Host-neutral Result-grid statics: navigation resolvers and property-sourced column groups.
    /// </summary>
    internal static class FastResultCatalogShared
    {
        /// <summary>
        /// excludeResultProperty filters only the Result group. qualifierSlotCount, when given,
        /// replaces the slot count from RepeatingFieldExpansion.
        /// </summary>
        public static List<FastColumnDefinition> CreatePropertyGroups(
            Func<System.Reflection.PropertyInfo, bool>? excludeResultProperty = null,
            int? qualifierSlotCount = null)
        {
            List<FastColumnDefinition> c = new();

            c.AddRange(ViewFieldCatalogBuilder.FromView<SampleView>(
                "Sample", r => CompoundOf(r)?.Sample));
            c.AddRange(ViewFieldCatalogBuilder.FromView<MethodView>(
                "Method", r => CompoundOf(r)?.Sample?.Method));
            c.AddRange(ViewFieldCatalogBuilder.FromView<ChannelView>(
                "Channel", ResolveChannel));
            c.AddRange(ViewFieldCatalogBuilder.FromView<CompoundView>(
                "Compound", CompoundOf));
            c.AddRange(ViewFieldCatalogBuilder.FromView<QuantView>(
                "Quant", r => ResultGridRecordCompounds.ResolveDisplayQuant(r)));
            c.AddRange(ViewFieldCatalogBuilder.FromView<CalBracketView>(
                "CalBracket", ResolveCalBracket));
            c.AddRange(ViewFieldCatalogBuilder.FromView<AnalyteView>(
                "Analyte", ResolveAnalyte));
            c.AddRange(ViewFieldCatalogBuilder.FromView<MethodAnalyteNameView>(
                "AnalyteName", r => ResolveAnalyte(r)?.AnalyteName));
            c.Add(SmpKeySumGroupSelectedField.Create(
                r => CompoundOf(r)?.Sample?.EffectiveSmpKey,
                r => ResolveAnalyte(r)?.SumGroup));
            c.Add(SmpKeySumGroupRejectField.Create(
                r => CompoundOf(r)?.Sample?.EffectiveSmpKey,
                r => ResolveAnalyte(r)?.SumGroup));
            c.AddRange(ViewFieldCatalogBuilder.FromView<PeakView>(
                "Compound.Peak", PeakOf));
            c.AddRange(ViewFieldCatalogBuilder.FromView<SignalView>(
                "Signal", r => ResultOf(r)?.Signal));
            c.AddRange(ViewFieldCatalogBuilder.FromView<ResultView>(
                "Result", ResultOf, excludeResultProperty));
            c.AddRange(ViewFieldCatalogBuilder.FromView<IstdResultView>(
                "IstdResult", ResultGridRecordCompounds.TryGetIstdResult));

            int qSlots = qualifierSlotCount ?? RepeatingFieldExpansion.ResolveDisplayQualifierSlotCount();
            for (int i = 0; i < qSlots; i++)
            {
                // Prefixes are one-based and slots zero-based: a count of 3 gives Q1..Q3 reading
                // slots 0..2. Both values are copied per iteration, so each lambda keeps its own
                // slot.
                int n = i + 1;
                int qualifierSlot = i;
                c.AddRange(ViewFieldCatalogBuilder.FromView<QualifierView>(
                    $"Q{n}.Qualifier", r => ResolveQualifier(r, qualifierSlot)));
                c.AddRange(ViewFieldCatalogBuilder.FromView<QualifiedView>(
                    $"Q{n}.Qualified", r => ResultGridRecordCompounds.QualifiedAt(r, qualifierSlot)));
            }
            // Runs after every group is added, so both passes see the complete list.
            SelectionFlagMultiSampleApply.WrapCatalog(c);
            MethodDropdownSourceLists.ApplyToCatalog(c);
            return c;
        }

        /// <summary>
        /// The quant comes from the display quant, else the result's quant. The file path comes
        /// from the record's compound sample, else the result's compound sample. FindBracket then
        /// picks the bracket for that path.
        /// </summary>
        static CalBracket? ResolveCalBracket(object r)
        {
            Result? result = ResultOf(r);
            Quant? quant = ResultGridRecordCompounds.ResolveDisplayQuant(r) ?? result?.Quant;
            string? relativeFilePath = CompoundOf(r)?.Sample?.RelativeFilePath
                ?? result?.Compound?.Sample?.RelativeFilePath;
            return quant?.FindBracket(relativeFilePath);
        }

        /// <summary>
        /// Tries the result's quant channel first, then the display quant's channel, then the
        /// channel of the first non-deleted quant of the compound's analyte.
        /// </summary>
        static Channel? ResolveChannel(object r)
        {
            Channel? fromResult = ResultOf(r)?.Quant?.Channel;
            if (fromResult is not null)
                return fromResult;
            Channel? fromCatalogQuant = ResultGridRecordCompounds.ResolveDisplayQuant(r)?.Channel;
            if (fromCatalogQuant is not null)
                return fromCatalogQuant;
            Analyte? analyte = CompoundOf(r)?.Analyte;
            return analyte?.QuantList.FirstOrDefault(q => !q.IsDeleted)?.Channel;
        }

        /// <summary>
        /// Tries the compound's analyte, then the result quant's analyte, then the display quant's
        /// analyte.
        /// </summary>
        static Analyte? ResolveAnalyte(object r)
            => CompoundOf(r)?.Analyte ?? ResultOf(r)?.Quant?.Analyte
               ?? ResultGridRecordCompounds.ResolveDisplayQuant(r)?.Analyte;

        /// <summary>
        /// With a result, the method qualifier for the slot is resolved from the compound and
        /// result. Without one, it takes the slot-th qualifier of the display quant, which is null
        /// past the end of the list.
        /// </summary>
        static Qualifier? ResolveQualifier(object r, int slot)
        {
            Result? result = ResultOf(r);
            Compound? compound = CompoundOf(r);
            if (result is not null)
                return ResultGridRecordCompounds.ResolveMethodQualifier(compound, result, slot);
            Quant? quant = ResultGridRecordCompounds.ResolveDisplayQuant(r);
            return quant?.QualifierList?.ElementAtOrDefault(slot);
        }

        /// <summary>
        /// With a result, the peak is the result candidate's entry for the result's signal.
        /// Otherwise it uses the compound's selected candidate and the signal of that candidate's
        /// selected result, giving null when there is no signal.
        /// </summary>
        static Peak? PeakOf(object r)
        {
            Result? result = ResultOf(r);
            if (result is not null)
                return result.Candidate?[result.Signal];
            Candidate? candidate = CompoundOf(r)?.SelectedCandidate;
            Signal? signal = candidate?.SelectedResult?.Signal;
            return signal is null ? null : candidate?[signal];
        }

        static Result? ResultOf(object r)
            => ResultGridRecordCompounds.TryGetResult(r);

        static Compound? CompoundOf(object r)
            => ResultGridRecordCompounds.TryGetCompound(r);
    }
}
