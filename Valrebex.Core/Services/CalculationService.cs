/*
 * Calibrates a batch and quantitates its results. Calibrate takes the method from the samples,
 * then for each quant refreshes one response per calibration sample, groups the standards into
 * brackets, lets BracketPointReplacementService choose each point's effective response and fits
 * each bracket's curve. Quants without an internal standard go first, so the others find their
 * ISTD responses. Quantitate reads each result's concentration from the bracket solution that
 * Calibrate left on the quant, so Calibrate must run first whenever the standards change. It then
 * sets the flags that compare each sample with the one acquired before it.
 * MethodItemAssignmentService adds the results and qualifier checks that candidates lack.
 */
using Valrebex.Core.Calibration;
using Valrebex.Core.Configuration;
using Valrebex.Core.DataTypes;
using Valrebex.Core.Enums;
using Valrebex.Core.Infrastructure;
using Valrebex.Core.Models.Method;
using Valrebex.Core.Models.Run;
using Valrebex.Services.Interfaces;
using MethodModel = Valrebex.Core.Models.Method.Method;

namespace Valrebex.Services;

/// <summary>
/// Calibrates and quantitates: a response per calibration sample for each quant, a curve per
/// bracket fitted through the curve-fitting library, and each result's response, concentration,
/// accuracy and review flags.
/// </summary>
public sealed class CalculationService(ModelFactory factory, BracketPointReplacementService replacements) : ICalculationService
{
    /// <summary>
    /// Editing a calibration sample moves the curves, so the whole batch is calibrated and
    /// quantitated again. Any other sample only needs its own results recomputed, plus the batch's
    /// sequence flags, because the next sample's previous response and carry-over flag read this
    /// one.
    /// </summary>
    public void CalibrateAndQuantitate(Compound compound, bool recalibrate)
    {
        // A compound that belongs to no sample has nothing to calculate.
        if (compound.Sample is not { } sample)
            return;
        // The batch is every non-deleted sample of the same data, or just this sample when it has
        // no data.
        List<Sample> samples = BatchSamples(sample);
        if (recalibrate || sample.GetSampleAnalysisCategory() == SampleType.Calibration)
        {
            Calibrate(samples);
            Quantitate(samples);
        }
        else
        {
            Quantitate([sample]);
            UpdateSequenceFlags(samples);
        }
    }

    /// <summary>Calibrates the method of the samples on their calibration samples, then quantitates all of them.</summary>
    public void CalibrateAndQuantitate(IReadOnlyList<Sample> samples)
    {
        Calibrate(samples);
        Quantitate(samples);
    }

    /// <summary>Builds every quant's responses and brackets from the calibration samples and fits the curves; internal standards first.</summary>
    public void Calibrate(IReadOnlyList<Sample> samples)
    {
        // The first sample that has a method stands for all of them. Without one there is nothing
        // to calibrate.
        MethodModel? method = samples.Select(s => s.Method).FirstOrDefault(m => m is not null);
        if (method is null)
            return;
        // Rejected standards are left out here, so their old responses are deleted by
        // UpdateResponses and they form no bracket.
        List<Sample> calibrationSamples = samples
            .Where(s => !s.IsDeleted && !s.IsRejected && s.GetSampleAnalysisCategory() == SampleType.Calibration)
            .OrderBy(s => s.AcqDateTime).ToList();
        // OrderBy is stable, so quants without an internal standard keep their method order and
        // come before every quant that has one.
        IEnumerable<Quant> quants = method.AnalyteList.Where(a => !a.IsDeleted)
            .SelectMany(a => a.QuantList.Where(q => !q.IsDeleted))
            .OrderBy(q => q.IstdQuant is null ? 0 : 1);
        foreach (Quant quant in quants)
        {
            // The order matters. UpdateBrackets looks up the responses just refreshed, the
            // replacement step walks the CalBrackets that UpdateBrackets rebuilt, and the fit
            // reads the effective responses it chose.
            UpdateResponses(quant, calibrationSamples);
            UpdateBrackets(quant, samples, calibrationSamples);
            replacements.FindReplacements(quant);
            foreach (CalBracket bracket in quant.CalBrackets)
                CurveSolution.Fit(bracket, quant.Analyte?.IsInternalStandard == true);
        }
    }

    /// <summary>Quantitates every result of the samples, then the flags that compare samples in acquisition order.</summary>
    public void Quantitate(IEnumerable<Sample> samples)
    {
        // Results are ordered so that ISTD quants come before the quants they normalize.
        List<Sample> list = samples.Where(s => !s.IsDeleted).ToList();
        // Internal standards first, so that the results they normalize see their responses.
        foreach (Sample sample in list)
            foreach (Result result in Results(sample).OrderBy(r => r.Quant?.IstdQuant is null ? 0 : 1))
                QuantitateResult(sample, result);
        // Sequence flags are redone over the whole batch, not just the given samples, because a
        // sample's predecessor in acquisition order may lie outside them.
        if (list.Count > 0)
            UpdateSequenceFlags(BatchSamples(list[0]));
    }

    /// <summary>
    /// Keeps one response per calibration sample for the quant. An existing response for the same
    /// file is reused, so its own settings survive recalibration. Responses no longer produced are
    /// deleted at the end.
    /// </summary>
    private void UpdateResponses(Quant quant, List<Sample> calibrationSamples)
    {
        var kept = new HashSet<Response>();
        foreach (Sample sample in calibrationSamples)
        {
            double concentration = CalibrationOverlay.NominalConcentration(sample, quant);
            // A standard with no finite nominal concentration for this quant gets no response. Any
            // older one it had counts as stale below.
            if (!double.IsFinite(concentration))
                continue;
            Response response = CalibrationIstdNormalization.FindResponseForSampleFile(quant, sample.RelativeFilePath)
                                ?? factory.CreateResponse(quant);
            // The dose is matched on the effective dose name, while the raw DoseName of the sample
            // is what gets stored on the response.
            string doseName = Dose.GetEffectiveSampleDoseName(sample);
            response.Sample = sample;
            response.RelativeFilePath = sample.RelativeFilePath;
            response.AcqDateTime = sample.AcqDateTime;
            response.InstrumentName = sample.InstrumentName;
            response.SampleDoseName = sample.DoseName;
            // The quant's own doses are searched before the analyte's, matched by name ignoring
            // case. The dose is null when no name matches.
            response.Dose = quant.DoseList.Concat(quant.Analyte?.DoseList ?? []).FirstOrDefault(d => !d.IsDeleted && string.Equals(d.Name, doseName, StringComparison.OrdinalIgnoreCase));
            response.Concentration = concentration;
            response.Dilution = sample.Dilution;
            response.ResponseValue = CalibrationIstdNormalization.RawResponse(sample.FindResult(quant));
            // This is the ISTD quant's response for the same file. Because ISTD quants are
            // calibrated first, that response is already refreshed in this pass; it is null when
            // the ISTD has none for this file.
            response.IstdResponse = quant.IstdQuant is { } istdQuant
                ? CalibrationIstdNormalization.FindResponseForSampleFile(istdQuant, sample.RelativeFilePath)
                : null;
            kept.Add(response);
        }

        // Responses whose sample is no longer a usable standard are deleted. The query is taken
        // into a list before any deletion starts.
        foreach (Response stale in quant.ResponseList.Where(r => !r.IsDeleted && !kept.Contains(r)).ToList())
            stale.Delete();
    }

    /// <summary>
    /// One bracket of all calibration samples, or in bracketing mode one per run of consecutive
    /// calibration samples; each bracket quantitates the samples from its first standard on until
    /// the next bracket starts (the samples before the first bracket use the first).
    /// </summary>
    private void UpdateBrackets(Quant quant, IReadOnlyList<Sample> samples, List<Sample> calibrationSamples)
    {
        // Example: C1, C2, U1, C3, U2, C4 in time order gives runs [C1,C2], [C3], [C4] in
        // bracketing mode, and a single run [C1..C4] otherwise.
        List<Sample> ordered = samples.Where(s => !s.IsDeleted).OrderBy(s => s.AcqDateTime).ToList();
        var runs = new List<List<Sample>>();
        bool bracketing = quant.Analyte?.Method?.CalibrationMode == CalibrationMode.Bracketing;
        List<Sample>? run = null;
        foreach (Sample sample in ordered)
        {
            // A non-calibration sample ends the current run only in bracketing mode. Otherwise it
            // is skipped and all standards collect in one run.
            if (!calibrationSamples.Contains(sample))
            {
                if (bracketing)
                    run = null;
                continue;
            }

            if (run is null)
                runs.Add(run = []);
            run.Add(sample);
        }

        // CalBrackets are rebuilt from scratch. The stored Bracket objects are kept and reused by
        // index, so their entries and Use flags persist.
        quant.CalBrackets.Clear();
        // Stored brackets beyond the new count are deleted, but index 0 always stays. With three
        // runs, indexes 0 to 2 survive and 3 and up go.
        foreach (Bracket old in quant.BracketList.Where(b => !b.IsDeleted && b.Index >= Math.Max(runs.Count, 1)))
            old.Delete();
        // With no standards, one empty bracket is still made, so every sample below has a bracket
        // to be assigned to.
        for (int index = 0; index < Math.Max(runs.Count, 1); index++)
        {
            List<Sample> standards = index < runs.Count ? runs[index] : [];
            Bracket bracket = quant.BracketList.FirstOrDefault(b => !b.IsDeleted && b.Index == index)
                              ?? factory.CreateBracket(quant, index);
            var calBracket = new CalBracket(quant, index);
            foreach (Sample standard in standards)
            {
                Response? response = CalibrationIstdNormalization.FindResponseForSampleFile(quant, standard.RelativeFilePath);
                if (response is null)
                    continue;
                // The entry is matched by reference to its response, which keeps a point's
                // exclusion across recalibrations. A new response gets a new entry.
                BracketEntry? entry = bracket.BracketEntryList.FirstOrDefault(e => !e.IsDeleted && ReferenceEquals(e.SourceResponse, response));
                if (entry is null)
                {
                    entry = new BracketEntry(quant.Data!.GetList<BracketEntry>()) { SourceResponse = response };
                    bracket.BracketEntryList.Add(entry);
                }

                // A point counts only when both its bracket entry and its response are in use.
                calBracket.BracketPoints.Add(new BracketPoint(response, entry.Use && response.Use));
                // The calibration record is stamped with time, user and version only when the
                // standard first joins the bracket. Existing records are left unchanged.
                if (!bracket.CalibrationSampleList.Any(c => !c.IsDeleted && ReferenceEquals(c.Sample, standard)))
                    bracket.CalibrationSampleList.Add(new CalibrationSample(quant.Data!.GetList<CalibrationSample>())
                    {
                        Sample = standard,
                        RelativeFilePath = standard.RelativeFilePath,
                        AcqDateTime = standard.AcqDateTime,
                        InstrumentName = standard.InstrumentName,
                        CalibrationTime = DateTime.Now,
                        CalibrationUser = Environment.UserName,
                        ValrebexVersion = typeof(CalculationService).Assembly.GetName().Version?.ToString() ?? string.Empty
                    });
            }

            // Entries whose responses UpdateResponses deleted are dropped from the bracket.
            foreach (BracketEntry entry in bracket.BracketEntryList.Where(e => !e.IsDeleted && e.SourceResponse is { IsDeleted: true }))
                entry.Delete();
            quant.CalBrackets.Add(calBracket);
        }

        // Which bracket quantitates which sample.
        int current = 0;
        foreach (Sample sample in ordered)
        {
            // A sample belongs to the last run that started at or before it. Example: runs
            // starting at t=10 and t=50 send t=5 to bracket 0 (no run started, -1 clamped), t=30
            // to bracket 0 and t=60 to bracket 1.
            int started = runs.FindLastIndex(r => r[0].AcqDateTime <= sample.AcqDateTime);
            current = Math.Max(started, 0);
            // Math.Min keeps the index inside CalBrackets. Standards are listed too, so they are
            // quantitated on their own bracket.
            quant.CalBrackets[Math.Min(current, quant.CalBrackets.Count - 1)].SampleRelativePaths.Add(sample.RelativeFilePath);
        }
    }

    /// <summary>
    /// The result's response (normalized by the internal standard's when the quant has one), its
    /// concentration read from the curve of its bracket (times the ISTD concentration), the final
    /// concentration (times the dilution), accuracy against the dosed concentration and the
    /// concentration and unexpected-signal flags.
    /// </summary>
    private static void QuantitateResult(Sample sample, Result result)
    {
        // Results reaches this method only with results that have a quant.
        Quant quant = result.Quant!;
        MethodModel? method = quant.Analyte?.Method;
        result.IstdResult = quant.IstdQuant is { } istdQuant ? sample.FindResult(istdQuant) : null;
        CalibrationIstdNormalization.Resolve(result, sample.RelativeFilePath, out double istdConcentration, out double istdResponse);
        double raw = CalibrationIstdNormalization.RawResponse(result);
        bool normalized = quant.IstdQuant is not null;
        // With an ISTD, the response is the ratio raw / ISTD response. Example: 500 / 250 = 2.0.
        // The ratio is NaN when the ISTD response is not positive.
        result.Response = normalized ? (istdResponse > 0 ? raw / istdResponse : double.NaN) : raw;

        CalBracket? bracket = quant.FindBracket(sample.RelativeFilePath);
        double concentration = double.NaN;
        bool aboveCurve = false;
        // A concentration is read from the curve only when the bracket has a fitted solution and
        // the response is finite.
        if (bracket?.Solution is { } solution && double.IsFinite(result.Response))
        {
            aboveCurve = result.Response > bracket.CurveYMaximum;
            // Example: AmountOf(2.0) = 0.4 and an ISTD concentration of 50 give 20.
            concentration = solution.AmountOf(result.Response) * (normalized ? istdConcentration : 1);
            // The negated test also catches a NaN ISTD concentration.
            if (normalized && !(istdConcentration > 0))
                concentration = double.NaN;
            // Above the curve, the method may replace the extrapolated value with its maximum
            // result concentration.
            if (aboveCurve && method is { UseResultConcentrationMax: true } && double.IsFinite(method.ResultConcentrationMax))
                concentration = method.ResultConcentrationMax;
        }
        else if (quant.Analyte is { IsInternalStandard: true } istd && !double.IsNaN(raw))
        {
            // An internal standard without a curve takes its nominal level whenever it has a raw
            // response; otherwise the concentration stays NaN.
            concentration = IstdLevels.ResolveNominal(sample, istd) ?? double.NaN;
        }

        result.Concentration = concentration;
        // Example: 20 at dilution 5 gives a final concentration of 100. Accuracy below uses the
        // undiluted concentration.
        result.FinalConcentration = concentration * sample.Dilution;
        result.DosedConcentration = CalibrationOverlay.NominalConcentration(sample, quant);
        // Example: concentration 18 against a dosed 20 gives accuracy 90 and relative deviation
        // -10. A zero or missing dose leaves both null.
        bool dosed = double.IsFinite(result.DosedConcentration) && result.DosedConcentration != 0;
        result.Accuracy = dosed ? concentration / result.DosedConcentration * 100 : null;
        result.RelativeDeviation = dosed ? (concentration - result.DosedConcentration) / result.DosedConcentration * 100 : null;
        // The checks are tried in order, so above-curve outranks the limits and the lower limit
        // outranks the low limit.
        result.ConcentrationFlag = !double.IsFinite(concentration) ? ReviewFlag.None
            : aboveCurve ? ReviewFlag.Above
            : concentration < quant.ConcentrationLowerLimit ? ReviewFlag.Below
            : concentration < quant.ConcentrationLowLimit ? ReviewFlag.PreLow
            : concentration > quant.ConcentrationHighLimit ? ReviewFlag.PreHigh
            : ReviewFlag.Ok;
        UpdateUnexpectedQuantY(result, bracket);
    }

    /// <summary>The highest signal on the quant signal outside the result's peak, flagged above the quant's limit.</summary>
    private static void UpdateUnexpectedQuantY(Result result, CalBracket? bracket)
    {
        // The values are reset first, so a result without signal points keeps NaN and no flag.
        result.UnexpectedQuantY = result.UnexpectedQuantYTime = double.NaN;
        result.UnexpectedQuantYFlag = ReviewFlag.None;
        var points = result.Signal?.SignalPoints;
        // This is the integration of the candidate's own peak on the result's signal. Its span is
        // excluded from the search.
        Integration? integration = result.Candidate?[result.Signal]?.CurrentIntegration;
        if (points is null || points.PointCount == 0)
            return;
        for (int i = 0; i < points.PointCount; i++)
        {
            double x = points.Xs[i];
            if (integration is not null && x >= integration.BegX && x <= integration.EndX)
                continue;
            // The negated comparison is true while the maximum is still NaN, so the first point
            // outside the peak seeds it.
            if (!(points.Ys[i] <= result.UnexpectedQuantY))
                (result.UnexpectedQuantY, result.UnexpectedQuantYTime) = (points.Ys[i], x);
        }

        Quant quant = result.Quant!;
        double limit = quant.OutlierUnexpectedQuantY;
        // The highest calibration response can raise the limit. Example: a limit of 1000 with a
        // highest response of 1500 becomes 1500, while a limit of 2000 stays. A NaN limit is
        // replaced too.
        if (quant.Analyte?.UseHighestCalUnexpectedQuantY == true && bracket is not null)
        {
            double highest = bracket.GetEffectiveResponses().Select(r => r.ResponseValue).Where(double.IsFinite).DefaultIfEmpty(double.NaN).Max();
            if (double.IsFinite(highest) && !(limit <= highest))
                limit = highest;
        }

        // A flag is set only when both the limit and the found signal are finite.
        if (double.IsFinite(limit) && double.IsFinite(result.UnexpectedQuantY))
            result.UnexpectedQuantYFlag = result.UnexpectedQuantY > limit ? ReviewFlag.Above : ReviewFlag.Ok;
    }

    /// <summary>Previous responses and carry-over flags, by acquisition order of the samples.</summary>
    private static void UpdateSequenceFlags(IEnumerable<Sample> samples)
    {
        // Each sample is compared with the sample acquired just before it in the batch.
        Sample? previous = null;
        foreach (Sample sample in samples.Where(s => !s.IsDeleted).OrderBy(s => s.AcqDateTime))
        {
            foreach (Result result in Results(sample))
            {
                double previousResponse = previous?.FindResult(result.Quant)?.Response ?? double.NaN;
                result.PreviousResponse = previousResponse;
                double factor = result.Compound?.Analyte?.CarryOverFactor ?? 0;
                // Example: with carry-over factor 10, a previous response of 5000 against a
                // current 400 exceeds 4000, so the flag is Above. A factor of 0 gives no flag.
                result.CarryOverFlag = factor > 0 && double.IsFinite(previousResponse) && double.IsFinite(result.Response)
                    ? previousResponse > factor * result.Response ? ReviewFlag.Above : ReviewFlag.Ok
                    : ReviewFlag.None;
            }

            previous = sample;
        }
    }

    /// <summary>
    /// Yields only non-deleted results with a quant, from non-deleted candidates of non-deleted
    /// compounds.
    /// </summary>
    private static IEnumerable<Result> Results(Sample sample) =>
        sample.CompoundList.Where(c => !c.IsDeleted)
            .SelectMany(c => c.CandidateList.Where(k => !k.IsDeleted))
            .SelectMany(k => k.ResultList.Where(r => !r.IsDeleted && r.Quant is not null));

    /// <summary>
    /// Without data the sample counts as its own batch.
    /// </summary>
    private static List<Sample> BatchSamples(Sample sample) =>
        (sample.Data?.GetList<Sample>() ?? [sample]).Where(s => !s.IsDeleted).ToList();
}

/// <summary>
/// Decides which response each calibration point fits: its own when it is used and valid, else,
/// when the method borrows, the response of the same dose from an adjacent bracket.
/// </summary>
public sealed class BracketPointReplacementService
{
    /// <summary>
    /// Each point gets the response the curve will use. An unused point gets none, a usable own
    /// response is kept, and otherwise, when borrowing is on, the first used and usable point of
    /// the same dose is taken from bracket index-1, then index+1. Example: an invalid L3 in bracket
    /// 1 takes bracket 0's L3 if usable, else bracket 2's. The neighbour's own source response is
    /// taken, never a response it borrowed.
    /// </summary>
    public void FindReplacements(Quant quant)
    {
        bool borrow = quant.Analyte?.Method?.BorrowFromAdjacentBracket == true;
        foreach (CalBracket bracket in quant.CalBrackets)
            foreach (BracketPoint point in bracket.BracketPoints)
            {
                if (!point.Use)
                    point.EffectiveResponse = null;
                else if (IsUsable(point.SourceResponse))
                    point.EffectiveResponse = point.SourceResponse;
                else
                    point.EffectiveResponse = borrow
                        ? quant.CalBrackets
                            .Where(b => Math.Abs(b.Index - bracket.Index) == 1)
                            .OrderBy(b => b.Index)
                            .SelectMany(b => b.BracketPoints)
                            .Where(p => p.Use && IsUsable(p.SourceResponse) && string.Equals(p.DoseName, point.DoseName, StringComparison.OrdinalIgnoreCase))
                            .Select(p => p.SourceResponse)
                            .FirstOrDefault()
                        : null;
            }
    }

    /// <summary>
    /// A response is usable only when it and its ISTD response, if any, are both valid for the
    /// curve.
    /// </summary>
    private static bool IsUsable(Response response) =>
        response.IsValidForCurve() && (response.IstdResponse is null || response.IstdResponse.IsValidForCurve());
}

/// <summary>Gives candidates the results and qualifier checks of quants and qualifiers added to the method after processing.</summary>
public sealed class MethodItemAssignmentService(ModelFactory factory)
{
    /// <summary>
    /// Each candidate ends up with one result per non-deleted quant and one qualifier check per
    /// qualifier. Existing items are matched by reference, so repeated calls add nothing. A
    /// result's signal is set only when empty.
    /// </summary>
    public void EnsureResultsForDisplay(Compound compound)
    {
        if (compound.Analyte is not { } analyte)
            return;
        foreach (Candidate candidate in compound.CandidateList.Where(c => !c.IsDeleted))
            foreach (Quant quant in analyte.QuantList.Where(q => !q.IsDeleted))
            {
                Result result = candidate.ResultList.FirstOrDefault(r => !r.IsDeleted && ReferenceEquals(r.Quant, quant))
                                ?? factory.CreateResult(candidate, quant);
                result.Signal ??= compound.FindSignal(quant.Channel);
                foreach (Qualifier qualifier in quant.QualifierList.Where(q => !q.IsDeleted))
                    if (!result.QualifiedList.Any(q => !q.IsDeleted && ReferenceEquals(q.Qualifier, qualifier)))
                        factory.CreateQualified(result, qualifier);
            }
    }
}
