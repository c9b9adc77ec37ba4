/*
 * Maps the many shapes a result grid row or cell can take onto the domain Result and Compound,
 * then walks ordered fallback chains to choose the Channel, the internal-standard analyte and
 * result, and the chromatogram Signal that row should show. TryGetResult and TryGetCompound are
 * called first by nearly every other resolver. The later steps try explicit links first, then
 * method quant and qualifier resolution through SiblingQuantResolver and IstdQuantResolver, then
 * channel lookup on the compound's signals. The public TryGet…Signal methods wrap their internal
 * Resolve… counterparts with EnsureSignalHasData, which may ask the current ServiceProvider to
 * reload points for a signal that has none. The class holds no fields, so calls share no state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Valrebex.Core.Models.Run;
using Valrebex.Core.Models.Method;
using Valrebex.Services;
using Valrebex.Core.Models;
using Valrebex.Shared.Core.Interfaces;
using Valrebex.WPF.Views.Suite;
using Valrebex.WPF.Views.Suite.KeyReview;
using Valrebex.Core.MethodMatching;

namespace Valrebex.WPF.Views.Utilities
{
    /// <summary>
    /// Extracts display source records and compounds from WPF grid row/cell shapes.
    /// Grouped and per-cell grids wrap the domain records that carry result values.
    /// </summary>
    internal static class ResultGridRecordCompounds
    {
        /// <summary>
        /// Resolves the <see cref="Compound"/> on a data-grid record, unwrapping
        /// grouped row wrappers and chromatogram / key-review cell wrappers
        /// that expose the domain compound without being a <see cref="Compound"/>.
        /// </summary>
        public static Compound TryGetCompound(object record)
        {
            // Pattern cases are tried top to bottom, so Compound and Result match before any
            // wrapper. IResultGridRecord comes last, so a listed wrapper type that also implements
            // it is handled by its own case.
            switch (record)
            {
                case null:
                    return null;
                case Compound compound:
                    return compound;
                case Result result:
                    return result.Compound;
                // DetailsGridResultRow, which ToCoordinatorAwareRecordSource creates for
                // multi-result candidates, carries the compound directly.
                case DetailsGridResultRow resultRow:
                    return resultRow.Compound;
                // Chromatogram and calibration cells reach the compound only through the result
                // they wrap.
                case AnalyteChromCell analyteCell:
                    return analyteCell.Result.Compound;
                case IstdChromCell istdCell:
                    return istdCell.Result.Compound;
                case QualifierChromCell qualifierCell:
                    return qualifierCell.Result.Compound;
                case CalibrationCurveCell calibrationCell:
                    return calibrationCell.Result.Compound;
                // Key-review cells and rows may hold no result, so the null-conditional access
                // yields a null compound for them.
                case KeyReviewSuperCell keyReviewCell:
                    return keyReviewCell.Result?.Compound;
                case KeyReviewDatasetBuilder.KeyReviewRow keyReviewRow:
                    return keyReviewRow.ChosenResult?.Compound;
                case IResultGridRecord resultGridRecord:
                    return resultGridRecord.TryGetCompound();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Resolves the <see cref="Result"/> represented by a grid row/cell when present.
        /// </summary>
        public static Result TryGetResult(object record)
        {
            // Unlike TryGetCompound, a bare Compound here still yields a result through
            // ResultGridDisplayResult.ResolveOrEnsure.
            switch (record)
            {
                case null:
                    return null;
                case Result result:
                    return result;
                case DetailsGridResultRow resultRow:
                    return resultRow.Result;
                case Compound compound:
                    return ResultGridDisplayResult.ResolveOrEnsure(compound);
                case AnalyteChromCell analyteCell:
                    return analyteCell.Result;
                case IstdChromCell istdCell:
                    return istdCell.Result;
                case QualifierChromCell qualifierCell:
                    return qualifierCell.Result;
                case CalibrationCurveCell calibrationCell:
                    return calibrationCell.Result;
                case KeyReviewSuperCell keyReviewCell:
                    return keyReviewCell.Result;
                case KeyReviewDatasetBuilder.KeyReviewRow keyReviewRow:
                    return keyReviewRow.ChosenResult;
                case IResultGridRecord resultGridRecord:
                    return resultGridRecord.TryGetResult();
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the compound itself unless its selected candidate holds at least two non-deleted
        /// results. Example: three results with one deleted gives a count of 2, so the compound is
        /// wrapped in a DetailsGridResultRow. That row pins the collapsed display result, so
        /// TryGetResult returns it instead of calling ResolveOrEnsure. A candidate with one live
        /// result stays a bare compound.
        /// </summary>
        internal static object ToCoordinatorAwareRecordSource(Compound compound)
        {
            Candidate candidate = compound.SelectedCandidate;
            if (candidate == null || candidate.ResultList.Count(r => !r.IsDeleted) <= 1)
                return compound;

            Result displayResult = DetailsGridResultRow.ResolveCollapsedDisplayResult(compound);
            // If no collapsed display result can be resolved, the bare compound is used, so
            // callers always get a usable record source.
            return displayResult != null
                ? new DetailsGridResultRow(compound, displayResult)
                : compound;
        }

        /// <summary>
        /// Resolves the <see cref="Channel"/> used for a result grid record.
        /// Records resolve through their result signal, falling back to the result
        /// quant's channel and then the primary quant for rows without a selected result.
        /// Never fetches data or mutates domain state.
        /// </summary>
        public static Channel TryGetDisplayChannel(object record)
        {
            // Channel is tried in order: the result's signal channel, then the result quant's
            // channel, then the analyte's primary quant channel.
            Result result = TryGetResult(record);
            if (result?.Signal?.Channel is { } signalChannel)
                return signalChannel;

            if (result?.Quant?.Channel is { } quantChannel)
                return quantChannel;

            Compound compound = TryGetCompound(record);
            // A compound with a selected result gets null here rather than the primary quant
            // channel. The primary-quant fallback is reserved for rows that have no selected
            // result at all.
            if (compound?.SelectedCandidate?.SelectedResult != null)
                return null;

            return ResolvePrimaryQuantChannel(compound?.Analyte);
        }

        private static Channel ResolvePrimaryQuantChannel(Analyte analyte)
        {
            Quant primaryQuant = ResolvePrimaryQuant(analyte);
            return primaryQuant?.Channel;
        }

        /// <summary>
        /// Returns the primary quant of the analyte.
        /// </summary>
        internal static Quant ResolvePrimaryQuant(Analyte analyte)
            => SiblingQuantResolver.ResolvePrimaryQuant(analyte);

        /// <summary>
        /// Method quant used for row/channel fallbacks — the result quant first,
        /// then the primary quant from the analyte method.
        /// </summary>
        internal static Quant ResolveDisplayQuant(object record)
            => TryGetResult(record)?.Quant ?? ResolvePrimaryQuant(TryGetCompound(record)?.Analyte);

        /// <summary>
        /// Internal-standard analyte for a result grid record, when linked and not
        /// deleted. Prefers an explicit <see cref="Result.IstdResult"/> link, then
        /// method resolution via <see cref="IstdQuantResolver"/> from the result or display quant.
        /// </summary>
        public static Analyte TryGetIstdAnalyte(object record)
        {
            Result result = TryGetResult(record);

            // The explicit IstdResult link wins. If its analyte is deleted, the code falls through
            // to method resolution instead of returning null.
            Analyte istdAnalyte = result?.IstdResult?.Compound?.Analyte;
            if (istdAnalyte is { IsDeleted: false })
                return istdAnalyte;

            // When the result has no quant, ResolveDisplayQuant ends up using the analyte's
            // primary quant.
            Quant resolvedQuant = result?.Quant ?? ResolveDisplayQuant(record);
            Quant istdQuant = IstdQuantResolver.ResolveEffectiveIstdQuant(resolvedQuant);

            istdAnalyte = istdQuant?.Analyte;
            return istdAnalyte is { IsDeleted: false }
                ? istdAnalyte
                : null;
        }

        /// <summary>
        /// Result on the internal-standard analyte for the record's sample, when linked
        /// and the result is not deleted.
        /// </summary>
        public static Result TryGetIstdResult(object record)
        {
            // The same two-step order as TryGetIstdAnalyte applies: first the explicit link, then
            // the method ISTD quant looked up on the sample. Deleted results are rejected at both
            // steps.
            Result result = TryGetResult(record);

            Result istdResult = result?.IstdResult;
            if (istdResult is { IsDeleted: false })
                return istdResult;

            Quant resolvedQuant = result?.Quant ?? ResolveDisplayQuant(record);
            Quant istdQuant = IstdQuantResolver.ResolveEffectiveIstdQuant(resolvedQuant);
            if (istdQuant == null)
                return null;

            // The sample comes from the record's compound first and then from the result's
            // compound. This lets records whose compound cannot be unwrapped still find the
            // sample.
            Sample sample = TryGetCompound(record)?.Sample ?? result?.Compound?.Sample;
            istdResult = sample?.FindResult(istdQuant);
            return istdResult is { IsDeleted: false } ? istdResult : null;
        }

        /// <summary>
        /// Chromatogram/peak signal hosted by the internal-standard analyte on the
        /// record's sample, when present.
        /// </summary>
        public static Signal TryGetIstdChromatogramSignal(object record)
            => EnsureSignalHasData(ResolveIstdChromatogramSignal(record));

        /// <summary>
        /// Requires a compound, because the last fallback searches the compound's sample for the
        /// ISTD compound.
        /// </summary>
        internal static Signal ResolveIstdChromatogramSignal(object record)
        {
            Compound compound = TryGetCompound(record);
            if (compound == null)
                return null;

            Result result = TryGetResult(record);
            Quant displayQuant = result?.Quant ?? ResolveDisplayQuant(record);
            Quant istdQuant = IstdQuantResolver.ResolveEffectiveIstdQuant(displayQuant);
            Result istdResult = TryGetIstdResult(record);

            // Three result-based tiers are tried first. The first is the ISTD result from
            // TryGetIstdResult. The second is the raw IstdResult link, which is read without a
            // deletion check. The third is the sample lookup by ISTD quant, also without a
            // deletion check. A signal returned here may still lack data points.
            Signal signal = istdResult?.Signal
                            ?? result?.IstdResult?.Signal
                            ?? (istdQuant is null ? null : compound.Sample?.FindResult(istdQuant)?.Signal);
            if (signal != null)
                return signal;

            // If no result supplies a signal, the code searches the ISTD compound itself. The
            // analyte comes from TryGetIstdAnalyte only when no ISTD quant was resolved.
            Channel istdChannel = istdQuant?.Channel;
            Analyte istdAnalyte = istdQuant?.Analyte ?? TryGetIstdAnalyte(record);

            return ResolveIstdCompoundSignal(compound, istdAnalyte, istdChannel);
        }

        private static Signal ResolveIstdCompoundSignal(Compound compound, Analyte istdAnalyte, Channel istdChannel)
        {
            if (istdAnalyte == null || compound.Sample == null)
                return null;

            // Takes the first non-deleted compound on the same sample whose Analyte is the very
            // same instance; an equal but distinct Analyte object does not match.
            Compound istdCompound = compound.Sample.CompoundList.FirstOrDefault(c =>
                !c.IsDeleted && ReferenceEquals(c.Analyte, istdAnalyte));
            if (istdCompound == null)
                return null;

            // Order: the ISTD compound's selected result signal, even without data; then its
            // signal on the ISTD channel with data; then that signal without data; then its
            // primary quant channel signal.
            return istdCompound.SelectedCandidate?.SelectedResult?.Signal
                ?? FindSignalWithData(istdCompound, istdChannel)
                ?? FindSignal(istdCompound, istdChannel)
                ?? SignalForPrimaryQuantChannel(istdCompound);
        }

        /// <summary>
        /// Quant chromatogram for a grid record. A chosen signal with no points gets one reload
        /// attempt before it is returned.
        /// </summary>
        public static Signal TryGetQuantChromatogramSignal(object record)
            => EnsureSignalHasData(ResolveQuantChromatogramSignal(record));

        /// <summary>
        /// Records without a resolvable result skip result-based resolution and go straight to the
        /// primary quant channel on the compound.
        /// </summary>
        internal static Signal ResolveQuantChromatogramSignal(object record)
        {
            Compound compound = TryGetCompound(record);
            if (compound == null)
                return null;

            Result result = TryGetResult(record);
            if (result != null)
                return ResolveQuantChromatogramSignal(compound, result);

            return SignalForPrimaryQuantChannel(compound);
        }

        /// <summary>
        /// Signal for the zero-based qualifier row (slot index) on a qual grid
        /// record. When a <see cref="Result"/> is available the slot resolves
        /// through <see cref="Result.QualifiedList"/>; otherwise compound-only
        /// cells use method qualifier order and channel lookup on the compound.
        /// </summary>
        public static Signal TryGetQualifierChromatogramSignal(object record, int qualifierSlotIndex)
            => EnsureSignalHasData(ResolveQualifierChromatogramSignal(record, qualifierSlotIndex));

        /// <summary>
        /// Negative slots and records without a compound give null before any lookup.
        /// </summary>
        internal static Signal ResolveQualifierChromatogramSignal(object record, int qualifierSlotIndex)
        {
            if (qualifierSlotIndex < 0)
                return null;

            Compound compound = TryGetCompound(record);
            if (compound == null)
                return null;

            Result result = TryGetResult(record);
            if (result != null)
                return ResolveQualifierChromatogramSignal(compound, result, qualifierSlotIndex);

            return ResolveMethodQualifierFallbackSignal(compound, qualifierSlotIndex);
        }

        private static Signal ResolveQuantChromatogramSignal(Compound compound, Result result)
        {
            // When the row's quant shares the analyte's primary quantifier channel,
            // the chromatogram to display belongs to the primary quant's result.
            if (ShouldUseSharedQuantifierChromatogram(compound, result))
            {
                // Re-enters resolution with the candidate's live primary-quant result, so the row
                // shows that result's chromatogram.
                Result primaryResult = ResolveSharedQuantifierResult(compound, result);
                if (primaryResult != null)
                    return ResolveQuantChromatogramSignal(compound, primaryResult);

                // If the selected candidate holds no live primary-quant result, the compound's own
                // primary-channel signal is used instead.
                return SignalForPrimaryQuantChannel(compound);
            }

            // An integrated peak on the result's signal with data wins.
            if (TryGetIntegratedPeakSignal(result, out Signal integratedSignal)
                && integratedSignal.HasDataPoints)
                return integratedSignal;

            // The result's signal is returned even when it has no data points. The public wrapper
            // may reload it.
            Signal resultSignal = result.Signal;
            if (resultSignal != null)
                return resultSignal;

            // Only for results without a signal: first a compound signal on the quant channel that
            // has data, then the primary channel.
            return FindSignalWithData(compound, result.Quant?.Channel)
                   ?? SignalForPrimaryQuantChannel(compound);
        }

        /// <summary>
        /// Requires both the analyte and the result quant. The shared-channel test itself is
        /// delegated to SiblingQuantResolver.
        /// </summary>
        private static bool ShouldUseSharedQuantifierChromatogram(Compound compound, Result result)
        {
            Analyte analyte = compound.Analyte;
            Quant quant = result.Quant;
            return analyte != null && quant != null
                && SiblingQuantResolver.SharesPrimaryQuantifierChannel(analyte, quant);
        }

        /// <summary>
        /// Finds the non-deleted result of the selected candidate whose quant is
        /// the analyte's primary quant.
        /// </summary>
        private static Result ResolveSharedQuantifierResult(Compound compound, Result result)
        {
            Analyte analyte = compound.Analyte;
            Quant quant = result.Quant;
            if (analyte == null || quant == null)
                return null;

            Quant primaryQuant = SiblingQuantResolver.ResolvePrimaryQuant(analyte);
            if (primaryQuant == null)
                return null;

            Candidate candidate = compound.SelectedCandidate;
            if (candidate == null)
                return null;

            // The quant must be the primary quant instance itself (reference equality), and
            // deleted results are skipped.
            return candidate.ResultList.FirstOrDefault(r =>
                !r.IsDeleted && ReferenceEquals(r.Quant, primaryQuant));
        }

        /// <summary>
        /// Order: the integrated qualifier peak signal with data, then the matching live
        /// QualifiedList entry's signal, then a compound signal on the qualifier channel, then
        /// method-order fallback by slot.
        /// </summary>
        private static Signal ResolveQualifierChromatogramSignal(Compound compound, Result result, int qualifierSlotIndex)
        {
            if (TryGetIntegratedQualifierSignal(compound, result, qualifierSlotIndex, out Signal integratedSignal)
                && integratedSignal.HasDataPoints)
                return integratedSignal;

            Qualifier methodQualifier = ResolveMethodQualifier(compound, result, qualifierSlotIndex);
            if (methodQualifier != null)
            {
                // Matching goes through QualifiersMatch, so identity, a shared non-negative
                // MasterIndex, or the same Channel instance all count.
                Signal fromList = result.QualifiedList
                    .FirstOrDefault(q => !q.IsDeleted && QualifiersMatch(q.Qualifier, methodQualifier))?.Signal;
                if (fromList != null)
                    return fromList;

                Signal byChannel = FindSignal(compound, methodQualifier.Channel);
                if (byChannel != null)
                    return byChannel;
            }

            return ResolveMethodQualifierFallbackSignal(compound, qualifierSlotIndex);
        }

        /// <summary>
        /// Used when there is no result, or when result-based lookup fails. It indexes only the
        /// non-deleted qualifiers of the primary quant. Example: [Q0 live, Q1 deleted, Q2 live]
        /// with slot 1 resolves to Q2.
        /// </summary>
        private static Signal ResolveMethodQualifierFallbackSignal(Compound compound, int qualifierSlotIndex)
        {
            Quant quant = ResolvePrimaryQuant(compound.Analyte);
            Qualifier methodQualifier = quant?.QualifierList
                .Where(q => !q.IsDeleted)
                .ElementAtOrDefault(qualifierSlotIndex);

            Signal byChannel = FindSignal(compound, methodQualifier?.Channel);
            if (byChannel != null)
                return byChannel;

            // Slot 0 with no matching qualifier signal falls back to the quantifier channel;
            // higher slots give null.
            if (qualifierSlotIndex == 0)
                return SignalForPrimaryQuantChannel(compound);

            return null;
        }

        /// <summary>
        /// A primary-channel signal with data is preferred, but one without data is still returned
        /// so the caller can reload it.
        /// </summary>
        private static Signal SignalForPrimaryQuantChannel(Compound compound)
        {
            Quant primaryQuant = ResolvePrimaryQuant(compound.Analyte);
            return FindSignalWithData(compound, primaryQuant?.Channel)
                   ?? FindSignal(compound, primaryQuant?.Channel);
        }

        private static Signal FindSignalWithData(Compound compound, Channel channel)
            => SignalWithData(FindSignal(compound, channel));

        /// <summary>
        /// A null channel gives null. Lookup is by reference through Compound.FindSignal first,
        /// then by equivalent channel values among non-deleted signals. This matches signals whose
        /// Channel is a different object describing the same transition.
        /// </summary>
        private static Signal FindSignal(Compound compound, Channel channel)
        {
            if (channel == null)
                return null;

            Signal byReference = compound.FindSignal(channel);
            if (byReference != null)
                return byReference;

            return compound.SignalList.FirstOrDefault(s =>
                !s.IsDeleted && s.Channel != null && ChannelsEquivalent(s.Channel, channel));
        }

        private static Signal SignalWithData(Signal signal)
        {
            return signal != null && signal.HasDataPoints ? signal : null;
        }

        /// <summary>
        /// Masses match within an absolute 1e-9. Example: 285.1 against 285.1000000001 differs by
        /// 1e-10 and matches, while 285.1 against 285.10001 does not. Collision energy and polarity
        /// use Nullable.Equals, so two nulls match but null against a value does not.
        /// </summary>
        private static bool ChannelsEquivalent(Channel left, Channel right)
        {
            if (ReferenceEquals(left, right))
                return true;

            return Math.Abs(left.Mass1 - right.Mass1) < 1e-9
                && Math.Abs(left.Mass2 - right.Mass2) < 1e-9
                && Nullable.Equals(left.CollisionEnergy, right.CollisionEnergy)
                && Nullable.Equals(left.IonPolarity, right.IonPolarity);
        }

        /// <summary>
        /// Always returns the same instance it was given. A reload is attempted only for a non-null
        /// signal without points, and the signal is returned even if the reload does not fill it.
        /// </summary>
        private static Signal EnsureSignalHasData(Signal signal)
        {
            if (signal is null || signal.HasDataPoints)
                return signal;

            TryReloadSignalPoints(signal);
            return signal;
        }

        /// <summary>
        /// Each missing piece quietly skips the reload: no current ServiceProvider, a signal with
        /// no compound or sample, or no registered provider.
        /// </summary>
        private static void TryReloadSignalPoints(Signal signal)
        {
            ServiceProvider services = ServiceProvider.TryCurrent;
            if (services is null)
                return;

            Sample sample = signal.Compound?.Sample;
            if (sample is null)
                return;

            // A sample with no provider name is looked up under the empty string.
            IDataProvider provider = services.DataProviderRegistry.Get(sample.DataProvider ?? string.Empty);
            if (provider is null)
                return;

            // The direct cast throws InvalidCastException if the registered provider does not
            // implement ISignalReader.
            services.LoadSampleDataService.ReloadSignal(signal, (ISignalReader)provider);
        }

        private static bool TryGetIntegratedPeakSignal(Result result, out Signal signal)
        {
            signal = null;

            // Checks only the result's own signal. Data points are not tested here; callers check
            // HasDataPoints.
            Signal selectedSignal = result.Signal;
            if (selectedSignal is null)
                return false;

            // The candidate's peak on the result's own signal is the one that
            // integrated this result.
            Peak integratedPeak = result.Candidate[selectedSignal];
            // The candidate's peak for this signal must exist, be live, and carry a current
            // integration for the signal to count as integrated.
            if (integratedPeak is null || integratedPeak.IsDeleted || integratedPeak.CurrentIntegration is null)
                return false;

            signal = selectedSignal;
            return true;
        }

        /// <summary>
        /// Same integrated-peak gate as quant rows, restricted to the method
        /// qualifier channel: succeeds only when the candidate holds a non-deleted
        /// peak on that qualifier signal with a current integration.
        /// </summary>
        private static bool TryGetIntegratedQualifierSignal(Compound compound, Result result, int qualifierSlotIndex, out Signal signal)
        {
            signal = null;

            Qualifier methodQualifier = ResolveMethodQualifier(compound, result, qualifierSlotIndex);
            if (methodQualifier is null)
                return false;

            // The qualifier signal is found by channel reference or by equivalent channel values,
            // as in FindSignal.
            Signal qualifierSignal = FindSignal(compound, methodQualifier.Channel);
            if (qualifierSignal is null)
                return false;

            // Unlike the quant gate, the peak is found by scanning PeakList for the same Signal
            // instance, and deleted peaks are skipped.
            Peak qualifierPeak = result.Candidate?.PeakList?.FirstOrDefault(p =>
                !p.IsDeleted && ReferenceEquals(p.Signal, qualifierSignal));
            if (qualifierPeak is null || qualifierPeak.CurrentIntegration is null)
                return false;

            signal = qualifierSignal;
            return true;
        }

        /// <summary>
        /// Resolves the <see cref="Qualified"/> for a qualifier row: method-defined
        /// qualifier by identity or channel signal when available, otherwise ordinal
        /// position in the active <see cref="Result.QualifiedList"/>.
        /// </summary>
        public static Qualified QualifiedAt(object record, int qualifierSlotIndex)
        {
            // Needs a non-negative slot and a resolvable result. Without a result there is no
            // QualifiedList to pick from.
            if (qualifierSlotIndex < 0)
                return null;

            Result result = TryGetResult(record);
            if (result == null)
                return null;

            Compound compound = TryGetCompound(record);
            Qualifier methodQualifier = ResolveMethodQualifier(compound, result, qualifierSlotIndex);
            // Only live entries are kept, so the ordinal fallback below counts non-deleted
            // entries. Example: [A deleted, B, C] with slot 1 gives C.
            var qualifiedList = ActiveQualified(result);

            if (methodQualifier != null)
            {
                Qualified byQualifier = qualifiedList
                    .FirstOrDefault(q => QualifiersMatch(q.Qualifier, methodQualifier));
                if (byQualifier != null)
                    return byQualifier;

                if (compound != null)
                {
                    // Only the reference-based Compound.FindSignal is used here, not the
                    // equivalent-channel search that FindSignal also performs.
                    Signal qualifierSignal = compound.FindSignal(methodQualifier.Channel);
                    if (qualifierSignal != null)
                    {
                        Qualified bySignal = qualifiedList.FirstOrDefault(q =>
                            ReferenceEquals(q.Signal, qualifierSignal));
                        if (bySignal != null)
                            return bySignal;
                    }
                }
            }

            // This positional fallback is used when no method qualifier resolves, or when neither
            // qualifier identity nor signal matched.
            return qualifierSlotIndex < qualifiedList.Count
                ? qualifiedList[qualifierSlotIndex]
                : null;
        }

        private static bool QualifiersMatch(Qualifier left, Qualifier right)
        {
            if (ReferenceEquals(left, right))
                return true;

            if (left == null || right == null)
                return false;

            // MasterIndex links qualifiers only when it is non-negative; a negative index never
            // matches by index.
            if (left.MasterIndex >= 0 && left.MasterIndex == right.MasterIndex)
                return true;

            Channel leftChannel = left.Channel;
            Channel rightChannel = right.Channel;
            // The channel test requires the same Channel instance; value-equivalent channels do
            // not match here.
            return leftChannel != null && rightChannel != null && ReferenceEquals(leftChannel, rightChannel);
        }

        /// <summary>
        /// Resolves the method <see cref="Qualifier"/> for a qualifier row by its
        /// position in the result quant's qualifier list, falling back to the
        /// analyte's selected or first quant.
        /// </summary>
        internal static Qualifier ResolveMethodQualifier(Compound compound, Result result, int qualifierSlotIndex)
        {
            if (qualifierSlotIndex < 0)
                return null;

            // The slot indexes QualifierList as stored, counting deleted qualifiers too.
            Qualifier byMethodOrder = result.Quant?.QualifierList
                ?.ElementAtOrDefault(qualifierSlotIndex);
            if (byMethodOrder != null)
                return byMethodOrder;

            // The analyte's MSelectedQuant or first quant is reached only when the result has no
            // quant. If the result quant simply has too few qualifiers, the lookup repeats on that
            // quant and yields null.
            Quant quant = result.Quant
                ?? compound?.Analyte?.MSelectedQuant
                ?? compound?.Analyte?.QuantList?.FirstOrDefault();

            return quant?.QualifierList?.ElementAtOrDefault(qualifierSlotIndex);
        }

        /// <summary>
        /// Never returns null. Each call builds a fresh list, so callers may index into it freely.
        /// </summary>
        private static List<Qualified> ActiveQualified(Result result)
        {
            List<Qualified> raw = result.QualifiedList;
            if (raw is null || raw.Count == 0)
                return new List<Qualified>();

            // Deleted qualifier slots stay in the collection; skip them so slot
            // indexes follow the live list.
            List<Qualified> active = null;
            for (int i = 0; i < raw.Count; i++)
            {
                Qualified q = raw[i];
                if (q.IsDeleted)
                    continue;

                // The list is allocated only when the first live entry is found, so an all-deleted
                // input ends at the empty list below.
                active ??= new List<Qualified>(raw.Count);
                active.Add(q);
            }

            return active ?? new List<Qualified>();
        }
    }
}
